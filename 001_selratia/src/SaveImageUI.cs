/*
 * Builds the export panel and runs exports from it. Initialize creates every row bound to the
 * public UIParam values, then wires change handlers so that the output resolution, file extension,
 * visible rows and enabled dropdown options follow the capture type, media type, window size and
 * scene state. Export is a coroutine: it records and switches off render settings that would spoil
 * the capture, blocks camera input, waits three frames, then hands off to the still or animation
 * path. Both paths carry one onFinish callback that restores every recorded setting and hides the
 * loading panel. Initialize must run before any other method, since they all use the objects it
 * creates.
 */
using selratia;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using VUI;
using Camera = UnityEngine.Camera;

class SaveImageUI : MonoBehaviour
{
  public enum ExportMediaType { Image, ImageSequence, Video }
  public enum ExportCaptureType { Standart, SphericalPanorama, Cubemap6x1, Cubemap6x6}

	/// <summary>
	/// Cap in pixels on either output side; updateOutputResolution scales both sides down together
	/// when one side exceeds it.
	/// </summary>
	const float maxResolution = 8192f;

	/// <summary>
	/// The index in this list is the ImageFormat value. The first string is the extension without
	/// its dot, used in file paths, and the second is the dropdown label.
	/// </summary>
	string[][] imageExtensions = new string[][] {
		new string[]{"png", "<b>png</b>"},
		new string[]{"jpg", "<b>jpg</b>"},
    new string[]{"tga", "<b>tga</b>"},
		new string[]{"exr", "<b>exr</b>"}
	};

  string[][] videoExtensions = new string[][] {
		new string[]{"webm", "<b>webm</b>"}
	};

	/// <summary>
	/// Index 0 takes the size from the camera's pixel size and index 1 from the scene's output
	/// size; updateOutputResolution only checks for 0.
	/// </summary>
	string[][] resolutionModeOptions = new string[][] {
		new string[]{"From Vision Window"},
		new string[]{"From Project"}
	};

	/// <summary>
	/// These labels only describe the choices. The captured size comes from sizeMap at the selected
	/// index, which these lists share through outputResolutionCube.
	/// </summary>
	string[][] outputResolutionEquirecOptions = new string[][]
	{
    new string[]{"512 x 256", "<b>0.5K</b>"},
    new string[]{"1024 x 512", "<b>1K</b>"},
    new string[]{"2048 x 1024", "<b>2K</b>"},
    new string[]{"4096 x 2048", "<b>4K</b>"},
    new string[]{"8192 x 4096", "<b>8K</b>"},
  };

  /// <summary>
  /// This list has only four entries, so the shared index is limited to 3 when Cubemap6x1 is
  /// chosen.
  /// </summary>
  string[][] outputResolutionCube6x1Options = new string[][]
	{
    new string[]{"1536 x 256", "<b>0.25K</b>"},
    new string[]{"3072 x 512", "<b>0.5K</b>"},
    new string[]{"6144 x 1024", "<b>1K</b>"},
    new string[]{"12288 x 2048", "<b>2K</b>"},
  };

  string[][] outputResolutionCube6x6Options = new string[][]
	{
    new string[]{"256 x 256", "<b>0.25K</b>"},
    new string[]{"512 x 512", "<b>0.5K</b>"},
    new string[]{"1024 x 1024", "<b>1K</b>"},
    new string[]{"2048 x 2048", "<b>2K</b>"},
    new string[]{"4096 x 4096", "<b>4K</b>"},
  };

  /// <summary>
  /// The order must match ExportCaptureType, because the dropdown writes the selected index
  /// straight into the enum through IntParam.
  /// </summary>
  string[][] exportCaptureTypes = new string[][]
  {
    new string[]{"Standard"},
    new string[]{"VR Spherical Panorama"},
    new string[]{"VR Cubemap 6x1"},
    new string[]{"VR Cubemap 6 images"},
  };

	string[][] exportMediaTypes = new string[][] {
		new string[]{"Image"},
		new string[]{"Image sequence"},
		new string[]{"Video"},
	};

  AnimationController animationController;
  CameraController camController;
  FPSController fpsController;
	EnvironmentController envController;
  IconButton exportButton;
  GameObject abortButton;

  RowWithLabel outputModeRow;
  RowWithLabel exportModeRow;
  RowWithLabel fpsRow;
  RowWithLabel exportRow;
  FilePicker outputFilePicker;
  DropDown outputModeDropDown;
  DropDown exportModeDropDown;
	NumberSlider resolutionMultiplierSlider;

