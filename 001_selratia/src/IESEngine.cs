/*
 * Parses photometric data held in a string with IESReader, bakes the light distribution into a
 * 128-pixel float cube map, and pairs that map with the profile's peak intensity in an IESProfile.
 * ReadFromString runs the whole path in order: read, build the cookie, name it, then choose total
 * lumens or maximum candelas. Only Type C photometry gives a cookie, and Types A and B return
 * null. Each cube face is filled in parallel row by row: every texel becomes a direction, then
 * azimuth and polar angles, then a bilinear sample normalised by the peak candela value.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Unity.Collections;

public class IESProfile
{
    public Cubemap cookie;

    // The maximum intensity lumens or candelas
    public float  maximumIntensity;

    public IESProfile()
    {
    }

    public IESProfile(Cubemap cookie, float maximumIntensity)
    {
        this.cookie = cookie;
        this.maximumIntensity = maximumIntensity;
    }
}

public class IESEngine
{
    // Parser
    internal IESReader  m_iesReader = new IESReader();

    // Constants
    const float         k_HalfPi = Mathf.PI * 0.5f;
    const float         k_TwoPi = Mathf.PI * 2.0f;

    internal string FileFormatVersion => m_iesReader.FileFormatVersion;

    public static IESProfile ReadFromString(string iesFileName, string iesFileData)
    {
        var iesEngine = new IESEngine();

        var error = default(string);
        try
        {
            // The reader reports failure by returning a message, and a null or empty result means
            // success. ASCII encoding turns any non-ASCII character into '?' before parsing.
            error = iesEngine.m_iesReader.ReadFromStream(new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(iesFileData))));
        }
        catch (IOException e)
        {
            // Only I/O exceptions are folded into the same logged-error path, and any other
            // exception reaches the caller.
            error = e.Message;
        }

        if (!string.IsNullOrEmpty(error))
        {
            Debug.LogError(error);
            return null;
        }

        var cookie = iesEngine.GenerateCubeCookie(128);
        if (cookie == null)
        {
            Debug.LogWarning("Photometric type is not supported.");
            return null;
        }
        else
        {
            // The name strips folder and extension, so "lamp.ies" becomes "lamp-Cube-IES".
            cookie.IncrementUpdateCount();
            cookie.name = Path.GetFileNameWithoutExtension(iesFileName) + "-Cube-IES";
        }

        // The unit label is dropped, so the caller cannot tell lumens from candelas.
        var intensity = iesEngine.GetMaximumIntensity().Item1;
        return new IESProfile(cookie, intensity);
    }

    string GetKeywordValue(string keyword) => m_iesReader.GetKeywordValue(keyword);

    (float, string) GetMaximumIntensity()
    {
        // A TotalLumens of exactly -1 counts as "no lumen figure", and the peak candela value is
        // reported instead.
        if(m_iesReader.TotalLumens == -1.0f)
            return (m_iesReader.MaxCandelas, "Candelas");
        else
            return (m_iesReader.TotalLumens, "Lumens");
    }

    Cubemap GenerateCubeCookie(int faceSize)
    {
        var cookie = default(Cubemap);
        // Any photometric type other than 2 or 3, including unexpected values, is built as Type C.
        switch (m_iesReader.PhotometricType)
        {
            // Type B, not supported
            case 2:
                return null;

            // Type A, not supported
            case 3:
                return null;

            // Type C
            default:
                cookie = BuildTypeCCylindricalTextureCubemap(faceSize);
                break;
        }

        return cookie;
    }

    /// <summary>
    /// The polar angle is measured from +Z, running from 0 along +Z to π along -Z. Azimuth is
    /// wrapped to [0, 2π) and then mirrored, so it runs the other way and falls in (0, 2π]. For
    /// example, (0,1,0) gives polar π/2 and azimuth 2π - π/2 = 3π/2, and (1,0,0) gives 2π rather
    /// than 0.
    /// </summary>
    Vector3 DirectionToSpherical(Vector3 v)
    {
        var sph = v.normalized;
        var polar = Mathf.Atan2(Mathf.Sqrt(sph.x * sph.x + sph.y * sph.y), sph.z);
        float azimuth = Mathf.Atan2(sph.y, sph.x);
        if (azimuth < 0.0f)
            azimuth += k_TwoPi;

        azimuth = k_TwoPi - azimuth;
        return new Vector3(azimuth, polar, 0.0f);
    }

    Cubemap BuildTypeCCylindricalTextureCubemap(int faceSize = 128)
    {
        var texture = new Cubemap(faceSize, TextureFormat.RGBAFloat, false);

        // The order matters because the switch below uses the index. Cases 0 to 3 rotate the same
        // grid by 0, 90, 180 and 270 degrees about Y, and cases 4 and 5 tilt it by -90 and 90
        // degrees about X.
        var cubeFaces = new CubemapFace[6] {
            CubemapFace.PositiveZ,
            CubemapFace.PositiveX,
            CubemapFace.NegativeZ,
            CubemapFace.NegativeX,
            CubemapFace.NegativeY,
            CubemapFace.PositiveY,
        };

        // The division is done on integers before conversion, so 128 gives 64. Texel offsets then
        // run from -64 to 63 on a plane at distance 64.
        float halfSize = faceSize / 2;
        for (int uFace = 0; uFace < 6; uFace++)
        {
            CubemapFace targetFace = cubeFaces[uFace];
            // This writes straight into face memory for mip 0, so nothing reaches the GPU until
            // Apply.
            var textureBuffer = texture.GetPixelData<Color>(0, targetFace);
            Parallel.For(0, faceSize, v_RowIdx =>
            {
                // Each row takes its own slice starting at v_RowIdx * faceSize, so parallel rows
                // never write to the same texels.
                var textureRow = new NativeSlice<Color>(textureBuffer, v_RowIdx * faceSize, faceSize);
                for (int u_ColIdx = 0; u_ColIdx < faceSize; u_ColIdx++)
                {
                    var sampleDir = default(Vector3);
                    switch (uFace)
                    {
                        // +Z
                        case 0:
                            sampleDir = new Vector3(-halfSize + u_ColIdx, -halfSize + v_RowIdx, halfSize);
                            break;
                        // +X
                        case 1:
                            sampleDir = new Vector3(-halfSize + u_ColIdx, -halfSize + v_RowIdx, halfSize);
                            sampleDir = Quaternion.Euler(0, 90, 0) * sampleDir;
                            break;
                        // -Z
                        case 2:
                            sampleDir = new Vector3(-halfSize + u_ColIdx, -halfSize + v_RowIdx, halfSize);
                            sampleDir = Quaternion.Euler(0, 180, 0) * sampleDir;
                            break;
                        // -X
                        case 3:
                            sampleDir = new Vector3(-halfSize + u_ColIdx, -halfSize + v_RowIdx, halfSize);
                            sampleDir = Quaternion.Euler(0, 270, 0) * sampleDir;
                            break;
                        // -Y
                        case 4:
                            sampleDir = new Vector3(-halfSize + u_ColIdx, -halfSize + v_RowIdx, halfSize);
                            sampleDir = Quaternion.Euler(-90, 0, 0) * sampleDir;
                            break;
                        // +Y
                        case 5:
                            sampleDir = new Vector3(-halfSize + u_ColIdx, -halfSize + v_RowIdx, halfSize);
                            sampleDir = Quaternion.Euler(90, 0, 0) * sampleDir;
                            break;
                    }

                    var sampleCoords = DirectionToSpherical(sampleDir);
                    float horizontal_angle = m_iesReader.ComputeTypeCHorizontalAnglePosition(sampleCoords.x * Mathf.Rad2Deg);
                    float vertical_angle = m_iesReader.ComputeVerticalAnglePosition(sampleCoords.y * Mathf.Rad2Deg);
                    var val = m_iesReader.InterpolateBilinear(horizontal_angle, vertical_angle);
                    // A texel at the peak candela value becomes 1, and the same value goes into
                    // all four channels.
                    var val01 = val / m_iesReader.MaxCandelas;
                    textureRow[u_ColIdx] = new Color(val01, val01, val01, val01);
                }
            });
        }
        texture.Apply();
        return texture;
    }
}
