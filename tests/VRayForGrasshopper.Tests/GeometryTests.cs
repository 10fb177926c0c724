/*
 * Tests geometry components by wiring them into a Render component, exporting through
 * Definition.Export and reading the plugins back. It also drives the interface as a user would:
 * context menu clicks, file dialogs answered by a timer, double-clicks on pickers, and viewport
 * previews counted through the display pipeline. ComponentSteps holds these helpers, and
 * GeometryTests applies them to static geometry, the instancer, interactive render updates, proxy
 * mesh, proxy scene, clipper and infinite plane. Answer must be called before the click that opens
 * a dialog, because the dialog blocks the test until the timer fills it in.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using VRayForGrasshopper;
using VRScene;
using Xunit;

// Helpers for the scene-building tests: a Render component fed by components, and the viewport preview of an output.
public static class ComponentSteps
{
    /// <summary>
    /// Places a fresh Render component, wires output 0 of each given component into the same input,
    /// and solves so the render holds their data before export.
    /// </summary>
    public static IGH_Component Render(Definition d, int input, params IGH_Component[] from)
    {
        var render = (IGH_Component)d.Add(Program.Render);
        foreach (var c in from) d.Wire(c, 0, render, input);
        d.Solve();
        return render;
    }
    /// <summary>
    /// Builds the Render component, then lets Definition.Export place an Exporter for it, write the
    /// .vrscene and parse it back.
    /// </summary>
    public static List<ScenePlugin> Export(Definition d, int input, params IGH_Component[] from) => d.Export(Render(d, input, from));
    public static IEnumerable<ScenePlugin> OfType(this List<ScenePlugin> s, string type) => s.Where(p => p.Type == type);
    /// <summary>
    /// Returns the first item of the output's volatile data across all branches; First throws when
    /// the output holds nothing.
    /// </summary>
    public static T Out<T>(IGH_Component c, int output = 0) => (T)c.Params.Output[output].VolatileData.AllData(true).First();
    // Draws the component's output as the canvas does, returns how many draw calls reached the display.
    public static int Preview(IGH_Component c)
    {
        // A pipeline over a bare viewport, so draw calls can be counted without a visible canvas.
        var pipeline = new Rhino.Display.DisplayPipeline { Viewport = new Rhino.Display.RhinoViewport() };
        // Only items implementing IGH_PreviewData are drawn, each in both a wire pass and a mesh
        // pass, so DrawCount sums both.
        foreach (var p in c.Params.Output.SelectMany(o => o.VolatileData.AllData(true)).OfType<IGH_PreviewData>())
        {
            p.DrawViewportWires(new GH_PreviewWireArgs(pipeline, Color.Black, 1));
            p.DrawViewportMeshes(new GH_PreviewMeshArgs(pipeline, new Rhino.Display.DisplayMaterial()));
        }
        return pipeline.DrawCount;
    }
    // Clicks the enabled item with this text anywhere in the object's context menu, sub-menus too.
    public static bool Click(IGH_DocumentObject o, string text)
    {
        var menu = new System.Windows.Forms.ContextMenuStrip(); o.AppendMenuItems(menu);
        // A local recursive walk that yields each item followed by everything beneath it in its
        // drop-down, depth first.
        IEnumerable<System.Windows.Forms.ToolStripMenuItem> All(System.Windows.Forms.ToolStripItemCollection items) =>
            items.OfType<System.Windows.Forms.ToolStripMenuItem>().SelectMany(i => new[] { i }.Concat(All(i.DropDownItems)));
        // Ampersands are removed so mnemonic text such as "&Export" matches "Export"; a disabled
        // item is passed over, so a match only on disabled items gives false.
        var item = All(menu.Items).FirstOrDefault(i => i.Text.Replace("&", "") == text && i.Enabled);
        // The bool lets tests assert that the menu item existed and was enabled.
        item?.PerformClick(); return item != null;
    }
    // The user answers the next file dialog: types the path into its file name box and presses Open/Save.
    public static void Answer(string path)
    {
        // The dialog is modal, so the test cannot answer it from its own call; a WinForms timer
        // ticks every 20 ms on the UI thread while the dialog's message loop runs.
        var timer = new System.Windows.Forms.Timer { Interval = 20 };
        timer.Tick += (s, e) =>
        {
            // The dialog is taken to be the first open form holding a ComboBox; until one opens,
            // each tick does nothing.
            var form = System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().FirstOrDefault(f => f.Controls.OfType<System.Windows.Forms.ComboBox>().Any()); if (form == null) return;
            // Disposing the timer first stops further ticks, so the path is typed and the button
            // pressed only once.
            timer.Dispose();
            // Only a plain ComboBox with the editable DropDown style counts as the file name box;
            // subclasses and drop-down-list combos are skipped.
            form.Controls.OfType<System.Windows.Forms.ComboBox>().First(c => c.GetType() == typeof(System.Windows.Forms.ComboBox) && c.DropDownStyle == System.Windows.Forms.ComboBoxStyle.DropDown).Text = path;
            form.Controls.OfType<System.Windows.Forms.Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
        };
        timer.Start();
    }
    /// <summary>
    /// Sends a left double-click with a click count of 2 at the object's pivot, as the canvas
    /// would; the cast expects a parameter's attributes.
    /// </summary>
    public static void DoubleClick(IGH_DocumentObject o) =>
        ((Grasshopper.Kernel.Attributes.GH_Attributes<IGH_Param>)o.Attributes).RespondToMouseDoubleClick(Grasshopper.Instances.ActiveCanvas, new Grasshopper.GUI.GH_CanvasMouseEvent(new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 2, 0, 0, 0), o.Attributes.Pivot));
    public static Mesh Quad(double z = 0)
    {
        // A single quad at height z with corners (0,0), (1,0), (1,1) and (0,1), so triangulation
        // shows up as two faces.
        var m = new Mesh(); m.Vertices.Add(0, 0, z); m.Vertices.Add(1, 0, z); m.Vertices.Add(1, 1, z); m.Vertices.Add(0, 1, z);
        m.Faces.AddFace(0, 1, 2, 3); return m;
    }
    public static Box UnitBox => new Box(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1), new Interval(0, 1));
}

public class GeometryTests
{
    /// <summary>
    /// Index of the Render component's Geometries input, shared by every test here.
    /// </summary>
    const int Geometries = (int)VRayRendererComponent.Inputs.Geometries;

    [Fact]
    public void StaticGeometryFromMeshBrepAndSurface()
    {
        var d = new Definition();
        var mesh = d.Add<VRayStaticGeometryComponent>(); var brep = d.Add<VRayStaticGeometryComponent>(); var surface = d.Add<VRayStaticGeometryComponent>();
        var quad = ComponentSteps.Quad();
        d.Set(mesh, 0, quad); d.Set(brep, 0, Brep.CreateFromBox(ComponentSteps.UnitBox)); d.Set(surface, 0, new PlaneSurface(Plane.WorldXY, new Interval(0, 2), new Interval(0, 3)));
        // Setting input 2 to false on the surface alone is what the expected visible values 0, 1,
        // 1 below account for.
        d.Set(surface, 2, false);
        Assert.True(ComponentSteps.Click(brep, "High"));
        var scene = ComponentSteps.Export(d, Geometries, mesh, brep, surface);
        Assert.Empty(d.Errors);
        // Three indices per triangle: the quad gives 2 faces, the 2×3 plane surface 2, and the box
        // brep 12 (6 sides × 2), sorted as 2, 2, 12.
        var faces = scene.OfType("GeomStaticMesh").Select(p => p.Value("faces").Numbers().Count() / 3).OrderBy(n => n);
        Assert.Equal(new[] { 2, 2, 12 }, faces);
        // the wired mesh itself is neither triangulated nor mapped
        Assert.Single(quad.Faces); Assert.Empty(quad.TextureCoordinates);
        Assert.Equal(new[] { "0", "1", "1" }, scene.OfType("Node").Select(p => p["visible"]).OrderBy(v => v));
        Assert.True(ComponentSteps.Preview(brep) > 0);
        // Answer is queued before the click because Export... opens a dialog that blocks until the
        // timer fills in the path.
        ComponentSteps.Answer(d.PathOf("brep.vrmesh")); Assert.True(ComponentSteps.Click(brep, "Export..."));
        var data = VRay.Proxy.ReadFullData(new VRay.Proxy.ReadParams { file = d.PathOf("brep.vrmesh") }, new VRay.Proxy.ReadDataFlags { Vertices = true });
        // The brep box written as a proxy reads back with 24 vertices, the same count the Exporter
        // test expects for the sample box.
        Assert.Equal(24, data.vertices.Length);
    }

    [Fact]
    public void InstancerPlacesOneInstancePerTransform()
    {
        var d = new Definition();
        var geometry = d.Add<VRayStaticGeometryComponent>(); d.Set(geometry, 0, ComponentSteps.Quad());
        var instancer = d.Add<VRayInstancerComponent>();
        d.Wire(geometry, 0, instancer, 0);
        // Three translations give three instances; one of them is then looked for by its
        // translation vector.
        d.Set(instancer, 1, Transform.Translation(new Vector3d(5, 0, 0)), Transform.Translation(new Vector3d(0, 5, 0)), Transform.Translation(new Vector3d(0, 0, 5)));
        var scene = ComponentSteps.Export(d, Geometries, instancer);
        Assert.Empty(d.Errors);
        var inst = scene.OfType("Instancer").Single();
        // The instances list carries each transform, so the (0, 5, 0) shift must appear in it.
        Assert.Contains("Vector(0, 5, 0)", inst["instances"]);
        // Switching the preview to bounding boxes must still produce draw calls.
        Assert.True(ComponentSteps.Click(instancer, Resource.Menu_Preview_BBoxes));
        Assert.True(ComponentSteps.Preview(instancer) > 0);
    }

    [Fact]
    public void InteractiveRenderFollowsAnInstancerAndAMattePlane()
    {
        var d = new Definition(); var (render, _) = d.Sample();
        var geometry = d.Add<VRayStaticGeometryComponent>(); d.Set(geometry, 0, ComponentSteps.Quad());
        var instancer = d.Add<VRayInstancerComponent>(); d.Wire(geometry, 0, instancer, 0);
        d.Set(instancer, 1, Transform.Translation(new Vector3d(5, 0, 0)), Transform.Translation(new Vector3d(0, 5, 0)));
        var plane = d.Add<VRayInfinitePlaneComponent>(); d.Set(plane, 2, true);
        d.Wire(instancer, 0, render, Geometries); d.Wire(plane, 0, render, Geometries); d.Solve();
        // Interactive rendering starts from the render's menu; the later edits are checked on the
        // live renderer's plugins, not on a file.
        Assert.True(d.Click(render, Resource.Renderer_Menu_RenderInteractive));
        var renderer = ((VRayRendererComponent)render).Renderer;
        // The instancer loses its only geometry source and its input is expired, so the next solve
        // runs it without geometry while the interactive render is active.
        instancer.Params.Input[0].RemoveAllSources(); instancer.Params.Input[0].ExpireSolution(false);
        // The sample's simple material is wired into the plane's input 1 during the session.
        d.Wire(d.Doc.Objects.OfType<VRayMaterialSimpleComponent>().Single(), 0, plane, 1); d.Solve();
        Assert.Empty(d.Errors);
        // The node whose geometry is the GeomPlane must now carry a MtlWrapper material, the type
        // the infinite plane export test also expects.
        var node = renderer.GetPlugins<VRay.Plugins.Node>().Single(n => n.Geometry is VRay.Plugins.GeomPlane);
        Assert.IsType<VRay.Plugins.MtlWrapper>(node.Material);
        // Stop must be enabled while the interactive render runs.
        Assert.True(d.Click(render, Resource.Renderer_Menu_Stop));
    }

    [Fact]
    public void ProxyMeshReadsTheExportersVRMesh()
    {
        var d = new Definition(); var (_, exporter) = d.Sample();
        d.Set(exporter, 1, d.PathOf("box.vrmesh")); d.Solve();
        // The Exporter writes the sample box as box.vrmesh, which the proxy component then reads.
        Assert.True(d.Click(exporter, "Export"));
        var proxy = d.Add<VRayProxyMeshComponent>();
        d.Set(proxy, 2, 2.0);
        // the file comes from a picker made by "Show controls", through its open dialog
        Assert.True(ComponentSteps.Click(proxy, Resource.Component_Menu_ShowControls));
        // Show controls places a file picker; it is found among the document's objects by having
        // the proxy's input 0 as a recipient.
        var picker = d.Doc.Objects.OfType<VRayDefaultFilePicker>().Single(p => p.Recipients.Contains(proxy.Params.Input[0]));
        // The reply is queued first, then the double-click opens the picker's open dialog.
        ComponentSteps.Answer(d.PathOf("box.vrmesh")); ComponentSteps.DoubleClick(picker);
        var scene = ComponentSteps.Export(d, Geometries, proxy);
        Assert.Empty(d.Errors);
        // file holds the path in quotes, hence the closing quote in the expected ending.
        Assert.EndsWith("box.vrmesh\"", scene.OfType("GeomMeshFile").Single()["file"]);
        Assert.True(ComponentSteps.Click(proxy, Resource.ProxyMesh_Menu_Preview_WholeMesh));
        Assert.True(ComponentSteps.Preview(proxy) > 0);
        // a preview whose index list ends in a partial triple keeps its whole faces
        var corners = new[] { new VRay.Vector(0, 0, 0), new VRay.Vector(1, 0, 0), new VRay.Vector(0, 1, 0) };
        // Four indices are one full triangle plus a stray index, so only the face 0, 1, 2 is
        // built.
        Assert.Equal(1, VRayGlobal.MakeMesh(corners, new[] { 0, 1, 2, 0 }).Faces.Count);
    }

    [Fact]
    public void ProxySceneReferencesTheVRScene()
    {
        var d = new Definition(); var (_, exporter) = d.Sample();
        Assert.True(d.Click(exporter, "Export"));
        var proxy = d.Add<VRayProxySceneComponent>();
        d.Set(proxy, 0, d.PathOf("scene.vrscene")); d.Set(proxy, 1, false);
        var scene = ComponentSteps.Export(d, Geometries, proxy);
        Assert.Empty(d.Errors);
        var vrscene = scene.OfType("VRayScene").Single();
        // filepath is quoted like the proxy mesh's file, hence the closing quote.
        Assert.EndsWith("scene.vrscene\"", vrscene["filepath"]);
        // no host renderer here to export the host document's scene: the menu item warns and keeps the file
        Assert.True(ComponentSteps.Click(proxy, Resource.ProxyScene_Menu_GetFromRhino));
        Assert.NotEmpty(((GH_ActiveObject)proxy).RuntimeMessages(GH_RuntimeMessageLevel.Warning));
        // The preview still draws after the warning.
        Assert.True(ComponentSteps.Preview(proxy) > 0);
    }

    [Fact]
    public void ClipperCutsWithAPlane()
    {
        var d = new Definition();
        var clipper = d.Add<VRayGeomClipperComponent>();
        // Input 0 is 0 and the plane sits one unit up, so the clipper must export invert_inside 0
        // and the plane's origin (0, 0, 1) in its transform.
        d.Set(clipper, 0, 0); d.Set(clipper, 1, new Plane(new Point3d(0, 0, 1), Vector3d.ZAxis));
        var scene = ComponentSteps.Export(d, Geometries, clipper);
        Assert.Empty(d.Errors);
        var clip = scene.OfType("VRayClipper").Single();
        Assert.Equal("0", clip["invert_inside"]);
        Assert.Contains("Vector(0, 0, 1)", clip["transform"]);
        ComponentSteps.Preview(clipper); // a plane clipper has nothing to draw
    }

    [Fact]
    public void InfinitePlaneTakesItsHeightFromGeometry()
    {
        var d = new Definition();
        var plane = d.Add<VRayInfinitePlaneComponent>();
        // A box from z = -3 to 1; the plane's node transform is expected to hold Vector(0, 0, -3),
        // the box's lowest z.
        d.Set(plane, 0, Brep.CreateFromBox(new Box(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1), new Interval(-3, 1))));
        d.Set(plane, 2, true); d.Set(plane, 4, true);
        var scene = ComponentSteps.Export(d, Geometries, plane);
        Assert.Empty(d.Errors);
        // The plane's node is found by matching its geometry reference to a GeomPlane plugin's
        // name, so other nodes in the scene do not interfere.
        var node = scene.OfType("Node").Single(n => scene.Any(g => g.Type == "GeomPlane" && n["geometry"] == g.Name));
        Assert.Contains("Vector(0, 0, -3)", node["transform"]);
        // With inputs 2 and 4 set to true, the plane's material must be a MtlWrapper.
        Assert.Equal("MtlWrapper", scene.Single(p => p.Name == node["material"]).Type);
        Assert.True(ComponentSteps.Preview(plane) > 0);
    }
}
