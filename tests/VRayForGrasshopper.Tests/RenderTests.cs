/*
 * Runs the Render component's menu jobs, and the scripting objects it outputs, on the sample
 * definition. It then checks the files, messages and renderer state they produce. Each test starts
 * from Sample, changes a few inputs and solves, then clicks a menu item or calls a script method.
 * ScriptComponent stands in for a user's script, so a scheduled export can run inside a solution.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using VRayForGrasshopper;
using Xunit;

// The Render component's menu jobs on the Example's definition.
public class RenderTests
{
    [Fact]
    public void StillRenderWritesTheImageAtTheSetResolution()
    {
        var d = new Definition(); var (render, _) = d.Sample();
        // This first render runs before the handler is attached, so only the second render's
        // messages are collected.
        Assert.True(d.Click(render, Resource.Renderer_Menu_Render));
        var messages = new List<string>();
        ((VRayRendererComponent)render).Renderer.StateChanged += (s, e) => messages.Add(render.Message);
        Assert.True(d.Click(render, Resource.Renderer_Menu_Render));
        Assert.Equal(new[] { "Exporting..", Resource.Renderer_Message_Rendering, Resource.Renderer_Message_Finished }, messages);
        using (var image = new Bitmap(d.PathOf("render.png"))) Assert.Equal(new Size(320, 240), image.Size);
    }

    [Fact]
    public void UpdateFrequencyOutOfRangeWarnsWithTheClampRange()
    {
        var d = new Definition(); var (render, _) = d.Sample();
        d.Set(render, (int)VRayRendererComponent.Inputs.UpdateFrequency, 150); d.Solve();
        // 150 is above the allowed range, and the single warning names the range 0 to 100.
        Assert.Equal("Update Frequency must be between 0 and 100", ((GH_Component)render).RuntimeMessages(GH_RuntimeMessageLevel.Warning).Single());
    }

    [Fact]
    public void InteractiveRenderCommitsALaterChange()
    {
        var d = new Definition(); var (render, _) = d.Sample();
        var light = d.Doc.Objects.OfType<VRayLightSphereComponent>().Single();
        // Input 4 set to 90 supplies the 45° half angle whose tangent, 1, appears in the
        // focal-length check below.
        var camera = d.Doc.Objects.OfType<VRayCameraComponent>().Single(); d.Set(camera, 4, 90.0); d.Solve();
        Assert.True(d.Click(render, Resource.Renderer_Menu_RenderInteractive));
        var renderer = ((VRayRendererComponent)render).Renderer;
        Assert.True(VRay.VRayRenderer.IsActiveState(renderer.GetState()));
        // Counts transitions into Running, so the light move below must cause exactly one
        // re-render.
        int renders = 0; renderer.StateChanged += (s, e) => renders += e.NewState == VRay.VRayRenderer.RendererState.Running ? 1 : 0;
        d.Set(light, 1, new Point3d(7, 8, 9)); d.Solve();
        Assert.Equal(1, renders);
        var sphere = renderer.GetPlugins<VRay.Plugins.LightSphere>().Single();
        Assert.Equal(new VRay.Vector(7, 8, 9).ToString(), sphere.Transform.Offset.ToString());
        // the focal length follows the focus distance: 18·50 / (18·0.1 + 50·tan 45°)
        d.Set(camera, 14, 50.0); d.Solve();
        // With focus distance 50 the formula gives 900 / (1.8 + 50) = 900 / 51.8 ≈ 17.375,
        // compared to three decimals.
        Assert.Equal(900 / 51.8, renderer.GetPlugins<VRay.Plugins.CameraPhysical>().Single().FocalLength, 3);
        Assert.True(d.Click(render, Resource.Renderer_Menu_Stop));
        Assert.Equal(VRay.VRayRenderer.RendererState.Stopped, renderer.GetState());
    }

    [Fact]
    public void AnimationRendersOneNumberedImagePerFrame()
    {
        var d = new Definition(); var (render, _) = d.Sample();
        var timeline = d.Add<VRayTimelineComponent>();
        d.Set(timeline, 0, 3); d.Wire(timeline, 0, render, (int)VRayRendererComponent.Inputs.Timeline); d.Solve();
        Assert.True(d.Click(render, Resource.Renderer_Menu_RenderAnimation));
        // A three-frame timeline must leave three files matching render*.png in the folder.
        Assert.Equal(3, Directory.GetFiles(d.Folder, "render*.png").Length);
    }

    [Fact]
    public void EngineSamplerAndQualityReachTheSettings()
    {
        var d = new Definition(); var (render, _) = d.Sample();
        // Engine 1 exports as "cuda" and sampler 1 as type 1; the quality level starts at 2.
        d.Set(render, 0, 1); d.Set(render, 1, 1); d.Set(render, 2, 2); d.Solve();
        var scene = d.Export(render);
        Assert.Equal("\"cuda\"", scene.Single(p => p.Type == "InfoRenderEngine")["engine_type"]);
        Assert.Equal("1", scene.Single(p => p.Type == "SettingsImageSampler")["type"]);
        // the picked level reaches the quality preset: a higher level gives a lower noise threshold
        double Threshold(List<VRScene.ScenePlugin> s) => s.Single(p => p.Type == "SettingsDMCSampler").Value("adaptive_threshold").Number;
        d.Set(render, 2, 5); d.Solve();
        // The level-5 export goes to its own file and must have a lower adaptive threshold than
        // the level-2 scene.
        Assert.True(Threshold(d.Export(render, "high.vrscene")) < Threshold(scene));
    }

    [Fact]
    public void ScriptingObjectsRenderExportAndFollowTheView()
    {
        var d = new Definition(); var (render, _) = d.Sample();
        // ScriptVariable on the Render output's goo gives the scripting renderer used below.
        var script = (VRayForGrasshopper.Scripting.VRayRenderer)((IGH_Goo)render.Params.Output[0].VolatileData.AllData(true).First()).ScriptVariable();
        Assert.True(script.Render(false, true));
        Assert.True(File.Exists(d.PathOf("render.png")));
        // ExportScene and ExportProxy return the path they wrote, which File.Exists checks
        // directly.
        Assert.True(File.Exists(script.ExportScene(d.PathOf("a.vrscene"))));
        Assert.True(File.Exists(script.ExportProxy(d.PathOf("a.vrmesh"))));
        var timeline = d.Add<VRayTimelineComponent>();
        d.Set(timeline, 0, 2); d.Wire(timeline, 0, render, (int)VRayRendererComponent.Inputs.Timeline); d.Solve();
        // a scheduled export runs when the solution the script runs in ends
        var user = new ScriptComponent(() => script.ExportSequence(d.PathOf("seq.vrscene"))); d.Doc.AddObject(user, false); d.Solve();
        Assert.Equal(2, Directory.GetFiles(d.Folder, "seq_*.vrscene").Length);
        var camera = d.Doc.Objects.OfType<VRayCameraComponent>().Single();
        var cam = (VRayForGrasshopper.Scripting.VRayCamera)((IGH_Goo)camera.Params.Output[0].VolatileData.AllData(true).First()).ScriptVariable();
        // SetCameraLocations takes the target first, so the camera sits at (5, 6, 7) looking at
        // (0, 0, 1).
        var view = new Rhino.Display.RhinoViewport(); view.SetCameraLocations(new Point3d(0, 0, 1), new Point3d(5, 6, 7));
        cam.FromView(view); d.Solve();
        Assert.Contains("Vector(5, 6, 7)", d.Export(render).Single(p => p.Type == "RenderView")["transform"]);
        var other = new Rhino.Display.RhinoViewport(); cam.ToView(other);
        // ToView must put that same camera location onto a fresh viewport.
        Assert.Equal(new Point3d(5, 6, 7), other.CameraLocation);
    }
}

// Stands for the user's script component: runs its code while the document solves.
public class ScriptComponent : GH_Component
{
    /// <summary>
    /// The action runs on every solve of the component; a null action does nothing.
    /// </summary>
    readonly System.Action code;
    public ScriptComponent(System.Action code) : base("Script", "Script", "", "Maths", "Script") { this.code = code; }
    /// <summary>
    /// A fixed id, so the document can identify this component type.
    /// </summary>
    public override System.Guid ComponentGuid => new System.Guid("5A1B2C3D-0000-4000-8000-000000000001");
    protected override void RegisterInputParams(GH_InputParamManager p) { }
    protected override void RegisterOutputParams(GH_OutputParamManager p) { }
    protected override void SolveInstance(IGH_DataAccess DA) => code?.Invoke();
}
