using selratia;
using System;
using System.Collections;
using System.Collections.Generic;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering.HighDefinition;
using Unity.Mathematics;
using System.IO;
using selratia.dots;
using Action = colibri.Action;
using Camera = UnityEngine.Camera;


public class SceneLoader : MonoBehaviour, IPluginChangeHandler
{
	public enum State
	{
		None,
		ReadingScene,
		LoadingInitial,
		LoadingPartialChange,
		Optimizing,
		FatalError_NoLicense,
		FatalError_Generic
	}

	public UIEnumParam<State> CurrentState = new(State.None);
	public UIParam<bool> SyncCamera = new(true);
	public UIParam<bool> SyncSun = new(true);
	public UIParam<bool> IsConnected = new(false);
	public UIParam<bool> UseProxyLOD = new(true);
	public UIParam<bool> UseNodePreviewLOD = new(true);
	public UIParam<bool> CosmosLoadLOD0 = new(false);

	public UIParam<PluginChangeProgress> PluginProgress = new(new PluginChangeProgress());

	private Light sun;
	private CameraController cameraController;
	private EnvironmentController envController;
	private ReflectionUpdater reflectionUpdater;
	private AnimationController animationController;
	private selratia.dots.SceneManager sceneMgr;
	private Text loadingText = null;
	private bool zUp = false;
	private Camera cam;
	private float changesExecutedAt = 0;
	private Dictionary<string, ColibriNode> clippers = new Dictionary<string, ColibriNode>();
	public float vrayMetersScale = 1.0F;
	public LightManager lightManager = null;
	private FPSController fpsController;
	private UIController uiController = null;
	private SettingsPersister settingsPersister = null;
	private ColorCorrectionsUI colorCorrections = null;
	private CB OnPostOptimize;
	private CbSettings nativeSettings;

	public void ClearScene()
	{
		foreach (Transform child in transform)
		{
			child.name = "CB_DELETE_" + child.name;
			Destroy(child.gameObject);
		}

		envController.Clear();
		clippers.Clear();
		animationController.Clear();
		cameraController.Clear();
		sceneMgr.Clear();
		lightManager.Clear();
		TextureLoader.ClearCache();
	}

	public void LoadScene(string sceneName = null)
	{
		if (!NativeAPI.vrayIsLoaded() || IsConnected.GetValue())
			return;

		if (sceneName == null)
			StartCoroutine(LoadSceneFileDialog());
		else
			NativeAPI.LoadScene(sceneName);
	}

	public void LogMessage(string msg, LogLevel level)
	{
		print(level + ": " + msg);
	}

	public PluginChangeResult Handle(Action action, ColibriMaterial colibriMaterial)
	{
		sceneMgr.Handle(action, colibriMaterial);
		return PluginChangeResult.Success;
	}

	public PluginChangeResult Handle(Action action, ColibriGeometry geometry)
	{
		sceneMgr.Handle(action, geometry);
		return PluginChangeResult.Success;
	}

	public PluginChangeResult Handle(Action action, ColibriNode node)
	{
		if (node.clipper == 1)
		{
			if (action == Action.Delete)
				clippers.Remove(node.name);
			else
				clippers[node.name] = node;
		}
		else
			sceneMgr.Handle(action, node);
		return PluginChangeResult.Success;
	}

	public PluginChangeResult Handle(Action action, ColibriDecal decal)
	{
		sceneMgr.Handle(action, decal);
		return PluginChangeResult.Success;
	}

	public PluginChangeResult Handle(Action action, SceneSettings sceneSettings)
	{
		cameraController.SceneSettings = sceneSettings;
		envController.ApplyVRayEnvironment(sceneSettings);
		if (SyncSun.Value || CurrentState.Value == State.LoadingInitial)
		{
			envController.ApplyVRaySun(sceneSettings);
			envController.ApplyRootTransform(transform);
		}

		if (appArgs.useSceneResolution)
		{
			Screen.SetResolution(sceneSettings.outputSize.x, sceneSettings.outputSize.y, false);
		}

		//this is not exactly the best place, but sceneSettings is the only interface between native and C# that
		//is invoked both during initial load and update
		VRayMtl.GlobalGamma = sceneSettings.gamma;

		return PluginChangeResult.Success;
	}