	RowWithLabel resolutionMultiplierRow;
  RowWithLabel accumulationFramesRow;
  RowWithLabel superSamplingRow;
  RowWithLabel resolutionModeRow;
	Label outputResolutionLabel;
	RowWithLabel outputResolutionRow;

  RowWithLabel imageFormatRow;
	RowWithLabel videoFormatRow;
	RowWithLabel outputResolutionEquirectRow;
  RowWithLabel outputResolutionCube6x1Row;
  RowWithLabel outputResolutionCube6x6Row;

  public UIParam<string> OutputFile = new UIParam<string>("");
	public UIParam<int> ImageFormat = new UIParam<int>(0);
	public UIParam<int> VideoFormat = new UIParam<int>(0);
  public UIParam<int> ResolutionMode = new UIParam<int>(0);
  /// <summary>
  /// One index is shared by all three preset dropdowns and looked up in sizeMap; the default of 2
  /// gives 1024.
  /// </summary>
  public UIParam<int> outputResolutionCube = new UIParam<int>(2);
  public UIParam<int> SuperSampling = new UIParam<int>(0);
  /// <summary>
  /// Size per preset index, e.g. index 4 gives 4096. Equirectangular and cubemap captures pass this
  /// value to the exporter.
  /// </summary>
  int[] sizeMap = new int[] { 256, 512, 1024, 2048, 4096 };
  /// <summary>
  /// Written only by updateOutputResolution, as whole pixels, and read by standard still captures
  /// and by CreateFrameShooter.
  /// </summary>
  public UIParam<float> outputWidth = new UIParam<float>(500);
  public UIParam<float> outputHeight = new UIParam<float>(500);
  public UIParam<float> resolutionMultiplierSliderParam = new UIParam<float>(1);
  public UIEnumParam<ExportCaptureType> exportCaptureType = new UIEnumParam<ExportCaptureType>(ExportCaptureType.Standart);
  public UIEnumParam<ExportMediaType> exportMediaType = new UIEnumParam<ExportMediaType>(ExportMediaType.Image);
  /// <summary>
  /// Read once per animation export and cast to int, so 29.7 becomes 29.
  /// </summary>
  public UIParam<float> ExportAnimationFPS = new UIParam<float>(30);
  public UIParam<float> AccumulateFrames = new UIParam<float>(10);

	GameObject blockingOverlay;
	/// <summary>
	/// Raised by the Abort button. ExportAnimation adds the running exporter's Abort and removes it
	/// on finish, so the handler is subscribed only while that export runs.
	/// </summary>
	System.Action OnAnimationAbort;

  LoadingPanel loadingPanel;

