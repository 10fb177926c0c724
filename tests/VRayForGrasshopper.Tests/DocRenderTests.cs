using Grasshopper.Kernel;
using VRayForGrasshopper;
using Xunit;

// The RendererDoc component: its scene goes to the host's render plug-in, which is not installed here.
public class DocRenderTests
{
    [Fact]
    public void WithoutTheHostRenderPluginItSaysSoAndOffersNoRender()
    {
        var d = new Definition(); var (render, _) = d.Sample();
        var doc = d.Add<VRayRendererDocComponent>();
        d.Wire(render, 0, doc, 0); d.Solve();
        Assert.Equal(new[] { Resource.RendererDoc_Error_VfRNotLoaded }, doc.RuntimeMessages(GH_RuntimeMessageLevel.Error));
        Assert.False(Program.Item(doc, Resource.RendererDoc_Menu_RenderInRhino).Enabled);
        Assert.False(Program.Item(doc, Resource.RendererDoc_Menu_RenderAnimationInRhino).Enabled);
    }
}
