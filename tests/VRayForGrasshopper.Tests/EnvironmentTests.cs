/*
 * Checks that the Environment component's texture slots and volumes reach the exported scene as
 * plugins referenced from SettingsEnvironment. Each test starts from RenderSteps.Start and feeds
 * the Environment into the render component through the Definition's Into helper. It then finds
 * plugins by type with One and follows references by name with Named.
 */
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using VRayForGrasshopper;
using Xunit;

// The Environment component and the volumes in its Volumetric input (4), into the Render component's Environment input (8).
public class EnvironmentTests
{
    /// <summary>
    /// Each test gets a fresh Definition and Render component plus one Environment component placed
    /// in the same document.
    /// </summary>
    static (Definition d, IGH_Component render, IGH_Component env) Start() { var (d, render) = RenderSteps.Start(); return (d, render, d.Add<VRayEnvironmentComponent>()); }

    [Fact]
    public void SlotsFromColourTextureAndFile()
    {
        var (d, render, env) = Start(); var ramp = d.Add<VRayTexRampComponent>();
        string image = d.Image("bg.png");
        d.Set(env, 0, image); d.Set(env, 1, Color.Red); d.Wire(ramp, 0, env, 2);
        var scene = d.Into(render, env, 8); var settings = scene.One("SettingsEnvironment");
        // The background is followed by reference twice: bg_tex names a texture plugin, whose
        // bitmap names the plugin holding the file path.
        Assert.Equal(image, scene.Named(scene.Named(settings["bg_tex"])["bitmap"]).Value("file").Atom);
        // Colours are written with 0–1 channels, so Color.Red (255, 0, 0) is expected as Color(1,
        // 0, 0).
        Assert.Equal("Color(1, 0, 0)", settings["gi_tex"]);
        // The ramp wired into input 2 ends up as reflect_tex, a reference to a TexRamp plugin.
        Assert.Equal("TexRamp", scene.Named(settings["reflect_tex"]).Type);
    }

    [Fact]
    public void ToonVolume()
    {
        var (d, render, env) = Start(); var toon = d.Add<VRayEnvVolToonComponent>();
        // Input 0 takes the line colour and input 3 the width; 2.5 must come back as line_width
        // 2.5.
        d.Set(toon, 0, Color.Blue); d.Set(toon, 3, 2.5); d.Wire(toon, 0, env, 4);
        var scene = d.Into(render, env, 8); var volume = scene.One("VolumeVRayToon");
        // environment_volume can list several volumes, so the test checks that it contains this
        // one rather than equals it.
        Assert.Contains(volume.Name, scene.One("SettingsEnvironment")["environment_volume"]);
        Assert.Equal("Color(0, 0, 1)", volume["line_color"]); Assert.Equal("2.5", volume["line_width"]);
    }

    [Fact]
    public void FogWithItsLights()
    {
        var (d, render, env) = Start(); var fog = d.Add<VRayEnvVolFogComponent>(); var omni = d.Add<VRayLightOmniComponent>();
        // The fog's input 2 takes 7.0, written back without a decimal part as 7; the omni light
        // wired into input 6 must appear in the fog's lights list.
        d.Set(fog, 2, 7.0); d.Set(fog, 5, 1); d.Wire(omni, 0, fog, 6); d.Wire(fog, 0, env, 4);
        var scene = d.Into(render, env, 8); var volume = scene.One("EnvironmentFog");
        Assert.Contains(volume.Name, scene.One("SettingsEnvironment")["environment_volume"]);
        Assert.Equal("7", volume["distance"]); Assert.Contains(scene.One("LightOmni").Name, volume["lights"]);
    }

    [Fact]
    public void AerialPerspectiveWithTheSun()
    {
        var (d, render, env) = Start(); var aerial = d.Add<VRayEnvVolAeralPerspectiveComponent>(); var sun = d.Add<VRayLightSunComponent>();
        d.Wire(sun, 0, aerial, 0); d.Set(aerial, 1, 900.0); d.Wire(aerial, 0, env, 4);
        var scene = d.Into(render, env, 8); var volume = scene.One("VolumeAerialPerspective");
        Assert.Contains(volume.Name, scene.One("SettingsEnvironment")["environment_volume"]);
        // sun holds a single reference, so it must equal the SunLight plugin's name exactly.
        Assert.Equal("900", volume["distance"]); Assert.Equal(scene.One("SunLight").Name, volume["sun"]);
    }
}