  public GameObject Initialize()
  {
    // RootNode, Camera, Sun and UI are looked up by name and must exist when this runs.
    GameObject rootNode = GameObject.Find("RootNode");
    this.animationController = rootNode.GetComponent<AnimationController>();
    SceneLoader sceneLoader = rootNode.GetComponent<SceneLoader>();
		camController = GameObject.Find("Camera").GetComponent<CameraController>();
    fpsController = GameObject.Find("Camera").GetComponent<FPSController>();
		envController = GameObject.Find("Sun").GetComponent<EnvironmentController>();

    ComponentFactory factory = new ComponentFactory(this.gameObject);

    // The loading panel stays hidden until Export shows it, and onFinish hides it again.
    this.loadingPanel = ComponentFactory.Create<LoadingPanel>(this.gameObject, "LoadingPanel").Init();
    this.loadingPanel.MainGO.SetActive(false);
    this.loadingPanel.SetText("Exporting image...");
    this.loadingPanel.ShowProgressBar(false);

    var panel = factory.Create<Panel>("exportPanel").Init(600);

    outputModeDropDown = factory.Create<DropDown>("");
    outputModeDropDown.Init(exportMediaTypes, this.exportMediaType.IntParam, 100, 24);
    outputModeRow = panel.AddChild<RowWithLabel>("Output Mode", "main").Init(outputModeDropDown, tooltip:"<b>Output Mode</b>\nImage - A still image will be exported.\nImage Sequence - A sequence of images will be exported.\nVideo - A single video file will be exported.");

    exportModeDropDown = factory.Create<DropDown>("");
    exportModeDropDown.Init(exportCaptureTypes, this.exportCaptureType.IntParam, 100, 24);
    exportModeRow = panel.AddChild<RowWithLabel>("Camera Type", "main").Init(exportModeDropDown, tooltip: 
      "<b>Camera Type (experimental)</b>\n" +
      "Specifies the camera type.\n" + 
      "VR Spherical Panorama - A camera useful for generating latlong images for spherical VR use.\n" +
      "VR Cubemap 6x1 - Cubic/Box camera with the cube sides arranged in a single row; Useful in generating cubic VR output.\n" +
      "VR Cubemap 6 images - Cubic/Box camera with the cube sides saved as separate images; Useful in generating cubic VR output.\n" +
      "Note that in Video mode only the standard camera projection is supported.\n" +
      "Some screen-space effects are disabled in this mode to avoid artifacts."
    );

		panel.AddSeparator();

    outputFilePicker = factory.Create<FilePicker>("").Init(this.OutputFile, 400, 24, "Select file");
    panel.AddChild<RowWithLabel>("File", "main").Init(outputFilePicker, tooltip: "<b>Output File Path</b>\nSpecifies the output file path.");

    imageFormatRow = panel.AddChild<RowWithLabel>("Image Format", "main").Init(
      factory.Create<DropDown>("").Init(this.imageExtensions, this.ImageFormat, 100, 24),
      tooltip: "<b>Image Format</b>\nSpecifies the output image file type."
    );

    videoFormatRow = panel.AddChild<RowWithLabel>("Video Format", "main").Init(
      factory.Create<DropDown>("").Init(this.videoExtensions, this.VideoFormat, 100, 24),
      tooltip: "<b>Video Format</b>\nSpecifies the output video file type."
    );

		panel.AddSeparator();


		resolutionModeRow = panel.AddChild<RowWithLabel>("Resolution Mode", "main").Init(
			factory.Create<DropDown>("").Init(this.resolutionModeOptions, this.ResolutionMode, 200, 24),
			tooltip: "<b>Output Image Resolution Mode</b>\nFrom Vision Window - The window size will determine the output image size.\nFrom Project - The image size specified in the host application or the V-Ray scene will determine the output image size."
		);

		outputResolutionLabel = factory.Create<Label>("").Init("0 x 0");
    outputResolutionRow = panel.AddChild<RowWithLabel>("Output Resolution", "main").Init(outputResolutionLabel, tooltip: "<b>Output Resolution</b>\nThe final output image resolution. Note that the size multiplier value is also taken into account.");
    outputResolutionLabel.SetInteractable(false);

		// All three preset rows bind the same outputResolutionCube index, and
		// changeExportCaptureType keeps at most one of them visible.
		outputResolutionEquirectRow = panel.AddChild<RowWithLabel>("Output Resolution", "main").Init(
		  factory.Create<DropDown>("").Init(this.outputResolutionEquirecOptions, this.outputResolutionCube, 100, 24), 
      tooltip: "<b>Spherical Panorama Output Resolution</b>\nChoose one of the preset Spherical panorama resolutions."
    );

    outputResolutionCube6x1Row = panel.AddChild<RowWithLabel>("Output Resolution", "main").Init(
      factory.Create<DropDown>("").Init(this.outputResolutionCube6x1Options, this.outputResolutionCube, 100, 24), 
      tooltip: "<b>Spherical Panorama Output Resolution</b>\nChoose one of the preset Spherical panorama resolutions."
    );

    outputResolutionCube6x6Row = panel.AddChild<RowWithLabel>("Output Resolution", "main").Init(
      factory.Create<DropDown>("").Init(this.outputResolutionCube6x6Options, this.outputResolutionCube, 100, 24), 
      tooltip: "<b>Spherical Panorama Output Resolution</b>\nChoose one of the preset Spherical panorama resolutions.");

		// The multiplier ranges from 0.1 to 10 and starts at the param's current value.
		resolutionMultiplierSlider = factory.Create<NumberSlider>("").Init(resolutionMultiplierSliderParam, null, resolutionMultiplierSliderParam.GetValue(), 0.1f, 10f, true, false);
    resolutionMultiplierRow = panel.AddChild<RowWithLabel>("Size Multiplier", "main").Init(resolutionMultiplierSlider, tooltip: "<b>Size Multiplier.</b>\nMultiplier for the base resolution.\nNote that the there is a hard limit of 8192px along the long image size to avoid video memory issues.");

		panel.AddSeparator();

    fpsRow = panel.AddChild<RowWithLabel>("Animation FPS", "main").Init(factory.Create<NumberSlider>("").Init(this.ExportAnimationFPS, minValue: 1, maxValue: 60), tooltip: "<b>Frames per second</b>\nControls the number of frames per second when exporting sequences.");
    accumulationFramesRow = panel.AddChild<RowWithLabel>("Frame Delay", "main").Init(factory.Create<NumberSlider>("").Init(this.AccumulateFrames, minValue: 2, maxValue: 60), tooltip: "<b>Animation Frame Delay</b>\nNumber of frames that each animation frame will be rendered for.\nSome effects need more than one frame to be resolved to final quality.\nThe Temporal Anti - aliasing for example benefits quite a bit from longer delays.");

		exportButton = factory.Create<IconButton>("");
    // The button only starts the Export coroutine. It is switched off while an export runs and,
    // through the OutputFile handler, while the path is empty.
    exportButton.Init(() => StartCoroutine(this.Export()), null, false, label: "Export", tooltipText: "<b>Export image or sequence</b>\nExports a still image if Animation is disabled.\nExports an image sequence if Animation is enabled.");
    exportRow = panel.AddChild<RowWithLabel>("Button Row", "main").Init(exportButton, null, null, false);

    // When something changes, change the extension in the Output file name.
    this.ImageFormat.OnChange += (int formatID) =>
    {
      // E.g. formatID 1 gives ".jpg", which replaces the current file extension.
      string ext = "." + this.imageExtensions[formatID][0];
      this.SetOutputExtension(ext);
    };

    this.OutputFile.OnChange += (string path) =>
    {
      // Any non-empty path enables Export, and an empty one disables it.
      exportButton.SetInteractable(path != "");

      // Update the ImageFormat
      string ext = System.IO.Path.GetExtension(path);

      // Maps the path's extension back to a format index, e.g. ".tga" sets 2. An extension not in
      // the list, such as ".webm", leaves ImageFormat unchanged. Setting ImageFormat runs its
      // handler, which finds the extension already in place and stops there.
      for(int i = 0; i < imageExtensions.Length; ++i)
      if("."+this.imageExtensions[i][0] == ext)
      {
        this.ImageFormat.Value = i;
        break;
      }
    };

    // Each handler is subscribed and then called once so the rows match the starting values. The
    // media-type handler, called second, can still reset the capture type, which runs the
    // capture-type handler again.
    exportCaptureType.OnChange += changeExportCaptureType;
    changeExportCaptureType(exportCaptureType.Value);

    exportMediaType.OnChange += this.changeExportMediaType;
    this.changeExportMediaType(exportMediaType.Value);

    // Bind to the resolution update methods.
    sceneLoader.CurrentState.OnChange += (SceneLoader.State state) =>
		{
			// The resolution is recomputed when the scene loader reaches the Optimizing state, as
			// well as on each of the changes bound below.
			if (state == SceneLoader.State.Optimizing)
				this.updateOutputResolution();
		};

    ResolutionMode.OnChange += (newIndex) =>
			this.updateOutputResolution();

    this.resolutionMultiplierSliderParam.OnChange += (newValue) =>
			this.updateOutputResolution();

    // This needs ResolutionChangeListener.Instance to be set, so that component's Awake must
    // already have run.
    ResolutionChangeListener.Instance.ScreenSizeChangeEvent += (width, height) => this.updateOutputResolution();
    camController.ViewportFit.OnChange += (CameraController.ViewportFitType newFit) => this.updateOutputResolution();        
    this.updateOutputResolution();

    // Animation & export
    // Hide all ui elements for animation-based rendering upon initialization
    this.ToggleAnimationExportUIEnabled(false);

    // The new HasAnimation value is passed as active, so losing the animation forces the media
    // type back to Image.
    this.animationController.HasAnimation.OnChange += ToggleAnimationExportUIEnabled;

    ComponentFactory blockingFactory = new ComponentFactory(GameObject.Find("UI"));
		blockingOverlay = ComponentFactory.Create<Label>(GameObject.Find("UI"), "ExportingSceneText").Init("").MainGO;


		// The null-conditional call makes Abort do nothing when no animation export has
		// subscribed.
		RowWithLabel exportingRow = blockingFactory.Create<RowWithLabel>("Exporting")
			.Init(blockingFactory.Create<IconButton>("AbortExportButton").Init(() => this.OnAnimationAbort?.Invoke(), label: "Abort", tooltipText: "Abort the export process"), "", "Export in progress ...");

		RectTransform exportingRowRT = exportingRow.GetComponent<RectTransform>();
		// Both anchors sit at the horizontal centre and span the full height. The row is then
		// moved 120 units left of centre and made 400 wide.
		exportingRowRT.anchorMin = new Vector2(0.5f, 0f);
		exportingRowRT.anchorMax = new Vector2(0.5f, 1f);
		exportingRowRT.pivot = new Vector2(0.5f, 0.5f);
		exportingRowRT.anchoredPosition = new Vector2(-120f, exportingRowRT.anchoredPosition.y);
		exportingRowRT.sizeDelta = new Vector2(400f, exportingRowRT.sizeDelta.y);

		exportingRowRT.SetTop(70f);
		exportingRowRT.SetBottom(0f);

		abortButton = exportingRow.MainGO;
		// The abort row stays hidden until an animation export starts.
		this.hideAbortButton();

    return panel.MainGO;
  }

