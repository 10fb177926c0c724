/*
 * Builds the colour-correction panel and ties its controls, presets and string round-trip to the
 * settings objects owned by the environment controller on Sun. Each dropdown and slider is bound
 * to one of those settings, and the same objects are registered by name in persistedParams.
 * Saving, loading or resetting therefore changes what the controls show, through the settings'
 * change events. Save and Load go through native file dialogs and SettingsSerializer, while
 * SerializeString and LoadString use an in-memory UTF-8 buffer. Initialize must run before any
 * other method, since it sets envController and fills persistedParams.
 */
using System.IO;
using System.Text;
using UnityEngine;
using VUI;
using selratia;
using selratia.settings;

using Input = UnityEngine.Input;

class ColorCorrectionsUI : MonoBehaviour
{
    #region Fields (settings)
    /// <summary>
    /// Each entry pairs the dropdown text with its rich-text tooltip; an entry's position in the
    /// outer array is the index of that choice.
    /// </summary>
    private string[][] toneMappingModes =
    {
        new [] {"Disabled", "<b>Tonemapping Curve Disabled</b>\nNo tonemapping curve will be applied."},
        new [] {"ACES Curve", "<b>ACES Tone Mapping Curve</b>\nApplies the ACES tonemapping curve.\nThe image will appear more contrasty and vivid."},
    };
    #endregion

    #region Fields (implementation)

    private RowSimple buttonsRow;
    private IconButton saveButton;
    private IconButton loadButton;
    private IconButton resetButton;

    /// <summary>
    /// Name-to-setting map handed to the serializer; a setting not registered here is neither saved
    /// nor restored.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<string, ISetting> persistedParams = new System.Collections.Generic.Dictionary<string, ISetting>();
    private readonly SettingsSerializer serializer = new SettingsSerializer();
    private EnvironmentController envController;

    const string visionccExt= ".visioncc";
    /// <summary>
    /// Description and filter pattern, in that order, passed to the native file dialogs.
    /// </summary>
    static string[] presetExtension = new string[] {"*.visioncc (Vision Color Correction)", "*.visioncc"};

    #endregion

    #region Methods (public)

    public GameObject Initialize()
    {
        envController = GameObject.Find("Sun").GetComponent<EnvironmentController>();
        
        var componentFactory = new ComponentFactory(this.gameObject);
        var panel = componentFactory.Create<Panel>("ColorCorrections").Init();
        panel.AddChild<RowWithLabel>("Tonemapping Curve", "main").Init(componentFactory.Create<DropDown>("").Init(toneMappingModes, envController.ToneMapMode, containerWidth:200),
            label: "<b>Tonemapping Curve</b>\nSpecifies the type of tonemapping that will be applied to the image.\nWhen disbaled no tonemapping curve will be applied.");

        panel.AddSeparator();
        // Exposure uses a range of -4 to 4; the four rows below use -100 to 100.
        panel.AddChild<RowWithLabel> ("Exposure", "main").Init (componentFactory.Create<NumberSlider> ("").Init (
            envController.PostExposure, minValue: -4, maxValue: 4),
            label: "<b>Post Exposure</b>\nControls the post exposure value.");
        panel.AddChild<RowWithLabel>("Contrast", "main").Init (componentFactory.Create<NumberSlider> ("").Init (
                envController.PostContrast, null, 0, -100, 100, true, false, true, true), 
            label: "<b>Contrast</b>\nControls the post contrast amount ranging from -100 to 100.");
        panel.AddChild<RowWithLabel>("Saturation", "main").Init (componentFactory.Create<NumberSlider> ("").Init (
                envController.PostSaturation, null, 0, -100, 100, true, false, true, true),
            label: "<b>Saturation</b>\nControls the post saturation amount ranging from -100 to 100.");
        panel.AddChild<RowWithLabel>("Temperature", "main").Init (componentFactory.Create<NumberSlider> ("").Init (
                envController.PostTemperature, null, 0, -100, 100, true, false, true, true),
            label: "<b>Temperature</b>\nControls the post color temperature value ranging from -100 to 100.");
        panel.AddChild<RowWithLabel>("Tint", "main").Init (componentFactory.Create<NumberSlider> ("").Init (
                envController.PostTint, null, 0, -100, 100, true, false, true, true),
            label: "<b>Tint</b>\nControls the post color tint value ranging from -100 to 100.");


        buttonsRow = panel.AddChild<RowSimple>("Buttons", "main").Init();
        resetButton = buttonsRow.AddItem<IconButton>("Reset").Init(ResetCC, label: "Reset", size: 24, tooltipText: "<b>Reset Color Correction State</b>\nResets the color corrections to their default state.");
        loadButton = buttonsRow.AddItem<IconButton>("Load").Init(LoadCC, label: "Load", size: 24, tooltipText: "<b>Load Color Correction</b>\nLoads color corrections preset file.");
        saveButton = buttonsRow.AddItem<IconButton>("Save").Init(SaveCC,label: "Save", size: 24, tooltipText: "<b>Save Color Correction</b>\nSaves the color corrections as a file that can be loaded back at a later stage.");

        // These are the same objects that back the controls above, so loading a preset moves the
        // sliders and the dropdown.
        persistedParams["ToneMapMode"] = envController.ToneMapMode;
        persistedParams["PostExposure"] = envController.PostExposure;
        persistedParams["PostContrast"] = envController.PostContrast;
        persistedParams["PostSaturation"] = envController.PostSaturation;
        persistedParams["PostTemperature"] = envController.PostTemperature;
        persistedParams["PostTint"] = envController.PostTint;

        return panel.MainGO;
    }

    void SaveCC()
    {
        var filePath = NativeAPI.SaveFile("Select vision color correction file","", presetExtension);
    
        // An empty path from the dialog skips saving.
        if (filePath != "")
        {
            // The extension check is exact and case-sensitive. "look" and "look.txt" become
            // "look.visioncc" and "look.txt.visioncc", and "look.VISIONCC" also gets the suffix
            // added.
            if(Path.GetExtension(filePath) != visionccExt)
                filePath = filePath + visionccExt;
            serializer.Save(filePath, persistedParams);
        }
    }

    void LoadCC()
    {
        var filePath = NativeAPI.OpenFiles("Select vision color correction file","",presetExtension, false);

        // Only the first returned path is loaded; an empty result leaves the settings unchanged.
        if (filePath.Length > 0)
        {
            serializer.Load(filePath[0], persistedParams);
        }
    }

    void ResetCC()
    {
        // Resetting is handed to the environment controller rather than done through
        // persistedParams.
        envController.ResetColorCorrections();
    }

    public string SerializeString()
    {
        // Writes into memory instead of a file and decodes the bytes as UTF-8, producing a string
        // that LoadString can read back.
        MemoryStream buffer = new MemoryStream();
        serializer.Save(buffer, persistedParams);
        return Encoding.UTF8.GetString(buffer.ToArray());
    }

    public void LoadString(string data)
    {
        // Mirror of SerializeString: encodes the text as UTF-8 and loads it into the registered
        // settings.
        MemoryStream buffer = new MemoryStream(Encoding.UTF8.GetBytes(data));
        serializer.Load(buffer, persistedParams);
    }
    #endregion
}
