// Starts the viewer in this process as a user starts it: the process's command line holds the options, the engine and the scene library are fresh, the Player builds the scene.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using selratia;
using UnityEngine;
using Xunit;

[CollectionDefinition("Viewer", DisableParallelization = true)]
public class ViewerCollection { }

static class Viewer
{
    // the runtime's own setter of the command line that Environment.GetCommandLineArgs (and so AppArgs.Parse) reads
    [DllImport("__Internal")] static extern int mono_runtime_set_main_args(int argc, string[] argv);

    public static StringWriter Log;

    /// <summary>A fresh process state whose command line is Player.exe with the options; the log goes to Log.</summary>
    public static string[] Fresh(params string[] options)
    {
        var args = options.Prepend("Player.exe").ToArray();
        mono_runtime_set_main_args(args.Length, args);
        UnityEngine.Player.Reset();
        NativeAPI.Destroy();
        Resources.Folder = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Program).Assembly.CodeBase).LocalPath), "Resources");
        Console.SetOut(Log = new StringWriter());
        Console.SetError(Log);
        return options;
    }

    /// <summary>The Player's scene after its first frame, where the scripts' Start ran.</summary>
    public static SceneLoader Start(params string[] options)
    {
        Fresh(options);
        Program.BuildScene();
        UnityEngine.Player.Frame();
        return GameObject.Find("RootNode").GetComponent<SceneLoader>();
    }

    /// <summary>Puts the scene library in the state Init leaves when it passes; only tests do this, as Init never passes here.</summary>
    public static void InitPassed() => typeof(NativeAPI).GetField("initPassed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, true);

    /// <summary>Tests of the jobs behind the licence check begin there: Init refused; the library is put as after a passed Init and the start's code past the check runs.</summary>
    public static void BehindLicenceCheck(SceneLoader loader)
    {
        Assert.Equal(SceneLoader.State.FatalError_NoLicense, loader.CurrentState.Value);
        NativeAPI.Destroy();
        InitPassed();
        loader.StartBehindLicenceCheck();
    }

    public static bool RunUntil(Func<bool> done, int maxFrames = 400)
    {
        for (int i = 0; i < maxFrames && !done(); i++) UnityEngine.Player.Frame();
        return done();
    }

    /// <summary>A value the scripts set with Shader.SetGlobal*, as the engine stand-in keeps it.</summary>
    public static object ShaderGlobal(string name) => ((System.Collections.IDictionary)typeof(Shader).GetField("globals", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null))[name];

    public static string Status => GameObject.Find("info_status").GetComponent<UnityEngine.UI.Text>().text;

    public static string TempDir() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "viewer-" + Guid.NewGuid().ToString("N"))).FullName;

    /// <summary>Writes a scene text file: two meshes on two nodes with a material, a light, a camera and a 320x200 output.</summary>
    public static string Scene(string dir, string name = "scene")
    {
        Directory.CreateDirectory(dir);
        var file = Path.Combine(dir, name + ".vrscene");
        File.WriteAllText(file, @"SettingsOutput output { img_width=320; img_height=200; }
GeomStaticMesh quad { vertices=ListVector(Vector(0, 0, 0), Vector(1, 0, 0), Vector(1, 1, 0), Vector(0, 1, 0)); faces=ListInt(0, 1, 2, 0, 2, 3); }
GeomStaticMesh tri { vertices=ListVector(Vector(0, 0, 1), Vector(1, 0, 1), Vector(1, 1, 1)); faces=ListInt(0, 1, 2); }
BRDFDiffuse red { color=Color(1, 0, 0); }
MtlSingleBRDF redMtl { brdf=red; }
Node node1 { geometry=quad; material=redMtl; transform=Transform(Matrix(Vector(1, 0, 0), Vector(0, 1, 0), Vector(0, 0, 1)), Vector(0, 0, 0)); }
Node node2 { geometry=tri; material=redMtl; transform=Transform(Matrix(Vector(1, 0, 0), Vector(0, 1, 0), Vector(0, 0, 1)), Vector(2, 0, 0)); }
LightOmni lamp { transform=Transform(Matrix(Vector(1, 0, 0), Vector(0, 1, 0), Vector(0, 0, 1)), Vector(0, 0, 3)); intensity=10; }
RenderView view { transform=Transform(Matrix(Vector(1, 0, 0), Vector(0, 0, 1), Vector(0, -1, 0)), Vector(0, -5, 1)); fov=0.8; }
");
        return file;
    }
}