  void ToggleAnimationExportUIEnabled(bool active)
  {
    // Sequence and Video stay selectable whenever the scene has animation; active only decides
    // whether the media type is forced back to Image. For example, with animation present and a
    // cubemap capture chosen, active is false, so the options stay enabled but the type resets to
    // Image.
    bool visible = this.animationController.HasAnimation.Value && active;
    bool enabled = this.animationController.HasAnimation.Value;
    this.outputModeDropDown.EnableOption((int)ExportMediaType.ImageSequence, enabled);
    this.outputModeDropDown.EnableOption((int)ExportMediaType.Video, enabled);
    if (!visible)
      this.exportMediaType.SetValue(ExportMediaType.Image);
  }

  IEnumerator Export()
  {
    float oldAutoExposureCompensationValue = 0f;
    // True for every capture type except Standart.
    bool panoramaExport = exportCaptureType.Value == ExportCaptureType.SphericalPanorama ||
      exportCaptureType.Value == ExportCaptureType.Cubemap6x1 ||
      exportCaptureType.Value == ExportCaptureType.Cubemap6x6;

    this.loadingPanel.MainGO.SetActive(true);

    // Reset autoexposure
    float autoEvDelay = envController.AutoExposureDelay.Value;
		// The auto exposure delay is 0 during the export, and onFinish restores the recorded
		// value.
		envController.AutoExposureDelay.Value = 0;

    bool oldAutoEV = envController.AutoExposureON.Value;
    // The compensation is recorded only when auto exposure was on for a panorama capture.
    if (oldAutoEV && panoramaExport)
      oldAutoExposureCompensationValue = envController.AutoExposureCompensation.Value;

    bool vSyncOn = fpsController.VSyncOn.Value;
    // VSync stays off until onFinish restores the recorded value.
    fpsController.VSyncOn.Value = false;

    // ssrON is read before any change, while oldSSR below is read after the non-standard
    // switch-off. In onFinish, the later assignment from ssrON wins for non-standard captures, so
    // the original value comes back.
    bool ssrON = envController.ScreenSpaceReflectionsON.Value;
    // Disable screen-space effects causing artifacts in cube/spherical mode
    if (exportCaptureType.Value != ExportCaptureType.Standart)
    {
      envController.ScreenSpaceReflectionsON.Value = false;
      envController.AutoExposureON.Value = false;
    }

    bool oldSSR = envController.ScreenSpaceReflectionsON.Value;
    bool oldBloom = envController.BloomON.Value;
    bool oldChromaticAberration = envController.ChromaticAberrationON.Value;
    if (panoramaExport)
    {
      envController.ScreenSpaceReflectionsON.Value = false;
      envController.BloomON.Value = false;
      envController.ChromaticAberrationON.Value = false;
    }

    // The camera's current exposure is read now and fixed through the callback that
    // ScheduleResetTemporalEffects runs. The panorama therefore keeps the exposure of the moment
    // the export began while auto exposure is off.
    if (oldAutoEV && panoramaExport)
    {
      float exposure = camController.ExtractExposureValue();
      StartCoroutine(envController.ScheduleResetTemporalEffects(() =>
      {
        envController.SetFixedExposure(exposure);
      }));
    }

    // This stops a second export from starting while this one runs; onFinish re-enables the
    // button.
    exportButton.SetInteractable(false);

    // Undoes every change above. It runs when the exporter it is passed to calls it, or directly
    // when video setup fails.
    System.Action onFinish = () =>
    {
      envController.AutoExposureON.Value = oldAutoEV;
      if (oldAutoEV && panoramaExport)
      {
        envController.AutoExposureCompensation.Value = oldAutoExposureCompensationValue;
      }

      envController.ScreenSpaceReflectionsON.Value = oldSSR;
      envController.BloomON.Value = oldBloom;
      envController.ChromaticAberrationON.Value = oldChromaticAberration;
      exportButton.SetInteractable(true);
      camController.BlockInput.Value = false;

      camController.ClearCaptureCache();

			TextureScale.ClearCache();

      envController.AutoExposureDelay.Value = autoEvDelay;
      fpsController.VSyncOn.Value = vSyncOn;
      if (exportCaptureType.Value != ExportCaptureType.Standart)
      {
        envController.ScreenSpaceReflectionsON.Value = ssrON;
      }

      this.loadingPanel.MainGO.SetActive(false);
    };

    // Camera input stays blocked from here until onFinish.
    camController.BlockInput.Value = true;
    if (exportMediaType.Value == ExportMediaType.Image)
    {
      this.loadingPanel.SetText("Exporting Image...");
      // Three frames render with the changed settings and the loading panel before capture starts.
      yield return FPSController.WaitForNumFrames(3);
      this.ExportImage(onFinish: onFinish);
    }
    else
    {
      this.loadingPanel.SetText("Exporting Animation...");
      yield return FPSController.WaitForNumFrames(3);
      this.ExportAnimation(onFinish: onFinish);
    }
  }