	public PluginChangeResult Handle(Action action, selratia.Camera camera)
	{
		envController.HandleCamera(camera);

		if (SyncCamera.Value || CurrentState.Value == State.LoadingInitial)
		{
			if (camera.upAxis.z > 0.01 && !zUp)
			{
				transform.rotation = new Quaternion();
				transform.Rotate(new Vector3(-90, 0, 0), Space.Self);

				zUp = true;
				envController.SetUpVectorZ(zUp);
				envController.ApplyRootTransform(transform);
			}
			else if (camera.upAxis.z < 0.01 && zUp)
			{
				transform.rotation = new Quaternion();

				zUp = false;
				envController.SetUpVectorZ(zUp);
				envController.ApplyRootTransform(transform);
			}

			if (Math.Abs(vrayMetersScale - camera.metersScale) > 1e-7)
			{
				vrayMetersScale = camera.metersScale;
				UpdateMetersScale();
			}

			lightManager.SetScales(camera.metersScale, camera.photometricScale);

			cameraController.Init(camera);
		}

		return PluginChangeResult.Success;
	}

	void NullCheck(object o, string errorMessage)
	{
		if (o == null)
			throw new Exception("Could not find scene object: " + errorMessage);
	}

	void Start()
	{
		try
		{
			appArgs.Parse();
		}
		catch (Exception e)
		{
			Debug.LogError(e.Message);
			Application.Quit(1);
		}

		NativeAPI.CbSetWindowName(Application.productName);
		NativeAPI.CbSetWindowMinSize(200, 200);

		uiController = GameObject.Find("UI").GetComponent<UIController>();
		NullCheck(uiController, "UIController is missing");

		loadingText = GameObject.Find("info_status").GetComponent<Text>();
		NullCheck(loadingText, "Loading text UI element is missing");

		sun = GameObject.Find("Sun").GetComponent<Light>();
		NullCheck(sun, "Sun");

		cam = GameObject.Find("Camera").GetComponent<Camera>();
		NullCheck(cam, "Camera");

		GameObject camGO = GameObject.Find("Camera");
		cameraController = camGO.GetComponent<CameraController>();
		NullCheck(cameraController, "script CameraController");

		fpsController = camGO.GetComponent<FPSController>();
		NullCheck(fpsController, "script FPSController");

		envController = GameObject.Find("Sun").GetComponent<EnvironmentController>();
		NullCheck(envController, "script SunController");

		Material emissionMaterial = Resources.Load<Material>("EmissionMtl");
		NullCheck(emissionMaterial, "EmissionMtl");
		lightManager = new LightManager(this.gameObject, emissionMaterial);
		NullCheck(lightManager, "script LightManager");

		animationController = GetComponent<AnimationController>();
		NullCheck(animationController, "script AnimationController");

		sceneMgr = GetComponent<selratia.dots.SceneManager>();
		NullCheck(sceneMgr, "script Instancer");
		sceneMgr.Initialize(appArgs);

		settingsPersister = GameObject.Find("UI").GetComponent<SettingsPersister>();
		NullCheck(settingsPersister, "script SettingsPersister");

		colorCorrections = GameObject.Find("UI").GetComponent<ColorCorrectionsUI>();
		NullCheck(colorCorrections, "script ColorCorrectionsUI");

		NativeAPI.onLogMessage = (string msg) =>
		{
			print("Native: " + msg);
		};

		fpsController.VSyncOn.Value = appArgs.limitFPS;

		if (appArgs.visionSceneFile != null)
		{
			uiController.Initialize(true);
			CurrentState.Value = State.LoadingInitial;
			NativeAPI.LoadVisionScene(appArgs.visionSceneFile);
		}
		else
		{
			uiController.Initialize(false);
			NativeAPI.Port = appArgs.port;
			NativeAPI.ColibriLibDir = Path.GetFullPath(Application.dataPath + "/Plugins");
			string appSDKDir = Path.GetFullPath(Application.dataPath + "/appsdk");
			if (appArgs.vrayDir != null)
			{
				appSDKDir = appArgs.vrayDir;
			}
			print("Init with appsdk folder " + appSDKDir);
			NativeAPI.AppsdkDir = Path.GetFullPath(appSDKDir);

			int initResult = NativeAPI.Init();

			if (initResult != 0)
			{
				if (initResult == 1)
				{
					CurrentState.Value = State.FatalError_NoLicense;
				}
				else
				{
					CurrentState.Value = State.FatalError_Generic;
				}
				return;
			}
			StartBehindLicenceCheck();
		}

		loadingText.text = "";

		settingsPersister.SettingsFile = appArgs.settingsFile;

		IsConnected.OnChange += (connected) =>
		{
			if (connected)
			{
				CurrentState.Value = State.LoadingInitial;
			}
		};

		UseProxyLOD.OnChange += (bool use) =>
		{
			sceneMgr.SetUseProxyLOD(use);
			sceneMgr.ApplyChanges();
		};

		UseNodePreviewLOD.OnChange += (bool use) =>
		{
			sceneMgr.SetUseNodePreviewLOD(use);
			sceneMgr.ApplyChanges();
		};

		CosmosLoadLOD0.OnChange += (bool loadLOD0) =>
		{
			sceneMgr.SetCosmosLoadLOD0(loadLOD0);
			nativeSettings.cosmosHighestLodLevel = loadLOD0 ? 0 : 1;
			NativeAPI.UpdateSettings(nativeSettings);
			ReloadScene();
		};
	}

