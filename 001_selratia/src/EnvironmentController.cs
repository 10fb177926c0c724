/*
 * Converts imported scene settings into HDRP volume overrides and keeps them in step with UI
 * parameters and interactive sun edits. Start finds the "Environment", "Background" and
 * "PostProcessing" volumes, caches their components, and attaches a handler to every UIParam.
 * ApplyVRaySun stores a scene-space sun direction that ApplyRootTransform then turns into a world
 * rotation, so the two must run in that order. ApplyVRayEnvironment fills the sky, exposure,
 * vignette, depth-of-field, fog and cloud settings and keeps the settings in
 * lastLoadedSceneSettings, which several UI handlers replay later. Sun drags are bracketed by
 * onStartSunChanges and onEndSunChanges, which switch between fast and high quality, and
 * ResetTemporalEffects wraps changes in a coroutine that lowers TAA and SSR accumulation around
 * them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using selratia;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using SystemMath = System.Math;

using Exposure = UnityEngine.Rendering.HighDefinition.Exposure;

public class EnvironmentController : MonoBehaviour
{

    /// <summary>
    /// Both are taken from this same GameObject in Start, so rotating this transform in
    /// changeSunDirection turns the sun.
    /// </summary>
    private Light sun;
    private HDAdditionalLightData hdSun;

    /// <summary>
    /// Scene-space sun direction written by ApplyVRaySun; ApplyRootTransform maps it to
    /// initialWorldDir, and ResetValues restores initialWorldDir and initialSunIntensity.
    /// </summary>
    private Vector3 initialSunLocalDir;
    private Vector3 initialWorldDir;
    private float initialSunIntensity;

    /// <summary>
    /// The bg fields come from the "Background" volume and the gi fields from the "Environment"
    /// volume; indirect settings go to the gi set and background settings to the bg set.
    /// </summary>
    private VisionCloudSettings bgVisionCloudSettings;
    private VisionCloudSettings giVisionCloudSettings;

    /// <summary>
    /// Holds the raw uv matrix from the scene rather than the converted one, so SetUpVectorZ can
    /// rebuild the dome matrix when the up axis changes.
    /// </summary>
    private Matrix4x4 giDomeMatrix = Matrix4x4.identity;
    private UnityEngine.Rendering.Volume bgVolume;
    private LightDome bgLightDome;
    private PhysicallyBasedSky bgTexSky;
    private GradientSky bgColorSky;
    private VisualEnvironment bgVisualEnvironment;

    private Matrix4x4 bgDomeMatrix = Matrix4x4.identity;
    private UnityEngine.Rendering.Volume giVolume;
    private LightDome giLightDome;
    private PhysicallyBasedSky giTexSky;
    private GradientSky giColorSky;
    private VisualEnvironment giVisualEnvironment;


    private FPSController fpsController;

    private HDAdditionalCameraData hdCamData;
    private HDPhysicalCamera camExposure;

    /// <summary>
    /// Exposure override of the Background volume; its mode moves between physical camera,
    /// automatic histogram and fixed.
    /// </summary>
    private Exposure fixedExposure;
    /// <summary>
    /// Compensation is remembered per mode, so toggling AutoExposureON brings back the value last
    /// used in the mode being entered.
    /// </summary>
    private float lastManualExposureCompensation;
    private float lastAutoExposureCompensation;
    private const float DefaultFixedExposureCoeff = 8.5f;

    private UnityEngine.Rendering.Volume postProcessVolume;

    public enum Quality
    {
        FastRendering,
        HighQuality
    }

    private LiftGammaGain liftGammaGain;
    private HDShadowSettings shadowSettings;
    private ScreenSpaceReflection ssrSettings;
    private Bloom bloomSettings;
    private VRayWhiteBalance vrayWhiteBalance;
    private Vignette vignette;
    /// <summary>
    /// Stored by ApplyVRayEnvironment and read by UpdateVignette, which can run again without new
    /// scene settings.
    /// </summary>
    private float vrayVignetteIntensity;
    private Fog fog;
    /// <summary>
    /// Set at the end of ApplyVRayEnvironment; several UI handlers rerun the conversions from it.
    /// </summary>
    private SceneSettings lastLoadedSceneSettings;

    public UIParam<bool> ScreenSpaceReflectionsON = new UIParam<bool>(true);
    public UIParam<bool> BloomON = new UIParam<bool>(true);
    public UIParam<bool> ChromaticAberrationON = new UIParam<bool>(true);
    public UIParam<bool> DepthOfFieldON = new UIParam<bool>(true);
    /// <summary>
    /// Passed straight to QualitySettings.SetQualityLevel as a level index; 0 also means a single
    /// shadow cascade during fast rendering.
    /// </summary>
    public UIParam<int> ShadowsQuality = new UIParam<int>(1);


    public UIParam<bool> AutoExposureON = new UIParam<bool>(false);
    public UIParam<bool> AmbientModeON = new UIParam<bool>(false);
    public UIParam<float> AmbientLightIntensity = new UIParam<float>(1.0f);
    public UIParam<bool> VignettingON = new UIParam<bool>(false);

    public UIParam<bool> AutomaticIBLSun = new UIParam<bool>(true);

    public UIParam<float> AutoExposureCompensation = new UIParam<float>(0f);

    /// <summary>
    /// Values below 1 select fixed adaptation; 1 or more become the adaptation speed in both
    /// directions.
    /// </summary>
    public UIParam<float> AutoExposureDelay = new UIParam<float>(0f);

    /// <summary>
    /// Indexes the array built in Start: 0 None, 1 ACES, 2 Custom; any other value is out of range
    /// there.
    /// </summary>
    public UIParam<int> ToneMapMode = new UIParam<int>(0);
    public UIParam<float> PostExposure = new UIParam<float>(0);
    public UIParam<float> PostContrast = new UIParam<float>(0);
    public UIParam<float> PostSaturation = new UIParam<float>(0);
    public UIParam<float> PostTemperature = new UIParam<float>(0);
    public UIParam<float> PostTint = new UIParam<float>(0);

    SunFromHDR sunFromHDR;

    Tonemapping tonemapping;
    ColorAdjustments colorAdjustments;
    WhiteBalance whiteBalance;
    DepthOfField depthOfField;

    private GameObject root;

    /// <summary>
    /// Selects the branch GetDomeMatrix uses and changes only through SetUpVectorZ.
    /// </summary>
    bool zUp;
    /// <summary>
    /// Starts at HighQuality, so a first SetDesiredQualityLevel(HighQuality) skips the interaction
    /// and shadow-resolution block.
    /// </summary>
    Quality currentQualityLevel = Quality.HighQuality;

    private CameraController cameraController;

    /// <summary>
    /// On a missing component this only logs; TryGet leaves o null, so the failure surfaces later
    /// as a NullReferenceException at the first use of that field.
    /// </summary>
    private void GetVolumeComponent<C>(UnityEngine.Rendering.Volume v, out C o) where C : UnityEngine.Rendering.VolumeComponent
    {
      if (!v.profile.TryGet<C>(out o))
      {
        Debug.LogError("Failed to get volume component " + typeof(C).Name);
      }
    }

    /// <summary>
    /// Restores the sun state captured by the last ApplyVRaySun and ApplyRootTransform and zeroes
    /// both remembered compensations, so a later AutoExposureON toggle brings back 0.
    /// </summary>
    public void ResetValues()
    {
        lastAutoExposureCompensation = 0;
        lastManualExposureCompensation = 0;
        AutoExposureCompensation.Value = 0.0f;
        hdSun.intensity = initialSunIntensity;
        // LookAt treats initialWorldDir as a world-space point to face.
        hdSun.transform.LookAt(initialWorldDir);
        ApplyChanges();
        fpsController.PushInteractionTimed(2);
    }

    public void Clear()
    {
        ResetValues();
        // Sets both skies to id 3, the same value the Color cases use when they fill the color sky
        // with one color.
        giVisualEnvironment.skyType.value = 3;
        bgVisualEnvironment.skyType.value = 3;
    }

 

    // Start is called before the first frame update
    public virtual void Start()
    {
        // GameObject.Find returns null when a name is missing, and the GetComponent call after it
        // then throws, so all five named objects must exist.
        root = GameObject.Find("RootNode");
        GameObject camera = GameObject.Find("Camera");
        fpsController = camera.GetComponent<FPSController>();

        hdCamData = camera.GetComponent<HDAdditionalCameraData>();
        camExposure = hdCamData.physicalParameters;

        cameraController = camera.GetComponent<CameraController>();

        giVolume = GameObject.Find("Environment").GetComponent<UnityEngine.Rendering.Volume>();
        GetVolumeComponent(giVolume, out giVisualEnvironment);
        GetVolumeComponent(giVolume, out giLightDome);
        GetVolumeComponent(giVolume, out giTexSky);
        GetVolumeComponent(giVolume, out giColorSky);
        GetVolumeComponent(giVolume, out giVisionCloudSettings);

        bgVolume = GameObject.Find("Background").GetComponent<UnityEngine.Rendering.Volume>();
        GetVolumeComponent(bgVolume, out bgVisualEnvironment);
        GetVolumeComponent(bgVolume, out bgLightDome);
        GetVolumeComponent(bgVolume, out bgTexSky);
        GetVolumeComponent(bgVolume, out bgColorSky);
        // The exposure override comes from the Background volume, not from the post-processing
        // one.
        GetVolumeComponent(bgVolume, out fixedExposure);
        GetVolumeComponent(bgVolume, out bgVisionCloudSettings);

        postProcessVolume = GameObject.Find("PostProcessing").GetComponent<UnityEngine.Rendering.Volume>();

        GetVolumeComponent(postProcessVolume, out liftGammaGain);
        GetVolumeComponent(postProcessVolume, out shadowSettings);
        GetVolumeComponent(postProcessVolume, out ssrSettings);
        GetVolumeComponent(postProcessVolume, out bloomSettings);
        GetVolumeComponent(postProcessVolume, out vrayWhiteBalance);
        GetVolumeComponent(postProcessVolume, out vignette);
        GetVolumeComponent(postProcessVolume, out fog);
        GetVolumeComponent(postProcessVolume, out tonemapping);
        GetVolumeComponent(postProcessVolume, out colorAdjustments);
        GetVolumeComponent(postProcessVolume, out whiteBalance);
        GetVolumeComponent(postProcessVolume, out depthOfField);

        // Read from this GameObject, so the controller must sit on the directional sun.
        hdSun = GetComponent<HDAdditionalLightData>();
        sun = GetComponent<Light>();
        // Baseline intensity until ApplyVRaySun replaces it.
        initialSunIntensity = hdSun.intensity;

        // Widens parameter limits so converted values are not clamped: vignette up to 20 and mean
        // free path down to 0.
        vignette.intensity.max = 20;
        fog.maxFogDistance.value = 2.1471e+09f;  //Default max is too low
        fog.meanFreePath.min = 0;

        hdSun.shadowUpdateMode = ShadowUpdateMode.EveryFrame;

        // Same cascade layout as the high-quality branch of SetDesiredQualityLevel.
        shadowSettings.cascadeShadowSplitCount.value = 4;
        shadowSettings.cascadeShadowSplit0.value = 0.0025f;
        shadowSettings.cascadeShadowBorder0.value = 0.5f;

        sunFromHDR = new SunFromHDR();

        ScreenSpaceReflectionsON.OnChange += (on) => ssrSettings.enabled.value = on;
        BloomON.OnChange += (on) => bloomSettings.active = on;
        ChromaticAberrationON.OnChange += (on) =>
        {
          // The chromatic aberration override is looked up on every toggle instead of being
          // cached.
          GetVolumeComponent(postProcessVolume, out ChromaticAberration ca);
          ca.active = on;
        };

        // For example, 0.5 gives Fixed adaptation, and 40 gives Progressive with both speeds set
        // to 40.
        AutoExposureDelay.OnChange += newVal => {
            if(newVal < 1)
            {
                fixedExposure.adaptationMode.value = AdaptationMode.Fixed;
            }
            else
            {
                fixedExposure.adaptationMode.value = AdaptationMode.Progressive;
                fixedExposure.adaptationSpeedDarkToLight.value = newVal;
                fixedExposure.adaptationSpeedLightToDark.value = newVal;
            }
        };

        // Assigned after the handler above is attached, so a change event applies progressive
        // adaptation at speed 40.
        AutoExposureDelay.Value = 40;

        // The mode is set before the compensation because the compensation handler files each
        // value under the current mode; in the other order, the restored value would be remembered
        // for the mode being left.
        AutoExposureON.OnChange += (active) => {
            ResetTemporalEffects(() =>
            { if (active)
              {
                fixedExposure.mode.value = ExposureMode.AutomaticHistogram;
                AutoExposureCompensation.Value = lastAutoExposureCompensation;
              }
              else
              {
                fixedExposure.mode.value = ExposureMode.UsePhysicalCamera;
                AutoExposureCompensation.Value = lastManualExposureCompensation;
              } } );
        };

        VignettingON.OnChange += (active) => vignette.active = active;
        // The compensation is always applied but is remembered only in physical-camera or
        // histogram mode, so values set while SetFixedExposure holds Fixed mode are not kept.
        AutoExposureCompensation.OnChange += (compensation) => {
            if (fixedExposure.mode.value == ExposureMode.UsePhysicalCamera)
            {
                lastManualExposureCompensation = compensation;
            }     
            else if (fixedExposure.mode.value == ExposureMode.AutomaticHistogram)
            {
                lastAutoExposureCompensation = compensation;
            }
            fixedExposure.compensation.value = compensation;            
        };
        // ApplyVRaySun only recomputes initialSunLocalDir and intensity; ApplyRootTransform is
        // what turns the sun to the new direction.
        AutomaticIBLSun.OnChange += (on) => {
            ApplyVRaySun(lastLoadedSceneSettings);
            ApplyRootTransform(root.transform);
        };

        TonemappingMode[] modesList =
            { TonemappingMode.None, TonemappingMode.ACES, TonemappingMode.Custom };

        ToneMapMode.OnChange += (mode) => { tonemapping.mode.value = modesList[mode]; };
        // Applies the current index directly instead of waiting for a change.
        tonemapping.mode.value = modesList[ToneMapMode.Value];

        PostExposure.OnChange += (value) => colorAdjustments.postExposure.value = value;
        PostContrast.OnChange += (value) => colorAdjustments.contrast.value = value;
        PostSaturation.OnChange += (value) => colorAdjustments.saturation.value = value;

        PostTemperature.OnChange += (value) => whiteBalance.temperature.value = value;
        PostTint.OnChange += (value) => whiteBalance.tint.value = value;

        // Both replay ApplyVRayEnvironment from the stored settings; only the mode switch goes
        // through ResetTemporalEffects.
        AmbientLightIntensity.OnChange += (factor) => ApplyVRayEnvironment(lastLoadedSceneSettings);
        AmbientModeON.OnChange += (enabled) =>
            ResetTemporalEffects(() => ApplyVRayEnvironment(lastLoadedSceneSettings));


        // Depth of field turns on only when both the toggle and the scene's dofEnabled flag are
        // set, the same rule ApplyVRayEnvironment uses.
        DepthOfFieldON.OnChange += (enable) => depthOfField.active = enable && lastLoadedSceneSettings.physicalCamera.dofEnabled == 1;

        ShadowsQuality.OnChange += setQualityLevel;
        // Called once directly so the initial index takes effect at startup.
        setQualityLevel(ShadowsQuality.Value);
    }

    /// <summary>
    /// Leaves the mode Fixed until AutoExposureON changes it again.
    /// </summary>
    public void SetFixedExposure(float exposure)
    {
      fixedExposure.mode.value = ExposureMode.Fixed;
      fixedExposure.fixedExposure.value = exposure;
    }

    // Update is called once per frame
    public virtual void Update() {}

    private void setQualityLevel(int index)
    {
        int previousLevel = QualitySettings.GetQualityLevel();
        QualitySettings.SetQualityLevel(index);
        // ShadowsQuality 0 or 1 gives HardOnly and 2 or more gives All; shadow maps are
        // re-requested only when the level actually changed.
        QualitySettings.shadows = index > 1 ? ShadowQuality.All : ShadowQuality.HardOnly;
        if (previousLevel != index)
        {
            UpdateShadows();
        }
    }

    public void onStartSunChanges()
    {
        // Paired with onEndSunChanges, which switches back to high quality.
        SetDesiredQualityLevel(Quality.FastRendering);
    }

    public void changeSunDirection(float horizontalDelta, float verticalDelta)
    {
        Vector2 vec = cameraController.getScaledDelta(horizontalDelta, verticalDelta, false, false, true, true, true);

        float newHorValue = vec.x;
        float newVerValue = vec.y;

        //In editor move the world around y axis;
        transform.Rotate(new Vector3(0, 1, 0), newHorValue * 110, Space.World);
        // The second rotation uses the right axis after the yaw, at 110 degrees per unit of scaled
        // delta; for example, a scaled x of 0.1 yaws by 11 degrees.
        transform.Rotate(transform.right, newVerValue * 110, Space.World);
        ApplyChanges();
    }

    public void changeSunIntensity(float verticalDelta)
    {
        Vector2 vec = cameraController.getScaledDelta(0, verticalDelta, false, false, true, true, true);

        float newVerValue = vec.y;
        // The change is proportional to the current intensity with a floor of 100: from 1000, y
        // 0.1 gives 1550, and y -0.5 gives -1750, which is raised to 100.
        hdSun.intensity = SystemMath.Max(hdSun.intensity + newVerValue * hdSun.intensity * 5.5f, 100);
        ApplyChanges();
    }

    public void changeSunIndirectIntensity(float verticalDelta)
    {
        Vector2 vec = cameraController.getScaledDelta(0, verticalDelta, false, false, true, true, true);

        float newVerValue = vec.y;
        // Changes exposure compensation, not the sun; a scaled y of 0.2 adds 1.1.
        AutoExposureCompensation.Value = AutoExposureCompensation.Value + newVerValue * 5.5f;
        ApplyChanges();
    }

    public void onEndSunChanges()
    {
        // Refreshes Unity's environment lighting once the drag ends, then restores high quality.
        DynamicGI.UpdateEnvironment();
        SetDesiredQualityLevel(Quality.HighQuality);
    }

    private void ApplyChanges()
    {
        // Every sun edit ends here so the sun's shadow map is requested again.
        UpdateSunShadow();
    }

    public void SetSunDirection(Vector3 localDir)
    {
        // TransformVector applies the root's rotation and scale but not its position; LookAt then
        // aims at the result as a world point.
        Vector3 dirInWorldSpace = root.transform.TransformVector(localDir);
        hdSun.transform.localPosition = new Vector3(0, 0, 0);
        hdSun.transform.LookAt(dirInWorldSpace);
    }


    public void ApplyRootTransform(Transform transform)
    {
        // Reads the direction stored by ApplyVRaySun, so this must run after it; the result is
        // kept for ResetValues.
        Vector3 sunDirInSceneSpace = initialSunLocalDir;
        initialWorldDir = transform.TransformVector(sunDirInSceneSpace);
        hdSun.transform.localPosition = new Vector3(0, 0, 0);
        hdSun.transform.LookAt(initialWorldDir);
        ApplyChanges();
    }
    
    private Color calculateWhiteBalance(Vec3 whiteBalanceColor)
    {
        // Inverts each channel, then divides by the average so the channels average 1: (2, 1, 0.5)
        // becomes (0.5, 1, 2), the average is 1.1667, and the result is (0.43, 0.86, 1.71). A zero
        // channel gives infinity.
        Color color = new Color(1f / whiteBalanceColor.x,
            1f / whiteBalanceColor.y, 1f / whiteBalanceColor.z);
        var colorAvg = (color.r + color.g + color.b) / 3;
        color /= colorAvg;
        return color;
    }

    private float calculateVignetteIntensity(float vrayVignetteIntensity, float fovH, float sceneWidth, float sceneHeight)
    {
        // At or below 0.806563 the exponent stays 2, so a fovH equal to that value gives a factor
        // of exactly 1.
        float fovToZeroPoint = fovH / 0.806563f;
        float power = 2;

        if (fovH > 0.806563f)
        {
            power = Mathf.Sqrt(fovH / 0.806563f) + Mathf.Log(fovH / 0.6f, 1.9f * fovH) + Mathf.Log(fovH / 0.6f, 5.8f * fovH);

            if (vrayVignetteIntensity < 4)
            {
                power = Mathf.Log(power, 1.95f);
            }
        }

        var effectivevVgnetteInVray = Mathf.Pow(fovToZeroPoint, power);
        float performanceProjectVignetteIntensity = vrayVignetteIntensity * effectivevVgnetteInVray;

        // Below the 1.82 threshold the mapping is linear: an input of 1 at the base fov returns
        // 0.1.
        if (performanceProjectVignetteIntensity - 1.82f <= 0)
        {
            return performanceProjectVignetteIntensity / 10;
        }

        // At the base fov with an input of 3: sqrt(1.18) = 1.086, plus 3/sqrt(50) = 0.424, gives
        // 1.511; times 3, divided by sqrt 2, divided by 10, gives 0.320.
        float vignetteIntensity = (Mathf.Sqrt(performanceProjectVignetteIntensity - 1.82f) + 3 / Mathf.Sqrt(50)) * 3 / Mathf.Sqrt(2) / 10;
        // Compares the output aspect with 16:9; a 1920x1080 output gives 1, and a square output
        // gives 0.5625, which raises the result.
        float performanceProjectVignetteCoefficient = sceneWidth / sceneHeight / 1.7777778f;
        return vignetteIntensity / performanceProjectVignetteCoefficient;
    }

    private Color mapVRayEmissionColorToUnityFogColor(Color emissionColor, float emissionMultiplier)
    {
        // The polynomials are evaluated at the multiplier times 100, and each channel is then
        // scaled by both the color and the multiplier, so a multiplier of 0 gives black.
        float scaledMultiplier = emissionMultiplier * 100;

        float[] redPolinomFunctionCoefs = { 2113.563f, -11.845945f, 0.050833825f, -0.00012376667f, 1.7845429e-07f, -1.589363e-10f, 8.945893e-14f, -3.179246e-17f, 6.902041e-21f, -8.344256e-25f, 4.3003106e-29f };
        float r = (emissionColor.r * calculatePolinom(redPolinomFunctionCoefs, scaledMultiplier)) * emissionMultiplier;

        float[] greenPolinomFunctionCoefs = { 2339.4966f, -14.552548f, 0.062465042f, -0.00014806514f, 2.0751327e-07f, -1.8041965e-10f, 9.960833e-14f, -3.486086e-17f, 7.4760834e-21f, -8.949182e-25f, 4.5747484e-29f };
        float g = (emissionColor.g * calculatePolinom(greenPolinomFunctionCoefs, scaledMultiplier)) * emissionMultiplier;

        float[] bluePolinomFunctionCoefs = { 2689.5237f, -19.80441f, 0.08819078f, -0.00020737073f, 2.8514128e-07f, -2.431979e-10f, 1.3207946e-13f, -4.5613538e-17f, 9.6788856e-21f, -1.1488849e-24f, 5.8335937e-29f };
        float b = (emissionColor.b * calculatePolinom(bluePolinomFunctionCoefs, scaledMultiplier)) * emissionMultiplier;

        return new Color(r, g, b);
    }

    private Color mapVRayAPFogFilterColorToSkyColorTint(Color filterColor, float lightMultiplier)
    {
        float[] greenPolinomFunctionCoefs = { 0.05577339f, 5.3400683f, 9.299977f, -107.706985f, 269.9912f, -189.97597f, -213.04541f, 465.14255f, -329.06052f, 106.598206f, -13.338904f };
        // Red uses the first array and green the second; the blue curve is chosen by the blue
        // channel times the multiplier (at most 1.9).
        float r = calculatePolinom(greenPolinomFunctionCoefs, filterColor.r * lightMultiplier);

        float[] redPolinomFunctionCoefs = { 0.103774734f, -0.45011583f, 115.77284f, -861.463f, 2949.7185f, -5598.747f, 6355.772f, -4418.5522f, 1844.2122f, -424.53018f, 41.463123f };
        float g = calculatePolinom(redPolinomFunctionCoefs, filterColor.g * lightMultiplier);

        float b;
        if (filterColor.b * lightMultiplier <= 1.9f)
        {
            float[] bluePolinomFunctionCoefs = { 0.033354994f, 8.024857f, -37.980427f, 200.49332f, -689.3232f, 1391.735f, -1614.6056f, 1058.3314f, -363.72443f, 50.91577f };
            b = calculatePolinom(bluePolinomFunctionCoefs, filterColor.b * lightMultiplier);
        }
        else
        {
            float[] bluePolinomFunctionCoefs = { -65926.39f, 358327.25f, -811688.4f, 995988.3f, -716596f, 302904.97f, -69773.23f, 6767.3057f };
            b = calculatePolinom(bluePolinomFunctionCoefs, filterColor.b * lightMultiplier);
        }

        return new Color(r, g, b);
    }

    private float calculatePolinom(float[] coefs, float x)
    {
        // Evaluates coefs[0] + coefs[1]·x + coefs[2]·x² and so on; {1, 2, 3} at x = 2 gives 1 + 4
        // + 12 = 17, and an empty array gives 0.
        float result = coefs.Length > 0 ? coefs[0] : 0;
        for (int i = 1; i < coefs.Length; i++)
        {
            result += coefs[i] * Mathf.Pow(x, i);
        }

        return result;
    }

    public void ApplyVRaySun(SceneSettings sceneSettings)
    {
        // Convert to  lux
        hdSun.intensity = 120000f * sceneSettings.sun.intensity; //120000 lux is classical brightness of sun

        // A size of 1 gives 0.25, 0.5 gives 0.125, and 3 gives 0.75 + 2/8 = 1.0; above 1 the
        // growth is steeper.
        float angularDiameter = 0.25f * sceneSettings.sun.size;
        if (sceneSettings.sun.size > 1)
        {
            angularDiameter += (sceneSettings.sun.size - 1f) / 8f;
        }

        hdSun.angularDiameter = angularDiameter;

        hdSun.type = HDLightType.Directional;
        hdSun.color = new Color(1,1,1);
        Vec3 rawVec = sceneSettings.sun.dir;
        initialSunLocalDir = Convert.Vector(rawVec);
        initialSunIntensity = hdSun.intensity;
        // The sun is enabled by the scene; otherwise it is derived from a float RGBA indirect
        // bitmap when AutomaticIBLSun is on; otherwise it is switched off.
        if (sceneSettings.sun.enabled == 1)
        {
            SetSunLightON(true);
        }
        else if (sceneSettings.environment.indirect.bitmap.fileName != null &&
               sceneSettings.environment.indirect.bitmap.type == ColibriBitmap.ColorType.RGBAF &&
               AutomaticIBLSun.Value)
        {
            SetSunLightON(true);
            var sunData = sunFromHDR.CalcSunData(sceneSettings.environment.indirect.bitmap);
            hdSun.type = HDLightType.Directional;
            hdSun.color = sunData.BrightestPixel;
            // The area factor is capped at 0.12, so large bright regions of the map do not scale
            // the intensity beyond that.
            hdSun.intensity = sunData.Intensity * sceneSettings.environment.indirect.gain.Value() * Mathf.Min(sunData.AreaFactor, 0.12f) * 4500;
            // Multiplying a Matrix4x4 by a Vector3 converts it to a Vector4 with w 0, so the
            // inverse dome matrix rotates and scales the direction without translating it.
            initialSunLocalDir = Convert.Matrix(sceneSettings.environment.indirect.uvMatrix).inverse * sunData.Direction;
            initialSunIntensity = hdSun.intensity;
        }
        else
        {
            SetSunLightON(false);
        }
    }

    public void ApplyVRayEnvironment(SceneSettings sceneSettings)
    {
        var colorMappingExposure = Convert.Vector(sceneSettings.colorMappingExposure);
        // Lifts the largest channel to 1: exposure (0.8, 0.9, 0.6) gives gain (0.9, 1.0, 0.7), and
        // the fourth component is 2.3/3 - 1 = -0.233.
        float maxVal = 1f - SystemMath.Max(colorMappingExposure.x, SystemMath.Max(colorMappingExposure.y, colorMappingExposure.z));
            
        var liftVal = colorMappingExposure + new Vector3(maxVal,maxVal,maxVal);
        float gammaErr = (colorMappingExposure.x + colorMappingExposure.y + colorMappingExposure.z) / 3 - 1;
        liftGammaGain.gain.value = new Vector4(liftVal.x, liftVal.y, liftVal.z, gammaErr);   
        // Reference camera used when none is enabled and as the base for ExposureMult.
        float aperture = 8.0f;
        float iso = 1610;
        float shutterSpeed = 100;

        // Clouds are switched off first, and only the TexSky cases below switch them back on.
        SetEnableClouds(sceneSettings, false);
        if (sceneSettings.physicalCamera.enabled == 1)
        {
          float newIso = sceneSettings.physicalCamera.iso;
          float newAperture = sceneSettings.physicalCamera.aperture;
          float newShutterSpeed = sceneSettings.physicalCamera.speed;

          // ISO 1610, speed 200 and aperture 4 give 1 × 0.5 × 4 = 2; the reference camera gives 1.
          float exposureFactor = newIso / iso * (shutterSpeed / newShutterSpeed) * Mathf.Pow(aperture / newAperture, 2);
          Shader.SetGlobalFloat("ExposureMult", exposureFactor);

          camExposure.aperture = sceneSettings.physicalCamera.aperture;
          camExposure.iso = (int) sceneSettings.physicalCamera.iso;
          // The scene stores the speed as a denominator, so 125 becomes 1/125 s; ISO is truncated
          // to an integer.
          camExposure.shutterSpeed = 1f / sceneSettings.physicalCamera.speed;

          if (sceneSettings.physicalCamera.exposureEnabled == 1)
          {
            vrayWhiteBalance.active = true;
            vrayWhiteBalance.color.value = calculateWhiteBalance(sceneSettings.physicalCamera.whiteBalance);
            vrayVignetteIntensity = sceneSettings.physicalCamera.vignetting;
            UpdateVignette(sceneSettings);
          }
          else
          {
            vrayWhiteBalance.active = false;
            vignette.active = false;
          }

          // Looked up on every call, so a SceneLoader must exist in the scene.
          float metersScale = GameObject.FindObjectOfType<SceneLoader>().vrayMetersScale;
          float dofDistance = sceneSettings.physicalCamera.focusDistance * metersScale;
          depthOfField.focusDistance.value = dofDistance;
          depthOfField.active = (sceneSettings.physicalCamera.dofEnabled == 1 && DepthOfFieldON.GetValue());
        }
        else
        {
          vrayWhiteBalance.active = false;
          vignette.active = false;

          camExposure.aperture = aperture;
          camExposure.iso = (int)iso;
          camExposure.shutterSpeed = 1f / shutterSpeed;
          Shader.SetGlobalFloat("ExposureMult", 1);
        }

        // Ambient mode replaces the indirect sky with a gray of the chosen intensity and leaves
        // giColorSky.multiplier at whatever was last set.
        if (AmbientModeON.Value)
        {
          giVisualEnvironment.skyType.value = 3;
          var val = AmbientLightIntensity.GetValue();
          Color clr = new Color((float)val, (float)val, (float)val);
          giColorSky.top.value = clr;
          giColorSky.middle.value = clr;
          giColorSky.bottom.value = clr;
        }
        else
        {
          switch (sceneSettings.environment.indirect.type)
          {
            case ColibriTexture.Type.Bitmap:
              {
                giVisualEnvironment.skyType.value = 59001;// "LightDomeSky".GetHashCode();
                giLightDome.hdriMap.value = TextureLoader.Load(sceneSettings.environment.indirect.bitmap, false, false);
                // Only gain.x is used; the indirect dome scales by 40, while the background dome
                // scales by 50.
                giLightDome.multiplier.value = sceneSettings.environment.indirect.gain.x * 40;
                giLightDome.gamma.value = sceneSettings.environment.indirect.preCcGamma;
                giDomeMatrix = Convert.Matrix(sceneSettings.environment.indirect.uvMatrix);
                giLightDome.matrix.value = GetDomeMatrix(giDomeMatrix);
                break;
              }
            case ColibriTexture.Type.Color:
              {
                giVisualEnvironment.skyType.value = 3;
                giColorSky.multiplier.value = sceneSettings.environment.indirect.gain.x * 550;
                Color clr = Convert.Color(sceneSettings.environment.indirect.color);
                giColorSky.top.value = clr;
                giColorSky.middle.value = clr;
                giColorSky.bottom.value = clr;
                break;
              }
            case ColibriTexture.Type.TexSky:
              {
                giVisualEnvironment.skyType.value = 4;
                // This branch runs only when AmbientModeON is false, so the addition is always
                // 0.000001.
                var hackAddition = AmbientModeON.Value ? 0 : 0.000001f;
                giTexSky.multiplier.value = sceneSettings.environment.indirect.gain.x * 1f + hackAddition;
                giTexSky.updateMode.value = EnvironmentUpdateMode.OnChanged;
                SetEnableClouds(sceneSettings, true);
                break;
              }
            case ColibriTexture.Type.Null:
              {
                giVisualEnvironment.skyType.value = 0;
                break;
              }
            default:
              {
                break;
              }
          }
        }

        // There is no default case, so other background types keep the previous bg sky; a TexSky
        // background can switch clouds on for both volumes even when the indirect sky is not
        // TexSky.
        switch (sceneSettings.environment.background.type)
        {
          case ColibriTexture.Type.Bitmap:
            {
              bgVisualEnvironment.skyType.value = 59001;// "LightDomeSky".GetHashCode();
              bgLightDome.hdriMap.value = TextureLoader.Load(sceneSettings.environment.background.bitmap, false, false);
              bgLightDome.multiplier.value = sceneSettings.environment.background.gain.x * 50;
              bgLightDome.gamma.value = sceneSettings.environment.background.preCcGamma;
              bgDomeMatrix = Convert.Matrix(sceneSettings.environment.background.uvMatrix);        
              bgLightDome.matrix.value = GetDomeMatrix(bgDomeMatrix);
              break;
            }
          case ColibriTexture.Type.Color:
            {
              bgVisualEnvironment.skyType.value = 3;
              Color clr = Convert.Color(sceneSettings.environment.background.color);
              bgColorSky.multiplier.value = sceneSettings.environment.background.gain.x * 550;
              bgColorSky.top.value = clr;
              bgColorSky.middle.value = clr;
              bgColorSky.bottom.value = clr;
              break;
            }
          case ColibriTexture.Type.TexSky:
            {
              bgVisualEnvironment.skyType.value = 4;
              bgTexSky.multiplier.value = sceneSettings.environment.background.gain.x * 2;
              bgTexSky.updateMode.value = EnvironmentUpdateMode.OnChanged;
              SetEnableClouds(sceneSettings, true);
              break;
            }
          case ColibriTexture.Type.Null:
            {
              bgVisualEnvironment.skyType.value = 0;
              break;
            }
        }

        // Both flags follow the scene, but the parameters below are written even when fog is off.
        fog.active = sceneSettings.volumetricEnvironment.enabled == 1;
        fog.enabled.value = sceneSettings.volumetricEnvironment.enabled == 1;

        if (sceneSettings.volumetricEnvironment.type == 0)
        {
          float baseHeight = 1000f;
          // An atmosphereHeight of 500 puts both heights at 1500, and a visibilityRange of 10000
          // gives a mean free path of 5000.
          fog.baseHeight.value = baseHeight + sceneSettings.volumetricEnvironment.atmosphereHeight;
          fog.maximumHeight.value = baseHeight + sceneSettings.volumetricEnvironment.atmosphereHeight;

          fog.meanFreePath.value = sceneSettings.volumetricEnvironment.visibilityRange / 2;

          Color filterColor = sceneSettings.volumetricEnvironment.filterColor.ToColor();
          float lightMultiplier = sceneSettings.volumetricEnvironment.lightMultiplier;
          fog.colorMode.value = FogColorMode.SkyColor;
          fog.tint.value = mapVRayAPFogFilterColorToSkyColorTint(filterColor, lightMultiplier);
          fog.albedo.value = Color.white;
          fog.enableVolumetricFog.value = false;
          fog.anisotropy.value = 1;
          fog.mipFogMaxMip.value = 0;
        }
        else
        {
          float baseHeight = 0f;
          // Heights and distance are divided by 40; a height of 400 gives 10.
          fog.baseHeight.value = baseHeight + sceneSettings.volumetricEnvironment.height / 40;
          fog.maximumHeight.value = baseHeight + sceneSettings.volumetricEnvironment.height / 40;

          float meanFreePath = sceneSettings.volumetricEnvironment.distance * 1 / 40;
          const float staticMinMeanFreePath = 0.1f;
          // A distance of 2 gives 0.05, which is raised to 0.1, while 400 gives 10.
          if (meanFreePath <= staticMinMeanFreePath)
          {
            meanFreePath = staticMinMeanFreePath;
          }

          fog.meanFreePath.value = meanFreePath;

          Color fogColor = sceneSettings.volumetricEnvironment.color.ToColor();
          fog.tint.value = fogColor;
          fog.albedo.value = fogColor;

          fog.anisotropy.value = 0;
          fog.mipFogMaxMip.value = 0.5f;
          // Light mode 0 gives non-volumetric fog with a constant color taken from the emission;
          // any other mode gives volumetric fog lit by the sky color.
          if (sceneSettings.volumetricEnvironment.lightMode == 0)
          {
            fog.enableVolumetricFog.value = false;
            fog.colorMode.value = FogColorMode.ConstantColor;
            fog.anisotropy.value = 1; //?? vray does not have anisotropy for volumetric fog
            Color emissionColor = sceneSettings.volumetricEnvironment.emission.ToColor();
            float emissionMultiplier = sceneSettings.volumetricEnvironment.emissionMultiplier;
            fog.color.value = mapVRayEmissionColorToUnityFogColor(emissionColor, emissionMultiplier);
          }
          else
          {
            fog.enableVolumetricFog.value = true;
            fog.colorMode.value = FogColorMode.SkyColor;
            fog.albedo.value = sceneSettings.volumetricEnvironment.color.ToColor();
            fog.anisotropy.value = 0; //?? vray does not have anisotropy for volumetric fog
          }
        }

        // Writes the edited physical parameters back to the camera data.
        hdCamData.physicalParameters = camExposure;
        // Stored only after every conversion, for the UI handlers to replay.
        lastLoadedSceneSettings = sceneSettings;

        SetCloudSettings(bgVisionCloudSettings, sceneSettings);
        SetCloudSettings(giVisionCloudSettings, sceneSettings);
  }

  internal void SetEnableClouds(SceneSettings settings, bool skyIsPhisicallyBasedType)
  {
    // Both volumes always receive the same flag: clouds.on must be 1 and the caller must be a
    // TexSky case.
    giVisionCloudSettings.enable.value = ((settings.clouds.on == 1) & skyIsPhisicallyBasedType);
    bgVisionCloudSettings.enable.value = ((settings.clouds.on == 1) & skyIsPhisicallyBasedType);
  }

  internal void SetCloudSettings(VisionCloudSettings settings, SceneSettings sceneSettings)
  {
    settings.cloudDensity.value = sceneSettings.clouds.density;
    // Phases are scaled by 0.01, so a phase of 50 is stored as 0.5.
    settings.cloudOffset.value = new Vector4(sceneSettings.clouds.offset_x, sceneSettings.clouds.offset_y, sceneSettings.clouds.phase_x * 0.01f, sceneSettings.clouds.phase_y * 0.01f);
    settings.cloudVariety.value = sceneSettings.clouds.variety;
    settings.cloudCirrusAmount.value = sceneSettings.clouds.cirrus_amount;
    // A height of 2000 and thickness of 500 give (2000, 500, 2500, 0).
    settings.cloudStartRangeEnd.value = new Vector4(sceneSettings.clouds.height, sceneSettings.clouds.thickness, sceneSettings.clouds.height + sceneSettings.clouds.thickness, 0);
    // The hour and photometric scale are fixed and do not come from the scene.
    settings.hour.value = 14.5f;

    settings.photometricScale.value = 1f;
  }

  public void SetCloudsOffsetAndPhases(float offsetX, float offsetY, float phaseX, float phaseY)
  {
    // Same packing as SetCloudSettings, for live offset and phase edits on both volumes.
    bgVisionCloudSettings.cloudOffset.value = new Vector4(offsetX, offsetY, phaseX * 0.01f, phaseY * 0.01f);
    giVisionCloudSettings.cloudOffset.value = new Vector4(offsetX, offsetY, phaseX * 0.01f, phaseY * 0.01f);
  }
  
  internal void HandleCamera(selratia.Camera camera)
  {
    this.bgVisionCloudSettings.metersScale.value = camera.metersScale;
    this.giVisionCloudSettings.metersScale.value = camera.metersScale;
  }

  public void SetShadowDistance(float farClipPlane)
  {
        // Shadows are drawn out to the camera's far clip distance.
        shadowSettings.maxShadowDistance.value = farClipPlane;
    }


    //Vray to unity dome matrix is VU^VT^, where T, U - matrix from vray
    // In left we has world with y axis looking up;
    // In right, y is world looking forward;
    private Matrix4x4 GetDomeMatrix(Matrix4x4 uvMat)
    {
        // With Z up, the y and z columns are swapped and the matrix is wrapped by a 90° z rotation
        // and a (-1, 1, -1) flip; Matrix4x4 is a struct, so the stored raw matrices stay
        // unchanged.
        if (zUp)
        {
            uvMat = new Matrix4x4(uvMat.GetColumn(0), uvMat.GetColumn(2), uvMat.GetColumn(1), uvMat.GetColumn(3));
            Matrix4x4 vMat1 = Matrix4x4.Rotate(Quaternion.Euler(0, 0, 90));
            Matrix4x4 vMat2 = Matrix4x4.Scale(new Vector3(-1, 1, -1));
            //Light dome tex rotation is CCW (inited by HDRP developers), so U matrix is in left
            uvMat = vMat1 * uvMat * vMat2;
        }
        else
        {
            //For y looking up vray and unity has the same matrices
            Matrix4x4 vMat1 = Matrix4x4.Rotate(Quaternion.Euler(0, 90, 0));
            Matrix4x4 vMat2 = Matrix4x4.Scale(new Vector3(-1, 1, 1));
            // With Y up, only a 90° y rotation and an x flip are appended on the right.
            uvMat = uvMat * vMat1 * vMat2;
        }

        return uvMat;
    }


    

  public void UpdateSunShadow()
  {
        hdSun.RequestShadowMapRendering();
    }

    public void UpdateVignette(SceneSettings sceneSettings)
    {
        // Stays 1 for fit types other than Auto, or for Size when the scene is no taller than the
        // screen.
        float performanceProjectVignetteCoefficient = 1f;
        float sceneWidth = sceneSettings.outputSize.x;
        float sceneHeight = sceneSettings.outputSize.y;
        var camHorFitType = cameraController.GetComponent<CameraController>().ViewportFit.Value;
        // if image horizontal resolution is less than vertical
        if (camHorFitType == CameraController.ViewportFitType.Aspect)
        {
            // Works out to scene aspect divided by screen aspect: 1920x1080 on a 1280x1024 screen
            // gives 1.778/1.25 = 1.42.
            performanceProjectVignetteCoefficient = (float)Screen.width / Screen.height * sceneHeight / sceneWidth;
            performanceProjectVignetteCoefficient = 1 / performanceProjectVignetteCoefficient;
        } else if (camHorFitType == CameraController.ViewportFitType.Size && 
                   sceneHeight > Screen.height)
        {
            // A 1080-pixel-high scene on a 720-pixel screen gives 0.667.
            performanceProjectVignetteCoefficient = Screen.height/sceneHeight;
        }

        vignette.intensity.value = performanceProjectVignetteCoefficient *
                calculateVignetteIntensity(vrayVignetteIntensity, cameraController.getHoorizontalFov(), sceneWidth,
                    sceneHeight);
    }

  public void SetDesiredQualityLevel(Quality qualityLevel)
  {
    var highQuality = qualityLevel == Quality.HighQuality;

    hdSun.shadowUpdateMode = ShadowUpdateMode.EveryFrame;

    // A single cascade is used only when ShadowsQuality is 0 and fast rendering is requested.
    if (ShadowsQuality.Value != 0 || highQuality)
    {
        shadowSettings.cascadeShadowSplitCount.value = 4;
        shadowSettings.cascadeShadowSplit0.value = 0.0025f;
        shadowSettings.cascadeShadowBorder0.value = 0.5f;
    }
    else
    {
        shadowSettings.cascadeShadowSplitCount.value = 1;
        shadowSettings.cascadeShadowSplit0.value = 1.0f;
        shadowSettings.cascadeShadowBorder0.value = 0.0f;
    }

    // High quality sets TAA to High with sharpening off and anti-flicker on; fast rendering sets
    // TAA to Low.
    if (highQuality)
    {
      hdCamData.TAAQuality = HDAdditionalCameraData.TAAQualityLevel.High;
      hdCamData.taaSharpenStrength = 0;
      hdCamData.taaHistorySharpening = 0;
      hdCamData.taaAntiFlicker = 1;
      hdCamData.taaMotionVectorRejection = 0;
      hdCamData.taaAntiHistoryRinging = false;
    }
    else
    {
      hdCamData.TAAQuality = HDAdditionalCameraData.TAAQualityLevel.Low;
      hdCamData.taaSharpenStrength = 0;
    }

    // Interaction push and pop and the shadow resolution change only on a real level change, so
    // repeated calls do not stack pushes; the resolution drops to Low only when ShadowsQuality is
    // 0.
    if (currentQualityLevel != qualityLevel)
    {
      currentQualityLevel = qualityLevel;

      if (currentQualityLevel == Quality.FastRendering)
      {
        fpsController.PushInteraction();
        if (ShadowsQuality.Value == 0)
          QualitySettings.shadowResolution = ShadowResolution.Low;
      }
      else
      {
        fpsController.PopInteractionIn(2);
        QualitySettings.shadowResolution = ShadowResolution.VeryHigh;
      }

    }
  }

    public void SetUpVectorZ(bool zUp)
    {
        this.zUp = zUp;
        // Rebuilds both dome matrices from the stored raw matrices with the new axis choice.
        giLightDome.matrix.value = GetDomeMatrix(giDomeMatrix);
        bgLightDome.matrix.value = GetDomeMatrix(bgDomeMatrix);
    }

    private void SetSunLightON(bool on)
    {
        // On adds the default light layer beside layer 2 and the "Default" rendering mask; off
        // keeps only layer 2 and the "Post Processing" mask.
        if (on)
        {
          hdSun.lightlayersMask = LightLayerEnum.LightLayerDefault | LightLayerEnum.LightLayer2;
          sun.renderingLayerMask = LayerMask.GetMask("Default");
        }
        else
        {
          hdSun.lightlayersMask = LightLayerEnum.LightLayer2;
          sun.renderingLayerMask = LayerMask.GetMask("Post Processing");
        }
        hdSun.EnableShadows(on);
        // The light manager's first direct light casts shadows only while this sun does not.
        GameObject.FindObjectOfType<SceneLoader>().lightManager.enableFirstDirectLightShadowsIfExist(!on);
    }

    public void ResetColorCorrections()
    {
        ToneMapMode.Value = 0;
        PostExposure.Value = 0;
        PostContrast.Value = 0;
        PostSaturation.Value = 0;
        PostTemperature.Value = 0;
        PostTint.Value = 0;
    }

    /// <summary>
    /// Scans every HD light in the scene on each call.
    /// </summary>
    public static void UpdateShadows()
    {
        foreach (HDAdditionalLightData hdl in FindObjectsOfType<HDAdditionalLightData>())
        {
            hdl.RequestShadowMapRendering();
        }
    }
    public static void UpdateDirectLightShadows()
    {
        foreach (HDAdditionalLightData hdl in FindObjectsOfType<HDAdditionalLightData>())
        {
            if (hdl.type == HDLightType.Directional)
            {
                hdl.RequestShadowMapRendering();
            }
        }
    }

    private int temporalResetRuns;
    private HDAdditionalCameraData.TAAQualityLevel prevTaaQuality;
    private float prevSsrPbrAccum;

    public IEnumerator ScheduleResetTemporalEffects(Action cb)
    {
        // Captures the TAA quality and SSR accumulation current when the first of overlapping runs
        // begins, and restores those values after the last run's callback plus six frames.
        if (temporalResetRuns++ == 0)
        {
            prevTaaQuality = hdCamData.TAAQuality;
            prevSsrPbrAccum = ssrSettings.accumulationFactor.value;
        }
        // Lower TAA and wait so nothing will be ghosted.
        hdCamData.TAAQuality = HDAdditionalCameraData.TAAQualityLevel.Low;
        ssrSettings.accumulationFactor.value = 0.0f;
        yield return FPSController.WaitForNumFrames(1);
        
        // Apply all changes
        cb?.Invoke();
        
        // Wait until AE and ghosting calculations are stabilized.
        yield return FPSController.WaitForNumFrames(6);
        
        if (--temporalResetRuns == 0)
        {
            hdCamData.TAAQuality = prevTaaQuality;
            ssrSettings.accumulationFactor.value = prevSsrPbrAccum;
        }
    }

    public void ResetTemporalEffects(Action cb = null)
    {
        // Runs as a coroutine on this component, so the callback fires one frame later, not
        // immediately.
        StartCoroutine(ScheduleResetTemporalEffects(cb));
    }
}