  /// <summary>
  /// Take a screenshot and save it to the output folder.
  /// </summary>
  void ExportImage(System.Action onFinish = null)
  {
    // An empty path captures nothing; the settings are restored all the same.
    string outputPath = this.OutputFile.GetValue();

    if (outputPath != "")
    {
      if (this.exportCaptureType.Value == ExportCaptureType.SphericalPanorama)
      {
        int supersample = Mathf.Clamp(this.SuperSampling.GetValue(), 0, 3);
        // The preset index picks the size, e.g. index 3 passes 2048. The multiplier and the
        // computed width and height are not used here.
        StartCoroutine(ImageExporter.CaptureSphericalScreen(ImageExporter.SaveTextureToFile, sizeMap[this.outputResolutionCube.GetValue()], outputPath, next: onFinish));
      }
      else if (this.exportCaptureType.Value == ExportCaptureType.Cubemap6x1)
      {
        int supersample = Mathf.Clamp(this.SuperSampling.GetValue(), 0, 3);
        StartCoroutine(ImageExporter.CaptureCubemap6x1Screen(ImageExporter.SaveTextureToFile, sizeMap[this.outputResolutionCube.GetValue()], outputPath, next: onFinish));
      }
      else if (this.exportCaptureType.Value == ExportCaptureType.Cubemap6x6)
      {
        int supersample = Mathf.Clamp(this.SuperSampling.GetValue(), 0, 3);
        StartCoroutine(ImageExporter.CaptureCubemap6x6Screen(ImageExporter.SaveTextureToFile, sizeMap[this.outputResolutionCube.GetValue()], outputPath, next: onFinish));
      }
      else
      {
        // SuperSampling is zero-based, so its default of 0 becomes a factor of 1.
        int supersample = this.SuperSampling.GetValue() + 1;
        // Uses the width and height last computed by updateOutputResolution.
        StartCoroutine(ImageExporter.CaptureScreenWithTargetSize(ImageExporter.SaveTextureToFile, supersample, (int)this.outputWidth.GetValue(), (int)this.outputHeight.GetValue(), outputPath, next: onFinish));
      }
    }
    else
      onFinish?.Invoke();
  }

