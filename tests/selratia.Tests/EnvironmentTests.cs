/*
 * Checks the viewer's sun, skies, clouds, fog, physical-camera effects and idle behaviour, either
 * by loading scene text through SceneTests.Load or by sending a SceneSettings through
 * Handle(Action.Create, ...). User input is simulated by setting Input System control state and
 * stepping UnityEngine.Player.Frame, so each change is seen only on the next frame. The static
 * helpers look objects up by name on every access, so they always read what the latest load
 * created. The "Viewer" collection makes xUnit run these tests one after another, because they
 * share one viewer and its global input devices.
 */
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using selratia;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using Xunit;
using Action = colibri.Action;

// The environment: sun, skies, clouds, the physical camera's effects and the shadow quality while the user interacts.
[Collection("Viewer")]
public class EnvironmentTests
{
    /// <summary>
    /// GameObject.Find returns null when nothing is named "Sun", so this and Environment throw
    /// before any assertion runs if the scene has no sun object.
    /// </summary>
    static HDAdditionalLightData Sun => GameObject.Find("Sun").GetComponent<HDAdditionalLightData>();
    static EnvironmentController Environment => GameObject.Find("Sun").GetComponent<EnvironmentController>();
    /// <summary>
    /// The bool from TryGet is ignored, so a profile without a T gives null and the caller's member
    /// access throws.
    /// </summary>
    static T Get<T>(string volume) where T : VolumeComponent { GameObject.Find(volume).GetComponent<Volume>().profile.TryGet(out T c); return c; }
    /// <summary>
    /// A minimal settings object: gamma 1, unit exposure, 320 x 200 output; each test adds only the
    /// environment or effect it checks.
    /// </summary>
    static SceneSettings Settings() => new SceneSettings { gamma = 1, colorMappingExposure = new Vec3(1, 1, 1), outputSize = new IVec2 { x = 320, y = 200 } };

    [Fact]
    public void TheScenesSunSetsTheSunLightAndF5ResetsItAfterXDrags()
    {
        // A sun at the identity transform with intensity_multiplier 2; the test expects this to
        // show as an intensity of exactly 240000.
        SceneTests.Load("-dots", "SunLight sun { transform=Transform(Matrix(Vector(1, 0, 0), Vector(0, 1, 0), Vector(0, 0, 1)), Vector(0, 0, 0)); intensity_multiplier=2; size_multiplier=1; }\n");
        Assert.Equal(240000, Sun.intensity);
        // Shadow quality starts at 0; the checks after the drags expect 4 cascades and very high
        // resolution once all input is released.
        Environment.ShadowsQuality.Value = 0;
        var forward = Sun.transform.forward;
        // The pointer is placed at (300, 200), inside the 3D view, before any button goes down.
        Mouse.current.position.value = new Vector2(300, 200);
        var x = Keyboard.current.xKey;
        // X and the left button are held together, and the frame below applies a (40, 10) mouse
        // delta; the later angle check needs the direction to change by more than 1 degree.
        x.isPressed = Mouse.current.leftButton.isPressed = true;
        Mouse.current.delta.value = new Vector2(40, 10);
        UnityEngine.Player.Frame();
        // While the buttons are still held, shadows drop to 1 cascade at low resolution.
        Assert.Equal((1, ShadowResolution.Low), (Get<HDShadowSettings>("PostProcessing").cascadeShadowSplitCount.value, QualitySettings.shadowResolution)); // fast shadows while the sun moves
        Mouse.current.leftButton.isPressed = false;
        // Two more one-frame drags follow with X still held, one on the right button and one on
        // the middle button, each with a vertical delta of 40; only after them are intensity and
        // exposure compensation checked.
        Mouse.current.rightButton.isPressed = true;
        Mouse.current.delta.value = new Vector2(0, 40);
        UnityEngine.Player.Frame();
        Mouse.current.rightButton.isPressed = false;
        Mouse.current.middleButton.isPressed = true;
        Mouse.current.delta.value = new Vector2(0, 40);
        UnityEngine.Player.Frame();
        x.isPressed = Mouse.current.middleButton.isPressed = false;
        // This frame has no button held, which is what brings the shadows back to 4 cascades at
        // very high resolution.
        UnityEngine.Player.Frame();
        Assert.Equal((4, ShadowResolution.VeryHigh), (Get<HDShadowSettings>("PostProcessing").cascadeShadowSplitCount.value, QualitySettings.shadowResolution));
        Assert.True(Vector3.Angle(forward, Sun.transform.forward) > 1);
        Assert.True(Sun.intensity > 240000);
        Assert.True(Environment.AutoExposureCompensation.Value > 0);

        // A single frame with F5 held must restore intensity, compensation and direction; the
        // direction has to match within 1e-3 degrees.
        Keyboard.current.f5Key.isPressed = true;
        UnityEngine.Player.Frame();
        Keyboard.current.f5Key.isPressed = false;
        Assert.Equal(240000, Sun.intensity);
        Assert.Equal(0, Environment.AutoExposureCompensation.Value);
        Assert.True(Vector3.Angle(forward, Sun.transform.forward) < 1e-3);
    }