	/// <summary>The start's part that runs once NativeAPI.Init has passed the licence check.</summary>
	internal void StartBehindLicenceCheck()
	{
		if (appArgs.sceneFile != null)
		{
			LoadScene(appArgs.sceneFile);

			//necessary for tests
			if (appArgs.ouputImagePath != null)
			{
				DisableEffectsForTests();
				OnPostOptimize += () =>
				{
					StartCoroutine(ImageExporter.CaptureScreen(ImageExporter.SaveTextureToFile,
						2, appArgs.ouputImagePath, Application.Quit, appArgs.testsInterval));
				};
			}
		}
		else if (appArgs.recursiveRenderFiles != null && appArgs.recursiveRenderFiles.Length != 0)
		{
			DisableEffectsForTests();
			int currentScene = -1;

			//this has to be defined as delegate var, so that it can call itself
			System.Action func = null;
			func = () =>
			{
				currentScene++;
				if (currentScene < appArgs.recursiveRenderFiles.Length)
				{
					LoadScene(appArgs.recursiveRenderFiles[currentScene]);
				}
				else
				{
					print("Finished rendering " + appArgs.recursiveRenderFiles.Length + " scenes");
					Application.Quit();
				}
			};

			func();

			OnPostOptimize += () =>
			{
				string fileName = Path.GetFileNameWithoutExtension(appArgs.recursiveRenderFiles[currentScene]);
				string saveTo = Path.Combine(Directory.CreateDirectory(appArgs.recursiveRenderOutputDir).FullName, fileName + ".jpg");
				StartCoroutine(ImageExporter.CaptureScreen(ImageExporter.SaveTextureToFile, 1, saveTo, func,
					appArgs.testsInterval));
			};
		}
		if (appArgs.ouputImagePath != null)
		{
			appArgs.noServer = true;
		}

		if (appArgs.resolution.x > 0 && appArgs.resolution.y > 0)
		{
			Screen.SetResolution(appArgs.resolution.x, appArgs.resolution.y, false);
		}

		if (!appArgs.noServer)
			NativeAPI.Start();

		if (appArgs.stayOnTop)
		{
			NativeAPI.CbSetWindowOnTop(true);
		}
	}

