/*
 * Saves the view of the object named "Camera" to image files through coroutines. Each one waits a
 * number of end-of-frame points, captures through CameraController, hands a Texture2D and a path
 * to the caller's write callback, then runs an optional continuation. Screen captures render at a
 * multiple of the output size, capped so no side passes 8192 pixels, and are scaled back down
 * bilinearly. Panorama and cube map exports let a PanoramaSampler capture the scene first, then
 * fill pixels by sampling it per direction and apply a gamma unless the target is ".exr". Errors
 * while building those images are logged rather than thrown, and the continuation still runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Threading.Tasks;
using Unity.Mathematics;
using UnityEngine;

using SR = System.Runtime;
using selratia;
using selratia.export;
using static selratia.ExtensionMethods;
using Unity.Collections;
using SCG = System.Collections.Generic;
using Camera = UnityEngine.Camera;

public class ImageExporter : MonoBehaviour
{

    /// <summary>
    /// Receives the finished texture and its destination path; SaveTextureToFile matches this
    /// signature and can be passed directly.
    /// </summary>
    public delegate void TextureWriteCB(Texture2D texture, string filePath);

    /// <summary>
    /// Used whenever a capture is given a null outputPath, so repeated default exports overwrite
    /// the same "screenshot.png".
    /// </summary>
    static string GetDefaultPath()
    {
        var path = Application.persistentDataPath;
        var filename = "screenshot";
        var extension = "png";
        return string.Format("{0}/{1}.{2}", path, filename, extension);
    }

    /// <summary>
    /// The extension match is exact and case-sensitive, so ".PNG" falls to the default branch. That
    /// branch appends ".png": "shot" becomes "shot.png" and "shot.bmp" becomes "shot.bmp.png". JPEG
    /// is always encoded at quality 100.
    /// </summary>
    public static void SaveTextureToFile(Texture2D texture, string filePath)
    {
        byte[] bytes = null;
        switch (Path.GetExtension(filePath))
        {
            case ".png": bytes = texture.EncodeToPNG(); break;
            case ".tga": bytes = texture.EncodeToTGA(); break;
            case ".jpg":
            case ".jpeg": bytes = texture.EncodeToJPG(100); break;
            case ".exr": bytes = texture.EncodeToEXR(); break;
            default:
                filePath += ".png";
                bytes = texture.EncodeToPNG();
                break;
        }

        File.WriteAllBytes(filePath, bytes);
    }
    /// <summary>
    /// Has no yield, so the camera lookup, crop sizing and supersample clamping run at call time
    /// rather than when the coroutine starts. The crop is the smaller of the screen and camera
    /// pixel sizes.
    /// </summary>
    public static IEnumerator CaptureScreen(
        TextureWriteCB writeTex,
         int superSize,
        string outputPath = null,
        Action next = null,
        int waitNumFramesBeforeCapture = 0)
    {
        var gameObj = GameObject.Find("Camera");
        var cameraController = gameObj.GetComponent<CameraController>();
        var cam = gameObj.GetComponent<Camera>();
        int cropWidth = Mathf.Min(Screen.width, cam.pixelWidth);
        int cropHeight = Mathf.Min(Screen.height, cam.pixelHeight);

        // Example: a 1920x1080 crop with superSize 5 gives 9600 > 8192, so the value drops to 4
        // (7680 fits).
        superSize = getValidSuperSampling(superSize, cropWidth, cropHeight);

        return CaptureScreen(writeTex, superSize, cropWidth, cropHeight, outputPath, next, waitNumFramesBeforeCapture);

    }

    public static IEnumerator CaptureScreen(
        TextureWriteCB writeTex,
        int superSize,
        int cropWidth, int cropHeight,
        string outputPath = null,
        Action next = null,
        int waitNumFramesBeforeCapture = 0)
    {
        // Always waits at least one end of frame, even for 0.
        yield return WaitForNumFrames(waitNumFramesBeforeCapture);

        var camera = GameObject.Find("Camera").GetComponent<CameraController>();
        var colorBuffer = camera.Capture(cropWidth * superSize, cropHeight * superSize, 0);
        var hasOpacity = Path.GetExtension(outputPath) == ".exr"; // if we export to exr we have an opacity channel
        // Output size is the capture divided by superSize, e.g. a 3840x2160 buffer at superSize 2
        // shrinks to 1920x1080.
        var resultWidth = colorBuffer.width / superSize;
        var resultHeigth = colorBuffer.height / superSize;
        // hasOpacity is true only for ".exr"; a null outputPath (the default ".png") gives false.
        var superScaledColorBuffer = TextureScale.Bilinear(colorBuffer, resultWidth, resultHeigth, hasOpacity);
        writeTex(
            superScaledColorBuffer,
            outputPath != null ? outputPath : GetDefaultPath()
        );
        // Runs only after writeTex has returned.
        next?.Invoke();
    }

    /// <summary>
    /// Passes 0 as the super size and skips the scaling step, wrapping the raw capture in a
    /// CameraFrame.
    /// </summary>
    public static IEnumerator CaptureFrame(
        CameraFrameCB writeTex,
        int width, int height,
        Action next = null,
        int waitNumFramesBeforeCapture = 0)
    {
        yield return WaitForNumFrames(waitNumFramesBeforeCapture);

        var camera = GameObject.Find("Camera").GetComponent<CameraController>();
        var colorBuffer = camera.Capture(width, height, 0);
        writeTex(new CameraFrame() { Texture = colorBuffer });
        next?.Invoke();
    }

    public static IEnumerator CaptureScreenWithTargetSize(
        TextureWriteCB writeTex,
         int superSize,
        int targetWidth, int targetHeight,
        string outputPath = null,
        Action next = null,
        int waitNumFramesBeforeCapture = 0)
    {

        // The wait count passed in is replaced, so this variant always waits 40 frames.
        waitNumFramesBeforeCapture = 40;
        yield return WaitForNumFrames(waitNumFramesBeforeCapture);

        // Clamped against the target size, since the capture itself is made at target times
        // superSize. Example: 4000x3000 at superSize 3 needs 12000, so it drops to 2 and a capture
        // of 8000x6000 is scaled back to 4000x3000.
        superSize = getValidSuperSampling(superSize, targetWidth, targetHeight);

        var camera = GameObject.Find("Camera").GetComponent<CameraController>();
        var colorBuffer = camera.Capture(targetWidth * superSize, targetHeight * superSize, 0);
        var hasOpacity = Path.GetExtension(outputPath) == ".exr"; // if we export to exr we have an opacity channel
        var resultWidth = colorBuffer.width / superSize;
        var resultHeigth = colorBuffer.height / superSize;
        var superScaledColorBuffer = TextureScale.Bilinear(colorBuffer, resultWidth, resultHeigth, hasOpacity);
        writeTex(
            superScaledColorBuffer,
            outputPath != null ? outputPath : GetDefaultPath()
        );
        next?.Invoke();
    }

    /// <summary>
    /// Builds an equirectangular image twice as wide as it is tall, one pixel per latitude and
    /// longitude step.
    /// </summary>
    public static IEnumerator CaptureSphericalScreen(
        TextureWriteCB writeTex,
        int cubemapSideSize,
        string outputPath = null,
        Action next = null,
        int waitNumFramesBeforeCapture = 0)
    {

        CameraController cameraController = GameObject.Find("Camera").GetComponent<CameraController>();
        var sampler = new PanoramaSampler(cameraController, cubemapSideSize, filter: true);
        yield return sampler.Capture(waitNumFramesBeforeCapture);

        // Imagine as latitude ranging from (0 to 180) and longitude ranging from (0 to 360).
        var width = cubemapSideSize * 2;
        var height = cubemapSideSize;

        try
        {
            var texture = new Texture2D(width, height, TextureFormat.RGBAFloat, mipChain: false);
            // Writes go straight into the texture's own pixel memory, row-major, with row v
            // starting at v * width.
            var pixels = texture.GetPixelData<Color>(mipLevel: 0);

            // for each pixel we calculate its corresponding 3D ray and sample the color in the cam controller.
            Parallel.For(0, cubemapSideSize, (int v) =>
            {
                // latitude in rad
                float lat = (((float)v / (float)height) * 2 - 1) * (Mathf.PI / 2);
                for (int u = 0; u < width; u++)
                {
                    // longitude in rad
                    float lon = (((float)u / (float)width) * 2 - 1) * Mathf.PI;
                    // The loop runs v over cubemapSideSize, which equals height, and each task
                    // writes only its own row, so parallel writes never overlap. Example: with
                    // side 1024 the image is 2048x1024; row 512 gives lat 0 and column 1024 gives
                    // lon 0, while row 0 gives -π/2 and column 0 gives -π.
                    pixels[v * width + u] = sampler.Sample(lat, lon);
                }
            });

            // exr is assumed to be already linear
            var gamma = Path.GetExtension(outputPath) != ".exr" ? .455f : 1;
            texture.ApplyGamma(gamma);

            // Write texture
            writeTex(
                texture,
                outputPath != null ? outputPath : GetDefaultPath()
            );

        }
        catch (Exception e)
        {
            // The continuation below still runs after a failure, so callers are not left waiting.
            Debug.LogError("Error exporting panorama" + e.Message + e.StackTrace);
        }
        next?.Invoke();
    }

    /// <summary>
    /// Packs all six faces into a single strip six faces wide, in the order front, back, left,
    /// right, top, bottom.
    /// </summary>
    public static IEnumerator CaptureCubemap6x1Screen(
        TextureWriteCB writeTex,
        int cubemapSideSize,
        string outputPath = null,
        Action next = null,
        int waitNumFramesBeforeCapture = 0)
    {
        CameraController cameraController = GameObject.Find("Camera").GetComponent<CameraController>();
        var sampler = new PanoramaSampler(cameraController, cubemapSideSize, filter: true);
        yield return sampler.Capture(waitNumFramesBeforeCapture);

        try
        {
            var texture = new Texture2D(6 * cubemapSideSize, cubemapSideSize, TextureFormat.RGBAFloat, mipChain: false);
            // One pixel buffer is reused for every face.
            var pixels = new Color[cubemapSideSize * cubemapSideSize];

            // Horizonally:
            // Front
            sampler.SampleCubeFace(
                cubemapSideSize,
                new Matrix4x4(Vector3.forward, Vector3.up, Vector3.right, Vector3.zero),
                pixels);
            // Each face must be copied into the texture before the next SampleCubeFace call
            // overwrites the shared buffer. Each Matrix4x4 is built from four column vectors
            // (Vector3 widened with w = 0), giving the face's axes as SampleCubeFace reads them.
            texture.SetPixels(0, 0, cubemapSideSize, cubemapSideSize, pixels);
            // Back
            sampler.SampleCubeFace(
                cubemapSideSize,
                new Matrix4x4(Vector3.back, Vector3.up, Vector3.left, Vector3.zero),
                pixels);
            texture.SetPixels(cubemapSideSize, 0, cubemapSideSize, cubemapSideSize, pixels);
            // Left
            sampler.SampleCubeFace(
                cubemapSideSize,
                new Matrix4x4(Vector3.right, Vector3.forward, Vector3.up, Vector3.zero),
                pixels);
            texture.SetPixels(cubemapSideSize * 2, 0, cubemapSideSize, cubemapSideSize, pixels);
            // Right
            sampler.SampleCubeFace(
                cubemapSideSize,
                new Matrix4x4(Vector3.right, Vector3.back, Vector3.down, Vector3.zero),
                pixels);
            texture.SetPixels(cubemapSideSize * 3, 0, cubemapSideSize, cubemapSideSize, pixels);
            // Top
            sampler.SampleCubeFace(
                cubemapSideSize,
                new Matrix4x4(Vector3.right, Vector3.up, Vector3.back, Vector3.zero),
                pixels);
            texture.SetPixels(cubemapSideSize * 4, 0, cubemapSideSize, cubemapSideSize, pixels);
            // Bottom
            sampler.SampleCubeFace(
                cubemapSideSize,
                new Matrix4x4(Vector3.left, Vector3.up, Vector3.forward, Vector3.zero),
                pixels);
            texture.SetPixels(cubemapSideSize * 5, 0, cubemapSideSize, cubemapSideSize, pixels);

            // exr is assumed to be already linear
            var gamma = Path.GetExtension(outputPath) != ".exr" ? .455f : 1;
            texture.ApplyGamma(gamma);

            // Write texture
            writeTex(
                texture,
                outputPath != null ? outputPath : GetDefaultPath()
            );

        }
        catch (Exception e)
        {
            Debug.LogError("Error exporting panorama" + e.Message + e.StackTrace);
        }
        next?.Invoke();
    }

    /// <summary>
    /// The do-while waits once even when numFrames is 0 or negative; for 3 it waits exactly three
    /// times.
    /// </summary>
    public static IEnumerator WaitForNumFrames(int numFrames)
    {
        int i = 0;
        do
        {
            yield return new WaitForEndOfFrame();
            ++i;
        } while (i < numFrames);
    }

    /// <summary>
    /// Lowers the factor one step at a time until both scaled sides fit within 8192.
    /// </summary>
    static int getValidSuperSampling(int currentSuperSampling, int width, int height)
    {
        int maxTextureSize = 8192;
        while (currentSuperSampling * width > maxTextureSize || currentSuperSampling * height > maxTextureSize)
        {
            currentSuperSampling--;
        }
        return currentSuperSampling;
    }
    /// <summary>
    /// Samples one face, copies it into the shared texture, applies the gamma and writes it under a
    /// suffixed name, e.g. "dir/pano.exr" with "_r" becomes "dir/pano_r.exr". The structs are
    /// passed by ref, so the texture and buffer are reused instead of copied.
    /// </summary>
    static void CaptureCubeFace(Matrix4x4 cameraTransform, string suffix, ref CubemapExport export, ref CubeFace face)
    {
        // sample the 3d scene for each pixel using the face camera transform.
        export.sampler.SampleCubeFace(export.cubemapSideSize, cameraTransform, face.pixels);
        face.texture.SetPixels(0, 0, export.cubemapSideSize, export.cubemapSideSize, face.pixels);
        face.texture.ApplyGamma(export.gamma);
        export.writeTex(face.texture, export.pathWithoutExtension + suffix + export.pathExtension);
    }
    /// <summary>
    /// Holds the settings that all six faces of a separate-file cube map share.
    /// </summary>
    struct CubemapExport
    {
        public PanoramaSampler sampler;
        public int cubemapSideSize;
        public float gamma;
        public TextureWriteCB writeTex;
        public string pathWithoutExtension;
        public string pathExtension;
    }
    /// <summary>
    /// Holds the single texture and pixel buffer that every face reuses in turn.
    /// </summary>
    struct CubeFace
    {
        public Texture2D texture;
        public Color[] pixels;
    }

    /// <summary>
    /// Writes the cube map as six files named with the suffixes _r, _l, _u, _d, _f and _b.
    /// </summary>
    public static IEnumerator CaptureCubemap6x6Screen(
        TextureWriteCB writeTex,
        int cubemapSideSize,
        string outputPath = null,
        Action next = null,
        int waitNumFramesBeforeCapture = 0)
    {
        CameraController cameraController = GameObject.Find("Camera").GetComponent<CameraController>();
        CubemapExport export;

        export.cubemapSideSize = cubemapSideSize;
        export.writeTex = writeTex;
        export.sampler = new PanoramaSampler(cameraController, export.cubemapSideSize, filter: true);
        yield return export.sampler.Capture(waitNumFramesBeforeCapture);

        // Gamma is chosen before the null path is defaulted; a null path gives 0.455, which
        // matches the default ".png".
        export.gamma = Path.GetExtension(outputPath) != ".exr" ? .455f : 1;
        if (outputPath == null)
        {
            outputPath = GetDefaultPath();
        }

        // The extension keeps its leading dot and is appended after each face suffix.
        export.pathWithoutExtension = Path.Combine(Path.GetDirectoryName(outputPath) ?? "", Path.GetFileNameWithoutExtension(outputPath));
        export.pathExtension = Path.GetExtension(outputPath);
        try
        {
            CubeFace face;
            face.texture = new Texture2D(export.cubemapSideSize, export.cubemapSideSize, TextureFormat.RGBAFloat, mipChain: false);
            face.pixels = new Color[export.cubemapSideSize * export.cubemapSideSize];

            // Vertically:
            // Right
            CaptureCubeFace(
                new Matrix4x4(Vector3.back, Vector3.up, Vector3.right, Vector3.zero),
                "_r", ref export, ref face
            );
            // Left
            CaptureCubeFace(
                new Matrix4x4(Vector3.forward, Vector3.up, Vector3.left, Vector3.zero),
                "_l", ref export, ref face
            );
            // Up
            CaptureCubeFace(
                new Matrix4x4(Vector3.right, Vector3.back, Vector3.up, Vector3.zero),
                "_u", ref export, ref face
            );
            // Down
            CaptureCubeFace(
                new Matrix4x4(Vector3.right, Vector3.forward, Vector3.down, Vector3.zero),
                "_d", ref export, ref face
            );
            // Forward
            CaptureCubeFace(
                new Matrix4x4(Vector3.right, Vector3.up, Vector3.forward, Vector3.zero),
                "_f", ref export, ref face
            );
            // Backward
            CaptureCubeFace(
                new Matrix4x4(Vector3.left, Vector3.up, Vector3.back, Vector3.zero),
                "_b", ref export, ref face
            );

        }
        catch (Exception e)
        {
            Debug.LogError("Error exporting panorama" + e.Message + e.StackTrace);
        }

        // Invoked whether or not a face failed.
        next?.Invoke();
    }
}
