// The plug-in's start: does the host's part. It loads the plug-in, reads its info, creates the components by GUID,
// places and wires a small definition, solves it, runs the export and the render through the components' own menus.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;

public static class Program
{
    public static readonly Guid Geometry = new Guid("CE60A7D7-6561-450F-9218-A266005D230B"), Material = new Guid("8991BA2F-3099-480C-928D-B8DB658287DC"),
        Light = new Guid("A681980D-5372-4628-BB8E-8919C2110942"), Camera = new Guid("3EFBD040-7FDF-4B27-914F-58ABA4839B00"),
        Render = new Guid("F8780273-89F7-4EFF-966B-F8F0A15A77D4"), Exporter = new Guid("203846F0-2859-44DC-BBEF-4D16620A485E");

    public static int Main(string[] args)
    {
        string folder = Path.GetFullPath(args.Length > 0 ? args[0] : "output");
        Directory.CreateDirectory(folder);
        var info = Load();
        var objects = Instances.ComponentServer.ObjectIds.Select(Instances.ComponentServer.EmitObject).Where(o => o.GetType().Assembly == info.GetType().Assembly && o.Exposure != GH_Exposure.hidden).ToList();
        Console.WriteLine($"{info.Name} {info.Version} ({info.Id}), {objects.Count} objects:");
        foreach (var g in objects.GroupBy(o => o.SubCategory)) Console.WriteLine($"  {g.Key}: {string.Join(", ", g.Select(o => o.Name))}");

        var doc = NewDocument();
        var (render, exporter) = Build(doc, Path.Combine(folder, "render.png"), Path.Combine(folder, "scene.vrscene"));
        Solve(doc);
        Click(exporter, "Export");
        Click(render, "Render");
        Solve(doc);
        Console.WriteLine($"Render: {render.Message}");
        foreach (var o in doc.Objects.OfType<GH_ActiveObject>()) foreach (var m in o.RuntimeMessages(GH_RuntimeMessageLevel.Error)) Console.WriteLine($"{o.Name}: {m}");
        foreach (var f in Directory.GetFiles(folder)) Console.WriteLine($"wrote {f} ({new FileInfo(f).Length} bytes)");
        return 0;
    }

    // A box with a material, a sphere light and a camera, into the Render component (image at `image`), its scene into the Exporter (`scene`).
    public static (IGH_Component render, IGH_Component exporter) Build(GH_Document doc, string image, string scene)
    {
        var geometry = Place(doc, Geometry); var material = Place(doc, Material); var light = Place(doc, Light);
        var camera = Place(doc, Camera); var render = Place(doc, Render); var exporter = Place(doc, Exporter);
        Set(geometry.Params.Input[0], new Box(Plane.WorldXY, new Interval(-1, 1), new Interval(-1, 1), new Interval(0, 2)));
        Wire(material, 0, geometry, 1);
        Set(light.Params.Input[1], new Point3d(3, -4, 5));
        Set(render.Params.Input[3], image);
        Set(render.Params.Input[4], 320, 240);
        Wire(camera, 0, render, 5); Wire(light, 0, render, 6); Wire(geometry, 0, render, 7);
        Wire(render, 0, exporter, 0);
        Set(exporter.Params.Input[1], scene);
        return (render, exporter);
    }

    // Loads the plug-in from beside this program, as the host loads it from its folder, and reads its info.
    public static GH_AssemblyInfo Load()
    {
        var plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VRayForGrasshopper.dll"));
        return (GH_AssemblyInfo)Activator.CreateInstance(plugin.GetTypes().First(t => typeof(GH_AssemblyInfo).IsAssignableFrom(t)));
    }
    // A document shown on the editor's canvas, as the host opens one.
    public static GH_Document NewDocument()
    {
        var doc = new GH_Document();
        Instances.ActiveCanvas = new Grasshopper.GUI.Canvas.GH_Canvas { Document = doc };
        Instances.DocumentEditor.Controls.Add(Instances.ActiveCanvas);
        return doc;
    }
    public static IGH_Component Place(GH_Document doc, Guid id)
    {
        var c = (IGH_Component)Instances.ComponentServer.EmitObject(id);
        doc.AddObject(c, false);
        return c;
    }
    public static void Set(IGH_Param input, params object[] values) { ((IGH_PersistentParam)input).SetPersistentObjects(values); input.ExpireSolution(false); }
    public static void Wire(IGH_Component from, int output, IGH_Component to, int input) { to.Params.Input[input].AddSource(from.Params.Output[output]); to.Params.Input[input].ExpireSolution(false); }
    // Solves, then runs the solutions the components scheduled (the host's timer would).
    public static void Solve(GH_Document doc) { doc.NewSolution(false); for (int i = 0; i < 100 && doc.RunScheduledSolution(); i++) { } }

    // The item with this text in the object's context menu, built as the canvas would.
    public static ToolStripMenuItem Item(IGH_DocumentObject obj, string text)
    {
        var menu = new ContextMenuStrip();
        obj.AppendMenuItems(menu);
        return menu.Items.OfType<ToolStripMenuItem>().FirstOrDefault(i => i.Text.Replace("&", "") == text);
    }
    // Clicks the item if it is enabled.
    public static bool Click(IGH_DocumentObject obj, string text) { var i = Item(obj, text); if (i?.Enabled != true) return false; i.PerformClick(); return true; }
}
