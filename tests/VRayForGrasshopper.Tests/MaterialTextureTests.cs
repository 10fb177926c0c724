/*
 * Checks how material, texture and UVW-generator components reach the exported scene. Shade
 * attaches a material output to a static unit box and exports it through the Render's Geometry
 * input. Diffuse puts a texture into a simple material's diffuse slot and returns the BRDF, the
 * plugin the BRDF names as diffuse, and the whole scene. Uvw goes one step further by feeding a
 * generator into a bitmap texture. Most assertions read one parameter, then follow plugin names
 * with Named down to the bitmap buffer that holds the file path.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using VRayForGrasshopper;
using VRScene;
using Xunit;

// Materials on a box into the Render component's Geometry input (7); textures and UVW generators in a simple material's Diffuse input (0).
public class MaterialTextureTests
{
    static List<ScenePlugin> Shade(Definition d, IGH_Component render, IGH_Param material)
    {
        var geometry = d.Add<VRayStaticGeometryComponent>();
        d.Set(geometry, 0, new Box(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1), new Interval(0, 1)));
        // AddSource takes any parameter, so a floating material parameter works here as well as a
        // component output.
        geometry.Params.Input[1].AddSource(material); return d.Into(render, geometry, 7);
    }
    // The BRDF of the box and the plugin its diffuse names.
    static (ScenePlugin brdf, ScenePlugin diffuse, List<ScenePlugin> scene) Diffuse(Definition d, IGH_Component render, IGH_Component texture)
    {
        var material = d.Add<VRayMaterialSimpleComponent>(); d.Wire(texture, 0, material, 0);
        var scene = Shade(d, render, material.Params.Output[0]); var brdf = scene.One("BRDFVRayMtl");
        return (brdf, scene.Named(brdf["diffuse"]), scene);
    }

    [Fact]
    public void SimpleMaterial()
    {
        var (d, render) = RenderSteps.Start(); var c = d.Add<VRayMaterialSimpleComponent>();
        // Color.Red's 255 channel is scaled to 1, giving Color(1, 0, 0). The values 0.4 and 2.0 go
        // to glossiness and the Fresnel index of refraction.
        d.Set(c, 0, Color.Red); d.Set(c, 2, 0.4); d.Set(c, 3, 2.0);
        var brdf = Shade(d, render, c.Params.Output[0]).One("BRDFVRayMtl");
        Assert.Equal("Color(1, 0, 0)", brdf["diffuse"]); Assert.Equal("0.4", brdf["reflect_glossiness"]); Assert.Equal("2", brdf["fresnel_ior"]);
        Assert.True(Program.Item(c, Resource.Generic_Menu_SaveVRMat).Enabled);
    }

    [Fact]
    public void SkyLosesItsSunDuringInteractiveRender()
    {
        var d = new Definition(); var (render, _) = d.Sample();
        var c = d.Add<VRayTexSkyComponent>(); var sun = d.Add<VRayLightSunComponent>();
        // The sky, fed by the sun, replaces the diffuse of the sample's single simple material.
        d.Wire(sun, 0, c, 0); d.Wire(c, 0, d.Doc.Objects.OfType<VRayMaterialSimpleComponent>().Single(), 0); d.Solve();
        Assert.True(d.Click(render, Resource.Renderer_Menu_RenderInteractive));
        var renderer = ((VRayRendererComponent)render).Renderer;
        Assert.NotNull(renderer.GetPlugins<VRay.Plugins.TexSky>().Single().Sun);
        // Removing the sun source during the interactive render must update the running TexSky to
        // have no sun, without raising an error.
        c.Params.Input[0].RemoveAllSources(); c.Params.Input[0].ExpireSolution(false); d.Solve();
        Assert.Empty(d.Errors);
        Assert.Null(renderer.GetPlugins<VRay.Plugins.TexSky>().Single().Sun);
        // Stops the interactive session so the renderer does not keep running past the test.
        Assert.True(d.Click(render, Resource.Renderer_Menu_Stop));
    }

    [Fact]
    public void PresetMetalReflectsItsColour()
    {
        var (d, render) = RenderSteps.Start(); var c = d.Add<VRayMaterialPresetComponent>();
        // Preset index 3 with Lime gives a black diffuse, reflection Color(0, 1, 0) and a Fresnel
        // index of 25.
        d.Set(c, 0, 3); d.Set(c, 1, Color.Lime);
        var brdf = Shade(d, render, c.Params.Output[0]).One("BRDFVRayMtl");
        Assert.Equal("Color(0, 0, 0)", brdf["diffuse"]); Assert.Equal("Color(0, 1, 0)", brdf["reflect"]); Assert.Equal("25", brdf["fresnel_ior"]);
    }

    [Fact]
    public void VRMatFileTypedIntoTheParameter()
    {
        var (d, render) = RenderSteps.Start(); var preset = d.Add<VRayMaterialPresetComponent>(); d.Set(preset, 0, 3); d.Solve();
        // The solved preset material is written to a .vrmat file. The floating parameter then
        // loads that file from a typed path, and the same index of 25 must come back.
        VRayGlobal.SaveAsVRMat(preset.Params.Output[0].VolatileData.AllData(true).Cast<VRayMaterialGoo>().ToArray(), d.PathOf("metal.vrmat"));
        var param = d.Put<VRayMaterialVRMatFloatingParam>();
        Program.Set(param, d.PathOf("metal.vrmat"));
        Assert.Equal("25", Shade(d, render, param).One("BRDFVRayMtl")["fresnel_ior"]);
    }

    [Fact]
    public void BitmapFromAnImageWithItsTransferFunction()
    {
        var (d, render) = RenderSteps.Start(); var c = d.Add<VRayTexBitmapComponent>();
        // Picker value 1 on input 2 is exported as transfer_function "0", so the exported value is
        // not the picker position.
        string image = d.Image("wood.png"); d.Set(c, 1, image); d.Set(c, 2, 1);
        var (_, bitmap, scene) = Diffuse(d, render, c); var buffer = scene.Named(bitmap["bitmap"]);
        Assert.Equal(image, buffer.Value("file").Atom); Assert.Equal("0", buffer["transfer_function"]);
    }

    [Fact]
    public void RampColoursAndPositions()
    {
        var (d, render) = RenderSteps.Start(); var c = d.Add<VRayTexRampComponent>();
        // Two colours and two positions make two ramp stops, and the colours go out as AColor with
        // alpha 1.
        d.Set(c, 2, Color.Red, Color.Blue); d.Set(c, 3, 0.25, 0.75);
        var ramp = Diffuse(d, render, c).diffuse;
        Assert.Equal("List(AColor(1, 0, 0, 1), AColor(0, 0, 1, 1))", ramp["colors"]); Assert.Equal("List(0.25, 0.75)", ramp["positions"]);
    }

    [Fact]
    public void SkyOfASun()
    {
        var (d, render) = RenderSteps.Start(); var c = d.Add<VRayTexSkyComponent>(); var sun = d.Add<VRayLightSunComponent>();
        d.Wire(sun, 0, c, 0);
        var (_, sky, scene) = Diffuse(d, render, c);
        // The sky names the same SunLight plugin that the sun component exported.
        Assert.Equal("TexSky", sky.Type); Assert.Equal(scene.One("SunLight").Name, sky["sun"]);
    }

    [Fact]
    public void CombineColourWithAnImage()
    {
        var (d, render) = RenderSteps.Start(); var c = d.Add<VRayTexCombineColorComponent>();
        string image = d.Image("mask.png"); d.Set(c, 0, Color.Blue); d.Set(c, 1, image); d.Set(c, 2, 0.5);
        var (_, combine, scene) = Diffuse(d, render, c);
        Assert.Equal("Color(0, 0, 1)", combine["color"]); Assert.Equal("0.5", combine["texture_multiplier"]);
        // The image given as text on input 1 becomes a chain: the combine texture names a texture,
        // which names a buffer holding the file.
        Assert.Equal(image, scene.Named(scene.Named(combine["texture"])["bitmap"]).Value("file").Atom);
    }

    // A UVW generator feeding a bitmap's UVW input (3).
    static ScenePlugin Uvw(Definition d, IGH_Component render, IGH_Component uvw)
    {
        // The generator goes into the bitmap's input 3, and the returned plugin is the one the
        // bitmap texture names as uvwgen.
        var bitmap = d.Add<VRayTexBitmapComponent>(); d.Set(bitmap, 1, d.Image("uv.png")); d.Wire(uvw, 0, bitmap, 3);
        var (_, tex, scene) = Diffuse(d, render, bitmap); return scene.Named(tex["uvwgen"]);
    }

    [Fact]
    public void UvwChannel()
    {
        var (d, render) = RenderSteps.Start(); var c = d.Add<VRayUVWGenChannelComponent>();
        // Channel 2 and offset (0.5, 0, 0) appear as uvw_channel and in the translation of
        // uvw_transform.
        d.Set(c, 0, 2); d.Set(c, 2, new Vector3d(0.5, 0, 0));
        var uvw = Uvw(d, render, c);
        Assert.Equal("2", uvw["uvw_channel"]); Assert.Contains("Vector(0.5, 0, 0)", uvw["uvw_transform"]);
    }

    [Fact]
    public void UvwEnvironmentMappingPicker()
    {
        var (d, render) = RenderSteps.Start(); var c = d.Add<VRayUVWGenEnvironmentComponent>();
        d.Set(c, 0, 1);
        // Picker value 1 becomes the quoted string "cubic".
        Assert.Equal("\"cubic\"", Uvw(d, render, c)["mapping_type"]);
    }

    [Fact]
    public void ColourTextureFileParamNumberMenuAndProxy()
    {
        var (d, render) = RenderSteps.Start(); var param = d.Put<VRayAColorTexFileNameParam>();
        var number = Program.Item(param, Resource.AColorTexFileName_Menu_Number);
        // The typed text goes into the Number menu's first item, and clicking the second item
        // stores 0.25 as the parameter's float.
        number.DropDownItems[0].Text = "0.25"; number.DropDownItems[1].PerformClick();
        var goo = param.PersistentData.AllData(true).Cast<VRayAColorTexFileNameGoo>().Single();
        Assert.Equal(0.25f, goo.Float);
        // the collection editor's proxy edits the value in place
        var proxy = goo.EmitProxy(); Assert.True(proxy.FromString("0.4")); Assert.Equal(goo.ToString(), proxy.FormatInstance());
        // Input 2 feeds reflect_glossiness, so the 0.4 set through the proxy must appear there.
        var material = d.Add<VRayMaterialSimpleComponent>(); material.Params.Input[2].AddSource(param);
        Assert.Equal("0.4", Shade(d, render, material.Params.Output[0]).One("BRDFVRayMtl")["reflect_glossiness"]);
        // a stored texture is not saved, so the reopened value is empty rather than a texture without one
        var bitmap = d.Add<VRayTexBitmapComponent>(); d.Set(bitmap, 1, d.Image("uv.png")); d.Solve();
        // Storing a bitmap texture output switches the stored value to the Texture state before it
        // is written.
        param.SetPersistentData(bitmap.Params.Output[0].VolatileData.AllData(true).Single());
        Assert.Equal(VRayAColorTexFileNameGoo.States.Texture, param.PersistentData.AllData(true).Cast<VRayAColorTexFileNameGoo>().Single().State);
        var chunk = new GH_IO.Serialization.GH_Chunk("Param"); param.Write(chunk);
        var reopened = new VRayAColorTexFileNameParam(); reopened.Read(chunk);
        Assert.Equal("Not Set", reopened.PersistentData.AllData(true).Single().ToString());
    }
}
