using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using VRScene;
using Xunit;

// The plug-in's start exports its definition to scene.vrscene; the viewer's start opens it and shows its node, light and camera.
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
        var at = plugins.Single(x => x.Type == "RenderView").Value("transform").Numbers().Skip(9).ToArray();
        var camera = GameObject.Find("Camera").transform.position;
        Assert.True((camera - loader.transform.TransformPoint(new Vector3((float)at[0], (float)at[1], (float)at[2]))).magnitude < 1e-3, camera.ToString());
    }
}
