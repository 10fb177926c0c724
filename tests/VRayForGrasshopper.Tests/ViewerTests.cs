using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

public class ViewerTests
{
    // The viewer's start (001_selratia/Player, built beside its project) opens the exported scene with -visionSceneFile.
    [Fact]
    public void ViewerLoadsTheExportedScene()
    {
        var d = new Definition(); var (_, exporter) = d.Sample(); d.Click(exporter, "Export");
        string scene = d.PathOf("scene.vrscene"), log = d.PathOf("player.log"), text = "";
        var player = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../001_selratia/Player/bin/Debug/Player.exe"));
        Assert.True(File.Exists(player), "build 001_selratia/Player first");
        using (var p = Process.Start(new ProcessStartInfo("mono", $"\"{player}\" -visionSceneFile \"{scene}\" -logFile \"{log}\"") { UseShellExecute = false }))
        {
            var expected = $"Read {VRScene.SceneText.Read(scene).Count} plugins from {scene}";
            for (int i = 0; i < 600 && !text.Contains(expected) && !p.HasExited; i++) { Thread.Sleep(100); text = Read(log); }
            if (!p.HasExited) p.Kill();
            Assert.Contains(expected, Read(log));
        }
    }

    static string Read(string file)
    {
        if (!File.Exists(file)) return "";
        using (var r = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))) return r.ReadToEnd();
    }
}
