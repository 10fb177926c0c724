using System.Linq;
using Grasshopper.Kernel;
using VRayForGrasshopper;
using Xunit;

public class VRMatTests
{
    // The material's "Save as .vrmat" menu item, its file dialog answered as a user does; the file then comes back through the VRMat parameter.
    [Fact]
    public void SavedMaterialLoadsBack()
    {
        var d = new Definition(); var (render, _) = d.Sample();
        var material = d.Doc.Objects.OfType<VRayMaterialSimpleComponent>().Single();
        d.Set(material, 3, 2.5); d.Solve();
        ComponentSteps.Answer(d.PathOf("m.vrmat"));
        Assert.True(ComponentSteps.Click(material, Resource.Generic_Menu_SaveVRMat));
        Assert.True(System.IO.File.Exists(d.PathOf("m.vrmat")));
        d.Set(material, 3, 1.3);
        var param = new VRayMaterialVRMatFloatingParam(); d.Doc.AddObject(param, false);
        param.FilePath = d.PathOf("m.vrmat");
        var input = d.Doc.Objects.OfType<VRayStaticGeometryComponent>().Single().Params.Input[1];
        input.RemoveAllSources(); input.AddSource(param); input.ExpireSolution(false); d.Solve();
        Assert.Equal(2.5, d.Export(render).Single(p => p.Type == "BRDFVRayMtl").Value("fresnel_ior").Number, 6);
    }
}