    [Fact]
    public void AnHdrDomeWithoutASunGivesTheSunFromItsBrightestSpot()
    {
        var loader = SceneTests.Load("-dots");
        // A 16 x 8 RGBA float image with every channel at 0.1, except RGB 1000 on rows 5 to 6 and
        // columns 4 to 5 (alpha stays 0.1); for example, pixel 5 * 16 + 4 = 84 starts at float
        // 336.
        const int w = 16, h = 8;
        var pixels = Enumerable.Repeat(0.1f, w * h * 4).ToArray();
        foreach (int i in new[] { 5 * w + 4, 5 * w + 5, 6 * w + 4, 6 * w + 5 })
            for (int k = 0; k < 3; k++) pixels[i * 4 + k] = 1000; // a bright spot of 2x2 pixels
        // Four bytes per float: 16 * 8 * 4 = 512 floats need 2048 bytes of unmanaged memory.
        var data = Marshal.AllocHGlobal(pixels.Length * 4);
        Marshal.Copy(pixels, 0, data, pixels.Length);
        var settings = Settings();
        settings.environment.indirect = new ColibriTexture { type = ColibriTexture.Type.Bitmap, uvMatrix = Mat4.Identity, gain = new Vec3(1, 1, 1), preCcGamma = 1,
            bitmap = new ColibriBitmap { fileName = "sky.hdr", width = w, height = h, data = data, type = ColibriBitmap.ColorType.RGBAF } };
        SceneTests.Send(loader, hd => hd.Handle(Action.Create, settings));
        // The memory is freed as soon as Send returns, so the pixels have to be read during Handle
        // itself.
        Marshal.FreeHGlobal(data);
        Assert.True(Sun.intensity > 0);
        // The derived sun must light the default layer and layer 2 together.
        Assert.Equal(LightLayerEnum.LightLayerDefault | LightLayerEnum.LightLayer2, Sun.lightlayersMask);
        Assert.Equal(59001, Get<VisualEnvironment>("Environment").skyType.value);
    }

    [Fact]
    public void TheLightDomeBackgroundIsDrawnByTheNativeSkyRenderer()
    {
        // A blank 4 x 2 PNG is written to a temp folder and used as bg_tex, so a dome width of 4
        // proves the texture came from that file.
        var dir = Viewer.TempDir();
        using (var image = new System.Drawing.Bitmap(4, 2)) image.Save(Path.Combine(dir, "dome.png"));
        SceneTests.Load("-nodots", $"TexBitmap dome {{ file=\"{Path.Combine(dir, "dome.png")}\"; }}\nSettingsEnvironment env {{ bg_tex=dome; bg_tex_mult=1; }}\n");
        var dome = Get<LightDome>("Background");
        Assert.Equal(4, dome.hdriMap.value.width);
        // Graphics.drawn records the draw calls; the sky's draw is the only one with three
        // arguments whose second is a MaterialPropertyBlock, and it must carry the dome's own
        // texture as _hdrMap.
        var draw = Graphics.drawn.Single(d => d.Length == 3 && d[1] is MaterialPropertyBlock);
        Assert.Same(dome.hdriMap.value, ((MaterialPropertyBlock)draw[1]).GetTexture("_hdrMap"));
    }

