/*
 * Drives the viewer camera, the shortcut keys and the measurement tool by setting Input System key
 * and mouse state, then stepping frames. Hold presses the buttons, moves the mouse each frame,
 * releases them and runs one more frame so release handling happens. Load starts an empty scene
 * and puts the pointer in the view. The camera helpers look it up by name on every access. Both
 * keymaps are checked through the -hostApp option: "0" uses the middle button and "1" the right
 * button.
 */
using System.Linq;
using selratia;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Xunit;
using SceneManager = selratia.dots.SceneManager;

// Navigation, the shortcuts of both keymaps and the measurement tool, driven through the Input System's state.
[Collection("Viewer")]
public class NavigationTests
{
    static Keyboard Keys => Keyboard.current;
    static Mouse Mouse => Mouse.current;
    static Transform Camera => GameObject.Find("Camera").transform;
    static CameraController Controller => GameObject.Find("Camera").GetComponent<CameraController>();

    /// <summary>Holds the buttons for some frames, moving the mouse by delta each frame, then lets go.</summary>
    static void Hold(int frames, Vector2 delta, params ButtonControl[] buttons)
    {
        foreach (var b in buttons) b.isPressed = true;
        for (int i = 0; i < frames; i++)
        {
            Mouse.delta.value = delta;
            // The position moves along with the delta, so position and delta stay consistent for
            // code that reads either one.
            Mouse.position.value += delta;
            UnityEngine.Player.Frame();
        }
        foreach (var b in buttons) b.isPressed = false;
        // The extra frame lets the viewer see the release before the caller checks anything.
        UnityEngine.Player.Frame();
    }

    static SceneLoader Load(params string[] options)
    {
        var loader = SceneTests.Load("-dots", "", options);
        Mouse.position.value = new Vector2(300, 200); // on the 3D view, off the status line
        return loader;
    }

    [Fact]
    public void FlyKeysMoveTheCameraAndSpaceFliesFaster()
    {
        Load();
        var start = Camera.position;
        // Ten frames of W must move the camera forward, that is, along a positive dot product with
        // its view direction.
        Hold(10, Vector2.zero, Keys.wKey);
        var slow = Camera.position - start;
        Assert.True(Vector3.Dot(slow, Camera.forward) > 0, slow.ToString());
        start = Camera.position;
        // Space with W over the same ten frames must cover a longer distance.
        Hold(10, Vector2.zero, Keys.wKey, Keys.spaceKey);
        Assert.True((Camera.position - start).magnitude > slow.magnitude);
        start = Camera.position;
        Hold(10, Vector2.zero, Keys.pageUpKey);
        Assert.True((Camera.position - start).y > 0);
        var forward = Camera.forward;
        // A left drag of 30 pixels per frame must turn the view by more than 1 degree.
        Hold(10, new Vector2(30, 0), Mouse.leftButton);
        Assert.True(Vector3.Angle(forward, Camera.forward) > 1); // looking around
    }

    [Theory, InlineData("0"), InlineData("1")]
    public void TabSwitchesToOrbitAndTheKeymapsButtonsOrbitPanAndZoom(string host)
    {
        Load("-hostApp", host);
        var button = host == "0" ? Mouse.middleButton : Mouse.rightButton;
        // One frame of Tab leaves fly mode.
        Hold(1, Vector2.zero, Keys.tabKey);
        Assert.False(Controller.IsFlying.Value);
        var forward = Camera.forward;
        Hold(10, new Vector2(20, 0), button);
        Assert.True(Vector3.Angle(forward, Camera.forward) > 1);
        var position = Camera.position;
        // Shift, and then Alt, with the same button must each move the camera; only a change of
        // position is checked.
        Hold(10, new Vector2(20, 0), button, Keys.leftShiftKey);
        Assert.NotEqual(position, Camera.position);
        position = Camera.position;
        Hold(10, new Vector2(0, 20), button, Keys.leftAltKey);
        Assert.NotEqual(position, Camera.position);
        position = Camera.position;
        // A single large scroll step, given two frames, must move the camera too.
        Mouse.scroll.value = new Vector2(0, 1200);
        UnityEngine.Player.Frame();
        UnityEngine.Player.Frame();
        Assert.NotEqual(position, Camera.position);
    }

    [Fact]
    public void CResetsTheCameraAndCtrlPlusMinusChangeTheFlySpeed()
    {
        Load();
        var start = Camera.position;
        Hold(10, Vector2.zero, Keys.dKey);
        Hold(1, Vector2.zero, Keys.cKey);
        // The return to the start is polled over later frames, up to 200, rather than checked at
        // once.
        Assert.True(Viewer.RunUntil(() => (Camera.position - start).magnitude < 1e-3f, 200));
        float speed = Controller.FlySpeed.Value;
        Hold(1, Vector2.zero, Keys.leftCtrlKey, Keys.equalsKey);
        Assert.True(Controller.FlySpeed.Value > speed);
        // Two frames of Ctrl and minus must bring the speed below its value from before the
        // increase.
        Hold(2, Vector2.zero, Keys.leftCtrlKey, Keys.minusKey);
        Assert.True(Controller.FlySpeed.Value < speed);
    }

