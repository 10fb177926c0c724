using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using Rhino.Geometry;
using VRay;
using VRayForGrasshopper;
using Xunit;

// The LiveLink component sending the Example's scene to an external viewer at address:port.
public class LiveLinkTests
{
    [Fact]
    public void SceneIsPushedChangesCommittedAndAnimationExported()
    {
        var d = new Definition(); var (render, _) = d.Sample();
        var link = d.Add<VRaySenderComponent>();
        // not connected yet, the viewers can be started: no viewer program is installed here
        Assert.True(d.Click(link, Resource.LiveLink_Menu_StartVision));
        Assert.Contains(Resource.LiveLink_Error_VisionNoDir, link.RuntimeMessages(GH_RuntimeMessageLevel.Error));
        Assert.True(d.Click(link, Resource.LiveLink_Menu_StartVantage));
        Assert.StartsWith(Resource.LiveLink_Warning_VantageNoFile, link.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Single());
        d.Set(link, 1, "127.0.0.1"); d.Set(link, 2, 50000); d.Wire(render, 0, link, 3); d.Solve();
        // The renderer sits in a non-public instance field, so reflection is how the test reaches
        // it.
        var renderer = (VRayRenderer)typeof(VRaySenderComponent).GetField("renderer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(link);
        Assert.Equal("127.0.0.1:50000", renderer.AllHosts.TrimEnd(';'));
        Assert.Equal(Resource.LiveLink_Message_Connected, link.Message);
        Assert.Equal(VRayRenderer.RendererState.AwaitingChanges, renderer.GetState());
        Assert.False(Program.Item(link, Resource.LiveLink_Menu_StartVision).Enabled);
        int renders = 0; renderer.StateChanged += (s, e) => renders += e.NewState == VRayRenderer.RendererState.Running ? 1 : 0;
        var light = d.Doc.Objects.OfType<VRayLightSphereComponent>().Single();
        d.Set(light, 1, new Point3d(7, 8, 9)); d.Solve();
        Assert.Equal(1, renders);
        Assert.Equal(new Vector(7, 8, 9).ToString(), renderer.GetPlugins<VRay.Plugins.LightSphere>().Single().Transform.Offset.ToString());


        var timeline = d.Add<VRayTimelineComponent>();
        // Timeline output 1 drives the light's input 3, so that input's values change from frame
        // to frame.
        d.Set(timeline, 0, 3); d.Wire(timeline, 0, render, (int)VRayRendererComponent.Inputs.Timeline); d.Wire(timeline, 1, light, 3); d.Solve();
        Assert.True(d.Click(link, Resource.LiveLink_Menu_ExportAnimation));
        Assert.True(renderer.Export(d.PathOf("link.vrscene")));
        Assert.Contains("interpolate(", File.ReadAllText(d.PathOf("link.vrscene")));
    }
}
