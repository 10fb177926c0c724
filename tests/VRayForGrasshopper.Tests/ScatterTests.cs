/*
 * Builds scatter setups on a unit box or a curve, then checks the GeomScatter plugin in the
 * exported scene. Geometry wraps a shape in a static geometry component. Scatter wires the target,
 * every model and an optional scattering kind into a Scatter component, and ComponentSteps.Export
 * exports it through the Render's Geometries input. Each test then reads counts, mode, model
 * structure and area-modifier lists from that one plugin.
 */
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using VRayForGrasshopper;
using Xunit;

// The Scatter component with its scattering kinds, models and area modifiers, into the exported scene.
public class ScatterTests
{
    const int Geometries = (int)VRayRendererComponent.Inputs.Geometries;
    static IGH_Component Geometry(Definition d, object shape) { var g = d.Add<VRayStaticGeometryComponent>(); d.Set(g, 0, shape); return g; }
    static IGH_Component Scatter(Definition d, IGH_Component target, IGH_Component scattering, params IGH_Component[] models)
    {
        var scatter = d.Add<VRayScatterComponent>();
        d.Wire(target, 0, scatter, (int)VRayScatterComponent.Inputs.Targets);
        foreach (var m in models) d.Wire(m, 0, scatter, (int)VRayScatterComponent.Inputs.Models);
        // A null scattering leaves the input unwired, as the area-modifier test does.
        if (scattering != null) d.Wire(scattering, 0, scatter, (int)VRayScatterComponent.Inputs.Scattering);
        return scatter;
    }

    [Fact]
    public void SurfaceScatterOfGeometryLightAndProxyModels()
    {
        var d = new Definition(); var (_, exporter) = d.Sample();
        // The sample's exporter writes box.vrmesh first, so the proxy model has a file to load.
        d.Set(exporter, 1, d.PathOf("box.vrmesh")); d.Solve(); Assert.True(d.Click(exporter, "Export"));
        var proxy = d.Add<VRayProxyMeshComponent>(); d.Set(proxy, 0, d.PathOf("box.vrmesh"));
        var light = d.Add<VRayLightSphereComponent>();
        var surface = d.Add<VRayScatteringSurfaceComponent>(); d.Set(surface, 1, 50);
        // Scatters three models over a brep box: a quad geometry, a sphere light and the proxy.
        var scatter = Scatter(d, Geometry(d, Brep.CreateFromBox(ComponentSteps.UnitBox)), surface, Geometry(d, ComponentSteps.Quad()), light, proxy);
        d.Set(scatter, (int)VRayScatterComponent.Inputs.MaxCount, 7); d.Set(scatter, (int)VRayScatterComponent.Inputs.Seed, 42);
        var scene = ComponentSteps.Export(d, Geometries, scatter);
        Assert.Empty(d.Errors);
        var geom = scene.OfType("GeomScatter").Single();
        Assert.Equal("42", geom["seed"]); Assert.Equal("7", geom["instance_count_limit"]); Assert.Equal("50", geom["surface_random_count"]);
        Assert.Equal(((int)VRayScatteringGoo.ScatteringMode.Surface).ToString(), geom["scatter_type"]);
        // Each of the three models is top-level, marked by parent -1 in model_parents.
        Assert.Equal(3, geom.Value("model_parents").Numbers().Count(p => p == -1));
        Assert.Single(scene.OfType("GeomInstancer"));
        // Every preview mode, picked from the menu and then solved, must still draw the scatter.
        foreach (var type in new[] { Resource.Menu_Preview_Full, Resource.Menu_Preview_BBoxes, Resource.Menu_Preview_Points })
        {
            Assert.True(ComponentSteps.Click(scatter, type)); d.Solve();
            Assert.True(ComponentSteps.Preview(scatter) > 0, type);
        }
    }

    [Fact]
    public void VolumeScatter()
    {
        var d = new Definition();
        var volume = d.Add<VRayScatteringVolumeComponent>(); d.Set(volume, 0, 12);
        var scatter = Scatter(d, Geometry(d, Brep.CreateFromBox(ComponentSteps.UnitBox)), volume, Geometry(d, ComponentSteps.Quad()));
        var geom = ComponentSteps.Export(d, Geometries, scatter).OfType("GeomScatter").Single();
        Assert.Empty(d.Errors);
        Assert.Equal("12", geom["volume_random_count"]);
        Assert.Equal(((int)VRayScatteringGoo.ScatteringMode.Volume).ToString(), geom["scatter_type"]);
    }

    [Fact]
    public void SplineScatterAlongACurve()
    {
        var d = new Definition();
        var spline = d.Add<VRayScatteringSplineComponent>(); d.Set(spline, 0, 0.25);
        var curve = new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Point3d(4, 3, 0) });
        var scatter = Scatter(d, Geometry(d, curve), spline, Geometry(d, ComponentSteps.Quad()));
        var geom = ComponentSteps.Export(d, Geometries, scatter).OfType("GeomScatter").Single();
        Assert.Empty(d.Errors);
        Assert.Equal("0.25", geom["spline_spacing"]);
        // The three-point polyline becomes one spline with three vertices.
        Assert.Equal(new[] { 3.0 }, geom.Value("spline_vertex_counts").Numbers());
    }

    [Fact]
    public void AreaModifierFromGeometryAndFromACurve()
    {
        var d = new Definition();
        var byMesh = d.Add<VRayScatteringAreaModifierComponent>(); var byCurve = d.Add<VRayScatteringAreaModifierComponent>();
        // The first modifier takes the quad from Quad(2) with 0.5 on input 3; the second takes a
        // two-point line with 1 on input 5.
        d.Wire(Geometry(d, ComponentSteps.Quad(2)), 0, byMesh, 0); d.Set(byMesh, 3, 0.5);
        d.Wire(Geometry(d, new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(1, 1, 0) })), 0, byCurve, 0); d.Set(byCurve, 5, 1);
        var scatter = Scatter(d, Geometry(d, Brep.CreateFromBox(ComponentSteps.UnitBox)), null, Geometry(d, ComponentSteps.Quad()));
        d.Wire(byMesh, 0, scatter, (int)VRayScatterComponent.Inputs.AreaModifiers); d.Wire(byCurve, 0, scatter, (int)VRayScatterComponent.Inputs.AreaModifiers);
        Assert.True(ComponentSteps.Click(byMesh, Resource.Component_Menu_ShowControls));
        var scene = ComponentSteps.Export(d, Geometries, scatter);
        Assert.Empty(d.Errors);
        var geom = scene.OfType("GeomScatter").Single();
        Assert.Equal(2, geom.Value("area_modifiers").Args.Count);
        Assert.Single(scene.OfType("GeomScatterSpline"));
        // The lists follow wiring order, so the mesh modifier's 0.5 density comes first.
        Assert.Equal(new[] { 0.5, 1.0 }, geom.Value("area_modifiers_density").Numbers());
        Assert.Equal(new[] { 0.0, 1.0 }, geom.Value("area_modifiers_operation").Numbers());
        // Show Controls on the mesh modifier must have added exactly two parameters feeding its
        // inputs. The geometry component on its input 0 is not a parameter, so it is not counted.
        Assert.Equal(2, d.Doc.Objects.Count(o => o is IGH_Param p && p.Recipients.Any(r => byMesh.Params.Input.Contains(r))));
    }
}
