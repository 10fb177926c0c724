using System.IO;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;
using Xunit;

// Settings set on the panels in one session are there in the next one with the same -persistentDir.
[Collection("Viewer")]
public class SettingsTests
{
    [Fact]
    public void PanelValuesComeBackInTheNextSession()
    {
        var dir = Path.Combine(Viewer.TempDir(), "persistent");
        Ui.Start(false, "-persistentDir", dir);
        Ui.Select("SafeFrame", 2, Ui.Find("Toolbar"));
        Ui.Click("ColorCorrections");
        Ui.Select("Tonemapping Curve", 1, GameObject.Find("UI/ColorCorrections"));
        UnityEngine.Player.Run(0); // the window is closed: quit callbacks run
        Assert.True(File.Exists(Path.Combine(dir, "settings.xml")));

        Ui.Start(false, "-persistentDir", dir);
        Assert.Equal(CameraController.ViewportFitType.Size, GameObject.Find("Camera").GetComponent<CameraController>().ViewportFit.Value);
        Assert.Equal(2, Ui.Find("SafeFrame").GetComponent<Dropdown>().value);
        Assert.Equal(1, Ui.Find("Tonemapping Curve").GetComponentInChildren<Dropdown>(true).value);
        GameObject.Find("PostProcessing").GetComponent<Volume>().profile.TryGet(out Tonemapping tonemapping);
        Assert.Equal(TonemappingMode.ACES, tonemapping.mode.value);
    }
}