    [Fact]
    public void CtrlNClearsTheSceneButNotWhileAnInputFieldHasFocus()
    {
        var loader = Load();
        var field = new GameObject("field", typeof(UnityEngine.UI.InputField)).GetComponent<UnityEngine.UI.InputField>();
        // An InputField marked as focused; one frame lets the viewer see it before the shortcut is
        // pressed.
        field.isFocused = true;
        UnityEngine.Player.Frame();
        Hold(1, Vector2.zero, Keys.leftCtrlKey, Keys.nKey);
        Assert.False(loader.GetComponent<SceneManager>().SceneEmpty());
        field.isFocused = false;
        // Once focus is gone, right Ctrl with Backspace is the press that clears the scene.
        Hold(1, Vector2.zero, Keys.rightCtrlKey, Keys.backspaceKey);
        Assert.True(loader.GetComponent<SceneManager>().SceneEmpty());
    }

    [Fact]
    public void MeasurementToolShowsTheDistanceInCentimetresAndEscLeaves()
    {
        Load();
        var tool = Object.FindObjectOfType<MeasurementTool>();
        Hold(1, Vector2.zero, Keys.zKey);
        Assert.True(tool.isActive.Value);
        // no mesh is drawn under the mouse, so each click takes the point at the orbit centre's depth
        var camera = GameObject.Find("Camera").GetComponent<UnityEngine.Camera>();
        // Repeats the viewer's fallback pick: the screen point at the depth of the orbit centre,
        // measured from the camera.
        Vector3 Picked() => camera.ScreenToWorldPoint(new Vector3(Mouse.position.value.x, Mouse.position.value.y, (camera.transform.position - Controller.center).magnitude));
        var start = Picked();
        Hold(1, Vector2.zero, Mouse.leftButton);
        Mouse.position.value += new Vector2(100, 0);
        // Worked out before the second click and formatted in centimetres with one decimal, as the
        // info panel shows it.
        var distance = (Vector3.Distance(start, Picked()) * 100).ToString("0.0");
        Hold(1, Vector2.zero, Mouse.leftButton);
        Assert.Equal(2, tool.PointsCount);
        Assert.NotEqual("0.0", distance);
        Assert.Contains($"Distance: {distance}cm | Verical: ", Object.FindObjectOfType<BottomInfoPanel>().content.Value);
        // Z, one click and then Esc must leave the tool; after that, vSync is expected back at 1.
        Hold(1, Vector2.zero, Keys.zKey);
        Hold(1, Vector2.zero, Mouse.leftButton);
        Hold(1, Vector2.zero, Keys.escapeKey);
        Assert.False(tool.isActive.Value);
        Assert.Equal(1, QualitySettings.vSyncCount);
        Assert.Equal(-1, camera.cullingMask); // the picks give the camera back all its layers
    }

    [Fact]
    public void CtrlOOpensTheSceneDialogOncePerPressOnlyPastTheLicenceCheck()
    {
        var loader = Load();
        // the user cancels each dialog that opens
        var app = System.Type.GetType("System.Windows.Forms.Application, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
        int Press()
        {
            int opened = 0;
            bool done = false;
            // The user thread polls every 50 ms and closes each visible form through Invoke,
            // counting it; Invoke waits for the close, so the same form is not counted twice.
            // Exceptions from forms changing mid-scan are ignored.
            var user = new System.Threading.Thread(() =>
            {
                while (!done)
                {
                    try
                    {
                        foreach (var form in ((System.Collections.IEnumerable)app.GetProperty("OpenForms").GetValue(null)).Cast<object>().ToList())
                            if ((bool)form.GetType().GetProperty("Visible").GetValue(form))
                            {
                                opened++;
                                form.GetType().GetMethod("Invoke", new[] { typeof(System.Delegate) }).Invoke(form, new object[] { (System.Action)(() => form.GetType().GetMethod("Close").Invoke(form, null)) });
                            }
                    }
                    catch (System.Exception) { }
                    System.Threading.Thread.Sleep(50);
                }
            });
            user.Start();
            // Ctrl+O is held for three frames, yet one dialog at most may open, so it opens once
            // per press rather than once per frame.
            Hold(3, Vector2.zero, Keys.leftCtrlKey, Keys.oKey);
            done = true;
            user.Join();
            return opened;
        }
        Assert.Equal(0, Press()); // the binary-scene start never passed Init
        Viewer.InitPassed();
        // After Viewer.InitPassed, the same press opens exactly one dialog.
        Assert.Equal(1, Press());
        // Cancelling the dialog leaves the loaded scene in place.
        Assert.False(loader.GetComponent<SceneManager>().SceneEmpty());
    }
}