	public AppArgs appArgs = new AppArgs();

	public void OnApplicationQuit()
	{
		print("Application ending after " + Time.time + " seconds");
		NativeAPI.Destroy();
	}

	public PluginChangeResult Handle(Action action, CbCommand cmd)
	{
		if (cmd.command == CbCommand.Command.CmdReloadFile)
		{
			ClearScene();
		}
		if (cmd.command == CbCommand.Command.CmdReadFileStart)
		{
			loadingText.text = "Reading scene";
		}
		if (cmd.command == CbCommand.Command.CmdReadFileEnd)
		{
			loadingText.text = "";
		}
		return PluginChangeResult.Success;
	}

	public PluginChangeResult Handle(Action action, CbTextureAction texAction)
	{
		var result = PluginChangeResult.Success;

		if (texAction.name == "CB|REMAP_LUT")
		{
			VRayMtl.LoadRemapLUT(texAction.tex);
			sceneMgr.RefreshMaterialProperties();
		}
		else
		{
			result = sceneMgr.Handle(action, texAction);
		}

		return result;
	}

	private bool sceneLoadingIsFinished = false;

	public PluginChangeResult Handle(Action action, PluginChangeProgress progress)
	{
		PluginProgress.Value = progress;

		sceneLoadingIsFinished = progress.current != 0 && progress.current >= progress.total;

		return PluginChangeResult.Success;
	}

	private void OptimizeSettingsToSceneBounds()
	{
		var bounds = sceneMgr.CalculateWorldBounds();
		cameraController.SetSceneBounds(bounds);

		//statistics are not always correct after first optimize, so force another
		fpsController.PushInteractionTimed(3);
	}

	delegate void CB();

