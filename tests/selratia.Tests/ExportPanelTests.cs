/*
 * Ui acts like a user by calling the uGUI controls' own handlers directly: it calls pointer-click
 * handlers, sets Dropdown.value, and sets InputField text before invoking onEndEdit, so the
 * panel's listeners run without any event-system raycasts. ExportPanelTests starts the viewer,
 * opens the export panel, fills its rows and clicks the first button in "Button Row". It then
 * polls the temp folder until the files appear and the loading panel hides, and checks file names,
 * image sizes and which viewer state comes back. Open sets the static panel and dir, so it must
 * run before Export, Written or ImageSize.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// What a user does on the panels: click, type (and press Enter), select, through the uGUI controls' own events.
static class Ui
{
    /// <summary>The viewer started on a scene, loaded; animated: the camera moves over frames 0..15.</summary>
    public static SceneLoader Start(bool animated = false, params string[] options)
    {
        // The scene is written into a fresh temp folder; in animated mode, a regex turns the
        // RenderView's fixed transform ending in Vector(0, -5, 1) into an interpolation from the
        // old transform at key 0 to a rotated camera at (3, -5, 1) at key 15.
        var scene = Viewer.Scene(Viewer.TempDir());
        if (animated)
            File.WriteAllText(scene, Regex.Replace(File.ReadAllText(scene), @"RenderView view \{ transform=(Transform\(.*?\), Vector\(0, -5, 1\)\))",
                "RenderView view { transform=interpolate((0, $1), (15, Transform(Matrix(Vector(1, 0, 0), Vector(0, 0, 1), Vector(0, -1, 0)), Vector(3, -5, 1))))"));
        // The caller's options come first, then the scene file and -nodots.
        var loader = Viewer.Start(options.Concat(new[] { "-visionSceneFile", scene, "-nodots" }).ToArray());
        // Loading counts as finished only when the viewer's status reads "Done".
        Assert.True(Viewer.RunUntil(() => Viewer.Status == "Done"));
        return loader;
    }
    /// <summary>The object of that name under UI (or under), a shown one first.</summary>
    public static GameObject Find(string name, GameObject under = null) =>
        (under ?? GameObject.Find("UI")).GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).Where(g => g.name == name).OrderBy(g => !g.activeInHierarchy).First();
    /// <summary>
    /// Only handlers on the object itself are called, not those on its children, and each gets a
    /// fresh PointerEventData on the current event system.
    /// </summary>
    public static void Click(GameObject go) { foreach (var h in go.GetComponents<IPointerClickHandler>()) h.OnPointerClick(new PointerEventData(EventSystem.current)); }
    public static void Click(string name, GameObject under = null) => Click(Find(name, under));
    /// <summary>
    /// Setting Dropdown.value fires onValueChanged only when the value changes, so selecting the
    /// option already shown runs no listener.
    /// </summary>
    public static void Select(string row, int option, GameObject under = null) => Find(row, under).GetComponentInChildren<Dropdown>(true).value = option;
    public static void Type(string row, string text, GameObject under = null)
    {
        var field = Find(row, under).GetComponentInChildren<UnityEngine.UI.InputField>(true);
        field.text = text;
        // Assigning text does not raise onEndEdit, so it is invoked here to act like pressing
        // Enter.
        field.onEndEdit.Invoke(text);
    }
    /// <summary>Answers the next modal file dialog (the scene library's WinForms one) as a user: types the name, presses Save or Open.</summary>
    public static void AnswerFileDialog(string path) => new Thread(() =>
    {
        // WinForms is loaded by reflection from the assembly the scene library references, so the
        // tests need no compile-time reference to it. The thread polls up to 400 times, 50 ms
        // apart (about 20 s), and ends silently if no form opens.
        var forms = Assembly.Load(typeof(selratia.NativeAPI).Assembly.GetReferencedAssemblies().First(a => a.Name == "System.Windows.Forms"));
        for (int i = 0; i < 400; i++, Thread.Sleep(50))
        {
            var form = ((IEnumerable)forms.GetType("System.Windows.Forms.Application").GetProperty("OpenForms").GetValue(null)).Cast<object>().FirstOrDefault();
            if (form == null) continue;
            // The controls are changed through the form's Invoke, on the thread that owns the
            // dialog.
            form.GetType().GetMethod("Invoke", new[] { typeof(System.Delegate) }).Invoke(form, new object[] { new System.Action(() =>
            {
                var all = Controls(form).ToList();
                // The editable ComboBox (DropDownStyle DropDown) is taken to be the file-name box.
                var name = all.First(c => c.GetType().Name == "ComboBox" && Get(c, "DropDownStyle").ToString() == "DropDown");
                name.GetType().GetProperty("Text").SetValue(name, path);
                var button = all.First(c => c.GetType().Name == "Button" && (Get(c, "Text").Equals("Save") || Get(c, "Text").Equals("Open")));
                button.GetType().GetMethod("PerformClick").Invoke(button, null);
            }) });
            // It returns after the first form found, so each call answers only one dialog.
            return;
        }
    }) { IsBackground = true }.Start();
    static object Get(object o, string property) => o.GetType().GetProperty(property).GetValue(o);
    /// <summary>
    /// Flattens the control tree depth first, with each control listed before its descendants.
    /// </summary>
    static IEnumerable<object> Controls(object c) => ((IEnumerable)Get(c, "Controls")).Cast<object>().SelectMany(x => Controls(x).Prepend(x));
    /// <summary>The text a row shows on its right.</summary>
    public static string Text(string row, GameObject under = null) { var t = Find(row, under).transform; return (t.childCount > 0 ? t.GetChild(t.childCount - 1) : t).GetComponentInChildren<Text>(true).text; }
}

[Collection("Viewer")]
public class ExportPanelTests
{
    /// <summary>
    /// Static and shared by the class's tests; each Open replaces them.
    /// </summary>
    static GameObject panel;
    static string dir;

    static void Open(bool animated = false)
    {
        Ui.Start(animated);
        Ui.Click("Export");
        panel = Ui.Find("exportPanel");
        Assert.True(panel.activeInHierarchy);
        dir = Viewer.TempDir();
    }

    static void Export(string name)
    {
        Ui.Type("File", Path.Combine(dir, name), panel);
        // The first child of "Button Row" is the button that starts the export.
        Ui.Click(Ui.Find("Button Row", panel).transform.GetChild(0).gameObject);
    }

    static string[] Written(int files)
    {
        // Waits until at least the given number of files exist and the loading panel is hidden; on
        // timeout the viewer log becomes the failure message. The names come back sorted, so a
        // check can compare them against a fixed array.
        Assert.True(Viewer.RunUntil(() => Directory.GetFiles(dir).Length >= files && !Ui.Find("LoadingPanel").activeSelf, 2000), Viewer.Log.ToString());
        return Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f).ToArray();
    }

    static Size ImageSize(string name)
    {
        var file = Path.Combine(dir, name);
        if (name.EndsWith(".tga"))
        {
            var b = File.ReadAllBytes(file);
            // TGA stores width and height as little-endian 16-bit values at bytes 12 to 15; for
            // example, b[12] = 0 and b[13] = 1 give a width of 256.
            return new Size(b[12] | b[13] << 8, b[14] | b[15] << 8);
        }
        using (var image = new Bitmap(file)) return image.Size;
    }

    [Fact]
    public void ImageIsWrittenAtTheWindowSize()
    {
        Open();
        Export("shot.png");
        // The loading text is checked before any frame runs, so the click alone must set it.
        Assert.Equal("Exporting Image...", Ui.Find("LoadingSceneText").GetComponent<Text>().text);
        Assert.Equal(new[] { "shot.png" }, Written(1));
        Assert.Equal(new Size(Screen.width, Screen.height), ImageSize("shot.png"));
        using (var image = new Bitmap(Path.Combine(dir, "shot.png"))) Assert.Equal(255, image.GetPixel(5, 5).A); // only exr keeps an opacity channel
        // After the export, the camera must take input again.
        Assert.False(GameObject.Find("Camera").GetComponent<CameraController>().BlockInput.Value);
    }

    [Fact]
    public void ProjectResolutionTimesTheMultiplierAsJpg()
    {
        Open();
        // In resolution mode 1 with a multiplier of 2 the output must read 640 x 400, twice the
        // project's 320 x 200.
        Ui.Select("Resolution Mode", 1, panel);
        Ui.Type("Size Multiplier", "2", panel);
        Assert.StartsWith("640 x 400", Ui.Text("Output Resolution", panel));
        Ui.Type("File", Path.Combine(dir, "shot.png"), panel);
        // Choosing format 1 rewrites the extension already typed in the file field to .jpg.
        Ui.Select("Image Format", 1, panel);
        Assert.EndsWith("shot.jpg", Ui.Find("FilePathInputField", panel).GetComponent<UnityEngine.UI.InputField>().text);
        Ui.Click(Ui.Find("Button Row", panel).transform.GetChild(0).gameObject);
        Assert.Equal(new[] { "shot.jpg" }, Written(1));
        Assert.Equal(new Size(640, 400), ImageSize("shot.jpg"));
    }

    /// <summary>
    /// Camera type 1 with preset 0 must give 512 x 256, and camera type 2 with preset 1 must give
    /// 3072 x 512.
    /// </summary>
    [Theory]
    [InlineData(1, 0, "pano.png", 512, 256)]
    [InlineData(2, 1, "strip.png", 3072, 512)]
    public void PanoramaAndStripTakeThePresetSize(int camera, int preset, string file, int width, int height)
    {
        Open();
        Ui.Select("Camera Type", camera, panel);
        Ui.Select("Output Resolution", preset, panel);
        Export(file);
        Assert.Equal(new[] { file }, Written(1));
        Assert.Equal(new Size(width, height), ImageSize(file));
    }

    [Fact]
    public void PanoramaLooksDownThenUpAndGivesBackTheExposureAndTheTemporalSettings()
    {
        Open();
        var environment = GameObject.Find("Sun").GetComponent<EnvironmentController>();
        var camera = GameObject.Find("Camera").GetComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalCameraData>();
        GameObject.Find("PostProcessing").GetComponent<UnityEngine.Rendering.Volume>().profile.TryGet(out UnityEngine.Rendering.HighDefinition.ScreenSpaceReflection ssr);
        environment.AutoExposureCompensation.Value = 1.5f;
        var looks = new List<Vector3>();
        // Counts only renders into a target texture whose camera points almost straight up or down
        // (|y| above 0.99).
        camera.customRender += (c, h) => { if (h.camera.targetTexture != null && Mathf.Abs(h.camera.transform.forward.y) > 0.99f) looks.Add(h.camera.transform.forward); };
        Ui.Select("Camera Type", 1, panel);
        Ui.Select("Output Resolution", 0, panel);
        Export("pano.png");
        Written(1);
        Assert.True(looks.First().y < 0 && looks.Last().y > 0); // face 4 looks down, face 5 up
        Assert.Equal(1.5f, environment.AutoExposureCompensation.Value); // auto exposure was off: the user's compensation stays

        // Auto exposure is switched on, and 20 frames let TAA and screen-space reflections settle
        // before their values are taken.
        environment.AutoExposureON.Value = true;
        for (int i = 0; i < 20; i++) UnityEngine.Player.Frame();
        var before = (camera.TAAQuality, ssr.accumulationFactor.value);
        Export("pano2.png");
        Written(2);
        for (int i = 0; i < 20; i++) UnityEngine.Player.Frame();
        // Twenty frames after the second export, TAA quality and the SSR accumulation factor must
        // be back to the values read before it.
        Assert.Equal(before, (camera.TAAQuality, ssr.accumulationFactor.value));
    }

    [Fact]
    public void CubemapSixFilesAreNamedByFace()
    {
        Open();
        Ui.Select("Camera Type", 3, panel);
        Ui.Select("Output Resolution", 0, panel);
        Ui.Select("Image Format", 2, panel);
        Export("cube.tga");
        // The cube map writes six files whose names end in a face letter; preset 0 gives 256 x 256
        // per face.
        Assert.Equal(new[] { "cube_b.tga", "cube_d.tga", "cube_f.tga", "cube_l.tga", "cube_r.tga", "cube_u.tga" }, Written(6));
        Assert.Equal(new Size(256, 256), ImageSize("cube_f.tga"));
    }

    [Fact]
    public void SequenceWritesOneNumberedImagePerFrame()
    {
        Open(animated: true);
        Ui.Select("Output Mode", 1, panel);
        Ui.Type("Animation FPS", "10", panel);
        Ui.Type("Frame Delay", "3", panel);
        Ui.Select("Image Format", 3, panel);
        int renders = 0;
        // Counts every render into a target texture during the sequence export.
        GameObject.Find("Camera").GetComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalCameraData>().customRender += (c, h) => renders += h.camera.targetTexture != null ? 1 : 0;
        Export("seq.exr");
        Assert.Equal(Enumerable.Range(0, 5).Select(i => $"seq_0000{i}.exr").ToArray(), Written(5));
        // With 5 frames and a frame delay of 3, that is 5 * (3 + 1) = 20 renders.
        Assert.Equal(5 * (3 + 1), renders); // each frame rendered for the frame delay, then once more
    }

    [Fact]
    public void VideoIsEncodedByFfmpeg()
    {
        Open(animated: true);
        Ui.Select("Output Mode", 2, panel);
        Ui.Type("Animation FPS", "10", panel);
        Export("clip.webm");
        Assert.Equal(new[] { "clip.webm" }, Written(1));
        var probe = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("ffprobe",
            $"-v error -count_frames -show_entries stream=width,height,nb_read_frames -of csv=p=0 \"{Path.Combine(dir, "clip.webm")}\"") { RedirectStandardOutput = true, UseShellExecute = false });
        Assert.Equal($"{Screen.width},{Screen.height},5", probe.StandardOutput.ReadToEnd().Trim()); // 10 a second over 16/30 s
    }

    [Fact]
    public void AbortEndsASequenceEarly()
    {
        Open(animated: true);
        Ui.Select("Output Mode", 1, panel);
        // At 60 fps the animation gives 32 frames, so an abort made after two files still leaves
        // most of them unwritten.
        Ui.Type("Animation FPS", "60", panel);
        Export("seq.png");
        // Abort is pressed only after at least two files exist and the Exporting panel is showing.
        Assert.True(Viewer.RunUntil(() => Directory.GetFiles(dir).Length >= 2));
        Assert.True(Ui.Find("Exporting").activeSelf);
        Ui.Click("AbortExportButton");
        // Written(2) also waits for the loading panel to hide, so the count is final when it is
        // checked.
        var files = Written(2);
        Assert.InRange(files.Length, 2, 4); // of 32
        Assert.False(Ui.Find("Exporting").activeSelf);
    }

    [Fact]
    public void PathEmptiedWhileStartingWritesNothingAndGivesTheViewerBack()
    {
        Open();
        Export("shot.png");
        // The path is cleared right after the click, before any frame runs the export.
        Ui.Type("File", "", panel);
        // The predicate is never true, so this just runs the viewer to its bound; the result is
        // ignored.
        Viewer.RunUntil(() => false, 60);
        Assert.Empty(Directory.GetFiles(dir));
        Assert.False(Ui.Find("LoadingPanel").activeSelf);
        Assert.False(GameObject.Find("Camera").GetComponent<CameraController>().BlockInput.Value);
    }

    [Fact]
    public void FilePickerGivesAnUnlistedExtensionTheFirstListed()
    {
        Open();
        // The answering thread starts before the click, because the dialog is modal and blocks the
        // click until it closes.
        Ui.AnswerFileDialog(Path.Combine(dir, "shot.bmp"));
        Ui.Click("Open", panel);
        // A .bmp answer is not in the dialog's list, so the field gets the first listed extension,
        // .png.
        Assert.Equal(Path.Combine(dir, "shot.png"), Ui.Find("FilePathInputField", panel).GetComponent<UnityEngine.UI.InputField>().text);
    }
}
