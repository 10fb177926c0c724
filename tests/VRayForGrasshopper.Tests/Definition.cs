using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using VRScene;

// A definition on a fresh document, placed, wired and solved as the host does (the Example's steps), in its own temp folder.
public class Definition
{
    static Definition() => Program.Load();
    public readonly GH_Document Doc = Program.NewDocument();
    public readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "VRayForGrasshopper.Tests", Guid.NewGuid().ToString("N"))).FullName;

    public string PathOf(string name) => Path.Combine(Folder, name);
    public T Add<T>() where T : IGH_DocumentObject, new() => (T)Add(new T().ComponentGuid);
    public IGH_DocumentObject Add(Guid id) => Program.Place(Doc, id);
    public void Set(IGH_Component c, int input, params object[] values) => Program.Set(c.Params.Input[input], values);
    public void Wire(IGH_Component from, int output, IGH_Component to, int input) => Program.Wire(from, output, to, input);
    public void Solve() => Program.Solve(Doc);
    public bool Click(IGH_DocumentObject o, string item) => Program.Click(o, item);
    public string[] Errors => Doc.Objects.OfType<GH_ActiveObject>().SelectMany(o => o.RuntimeMessages(GH_RuntimeMessageLevel.Error)).ToArray();

    // The Example's definition (box, material, light, camera, Render → Exporter); image and scene go to this folder.
    public (IGH_Component render, IGH_Component exporter) Sample() { var r = Program.Build(Doc, PathOf("render.png"), PathOf("scene.vrscene")); Solve(); return r; }

    // Exports the render component's scene through an Exporter placed for it and reads the plugins back.
    public List<ScenePlugin> Export(IGH_Component render, string name = "export.vrscene")
    {
        var exporter = (IGH_Component)Add(Program.Exporter);
        Wire(render, 0, exporter, 0); Set(exporter, 1, PathOf(name)); Solve();
        Click(exporter, "Export");
        return SceneText.Read(PathOf(name));
    }
}