  /// <summary>
  /// Save a set of screenshots.
  /// </summary>
  void ExportAnimation(System.Action onFinish = null)
  {
    // Stop an animation.
    this.animationController.Playing.Value = false;

    // Create a animation exporter.
    selratia.export.AnimationExporter exporter = new selratia.export.AnimationExporter(this.animationController);

    // Split the file path into directory, name and extension.
    string path = this.OutputFile.GetValue();
    // E.g. "/out/shot.png" gives dir "/out", name "shot" and ext ".png". A sequence keeps that
    // extension, while video ignores it.
    string dir = Path.GetDirectoryName(path);
    string name = Path.GetFileNameWithoutExtension(path);
    string ext = Path.GetExtension(path);

    // Save FPS, as some of the lambdas use the int, but it's actually a UIParam and as its value
    // can be changed during the export.
    int fps = (int)this.ExportAnimationFPS.GetValue();

    // Setup the exporter interface.
    exporter.FPS = fps;

    // One shooter serves the whole export, and its resolution also sizes the video, so the frame
    // and video dimensions agree.
    selratia.export.IFrameShooter frameShooter = this.CreateFrameShooter();
    exporter.SetFrameShooterImpl(frameShooter);

    if (this.exportMediaType.Value == ExportMediaType.Video)
    {
      // Setup the video exporter.
      selratia.CbVideoConfig videoConfig = new selratia.CbVideoConfig();
      // The video always goes to name.webm in the chosen directory, whatever extension the path
      // had.
      videoConfig.outputFile = dir + "/" + name + ".webm";
      videoConfig.fps = fps;

      UnityEngine.Vector2Int res = frameShooter.GetResolution();
      videoConfig.width = res.x;
      videoConfig.height = res.y;
      videoConfig.codec = selratia.CbVideoConfig.Codec.WebM;

      var videoExporter = new selratia.export.AnimationExporterVideoImpl(videoConfig);

      // On a setup error nothing has been subscribed yet, so onFinish alone restores the settings
      // before returning.
      if (videoExporter.Error != null)
      {
        Debug.LogError(videoExporter.Error);
        // Restore the UI.
        onFinish?.Invoke();
        return;
      }

      exporter.SetExporterImpl(videoExporter);
    }
    else
      exporter.SetExporterImpl(new selratia.export.AnimationExporterSequenceImpl(dir, name, ext));

    this.OnAnimationAbort += exporter.Abort;

    // Show the blocking label and abort button.
    this.showAbortButton();

    // When the exporter finishes, the abort row is hidden and its Abort is unsubscribed, so a
    // later abort cannot reach it. Then the settings are restored.
    exporter.OnFinish += () =>
    {
      this.hideAbortButton();

      // Clear the action as we don't need it anymore.
      this.OnAnimationAbort -= exporter.Abort;

      onFinish?.Invoke();
    };

    // The export runs as a coroutine on this component, so deactivating its GameObject stops it
    // before OnFinish.
    StartCoroutine(exporter.Export());
  }