	private void UpdateMetersScale()
	{
		gameObject.transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f) * vrayMetersScale;
	}


	private void SetSceneChanged()
	{
		changesExecutedAt = Time.realtimeSinceStartup;
	}

	private bool needsOptimization = false;

	private void Update()
	{
		IsConnected.Value = NativeAPI.HasConnectedHost();

		if (Screen.fullScreen)
		{
			Screen.fullScreen = !Screen.fullScreen;
			Screen.fullScreenMode = FullScreenMode.Windowed;
		}

		if (needsOptimization && sceneLoadingIsFinished)
		{
			NativeAPI.PollRetries(this);
			needsOptimization = false;

			cameraController.TiledRendering.Value = lightManager.NumLights < 25;

			changesExecutedAt = -1;
			sceneMgr.ApplyChanges();
			EnvironmentController.UpdateShadows();
			UpdateClippers();
			envController.SetDesiredQualityLevel(EnvironmentController.Quality.HighQuality);

			loadingText.text = "Done";
			OnPostOptimize?.Invoke();
			CurrentState.Value = State.None;
			sceneLoadingIsFinished = false;

			//making optimizations might change number of triggered reflections etc,
			//so we have to make an pass through the scene again after two frames -> 
			//that's why we postpone call OptimizeSettingsToSceneBounds
			StartCoroutine(FPSController.ExecuteAfterNFrames(1, OptimizeSettingsToSceneBounds));
		}

		int pollMessages = CurrentState.Value == State.LoadingInitial ? 10 : 1000;
		var changeFlags = NativeAPI.PollChanges(this, Math.Max(PluginProgress.Value.total / 10, pollMessages));
		if (changeFlags > 0)
		{
			if (changesExecutedAt < 0)
			{
				//we got some notes or updates during optimize, which might take longer than the optimization delay, so
				//make environment lower quality so that we don't calculate unnecessary effects
				envController.SetDesiredQualityLevel(EnvironmentController.Quality.FastRendering);
			}

			SetSceneChanged();
		}
		else
		{
			if (changesExecutedAt > 0 && Time.realtimeSinceStartup - changesExecutedAt > 0.1)
			{
				needsOptimization = true;
				loadingText.text = PluginProgress.Value.loadingMessage;
				CurrentState.Value = State.Optimizing;
			}
		}
	}

	Vector4[] clippingPlanes = new Vector4[32];

	private void UpdateClippers()
	{
		int numClippers = clippers.Count;
		Shader.SetGlobalInt("VRayClipperCount", Math.Min(clippers.Count, clippingPlanes.Length / 2));
		if (numClippers > 0)
		{
			int k = 0;
			foreach (var clipper in clippers)
			{
				if (k >= clippingPlanes.Length)
					break;
				var m = Convert.Matrix(clipper.Value.worldMatrix);
				var p0 = m.GetColumn(3);
				var n = m.GetColumn(2);
				var wp0 = transform.TransformPoint(p0);
				var wn = transform.TransformDirection(n);
				clippingPlanes[k + 0] = wp0;
				clippingPlanes[k + 1] = wn;
				k += 2;
			}
			Shader.SetGlobalVectorArray("VRayClippers", clippingPlanes);
		}
	}

	public PluginChangeResult Handle(Action action, RectAreaLight node)
	{
		lightManager.Handle(action, node);
		return PluginChangeResult.Success;
	}

	public PluginChangeResult Handle(Action action, SpotLight node)
	{
		lightManager.Handle(action, node);
		return PluginChangeResult.Success;
	}

	public PluginChangeResult Handle(Action action, OmniLight node)
	{
		lightManager.Handle(action, node);
		return PluginChangeResult.Success;
	}

	public PluginChangeResult Handle(Action action, DirectLight node)
	{
		lightManager.Handle(action, node);
		return PluginChangeResult.Success;
	}

	public PluginChangeResult Handle(Action action, selratia.IESLight node)
	{
		lightManager.Handle(action, node);
		return PluginChangeResult.Success;
	}

	public PluginChangeResult Handle(Action action, colibri.Animation animation)
	{
		animationController.Handle(action, animation);
		return PluginChangeResult.Success;
	}

	void DisableEffectsForTests()
	{
		cameraController.TemporalAntialiasingON.Value = false;
		fpsController.VSyncOn.Value = false;
		envController.ResetColorCorrections();
	}

	public PluginChangeResult Handle(Action action, selratia.Instancer instancer)
	{
		sceneMgr.Handle(action, instancer);
		return PluginChangeResult.Success;
	}

	public PluginChangeResult Handle(Action action, CustomExporterData data)
	{
		switch (data.name)
		{
			case "ColorCorrections":
				colorCorrections.LoadString(data.data);
				break;
			case "Settings":
				settingsPersister.LoadString(data.data);
				break;
			default:
				Debug.LogWarning("Unknown custom export data " + data.name);
				break;
		}
		return PluginChangeResult.Success;
	}
	public void ReloadScene()
	{
		if (sceneMgr.SceneEmpty())
			return;
		sceneMgr.Clear();
		StartCoroutine(LoadNativeScene());
	}

	IEnumerator LoadNativeScene()
	{
		CurrentState.Value = State.LoadingInitial;
		yield return FPSController.WaitForNumFrames(5);
		NativeAPI.ReloadVisionScene();
	}

	IEnumerator LoadSceneFileDialog()
	{
		string[] filters = { "VRay scene (.vrscene)", "*.vrscene" };

		string[] files = NativeAPI.OpenFiles("Choose VRay scene", "", filters, false);

		if (files.Length != 0 && File.Exists(files[0]))
		{
			CurrentState.Value = State.LoadingInitial;
			//wait some frames till UI is updated, so that user can see what's going on
			yield return FPSController.WaitForNumFrames(5);
			NativeAPI.LoadScene(files[0]);
		}

	}
}
