/*
 * Each test starts the viewer through Viewer.Start with one command-line option or environment
 * variable, runs frames, and checks the scene, log, files or NativeAPI state that result. Options
 * whose work only runs once the licence check passes go through Viewer.BehindLicenceCheck first.
 * The collection runs these tests one at a time, so a variable set with WithEnv stays within its
 * own test.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using selratia;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using Xunit;
using SceneManager = selratia.dots.SceneManager;

// One test per command-line option and environment variable of AppArgs, each through the Player's start.
[Collection("Viewer")]
public class StartTests
{
    /// <summary>
    /// Reads a private instance field of the SceneManager on the loader's object and returns the
    /// runtime type name of the object it holds. The tests compare concrete classes this way. A
    /// renamed field makes GetField return null and the call throw.
    /// </summary>
    static string Manager(SceneLoader loader, string field) =>
        typeof(SceneManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(loader.GetComponent<SceneManager>()).GetType().Name;

    /// <summary>
    /// The finally clears the variable even when an assertion inside run throws. Passing null
    /// removes the variable, which is how the first two DOTS cases leave it unset.
    /// </summary>
    static void WithEnv(string name, string value, System.Action run)
    {
        Environment.SetEnvironmentVariable(name, value);
        try { run(); } finally { Environment.SetEnvironmentVariable(name, null); }
    }

    [Fact]
    public void VisionSceneFileBuildsTheSceneWithoutTheLicenceCheck()
    {
        // This test never calls BehindLicenceCheck, yet the scene is still built, with state None
        // once the status reads Done.
        var loader = Viewer.Start("-visionSceneFile", Viewer.Scene(Viewer.TempDir()), "-nodots");
        Assert.True(Viewer.RunUntil(() => Viewer.Status == "Done"));
        Assert.Equal(SceneLoader.State.None, loader.CurrentState.Value);
        foreach (var name in new[] { "node1", "node2" })
        {
            var node = loader.transform.Find(name);
            Assert.NotNull(node.GetComponent<MeshFilter>().sharedMesh);
            Assert.Equal("redMtl", node.GetComponent<MeshRenderer>().sharedMaterial.name);
        }
        Assert.Equal(HDLightType.Point, loader.transform.Find("lamp").GetComponent<HDAdditionalLightData>().type);
        var camera = GameObject.Find("Camera").transform.position;
        // The RenderView position (0, -5, 1) is in the scene's space, so it is mapped through the
        // root's transform before the 1e-3 comparison.
        Assert.True((camera - loader.transform.TransformPoint(new Vector3(0, -5, 1))).magnitude < 1e-3, camera.ToString());
    }

    [Fact]
    public void BinSceneFileVariableStartsTheBinarySceneMode() => WithEnv("VRAY_VISION_BIN_SCENE_FILE", Viewer.Scene(Viewer.TempDir()), () =>
    {
        var loader = Viewer.Start();
        // The variable's value becomes visionSceneFile, and after the first frame the loader is in
        // LoadingInitial.
        Assert.Equal(Environment.GetEnvironmentVariable("VRAY_VISION_BIN_SCENE_FILE"), loader.appArgs.visionSceneFile);
        Assert.Equal(SceneLoader.State.LoadingInitial, loader.CurrentState.Value);
    });

    [Fact]
    public void SceneFileRunsToTheLicenceCheckAndLoadsBehindIt()
    {
        var loader = Viewer.Start("-sceneFile", Viewer.Scene(Viewer.TempDir()));
        // With no licence, the log reports it and loading stops in FatalError_NoLicense until
        // BehindLicenceCheck resumes it.
        Assert.Contains("No licence", Viewer.Log.ToString());
        Viewer.BehindLicenceCheck(loader);
        Assert.True(Viewer.RunUntil(() => loader.transform.Find("lamp") != null));
    }

    [Fact]
    public void OutputImageWritesThePngAtTheSceneSizeAndQuits()
    {
        var png = Path.Combine(Viewer.TempDir(), "out.png");
        var loader = Viewer.Start("-sceneFile", Viewer.Scene(Path.GetDirectoryName(png)), "-outputImage", png, "-testsInterval", "0");
        Viewer.BehindLicenceCheck(loader);
        UnityEngine.Player.Run(400);
        // A frame count under 400 shows the player quit on its own once the image was written.
        Assert.True(Time.frameCount < 400);
        using (var image = new Bitmap(png))
            Assert.Equal(new System.Drawing.Size(320, 200), image.Size);
        // An output-image run leaves the server stopped even past the check.
        Assert.False(NativeAPI.ServerStarted);
    }

    [Fact]
    public void TestsIntervalIsTheWaitBeforeTheCapture()
    {
        var png = Path.Combine(Viewer.TempDir(), "out.png");
        var loader = Viewer.Start("-sceneFile", Viewer.Scene(Path.GetDirectoryName(png)), "-outputImage", png, "-testsInterval", "30");
        Viewer.BehindLicenceCheck(loader);
        Assert.True(Viewer.RunUntil(() => Viewer.Status == "Done"));
        int optimized = Time.frameCount;
        Assert.True(Viewer.RunUntil(() => File.Exists(png)));
        // If Done is reached at frame 100, the file appears at frame 129: 129 - 100 + 1 = 30
        // frames waited.
        Assert.Equal(30, Time.frameCount - optimized + 1); // the frame that optimized is the first waited
    }

    [Fact]
    public void RecursiveRenderDirWritesOneJpgPerSceneBesideIt()
    {
        var root = Viewer.TempDir();
        var dir = Path.Combine(root, "scenes");
        Viewer.Scene(dir, "a");
        Viewer.Scene(Path.Combine(dir, "sub"), "b");
        Viewer.BehindLicenceCheck(Viewer.Start("-recursiveRenderDir", dir, "-testsInterval", "0"));
        UnityEngine.Player.Run(800);
        // With no output dir given, images from both the top folder and its sub folder land flat
        // in an "out" folder beside "scenes". The sort removes any dependence on GetFiles order.
        var images = Array.ConvertAll(Directory.GetFiles(Path.Combine(root, "out")), Path.GetFileName);
        Array.Sort(images);
        Assert.Equal(new[] { "a.jpg", "b.jpg" }, images);
    }

    [Fact]
    public void RecursiveRenderOutputDirTakesTheImages()
    {
        var dir = Path.Combine(Viewer.TempDir(), "scenes");
        var output = Viewer.TempDir();
        Viewer.Scene(dir, "a");
        Viewer.BehindLicenceCheck(Viewer.Start("-recursiveRenderDir", dir, "-recursiveRenderOutputDir", output, "-testsInterval", "0"));
        UnityEngine.Player.Run(400);
        Assert.True(File.Exists(Path.Combine(output, "a.jpg")));
    }

    [Fact]
    public void PortIsTheServersAndTheServerStartsBehindTheCheck()
    {
        var loader = Viewer.Start("-port", "5000");
        Assert.Equal(5000, NativeAPI.Port);
        Viewer.BehindLicenceCheck(loader);
        // Here the server starts once the check is passed, whereas -noServer keeps it stopped.
        Assert.True(NativeAPI.ServerStarted);
    }

    [Fact]
    public void NoServerLeavesTheServerStopped()
    {
        Viewer.BehindLicenceCheck(Viewer.Start("-noServer"));
        Assert.False(NativeAPI.ServerStarted);
    }

    [Fact]
    public void VrayDirIsTheSdkFolder()
    {
        var dir = Viewer.TempDir();
        Viewer.Start("-vrayDir", dir);
        Assert.Equal(dir, NativeAPI.AppsdkDir);
    }

    [Fact]
    public void PersistentDirHoldsTheSettings()
    {
        var dir = Path.Combine(Viewer.TempDir(), "persistent");
        var scene = Viewer.Scene(dir);
        Viewer.Start("-visionSceneFile", scene, "-persistentDir", dir);
        GameObject.Find("Camera").GetComponent<CameraController>().FlySpeed.Value = 7;
        // Run(0) ends the session at once, so the quit callbacks write settings.xml.
        UnityEngine.Player.Run(0);
        Assert.Contains("FlySpeed", File.ReadAllText(Path.Combine(dir, "settings.xml")));

        Viewer.Start("-visionSceneFile", scene, "-persistentDir", dir);
        UnityEngine.Player.Frame();
        Assert.Equal(7, GameObject.Find("Camera").GetComponent<CameraController>().FlySpeed.Value);
    }

    [Fact]
    public void ResolutionSetsTheScreenBehindTheCheck()
    {
        // The resolution is given as width, capital X, height.
        Viewer.BehindLicenceCheck(Viewer.Start("-resolution", "800X600"));
        Assert.Equal((800, 600), (Screen.width, Screen.height));
    }

    [Theory]
    [InlineData("0", "SketchUp")]
    [InlineData("1", "Rhino")]
    public void HostAppPicksTheKeymap(string host, string keymap)
    {
        Viewer.Start("-hostApp", host);
        // Host 0 selects the SketchUp keymap and host 1 selects Rhino.
        Assert.Equal(keymap, UnityEngine.Object.FindObjectOfType<InputManager>().currentKeymap.Value.ToString());
    }

    [Fact]
    public void StayOnTopKeepsTheWindowOnTop()
    {
        Viewer.BehindLicenceCheck(Viewer.Start("-stayOnTop"));
        Assert.True(NativeAPI.WindowOnTop);
    }

    [Theory]
    [InlineData("-dots", null, "NodeMgrDOTS")]
    [InlineData("-nodots", null, "NodeMgrGameObject")]
    [InlineData("-dots", "1", "NodeMgrGameObject")]
    public void DotsOptionsPickTheNodeManager(string option, string noDots, string manager) =>
        WithEnv("VRAY_VISION_NO_DOTS", noDots, () => Assert.Equal(manager, Manager(Viewer.Start(option), "nodeMgr")));

    [Fact]
    public void GrassComputeShaderZeroPicksTheEntityGrass() =>
        Assert.Equal("GrassMgrDOTS", Manager(Viewer.Start("-grassComputeShader", "0"), "grassMgr"));

    [Fact]
    public void VsyncVariableZeroTurnsVSyncOff() => WithEnv("VRAY_VISION_VSYNC", "0", () =>
    {
        Viewer.Start();
        // The FPSController setting and the engine's vSyncCount are both checked, so the variable
        // reaches both.
        Assert.False(GameObject.Find("Camera").GetComponent<FPSController>().VSyncOn.Value);
        Assert.Equal(0, QualitySettings.vSyncCount);
    });

    [Fact]
    public void HelpPrintsTheOptionsAndQuits()
    {
        Viewer.Start("-help");
        Assert.Contains("-visionSceneFile     path", Viewer.Log.ToString());
        UnityEngine.Player.Run(10);
        // The frame count stays at 1, so -help quits before any of the ten further frames.
        Assert.Equal(1, Time.frameCount);
    }

    [Fact]
    public void MalformedValueIsReportedAndEndsWithCodeOne()
    {
        // The height after "x" is missing, so parsing fails with the FormatException message and
        // Run returns exit code 1.
        Viewer.Start("-resolution", "800x");
        Assert.Contains("Error: Input string was not in a correct format.", Viewer.Log.ToString());
        Assert.Equal(1, UnityEngine.Player.Run(10));
    }

    [Fact]
    public void LogFileIsAcceptedAndTakesTheLog()
    {
        var log = Path.Combine(Viewer.TempDir(), "viewer.log");
        // Main is called with the options that Fresh returns, which do not include Player.exe. It
        // returns 0 for -help and writes its output to the -logFile path.
        Assert.Equal(0, Program.Main(Viewer.Fresh("-logFile", log, "-help")));
        Assert.Contains("-visionSceneFile     path", File.ReadAllText(log));
    }
}
