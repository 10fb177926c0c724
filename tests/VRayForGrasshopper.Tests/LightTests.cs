/*
 * Builds small definitions around a Render component and checks the exported scene plugins for
 * each light component and light rig. RenderSteps holds the shared steps. Start creates the
 * definition and its Render component, and a test then sets inputs on one light. Into wires the
 * light into a Render input, solves, requires no errors and returns the exported plugins. One or
 * Named then picks a single plugin by type or name. Plugins refer to each other by name, so
 * texture chains are followed with repeated Named calls. Tests that change the active document's
 * sun put it back in a finally block, because that state outlives the test.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using VRayForGrasshopper;
using VRScene;
using Xunit;

// Shared steps of the scene-building tests: a Render component alone (default camera, light, environment), the plugins of one type.
static class RenderSteps
{
    /// <summary>
    /// Adds the Render component by the id Program.Render holds; the explicit cast throws if that
    /// object is not a component.
    /// </summary>
    public static (Definition d, IGH_Component render) Start() { var d = new Definition(); return (d, (IGH_Component)d.Add(Program.Render)); }
    // Wires output `output` of `c` into the Render input `input`, solves and exports.
    public static List<ScenePlugin> Into(this Definition d, IGH_Component render, IGH_Component c, int input, int output = 0) { d.Wire(c, output, render, input); d.Solve(); Assert.Empty(d.Errors); return d.Export(render); }
    // Places an object the way the host creates it from its id (also params and clusters).
    public static T Put<T>(this Definition d) where T : IGH_DocumentObject, new() { var o = (T)Grasshopper.Instances.ComponentServer.EmitObject(new T().ComponentGuid); d.Doc.AddObject(o, false); return o; }
    /// <summary>
    /// Single throws when no plugin or more than one plugin has the type, so every call also
    /// asserts there is exactly one.
    /// </summary>
    public static ScenePlugin One(this List<ScenePlugin> s, string type) => s.Single(p => p.Type == type);
    /// <summary>
    /// Used to follow references, since a plugin's parameter value holds the name of another
    /// plugin.
    /// </summary>
    public static ScenePlugin Named(this List<ScenePlugin> s, string name) => s.Single(p => p.Name == name);
    /// <summary>
    /// Writes a blank 4×4 bitmap into the definition's folder and returns its path, giving texture
    /// tests a real file to point at.
    /// </summary>
    public static string Image(this Definition d, string name) { using (var b = new Bitmap(4, 4)) b.Save(d.PathOf(name)); return d.PathOf(name); }
}

// Lights and light rigs into the Render component's Lights (6) and Environment (8) inputs.
public class LightTests
{
    [Fact]
    public void RectangleDiscWithItsShapePicker()
    {
        var (d, render) = RenderSteps.Start(); var c = d.Add<VRayLightRectComponent>();
        // Input 6 picks the shape: value 1 is exported as is_disc "1". Input 7's 4.0 is written as
        // "4" in u_size, so whole numbers carry no trailing .0.
        d.Set(c, 1, new Plane(new Point3d(1, 2, 3), Vector3d.ZAxis)); d.Set(c, 6, 1); d.Set(c, 7, 4.0);
        var rect = d.Into(render, c, 6).One("LightRectangle");
        Assert.Equal("1", rect["is_disc"]); Assert.Equal("4", rect["u_size"]);
        // The plane's origin (1, 2, 3) ends up as the translation part of the transform.
        Assert.Contains("Vector(1, 2, 3)", rect["transform"]);
        Assert.True(ComponentSteps.Preview(c) > 0);
    }

    [Fact]
    public void DirectPointsFromPositionToTarget()
    {
        var (d, render) = RenderSteps.Start(); var c = d.Add<VRayLightDirectComponent>();
        // Position (0, 0, 5) aimed at the origin gives an aim of (0, 0, -1). The expected text has
        // the matrix ending with (0, 0, 1), pointing back from target to position, followed by the
        // offset (0, 0, 5).
        d.Set(c, 1, new Point3d(0, 0, 5)); d.Set(c, 2, Point3d.Origin); d.Set(c, 4, 2.5);
        var light = d.Into(render, c, 6).One("MayaLightDirect");
        Assert.Equal("2.5", light["intensity"]); Assert.Contains("Vector(0, 0, 1)), Vector(0, 0, 5)", light["transform"]);
        Assert.True(ComponentSteps.Preview(c) > 0);
    }

    [Fact]
    public void AimedLightsHaveUnitOrthogonalAxes()
    {
        // Creates each light by id so one loop body checks both the direct and the spot light.
        foreach (var (id, type) in new[] { (new VRayLightDirectComponent().ComponentGuid, "MayaLightDirect"), (new VRayLightSpotComponent().ComponentGuid, "LightSpot") })
        {
            var (d, render) = RenderSteps.Start(); var c = (IGH_Component)d.Add(id);
            // A position off every axis, (1, 2, 9), makes a skewed or unnormalised basis show up
            // in the checks below.
            d.Set(c, 1, new Point3d(1, 2, 9)); d.Set(c, 2, Point3d.Origin);
            var light = d.Into(render, c, 6).One(type);
            // The first nine numbers of the transform are read as three axes of three components
            // each.
            var m = light.Value("transform").Numbers().ToArray();
            var axes = new[] { 0, 3, 6 }.Select(i => new Vector3d(m[i], m[i + 1], m[i + 2])).ToArray();
            // Each axis must have length 1 to five decimal places.
            Assert.All(axes, a => Assert.Equal(1, a.Length, 5));
            // The pairwise dot products, rounded to five places, must all be zero, so the three
            // axes are mutually perpendicular.
            Assert.Equal(new[] { 0.0, 0.0, 0.0 }, new[] { axes[0] * axes[1], axes[1] * axes[2], axes[2] * axes[0] }.Select(p => System.Math.Round(p, 5)));
        }
    }

    [Fact]
    public void OmniUnitsPicker()
    {
        var (d, render) = RenderSteps.Start(); var c = d.Add<VRayLightOmniComponent>();
        // Input 4 is the units picker, and picking 2 is exported unchanged as units "2".
        d.Set(c, 1, new Point3d(4, 5, 6)); d.Set(c, 4, 2);
        var omni = d.Into(render, c, 6).One("LightOmni");
        Assert.Equal("2", omni["units"]); Assert.Contains("Vector(4, 5, 6)", omni["transform"]);
        Assert.True(ComponentSteps.Preview(c) > 0);
    }

    [Fact]
    public void SphereShowControlsFeedsTheInputs()
    {
        var (d, render) = RenderSteps.Start(); var c = d.Add<VRayLightSphereComponent>();
        // Radius 0.75 is set before the controls are added and must still reach the export
        // afterwards.
        d.Set(c, 6, 0.75); d.Solve();
        // Show Controls connects control objects to inputs 0, 2 and 4, which the next line checks
        // through their source counts.
        Assert.True(d.Click(c, Resource.Component_Menu_ShowControls));
        Assert.True(c.Params.Input[0].SourceCount == 1 && c.Params.Input[2].SourceCount == 1 && c.Params.Input[4].SourceCount == 1);
        // The control on input 0 is a boolean toggle. Switching it off and expiring it must export
        // enabled as "0".
        var toggle = (Grasshopper.Kernel.Special.GH_BooleanToggle)c.Params.Input[0].Sources[0];
        toggle.Value = false; toggle.ExpireSolution(false);
        var sphere = d.Into(render, c, 6).One("LightSphere");
        Assert.Equal("0", sphere["enabled"]); Assert.Equal("0.75", sphere["radius"]);
        Assert.True(ComponentSteps.Preview(c) > 0);
    }

    [Fact]
    public void SpotConeAngles()
    {
        var (d, render) = RenderSteps.Start(); var c = d.Add<VRayLightSpotComponent>();
        // Angles go in as degrees and come out in radians, so 60° becomes π/3 and -30° becomes
        // -π/6; the negative penumbra passes through unchanged.
        d.Set(c, 6, 60.0); d.Set(c, 7, -30.0);
        var spot = d.Into(render, c, 6).One("LightSpot");
        Assert.Equal(System.Math.PI / 3, spot.Value("cone_angle").Number, 5); Assert.Equal(-System.Math.PI / 6, spot.Value("penumbra_angle").Number, 5);
        Assert.True(ComponentSteps.Preview(c) > 0);
    }

    [Fact]
    public void IesWithItsFile()
    {
        var (d, render) = RenderSteps.Start(); var c = d.Add<VRayLightIESComponent>();
        string ies = d.PathOf("lamp.ies");
        // A small photometric file written into the definition's folder, so the component has a
        // real path to read.
        File.WriteAllText(ies, "IESNA:LM-63-2002\nTILT=NONE\n1 1000 1 3 1 1 2 0 0 0\n1 1 10\n0 45 90\n0\n100 80 0\n");
        d.Set(c, 2, ies); d.Set(c, 5, 1); d.Set(c, 6, 0.3);
        var light = d.Into(render, c, 6).One("LightIES");
        // The path goes out unchanged as the ies_file atom, and input 6's 0.3 becomes the light
        // diameter.
        Assert.Equal(ies, light.Value("ies_file").Atom); Assert.Equal("0.3", light["ies_light_diameter"]);
        Assert.True(ComponentSteps.Preview(c) > 0);
    }

    [Fact]
    public void DomeWithABitmapTexture()
    {
        var (d, render) = RenderSteps.Start(); var c = d.Add<VRayLightDomeComponent>(); var tex = d.Add<VRayTexBitmapComponent>();
        // The bitmap texture component feeds the dome's texture input 2 with the blank image
        // written by Image.
        string image = d.Image("sky.png"); d.Set(tex, 1, image); d.Wire(tex, 0, c, 2); d.Set(c, 3, 3.0);
        var scene = d.Into(render, c, 6); var dome = scene.One("LightDome");
        Assert.Equal("3", dome["intensity"]);
        // dome_tex holds the bitmap texture's name. That texture's bitmap parameter in turn names
        // the buffer that carries the file path.
        var bitmap = scene.Named(dome["dome_tex"]);
        Assert.Equal(image, scene.Named(bitmap["bitmap"]).Value("file").Atom);
        Assert.True(ComponentSteps.Preview(c) > 0);
    }

    [Fact]
    public void MeshLightFromAMesh()
    {
        var (d, render) = RenderSteps.Start(); var c = d.Add<VRayLightMeshComponent>();
        // A unit box meshed with one face per side goes into input 5, and an intensity of 12.0 is
        // exported as "12".
        d.Set(c, 5, Mesh.CreateFromBox(new Box(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1), new Interval(0, 1)), 1, 1, 1)); d.Set(c, 2, 12.0);
        var scene = d.Into(render, c, 6); var light = scene.One("LightMesh");
        Assert.Equal("12", light["intensity"]);
        // The geometry parameter names a separate plugin, which must be a static mesh.
        Assert.Equal("GeomStaticMesh", scene.Named(light["geometry"]).Type);
        Assert.True(ComponentSteps.Preview(c) > 0);
    }

    [Fact]
    public void SunFromTheDocumentSun()
    {
        // While the active document's sun is disabled, the From Doc Sun menu item is greyed out.
        var (d, render) = RenderSteps.Start(); var c = d.Add<VRayLightSunComponent>(); d.Solve();
        var sun = Rhino.RhinoDoc.ActiveDoc.Lights.Sun;
        Assert.False(Program.Item(c, Resource.LightSun_Menu_FromDocSun).Enabled);
        // The sun vector (0, -3, -4) points from the sun into the scene, and the light's transform
        // holds its reverse, (0, 3, 4).
        sun.Enabled = true; sun.Vector = new Vector3d(0, -3, -4);
        // The finally block sets the shared document sun back to disabled and straight down even
        // if the click fails, so later tests start from the same state.
        try { Assert.True(d.Click(c, Resource.LightSun_Menu_FromDocSun)); } finally { sun.Enabled = false; sun.Vector = -Vector3d.ZAxis; }
        var light = d.Into(render, c, 6).One("SunLight");
        Assert.Contains("Vector(0, 3, 4)", light["transform"]);
        Assert.True(ComponentSteps.Preview(c) > 0);
    }

    [Fact]
    public void SunSystemRigSunAndItsSky()
    {
        var (d, render) = RenderSteps.Start(); var c = d.Add<VRayLightRigSunSystemComponent>();
        // Input 3 scales the sun and is exported as intensity_multiplier 0.5.
        d.Set(c, 3, 0.5);
        var scene = d.Into(render, c, 6);
        // the sun reaches the scene and its sky references it (the Render's environment then fills the environment slots)
        Assert.Equal(scene.One("SunLight").Name, scene.One("TexSky")["sun"]); Assert.Equal("0.5", scene.One("SunLight")["intensity_multiplier"]);
        Assert.True(ComponentSteps.Preview(c) > 0);
    }

    // The clusters give a light (output 0) and an environment (output 1).
    static List<ScenePlugin> Rig(Definition d, IGH_Component render, IGH_Component rig) { d.Wire(rig, 1, render, 8); return d.Into(render, rig, 6); }

    [Fact]
    public void SimpleRigCluster()
    {
        var (d, render) = RenderSteps.Start(); IGH_Component c = d.Put<VRayLightRigSimpleCluster>();
        d.Set(c, 6, 2.0);
        var scene = Rig(d, render, c);
        Assert.Equal("2", scene.One("MayaLightDirect")["intensity"]);
        // The environment's bg_tex names a colour-combine texture produced by the cluster.
        Assert.Equal("TexCombineColor", scene.Named(scene.One("SettingsEnvironment")["bg_tex"]).Type);
    }

    [Fact]
    public void SunSystemClusterFromTheDocumentSun()
    {
        var (d, render) = RenderSteps.Start(); IGH_Component c = d.Put<VRayLightRigSunSystemCluster>();
        // Sun vector (-1, 0, -1) is reversed into (1, 0, 1) in the sun light's transform.
        var sun = Rhino.RhinoDoc.ActiveDoc.Lights.Sun; sun.Enabled = true; sun.Vector = new Vector3d(-1, 0, -1);
        try { Assert.True(d.Click(c, Resource.LightSun_Menu_FromDocSun)); } finally { sun.Enabled = false; sun.Vector = -Vector3d.ZAxis; }
        var scene = Rig(d, render, c);
        Assert.Contains("Vector(1, 0, 1)", scene.One("SunLight")["transform"]);
        // For this rig the sky texture fills the environment's GI slot.
        Assert.Equal("TexSky", scene.Named(scene.One("SettingsEnvironment")["gi_tex"]).Type);
    }

    [Fact]
    public void DomeRigClusterWithAnImage()
    {
        var (d, render) = RenderSteps.Start(); IGH_Component c = d.Put<VRayLightRigDomeCluster>();
        // The one image on input 2 must reach both the dome's texture chain and the background's
        // combine-texture chain, each ending in a bitmap buffer.
        string image = d.Image("dome.png"); d.Set(c, 2, image);
        var scene = Rig(d, render, c);
        Assert.Equal(image, scene.Named(scene.Named(scene.One("LightDome")["dome_tex"])["bitmap"]).Value("file").Atom);
        var bg = scene.Named(scene.One("SettingsEnvironment")["bg_tex"]);
        Assert.Equal(image, scene.Named(scene.Named(bg["texture"])["bitmap"]).Value("file").Atom);
    }
}
