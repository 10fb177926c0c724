/*
 * Turns raw bitmaps into Unity textures, caches them by file name, and binds them, with their
 * mapping and colour-correction parameters, to material properties. Load is the only way textures
 * enter the static cache. It picks a format from the bitmap's colour type, then either reuses the
 * cached Texture2D in place or creates a new one, uploads the raw bytes and stores the result.
 * SetMaterialTexture calls Load for bitmap-backed inputs and then writes a fixed family of
 * properties, each named by appending a suffix to the given parameter name. ClearCache destroys
 * every cached texture and empties the cache, so later loads start over.
 */
using System;
using System.Collections.Generic;
using selratia;
using Unity.Mathematics;
using UnityEngine;
using Random = UnityEngine.Random;

class TextureLoader
{
    /// <summary>
    /// Keyed by bitmap file name and shared by all callers; only ClearCache empties it. A second
    /// bitmap with the same file name reuses or replaces the first entry.
    /// </summary>
    private static Dictionary<string, Texture2D> loadedTextures = new Dictionary<string, Texture2D>();

    public static Texture2D Load(ColibriBitmap bitmap, bool forceRecreate = true, bool isOpacityMask = false)
    {
        if (bitmap.fileName == null)
            return null;

        Texture2D recreatedTexture = null;
        Texture2D existingTexture = null;

        if (loadedTextures.ContainsKey(bitmap.fileName))
        {
            existingTexture = loadedTextures[bitmap.fileName];
        }

        // With forceRecreate, a bitmap that has pixel data refreshes the cached texture object in
        // place. A bitmap with no data returns whatever is cached, or null with a warning if
        // nothing is. Without forceRecreate, any cached texture is returned untouched, and only a
        // cache miss goes on to upload.
        if (forceRecreate)
        {
            if (bitmap.data == IntPtr.Zero)
            {
                if (existingTexture == null)
                    Debug.LogWarningFormat("Missing data for bitmap {0}", bitmap.fileName);

                return existingTexture;
            }

            // Reusing the same Texture2D object means materials that already reference it see the
            // new pixels without being rebound.
            recreatedTexture = existingTexture;
        }
        else if (existingTexture != null)
        {
            return existingTexture;

        }

        TextureFormat textureFormat;
        int bytesPerPixel;

        switch (bitmap.type)
        {
            case ColibriBitmap.ColorType.R:
            {
                textureFormat = TextureFormat.R8;
                bytesPerPixel = 1;
                break;
            }
            case ColibriBitmap.ColorType.RG:
            {
                textureFormat = TextureFormat.RG16;
                bytesPerPixel = 2;
                break;
            }
            case ColibriBitmap.ColorType.RGB:
            {
                textureFormat = TextureFormat.RGB24;
                bytesPerPixel = 3;
                break;
            }
            case ColibriBitmap.ColorType.RGBA:
            {
                textureFormat = TextureFormat.RGBA32;
                bytesPerPixel = 4;
                break;
            }
            case ColibriBitmap.ColorType.RGBAF:
            {
                textureFormat = TextureFormat.RGBAFloat;
                bytesPerPixel = 4 * 4;
                break;
            }
            case ColibriBitmap.ColorType.BGRA:
            {
                textureFormat = TextureFormat.BGRA32;
                bytesPerPixel = 4;
                break;
            }
            case ColibriBitmap.ColorType.RGBAHalf:
            {
                textureFormat = TextureFormat.RGBAHalf;
                bytesPerPixel = 4 * 2;
                break;
            }
            case ColibriBitmap.ColorType.RFloat:
            {
                textureFormat = TextureFormat.RFloat;
                bytesPerPixel = 1 * 4;
                break;
            }
            default:
            {
                // Any colour type not listed aborts the load with an exception before anything is
                // created or cached.
                throw new Exception("Unimplemented image format " + bitmap.type.ToString());
            }
        }

        // Opacity masks get two fewer mip levels, never below zero: a bitmap with 9 mipmaps yields
        // 7, and a new texture is then created with 7 + 1 = 8 levels including the base.
        var mipMapCount = isOpacityMask ? Mathf.Max(bitmap.numMipmaps - 2, 0) : bitmap.numMipmaps;

        var result = (Texture2D)null;

        if (recreatedTexture != null)
        {
            result = recreatedTexture;
            // Reinitialize takes only a mipmap flag, so a reused texture gets Unity's full mip
            // chain for its size when mip levels exist, and a single level otherwise.
            result.Reinitialize((int)bitmap.width, (int)bitmap.height, textureFormat, mipMapCount > 0);
        }
        else
        {
            // The final true creates the texture as linear, so sampling applies no sRGB
            // conversion.
            result = new Texture2D((int)bitmap.width, (int)bitmap.height, textureFormat, mipMapCount + 1, true);
        }

        result.name = bitmap.fileName;
        result.wrapMode = TextureWrapMode.Repeat;
        result.filterMode = FilterMode.Trilinear;

        result.requestedMipmapLevel = 0;

        // The upload size is width × height × bytes per pixel, plus half again when any mip levels
        // exist. A 256 × 256 RGBA32 bitmap gives 262,144 bytes, raised to 393,216.
        var storageSize = (int)((ulong)(bitmap.width * bitmap.height) * (uint)bytesPerPixel);

        if (mipMapCount > 0)
        {
            storageSize += storageSize / 2;
        }

        // Copies storageSize bytes straight from the bitmap's native pointer into the texture, so
        // the buffer layout must match the format chosen above.
        result.LoadRawTextureData(bitmap.data, storageSize);
        // The first argument regenerates the mip levels from the base level after the upload.
        result.Apply(true, false); // dont make it read-only, since we want to be able to read the texture
        
        loadedTextures[bitmap.fileName] = result;
        return result;
    }

