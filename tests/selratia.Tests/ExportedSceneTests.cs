/*
 * Checks that the viewer opens scene files exported by the Grasshopper example. The first test
 * runs Example.exe under mono as a separate process that writes scene.vrscene, reads the node,
 * light and RenderView back with SceneText, and compares them with the viewer's objects and
 * camera. The second test loads the example through the extern alias example, builds and solves
 * the definition in this process, places two components by GUID, wires them to render input 7, and
 * clicks Export.
 */
extern alias example;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using VRScene;
using Xunit;

// The plug-in's start exports its definition to scene.vrscene; the viewer's start opens it and shows its node, light and camera.
// The plug-in's definition with a clipper and a matte infinite plane, placed with the start's steps in this process, is shown too.
[Collection("Viewer")]
public class ExportedSceneTests
{
    [Fact]
    public void ViewerShowsTheSceneThePluginExported()
    {
        var dir = Viewer.TempDir();
        var example = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../002_VRayForGrasshopper/Example/bin/Debug/Example.exe"));
        using (var p = Process.Start(new ProcessStartInfo("mono", $"\"{example}\" \"{dir}\"") { UseShellExecute = false, RedirectStandardOutput = true }))
        {
            // Standard output is read to the end before WaitForExit, so the child cannot stall on
            // a full pipe.
            p.StandardOutput.ReadToEnd();
            Assert.True(p.WaitForExit(60000) && p.ExitCode == 0);
        }
        var file = Path.Combine(dir, "scene.vrscene");
        var plugins = SceneText.Read(file);
        string Named(string type) => plugins.Single(x => x.Type == type).Name;

        var loader = Viewer.Start("-visionSceneFile", file, "-nodots");
        Assert.True(Viewer.RunUntil(() => Viewer.Status == "Done"));
        Assert.NotNull(loader.transform.Find(Named("Node")).GetComponent<MeshFilter>().sharedMesh);
        Assert.NotNull(loader.transform.Find(Named("LightSphere")).GetComponent<HDAdditionalLightData>());
        // A Transform has nine matrix numbers followed by the three offset numbers, so Skip(9)
        // leaves the camera position.
        var at = plugins.Single(x => x.Type == "RenderView").Value("transform").Numbers().Skip(9).ToArray();
        var camera = GameObject.Find("Camera").transform.position;
        // The scene position is mapped through the loader's transform and must match the camera
        // within 1e-3.
        Assert.True((camera - loader.transform.TransformPoint(new Vector3((float)at[0], (float)at[1], (float)at[2]))).magnitude < 1e-3, camera.ToString());
    }

    [Fact]
    public void ViewerShowsTheClipperAndTheInfinitePlaneThePluginExported()
    {
        var dir = Viewer.TempDir();
        var file = Path.Combine(dir, "scene.vrscene");
        example::Program.Load();
        var doc = example::Program.NewDocument();
        var (render, exporter) = example::Program.Build(doc, Path.Combine(dir, "render.png"), file);
        var clipper = example::Program.Place(doc, new Guid("0992854D-09AC-453C-AE97-D94EFA08A20F"));
        example::Program.Set(clipper.Params.Input[1], new Rhino.Geometry.Plane(new Rhino.Geometry.Point3d(0, 0, 1), Rhino.Geometry.Vector3d.ZAxis));
        var plane = example::Program.Place(doc, new Guid("54FA8C67-BD39-4A5D-8C46-0B391756C842"));
        example::Program.Set(plane.Params.Input[2], true); // Matte: the plane's material is wrapped
        // Both the clipper and the plane go to the same render input, 7.
        example::Program.Wire(clipper, 0, render, 7);
        example::Program.Wire(plane, 0, render, 7);
        example::Program.Solve(doc);
        Assert.True(example::Program.Click(exporter, "Export"));

        Viewer.Start("-visionSceneFile", file, "-nodots");
        Assert.True(Viewer.RunUntil(() => Viewer.Status == "Done"));
        Assert.Equal(1, Viewer.ShaderGlobal("VRayClipperCount"));
        Assert.Contains(Graphics.drawn, d => d.Length == 8); // the infinite plane's draw (Graphics.DrawMesh)
    }
}
