/*
 * Drives the toolbar panels as a user would, through clicks, typed text, dropdown choices, slider
 * values, pointer events and simulated key presses. Each test then checks the resulting controller
 * values, post-processing volume settings and active UI objects. Every test starts the viewer
 * itself with Ui.Start or Viewer.Start. Frames advance only through UnityEngine.Player.Frame or
 * Viewer.RunUntil, so a key state set on Keyboard.current takes effect only after a frame has run.
 */
using System.IO;
using System.Linq;
using selratia;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.UI;
using Xunit;

// The toolbar's panels and the controls they are made of, each driven as a user drives it.
[Collection("Viewer")]
public class PanelTests
{
    /// <summary>
    /// Reads component T from the profile of the PostProcessing object's Volume. If the profile has
    /// no T, TryGet leaves c null, so a caller reading a field from it would throw.
    /// </summary>
    static T Post<T>() where T : VolumeComponent { GameObject.Find("PostProcessing").GetComponent<Volume>().profile.TryGet(out T c); return c; }

    [Fact]
    public void AnimationBarPlaysLoopsRewindsAndSeeks()
    {
        var animation = Ui.Start(animated: true).GetComponent<AnimationController>();
        var bar = Ui.Find("AnimationUI");
        Assert.True(bar.activeInHierarchy);
        // 16 frames at 30 a second last about 0.53 s, and the label shows that as 00:01, not
        // 00:00.
        Assert.Equal("00:01", Ui.Text("TotalTime", bar)); // 16 frames at 30 a second
        var camera = GameObject.Find("Camera").transform;

        // Setting Slider.value raises its change event as a drag does, and that is what should
        // reach Progress.
        Ui.Find("Timeline", bar).GetComponentInChildren<Slider>().value = 0.5f;
        Assert.Equal(0.5f, animation.Progress.Value);
        // The mid-timeline position is kept so that rewinding to time 0 must visibly move the
        // camera.
        var middle = camera.position;
        Ui.Click("Rewind", bar);
        Assert.Equal(0, animation.CurrentTime.Value);
        Assert.NotEqual(middle, camera.position);

        // Repeat is clicked before Play so looping is already on while it plays; the second Play
        // click further down toggles playback off.
        Ui.Click("Repeat", bar);
        Ui.Click("Play", bar);
        Assert.True(animation.Playing.Value && animation.LoopAnimation.Value);
        // Passes only if CurrentTime moves past 0 within the run limit RunUntil applies.
        Assert.True(Viewer.RunUntil(() => animation.CurrentTime.Value > 0));
        Ui.Click("Play", bar);
        Assert.False(animation.Playing.Value);
    }

    [Fact]
    public void ColourCorrectionsDriveTheVolumesResetAndRoundTripAPreset()
    {
        Ui.Start();
        Ui.Click("ColorCorrections");
        var panel = GameObject.Find("UI/ColorCorrections");
        // Index 1 of the curve dropdown is the choice that Check expects to read back as ACES.
        Ui.Select("Tonemapping Curve", 1, panel);
        Ui.Type("Exposure", "1.5", panel);
        Ui.Type("Contrast", "20", panel);
        // Saturation is set through its slider rather than typed, so both input paths are covered.
        Ui.Find("Saturation", panel).GetComponentInChildren<Slider>().value = -30;
        Ui.Type("Temperature", "40", panel);
        Ui.Type("Tint", "-10", panel);
        // Reads the Tonemapping, ColorAdjustments and WhiteBalance components fresh on every call
        // and compares the values as tuples, so one failure reports the whole group.
        void Check(TonemappingMode mode, float exposure, float contrast, float saturation, float temperature, float tint)
        {
            Assert.Equal(mode, Post<Tonemapping>().mode.value);
            Assert.Equal((exposure, contrast, saturation), (Post<ColorAdjustments>().postExposure.value, Post<ColorAdjustments>().contrast.value, Post<ColorAdjustments>().saturation.value));
            Assert.Equal((temperature, tint), (Post<WhiteBalance>().temperature.value, Post<WhiteBalance>().tint.value));
        }
        Check(TonemappingMode.ACES, 1.5f, 20, -30, 40, -10);

        // The path is given without an extension; the File.Exists check below shows that Save
        // appends ".visioncc".
        var preset = Path.Combine(Viewer.TempDir(), "look");
        // The dialog's answer is set before the click, because the Save click is what asks for a
        // path.
        Ui.AnswerFileDialog(preset);
        Ui.Click("Save", panel);
        Assert.True(File.Exists(preset + ".visioncc"));

        Ui.Click("Reset", panel);
        Check(TonemappingMode.None, 0, 0, 0, 0, 0);
        // Reset must also rewrite the input field's text, not only the volume values.
        Assert.Equal("0", Ui.Find("Exposure", panel).GetComponentInChildren<UnityEngine.UI.InputField>().text);

        // Load is given the full name, including the extension Save added.
        Ui.AnswerFileDialog(preset + ".visioncc");
        Ui.Click("Load", panel);
        Check(TonemappingMode.ACES, 1.5f, 20, -30, 40, -10);
        Assert.Equal(1, Ui.Find("Tonemapping Curve", panel).GetComponentInChildren<Dropdown>().value);

        // on a comma-decimal locale a typed dot still separates the decimals
        var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        // Under de-DE a culture-aware parse would treat the dot as a group separator and read 5
        // instead of 0.5. The finally block restores the culture so later tests do not run under
        // de-DE.
        try { Ui.Type("Exposure", "0.5", panel); } finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
        Assert.Equal(0.5f, Post<ColorAdjustments>().postExposure.value);
    }

