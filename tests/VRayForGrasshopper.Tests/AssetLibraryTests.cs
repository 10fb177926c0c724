/*
 * Drives the package component through the library menu, the package input, the download command
 * and an interactive render, then checks what it outputs, warns about and exports. Each test makes
 * a new definition and sets HOME through Home before it adds the component. It then writes a
 * package folder, named by a fresh GUID, whose package.txt gives a name and the files. The
 * sample's own exporter makes the box files through PutFiles: before the package is read or, in
 * the download test, only after its warning has shown.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using VRayForGrasshopper;
using Xunit;

// The asset library component on the library client's stand-in: a local folder, "cosmos" under the home folder.
public class AssetLibraryTests
{
    // A package of the Example's box mesh and material, exported by the plug-in, at the medium level of detail; its name holds a space.
    static string MakePackage(Definition d, IGH_Component exporter, bool inPlace)
    {
        // The folder name is the GUID that the tests later compare with packId and pass as the
        // package input. CreateDirectory also makes the cosmos folder when it is absent.
        string id = Guid.NewGuid().ToString(), dir = Directory.CreateDirectory(Path.Combine(d.PathOf("cosmos"), id)).FullName;
        File.WriteAllText(Path.Combine(dir, "package.txt"), "Garden Bench\n10 box.vrmesh\n18 box.vrmat\n"); // Geometry|Med, Material|Med
        // With inPlace false only the listing exists, so the component finds a package whose files
        // are not there yet.
        if (inPlace) PutFiles(d, exporter, dir);
        return id;
    }

    static void PutFiles(Definition d, IGH_Component exporter, string dir)
    {
        // Input 1 of the exporter takes the mesh path, and the solve runs before the Export
        // command is clicked.
        d.Set(exporter, 1, Path.Combine(dir, "box.vrmesh")); d.Solve(); Assert.True(d.Click(exporter, "Export"));
        // Single needs exactly one simple material component in the sample; all of its output
        // materials go into the one .vrmat file.
        var material = d.Doc.Objects.OfType<VRayMaterialSimpleComponent>().Single().Params.Output[0].VolatileData.AllData(true).Cast<VRayMaterialGoo>().ToArray();
        Assert.Equal(1, VRayGlobal.SaveAsVRMat(material, Path.Combine(dir, "box.vrmat")));
    }

    /// <summary>
    /// Polls done while Application.DoEvents pumps Windows messages, so work posted back to the UI
    /// thread can finish. After 10 seconds the final assert fails the test if done is still false.
    /// </summary>
    static void Until(Func<bool> done) { for (var t = DateTime.Now; !done() && DateTime.Now - t < TimeSpan.FromSeconds(10);) Application.DoEvents(); Assert.True(done()); }

    // The package parameter's library menu as it opens: the list is read in the background.
    static ToolStripMenuItem Library(IGH_Component cosmos)
    {
        var item = Program.Item(cosmos.Params.Input[0], Resource.ProxyCosmos_Menu_SetFromLibrary);
        // OnDropDownOpened is protected, so reflection calls it to start the background listing,
        // just as opening the menu would.
        typeof(ToolStripDropDownItem).GetMethod("OnDropDownOpened", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(item, new object[] { EventArgs.Empty });
        Until(() => item.DropDownItems.Count == 0 || item.DropDownItems[0].Text != Resource.ProxyCosmos_Menu_Pending);
        return (ToolStripMenuItem)item.DropDownItems[0];
    }

    [Fact]
    public void ListedPackagePreviewsAndRenders()
    {
        // Home is made before the component is added, and using disposes it when the test ends,
        // even after a failed assert.
        var d = new Definition(); using var home = new Home(d.Folder);
        var (render, exporter) = d.Sample();
        var cosmos = d.Add<VRayProxyCosmosComponent>();
        Assert.Empty(Library(cosmos).DropDownItems);
        var id = MakePackage(d, exporter, true);
        Library(cosmos).DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "Garden Bench").PerformClick();
        var goo = (VRayProxyCosmosGoo)cosmos.Params.Output[0].VolatileData.AllData(true).Single();
        // The output's packId must be the GUID of the folder that MakePackage created.
        Assert.Equal(Guid.Parse(id), goo.packId.Id);
        Assert.Equal(24, ((VRayProxyCosmosComponent)cosmos).GetAsset(goo.packId).PreviewMesh.Vertices.Count);
        // Output 0 of the component feeds renderer input 7, so the export holds the package's mesh
        // and material.
        d.Wire(cosmos, 0, render, 7); d.Solve();
        var scene = d.Export(render);
        var mesh = scene.Single(p => p.Type == "GeomMeshFile");
        Assert.Contains("box.vrmesh", mesh["file"]);
        Assert.StartsWith("Garden Bench_", mesh.Name); // the plugins are named after the package, space and all
        var node = scene.Single(p => p.Type == "Node" && p.Value("geometry").Atom == mesh.Name);
        Assert.Contains(scene, p => p.Name == node.Value("material").Atom && p.Type == "MtlSingleBRDF");
    }

    [Fact]
    public void DownloadEndsWhenTheFilesAreInPlace()
    {
        var d = new Definition(); using var home = new Home(d.Folder);
        var (_, exporter) = d.Sample();
        var cosmos = d.Add<VRayProxyCosmosComponent>();
        var id = MakePackage(d, exporter, false);
        // The package is listed but its files are absent, so the solve warns that a download is
        // available; the name from package.txt fills in the message.
        d.Set(cosmos, 0, new CosmosIDGoo(id)); d.Solve();
        Assert.Equal(string.Format(Resource.ProxyCosmos_Warning_DownloadAvailable, "Garden Bench"), cosmos.RuntimeMessages(GH_RuntimeMessageLevel.Warning).Single());
        PutFiles(d, exporter, Path.Combine(d.PathOf("cosmos"), id));
        Assert.True(d.Click(cosmos, Resource.ProxyCosmos_Menu_Download));
        // The test waits for the canvas to be enabled again, and the next assert checks that
        // solutions were turned back on too.
        Until(() => Instances.ActiveCanvas.Enabled);
        Assert.True(GH_Document.EnableSolutions);
        d.Solve();
        Assert.Empty(cosmos.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
        var goo = (VRayProxyCosmosGoo)cosmos.Params.Output[0].VolatileData.AllData(true).Single();
        // With ?. a missing preview fails this equality instead of throwing.
        Assert.Equal(24, ((VRayProxyCosmosComponent)cosmos).GetAsset(goo.packId).PreviewMesh?.Vertices.Count);
    }

    [Fact]
    public void EveryLightOfALightFileIsPlaced()
    {
        var d = new Definition(); using var home = new Home(d.Folder);
        var (render, exporter) = d.Sample();
        var cosmos = d.Add<VRayProxyCosmosComponent>();
        var id = MakePackage(d, exporter, true);
        var dir = Path.Combine(d.PathOf("cosmos"), id);
        // a light with no intensity parameter (LightAmbientMax) leaves the rest of its file in place
        File.AppendAllText(Path.Combine(dir, "package.txt"), "34 lights.vrmat\n"); // Light|Med
        const string T = "Transform(Matrix(Vector(1, 0, 0), Vector(0, 1, 0), Vector(0, 0, 1)), Vector(0, 0, 0))";
        // The file holds two plugins in this order: the ambient light without intensity, then the
        // omni light with intensity 2.
        File.WriteAllText(Path.Combine(dir, "lights.vrmat"), "<vrmat>"
            + "<plugin name=\"amb\" type=\"LightAmbientMax\" group=\"\"><param name=\"enabled\" type=\"bool\">1</param><param name=\"color\" type=\"color\">Color(1, 1, 1)</param><param name=\"transform\" type=\"transform\">" + T + "</param></plugin>"
            + "<plugin name=\"omni\" type=\"LightOmni\" group=\"\"><param name=\"enabled\" type=\"bool\">1</param><param name=\"intensity\" type=\"float\">2</param><param name=\"color\" type=\"color\">Color(1, 1, 1)</param><param name=\"transform\" type=\"transform\">" + T + "</param></plugin>"
            + "</vrmat>");
        d.Set(cosmos, 0, new CosmosIDGoo(id)); d.Wire(cosmos, 0, render, 7); d.Solve();
        var scene = d.Export(render);
        // The omni light is the file's second plugin, and its name must end in _light_1.
        var omni = scene.Single(p => p.Type == "LightOmni");
        Assert.EndsWith("_light_1", omni.Name);
        Assert.True(d.Click(render, Resource.Renderer_Menu_RenderInteractive));
        var renderer = ((VRayRendererComponent)render).Renderer;
        d.Set(cosmos, (int)VRayProxyCosmosComponent.Inputs.Intensity, 3.0); d.Solve();
        Assert.Empty(d.Errors);
        var lit = renderer.GetPlugins<VRay.Plugins.LightOmni>().Single();
        // The expected 6 is the file's intensity 2 times the input 3, read from the running
        // renderer's plugin and compared as text.
        Assert.Equal("6", lit.GetValue("intensity").ToString());
        Assert.True(d.Click(render, Resource.Renderer_Menu_Stop));
    }

    // The library's folder is "cosmos" under the home folder: each test gets its own home. Solutions and canvas are left on.
    sealed class Home : IDisposable
    {
        /// <summary>
        /// A field initializer runs before the constructor body, so the old HOME is saved before it
        /// is replaced.
        /// </summary>
        readonly string old = Environment.GetEnvironmentVariable("HOME");
        public Home(string dir) => Environment.SetEnvironmentVariable("HOME", dir);
        public void Dispose() { Environment.SetEnvironmentVariable("HOME", old); GH_Document.EnableSolutions = Instances.ActiveCanvas.Enabled = true; }
    }
}