  void showAbortButton()
  {
    this.abortButton.SetActive(true);
    this.blockingOverlay.GetComponent<Text>().enabled = true;
  }

  void hideAbortButton()
  {
    this.abortButton.SetActive(false);
    this.blockingOverlay.GetComponent<Text>().enabled = false;
  }

  selratia.export.IFrameShooter CreateFrameShooter()
  {
    if (this.exportCaptureType.Value == ExportCaptureType.SphericalPanorama)
    {
      // Equirectangular capture uses the preset size and the frame delay. Every other type uses
      // the simple shooter, including the cubemaps, which sequences and video cannot select.
      return new selratia.export.FrameShooterEquirect(this.sizeMap[this.outputResolutionCube.GetValue()], (int)this.AccumulateFrames.GetValue());
    }
    else
    {
      // Some video codecs can only work with images with resolutions devisible by 2.
      int width = (int)this.outputWidth.GetValue();
      int height = (int)this.outputHeight.GetValue();

      if (this.exportMediaType.Value == ExportMediaType.Video)
      {
        // For video, odd sizes drop by one pixel, e.g. 1921 x 1081 becomes 1920 x 1080.
        width -= width % 2;
        height -= height % 2;
      }

      return new selratia.export.FrameShooterSimple(width, height, (int)this.AccumulateFrames.GetValue());
    }
  }

  void updateOutputResolution()
	{
		float outX, outY;

    // Clamp the size.
		float sizeMultiplier = this.resolutionMultiplierSliderParam.GetValue();

		// The camera is found by name on every call.
		Camera cam = GameObject.Find("Camera").GetComponent<Camera>();
		CameraController camController = cam.GetComponent<CameraController>();

    if (this.ResolutionMode.GetValue() == 0)
    {
      // Mode 0 scales the camera's pixel size, e.g. 1920 x 1080 at multiplier 2 gives 3840 x 2160.
      outX = cam.pixelWidth * sizeMultiplier;
      outY = cam.pixelHeight * sizeMultiplier;
    }
    else
    {
			// Any other mode scales the output size stored in the scene settings.
			int outputWidth = camController.SceneSettings.outputSize.x;
			int outputHeight = camController.SceneSettings.outputSize.y;

			outX = outputWidth * sizeMultiplier;
      outY = outputHeight * sizeMultiplier;
		}

    // The longer side is set to 8192 and the other keeps the aspect ratio. For example, 1920 x
    // 1080 at multiplier 5 gives 9600 x 5400, a ratio of about 1.778, so the result is 8192 x
    // 4608. A square goes to 8192 x 8192 through the else branch.
    if (outX > maxResolution || outY > maxResolution)
		{
			float ratio = outX / outY;
			if (ratio > 1.0f)
			{
				outX = maxResolution;
				outY = maxResolution / ratio;
			}
			else
			{
				outX = maxResolution * ratio;
				outY = maxResolution;
			}
		}

    // Fractions are truncated before storing, and the label below shows the stored values.
    outputWidth.SetValue((int)outX);
    outputHeight.SetValue((int)outY);
		outputResolutionLabel.Text = string.Format("{0} x {1} (Max {2})", outputWidth.GetValue(), outputHeight.GetValue(), maxResolution);
  }