    [Fact]
    public void ThePhysicalSkyTurnsTheCloudsOn()
    {
        var loader = SceneTests.Load("-dots");
        var settings = Settings();
        // The same TexSky texture serves as both background and indirect light, with clouds
        // switched on.
        settings.environment.background = settings.environment.indirect = new ColibriTexture { type = ColibriTexture.Type.TexSky, gain = new Vec3(1, 1, 1) };
        settings.clouds = new SceneSettings.Clouds { on = 1, density = 0.5f, height = 2000, thickness = 500 };
        SceneTests.Send(loader, hd => hd.Handle(Action.Create, settings));
        Assert.Equal(4, Get<VisualEnvironment>("Background").skyType.value);
        // Clouds must be enabled in both the Background and the Environment volumes, not just one
        // of them.
        Assert.True(Get<VisionCloudSettings>("Background").enable.value && Get<VisionCloudSettings>("Environment").enable.value);
    }

    [Fact]
    public void ARedAerialFogKeepsItsBlueTintInRange()
    {
        var loader = SceneTests.Load("-dots");
        var settings = Settings();
        // The filter colour is strongly red, with blue at 0.05; the blue channel of the derived
        // fog tint must still fall within 0 to 1.
        settings.volumetricEnvironment = new SceneSettings.VolumetricEnvironment { enabled = 1, type = 0, filterColor = new Vec3(1, 0.5f, 0.05f), lightMultiplier = 2, visibilityRange = 10000 };
        SceneTests.Send(loader, hd => hd.Handle(Action.Create, settings));
        Assert.InRange(Get<Fog>("PostProcessing").tint.value.b, 0, 1);
    }

    [Fact]
    public void ThePhysicalCameraSetsExposureWhiteBalanceVignetteAndDepthOfField()
    {
        // The camera values are read back directly: f_number 4 becomes aperture 4 and
        // focus_distance 3 becomes the depth-of-field focus distance 3.
        SceneTests.Load("-dots", "CameraPhysical cam { exposure=1; use_dof=1; ISO=200; f_number=4; shutter_speed=125; vignetting=1; focus_distance=3; white_balance=Color(1, 0.8, 0.6); }\n");
        Assert.True(Get<VRayWhiteBalance>("PostProcessing").active);
        Assert.NotEqual(Color.white, Get<VRayWhiteBalance>("PostProcessing").color.value);
        Assert.True(Get<Vignette>("PostProcessing").active);
        Assert.True(Get<DepthOfField>("PostProcessing").active);
        Assert.Equal(3, Get<DepthOfField>("PostProcessing").focusDistance.value);
        Assert.Equal(4, GameObject.Find("Camera").GetComponent<HDAdditionalCameraData>().physicalParameters.aperture);
    }

    [Fact]
    public void TheViewerShowsAStillFrameWhenIdleAndTheCameraAgainOnInput()
    {
        SceneTests.Load("-dots");
        var camera = GameObject.Find("Camera").GetComponent<UnityEngine.Camera>();
        // After loading with no input, the viewer must switch the camera off within the given
        // bound while it shows a still frame.
        Assert.True(Viewer.RunUntil(() => !camera.enabled, 1000));
        // A single frame with W held is enough to switch the camera back on.
        Keyboard.current.wKey.isPressed = true;
        UnityEngine.Player.Frame();
        Keyboard.current.wKey.isPressed = false;
        Assert.True(camera.enabled);
    }
}