    [Fact]
    public void InfoPanelKeymapSwitchesTheShortcutsAndTheirHelp()
    {
        Ui.Start();
        Ui.Click("Info");
        var panel = Ui.Find("InfoPanel");
        // Index 0 of Navigation Mode selects the SketchUp keymap, and index 1 selects the Rhino
        // one.
        Ui.Select("Navigation Mode", 0, panel);
        Assert.Equal(InputManager.Keymap.SketchUp, Object.FindObjectOfType<InputManager>().currentKeymap.Value);
        Assert.Equal(keyboardShortcuts.scketupShortcutsString, Ui.Find("Text", panel).GetComponent<Text>().text);
        Ui.Select("Navigation Mode", 1, panel);
        Assert.Equal(keyboardShortcuts.rhinoShortcutsString, Ui.Find("Text", panel).GetComponent<Text>().text);
    }

    [Fact]
    public void ToolbarShowsOnePanelAtATime()
    {
        Ui.Start();
        Ui.Click("Export");
        // Opening Info while Export is open must close Export, and a second click on Info then
        // closes Info as well.
        Ui.Click("Info");
        Assert.True(Ui.Find("InfoPanel").activeSelf);
        Assert.False(Ui.Find("exportPanel").activeSelf);
        Ui.Click("Info");
        Assert.False(Ui.Find("InfoPanel").activeSelf);
    }

    [Fact]
    public void LiveLinkTogglesUnbindTheCameraAndTheSun()
    {
        // -noServer keeps host changes limited to what the test queues through NativeAPI.
        var loader = Viewer.Start("-sceneFile", Viewer.Scene(Viewer.TempDir()), "-noServer");
        Viewer.BehindLicenceCheck(loader);
        Assert.True(Viewer.RunUntil(() => Viewer.Status == "Done"));
        var camera = GameObject.Find("Camera").transform;
        void HostMovesTheCameraTo(float x)
        {
            // The matrix maps local y to world z and local z to world -y, and places the view at
            // (x, -5, 1), the same point At checks against in loader space.
            var view = new selratia.Camera { name = "view", fovH = 0.8f, zoom = 1, metersScale = 1, photometricScale = 0.002094395f, upAxis = new Vec3(0, 0, 1),
                transform = new Mat4 { m00 = 1, m21 = 1, m12 = -1, m03 = x, m13 = -5, m23 = 1, m33 = 1 } };
            NativeAPI.Queue(h => h.Handle(colibri.Action.Replace, view));
        }
        bool At(float x) => (camera.position - loader.transform.TransformPoint(new Vector3(x, -5, 1))).magnitude < 1e-3;
        HostMovesTheCameraTo(1);
        // One frame lets the queued Replace be handled before the position is read.
        UnityEngine.Player.Frame();
        Assert.True(At(1));

        Ui.Click("LiveLink", Ui.Find("Toolbar"));
        var panel = Ui.Find("LiveLinkPanel");
        // The row's second child is clicked as the toggle itself.
        Ui.Click(Ui.Find("Link Camera", panel).transform.GetChild(1).gameObject);
        Assert.False(loader.SyncCamera.Value);
        HostMovesTheCameraTo(4);
        // The condition is never true, so this simply runs to the limit, giving the host move time
        // to apply if unlinking had failed.
        Viewer.RunUntil(() => false, 100);
        Assert.True(At(1));
        // The sun stays linked until its own toggle is clicked, so the two toggles are
        // independent.
        Assert.True(loader.SyncSun.Value);
        Ui.Click(Ui.Find("Link Sun", panel).transform.GetChild(1).gameObject);
        Assert.False(loader.SyncSun.Value);
    }