    public static bool TextureExists(string name)
    {
        return loadedTextures.ContainsKey(name);
    }

    public static void SetMaterialTexture(Material mat, string paramName, ColibriTexture tex, bool forceRecreate = false, bool isOpacityMask = false)
    {

        // Matrix4x4's constructor takes columns, so each source row becomes a Unity column and the
        // 3×3 block arrives transposed; the fourth row and column stay zero.
        Matrix4x4 colibriUVMatrix = new Matrix4x4(
            new Vector4(tex.uvMatrix.m00, tex.uvMatrix.m01, tex.uvMatrix.m02, 0),
            new Vector4(tex.uvMatrix.m10, tex.uvMatrix.m11, tex.uvMatrix.m12, 0),
            new Vector4(tex.uvMatrix.m20, tex.uvMatrix.m21, tex.uvMatrix.m22, 0),
            new Vector4(0, 0, 0, 0)
        );

        switch (tex.type)
        {
            case ColibriTexture.Type.Bitmap:
            {
                var unityTexture = TextureLoader.Load(tex.bitmap, forceRecreate, isOpacityMask);
                mat.SetTexture(paramName + "_tex", unityTexture);
                // Bitmap inputs pin the colour to opaque white.
                mat.SetVector(paramName + "_color", new Color(1, 1, 1, 1));
                break;
            }
            case ColibriTexture.Type.Color:
            {
                mat.SetVector(paramName + "_color", new Color(tex.color.x, tex.color.y, tex.color.z, tex.color.w));
                // Clearing the slot stops a texture bound by an earlier call from staying on the
                // material.
                mat.SetTexture(paramName + "_tex", null);
                break;
            }
            case ColibriTexture.Type.TriPlanar:
            {
                // TriPlanar loads its bitmap only when it has a file name, and always without the
                // opacity-mask mip reduction. With no file name, the material's existing texture
                // property is left as it was.
                if (tex.bitmap.fileName != null)
                {
                    var unityTexture = TextureLoader.Load(tex.bitmap, forceRecreate);
                    mat.SetTexture(paramName + "_tex", unityTexture);
                }
                mat.SetVector(paramName + "_color", new Color(tex.color.x, tex.color.y, tex.color.z, tex.color.w));

                int triplanarFlags = 0;

                // Setting both bits leaves the flags at 3.
                triplanarFlags |= 2;

                triplanarFlags |= 1;
                
                // Looks up the object named RootNode on every call and fails with a null reference
                // if it or its SceneLoader is absent.
                var localSceneLoader = GameObject.Find("RootNode").GetComponent<SceneLoader>();
                var vrayMetersScale = localSceneLoader.vrayMetersScale;

                // Only the diagonal entries are divided: a scale of 2 turns 1, 1, 1 into 0.5, 0.5,
                // 0.5. This runs before the matrix is written below, so materials receive the
                // scaled version.
                colibriUVMatrix.m00 /= vrayMetersScale;
                colibriUVMatrix.m11 /= vrayMetersScale;
                colibriUVMatrix.m22 /= vrayMetersScale;

                mat.SetFloat(paramName + "_triplanarFlags", (float) triplanarFlags);
                break;
            }
            default:
            {
                mat.SetTexture(paramName + "_tex", null);
                mat.SetVector(paramName + "_color", new Color(tex.color.x, tex.color.y, tex.color.z, tex.color.w));
                break;
            }
        }
        
        // Runs for every texture type, so these properties are always rewritten whichever branch
        // was taken.
        mat.SetMatrix(paramName + "_proceduralParams", Convert.MatrixTransposed(tex.proceduralParams));
        mat.SetMatrix(paramName + "_uv", colibriUVMatrix);
        mat.SetVector(paramName + "_colorBlend", Convert.Vector(tex.colorBlend));
        mat.SetFloat(paramName + "_post_gamma", tex.postCcGamma);
        mat.SetInt(paramName + "_channel", (int)tex.channel);

        // x carries uvGenIsRandomizer as a float; y, z and w carry the three
        // randomizerModeSeedBlend components.
        var randomizerMainParams = new Vector4((float)tex.uvGenIsRandomizer, tex.randomizerModeSeedBlend.x, tex.randomizerModeSeedBlend.y, tex.randomizerModeSeedBlend.z);
        var randomizerVarianceParams = Convert.Matrix(tex.randomizerVarianceParams).transpose;
             
        mat.SetVector(paramName + "_randomizer_main_params", randomizerMainParams);
        mat.SetMatrix(paramName + "_randomizer_variance_params", randomizerVarianceParams);

    }
    public static void ClearCache()
    {
        foreach (var texture in loadedTextures.Values)
        {
            // Unity defers Destroy to the end of the frame, so the prefix marks these textures
            // until then; materials still pointing at them lose their texture afterwards.
            texture.name = "CB_DELETE_" + texture.name;
            UnityEngine.Object.Destroy(texture);
        }
        loadedTextures.Clear();
    }
}