  void ToggleSphericalExportUIEnabled(bool newVal)
  {
    // true shows only the equirectangular preset row, in place of the multiplier, mode, frame
    // delay and computed resolution rows; false reverses that. The cubemap preset rows are left as
    // they are.
    resolutionMultiplierSlider.SetInteractable(!newVal);

    resolutionMultiplierRow.MainGO.SetActive(!newVal);
    resolutionModeRow.MainGO.SetActive(!newVal);

    accumulationFramesRow.MainGO.SetActive(!newVal);

    outputResolutionEquirectRow.MainGO.SetActive(newVal);
    outputResolutionRow.MainGO.SetActive(!newVal);
  }

  void changeExportCaptureType(ExportCaptureType newMode)
  {
    bool standard = newMode == ExportCaptureType.Standart;
    bool equirectangular = newMode == ExportCaptureType.SphericalPanorama;
    bool Cube6x1 = newMode == ExportCaptureType.Cubemap6x1;
    bool Cube6x6 = newMode == ExportCaptureType.Cubemap6x6;

    // Only standard captures use the multiplier, resolution mode and computed resolution; the
    // other types show their preset row instead.
    resolutionMultiplierSlider.SetInteractable(standard);

    resolutionMultiplierRow.MainGO.SetActive(standard);
    resolutionModeRow.MainGO.SetActive(standard);

    outputResolutionEquirectRow.MainGO.SetActive(equirectangular);
    outputResolutionCube6x1Row.MainGO.SetActive(Cube6x1);
    outputResolutionCube6x6Row.MainGO.SetActive(Cube6x6);
    // A shared index of 4 from the other lists would be out of range for the four 6x1 presets, so
    // it drops to 3, which is 2048 in sizeMap.
    if (Cube6x1 && outputResolutionCube.GetValue() > 3)
    {
      outputResolutionCube.SetValue(3);
    }
    outputResolutionRow.MainGO.SetActive(standard);

    // Hide animation options for spherical/cube exports
    this.ToggleAnimationExportUIEnabled(standard || equirectangular);
  }

  void changeExportMediaType(ExportMediaType newMode)
  {
    bool isVideo = newMode == ExportMediaType.Video;
    // True for any mode other than Image, that is, for sequences and video.
    bool isImageOrSequence = (newMode != ExportMediaType.Image);

    imageFormatRow.MainGO.SetActive(!isVideo);
    videoFormatRow.MainGO.SetActive(isVideo);

    if (isVideo)
    {
      // The picker's extension list and the path's extension switch with the mode, e.g. to ".webm"
      // for video.
      this.outputFilePicker.Extensions = this.videoExtensions;
      this.SetOutputExtension("."+this.videoExtensions[this.VideoFormat.Value][0]);
    }
    else
    {
      this.outputFilePicker.Extensions = this.imageExtensions;
      this.SetOutputExtension("."+this.imageExtensions[this.ImageFormat.Value][0]);
    }

    // FPS and frame delay only apply to sequences and video, so they are interactable only then.
    this.fpsRow.SetInteractable(isImageOrSequence);
    this.accumulationFramesRow.SetInteractable(isImageOrSequence);

    UpdateExportCaptureTypeDropDown(newMode);
  }

  void UpdateExportCaptureTypeDropDown(ExportMediaType newMode)
  {
    // Cubemap captures are disabled for sequences and video, and everything is re-enabled for
    // stills.
    if(newMode == ExportMediaType.Video || newMode == ExportMediaType.ImageSequence)
    {
      this.exportModeDropDown.EnableAllOptions(true);
      this.exportModeDropDown.EnableOption((int)ExportCaptureType.Cubemap6x6, false);
      this.exportModeDropDown.EnableOption((int)ExportCaptureType.Cubemap6x1, false);

    }
    else
    {
      this.exportModeDropDown.EnableAllOptions(true);
    }
    bool isVideo = newMode == ExportMediaType.Video;
    // Ordinals above 1 are the two cubemap types. In sequence or video mode they reset to Standart,
    // whose change handler then updates the rows.
    if((isVideo || newMode == ExportMediaType.ImageSequence) && (int)exportCaptureType.Value > 1)
    {
      this.exportCaptureType.Value = ExportCaptureType.Standart;
    }

    if (isVideo && (int)exportCaptureType.Value > 1)
    {
      this.exportCaptureType.Value = ExportCaptureType.Standart;
    }
  }

  /// <summary>
  /// The extension is rewritten only when it differs, which ends the loop between the OutputFile
  /// and ImageFormat handlers. Path.ChangeExtension leaves an empty path empty.
  /// </summary>
  void SetOutputExtension(string ext)
  {
    // Update the file name.
    if (ext != Path.GetExtension(this.OutputFile.Value))
      this.OutputFile.Value = Path.ChangeExtension(this.OutputFile.Value, ext);
  }
}