    [Fact]
    public void BinarySceneHasNoLiveLinkToggle()
    {
        Ui.Start();
        // Transform.Find returns null when the ToolbarRow/LiveLink path is missing, so the toggle
        // is absent rather than hidden.
        Assert.Null(Ui.Find("Toolbar").transform.Find("ToolbarRow/LiveLink"));
    }

    [Fact]
    public void BottomLineTellsTheMeasurementStep()
    {
        Ui.Start();
        // The z key is held for exactly one frame and then released, so the tool starts from a
        // single press.
        Keyboard.current.zKey.isPressed = true;
        UnityEngine.Player.Frame();
        Keyboard.current.zKey.isPressed = false;
        Assert.True(Ui.Find("BottomInfoPanelText").activeInHierarchy);
        Assert.Equal("Measurement tool - Select the first point.", Ui.Find("BottomInfoPanelText").GetComponent<Text>().text);
        Keyboard.current.escapeKey.isPressed = true;
        UnityEngine.Player.Frame();
        Assert.False(Ui.Find("BottomInfoPanelText").activeInHierarchy);
    }

    [Fact]
    public void HideUiToggleAndF12HideAndShowTheToolbar()
    {
        Ui.Start();
        // Export is opened first so the hide toggle is shown to close an open panel as well. After
        // F12 only the toolbar, the FPS counter and the status are checked.
        Ui.Click("Export");
        Ui.Click("HideUIToggle");
        Assert.False(Ui.Find("Toolbar").activeSelf || Ui.Find("FPSCounter").activeSelf || Ui.Find("info_status").activeSelf || Ui.Find("exportPanel").activeSelf);
        Keyboard.current.f12Key.isPressed = true;
        UnityEngine.Player.Frame();
        Assert.True(Ui.Find("Toolbar").activeSelf && Ui.Find("FPSCounter").activeSelf && Ui.Find("info_status").activeSelf);
    }

    [Fact]
    public void SafeFrameBarsCoverWhatIsOutsideTheSceneAspect()
    {
        Ui.Start();
        Ui.Select("SafeFrame", 1, Ui.Find("Toolbar"));
        UnityEngine.Player.Frame();
        var camera = GameObject.Find("Camera").GetComponent<UnityEngine.Camera>();
        // The camera's pixel aspect must match 320 by 200, which is 1.6, to two decimal places,
        // with both bars covering the rest.
        Assert.Equal(320f / 200, camera.pixelWidth / (float)camera.pixelHeight, 2);
        Assert.True(Ui.Find("SafeFramePanels_firstPanel").activeSelf && Ui.Find("SafeFramePanels_secondPanel").activeSelf);
    }

    [Fact]
    public void ProgressBarStretchesItsSoftMaximumToTheBoundValue()
    {
        var progress = new UIParam<float>(130);
        // The bound value 130 exceeds maxValue 100. A Unity Slider clamps its value to its
        // maximum, so reading 130 back shows the maximum was raised rather than the value being
        // cut down to 100.
        var bar = VUI.ComponentFactory.Create<VUI.ProgressBar>(new GameObject("Bars"), "ProgressBar").Init(progress, maxValue: 100);
        Assert.Equal(130, progress.Value);
        Assert.Equal(130, bar.MainGO.GetComponentInChildren<Slider>().value);
    }

    [Fact]
    public void TooltipShowsAfterHoveringASecond()
    {
        Ui.Start();
        var export = Ui.Find("Export");
        // Every pointer-enter handler on the button receives the event, as the event system would
        // deliver it on hover.
        foreach (var h in export.GetComponents<IPointerEnterHandler>()) h.OnPointerEnter(new PointerEventData(EventSystem.current) { position = new Vector2(20, 700) });
        Assert.True(Viewer.RunUntil(() => Ui.Find("tooltip").activeSelf, 200));
        Assert.StartsWith("<b>Export</b>", Ui.Find("tooltip").transform.Find("text").GetComponent<Text>().text);
    }
}
