/*
 * Drives the Exporter component's context menu on the sample definition and checks the files it
 * writes. The cases are a scene holding every wired input's plugins, a rewrite on each solve once
 * Auto Export is on, keyframed animation and per-frame sequence files, a .vrmesh proxy, and
 * refusals for a missing folder or an empty path. Each test changes inputs, solves, clicks a menu
 * item and reads the result back from the Definition's temp folder.
 */
using System.IO;
using System.Linq;
using Rhino.Geometry;
using VRayForGrasshopper;
using Xunit;

// The Exporter component's menu jobs on the Example's definition.
public class ExportTests
{
    [Fact]
    public void SceneHoldsThePluginsOfEveryInput()
    {
        var d = new Definition(); var (render, exporter) = d.Sample();
        var second = d.Add<VRayStaticGeometryComponent>();
        // A second static geometry is wired into render input 7 beside the sample's box, so the
        // scene must then hold two Node plugins.
        d.Set(second, 0, new Box(Plane.WorldXY, new Interval(5, 6), new Interval(5, 6), new Interval(0, 1))); d.Wire(second, 0, render, 7); d.Solve();
        Assert.True(d.Click(exporter, "Export"));
        var types = VRScene.SceneText.Read(d.PathOf("scene.vrscene")).Select(p => p.Type).ToList();
        foreach (var t in new[] { "SettingsOutput", "RenderView", "CameraPhysical", "LightSphere", "GeomStaticMesh", "MtlSingleBRDF", "BRDFVRayMtl" }) Assert.Contains(t, types);
        Assert.Equal(2, types.Count(t => t == "Node"));
        // After a successful export the Open item becomes enabled.
        Assert.True(Program.Item(exporter, "Open").Enabled);
    }

    [Fact]
    public void AutoExportWritesOnEverySolve()
    {
        var d = new Definition(); var (render, exporter) = d.Sample();
        Assert.True(d.Click(exporter, "Auto Export"));
        // Input 4 receives width 100 and height 50; with Auto Export on, the solve alone rewrites
        // the file, so img_width reads 100 with no further click.
        d.Set(render, 4, 100, 50); d.Solve();
        Assert.Equal("100", VRScene.SceneText.Read(d.PathOf("scene.vrscene")).Single(p => p.Type == "SettingsOutput")["img_width"]);
    }

    [Fact]
    public void AnimationKeyframesAndSequenceFilesPerFrame()
    {
        var d = new Definition(); var (render, exporter) = d.Sample();
        var timeline = d.Add<VRayTimelineComponent>();
        // The timeline's first output feeds the render's Timeline input and its second feeds input
        // 3 of the sample's sphere light; the animation export must then contain interpolate(
        // keyframes.
        d.Set(timeline, 0, 3); d.Wire(timeline, 0, render, (int)VRayRendererComponent.Inputs.Timeline);
        d.Wire(timeline, 1, d.Doc.Objects.OfType<VRayLightSphereComponent>().Single(), 3); d.Solve();
        Assert.True(d.Click(exporter, "Export Animation"));
        Assert.Contains("interpolate(", File.ReadAllText(d.PathOf("scene.vrscene")));
        // in a folder whose name holds the extension text
        d.Set(exporter, 1, d.PathOf("shots.vrscene/scene.vrscene")); Directory.CreateDirectory(d.PathOf("shots.vrscene")); d.Solve();
        Assert.True(d.Click(exporter, "Export Sequence"));
        // The timeline's count of 3 must give three scene_*.vrscene files inside the folder whose
        // own name ends in .vrscene.
        Assert.Equal(3, Directory.GetFiles(d.PathOf("shots.vrscene"), "scene_*.vrscene").Length);
    }

    [Fact]
    public void ProxyMeshAndMissingFolder()
    {
        var d = new Definition(); var (_, exporter) = d.Sample();
        // A .vrmesh path makes Export write a proxy mesh of the sample's geometry rather than a
        // scene.
        d.Set(exporter, 1, d.PathOf("box.vrmesh")); d.Solve();
        Assert.True(d.Click(exporter, "Export"));
        var data = VRay.Proxy.ReadFullData(new VRay.Proxy.ReadParams { file = d.PathOf("box.vrmesh") }, new VRay.Proxy.ReadDataFlags { Vertices = true });
        Assert.Equal(24, data.vertices.Length);
        d.Set(exporter, 1, d.PathOf("missing/scene.vrscene")); d.Solve();
        // A path into a folder that does not exist makes Export return false without creating the
        // folder.
        Assert.False(d.Click(exporter, "Export"));
        Assert.False(Directory.Exists(d.PathOf("missing")));
        d.Set(exporter, 1, ""); d.Solve();
        // An empty path also makes the Export click fail.
        Assert.False(d.Click(exporter, "Export"));
    }
}
