/*
 * Cuts rendering work while the scene is idle. When vsync is on and no animation is playing, it
 * captures the camera image, paints the area outside the camera viewport with a background colour,
 * shows it as a UI background and disables the camera. Every scene, animation, resolution or
 * render-setting change pushes an interaction and schedules a timed pop. Any push brings the live
 * camera back, and the still frame returns only when the count falls to zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using Unity.Rendering;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Profiling;

using static selratia.ExtensionMethods;

public class FPSController : MonoBehaviour
{
    public UIParam<bool> VSyncOn = new UIParam<bool>(true);
    /// <summary>
    /// Number of display refreshes per rendered frame when vsync is on, set in Awake.
    /// </summary>
    int vSyncCount = 1;
    /// <summary>
    /// Count of pending pushes; PopInteraction clamps it at zero.
    /// </summary>
    int NumInteractions;
    Camera mainCam;

    CameraController camController;
    UIController uiController;
    AnimationController animationController;

    /// <summary>
    /// Always re-enables the camera. With vsync off, no still frame is ever shown, because
    /// enableOrDisalbeCamera(false) requires VSyncOn.
    /// </summary>
    void updateVSync()
    {
        if (VSyncOn.Value)
        {
            QualitySettings.vSyncCount = vSyncCount;
        }
        else
        {
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = 1200;
        }
        enableOrDisalbeCamera(true);
    }

    public void Awake()
    {
        mainCam = GameObject.Find("Camera").GetComponent<Camera>();
        camController = GameObject.Find("Camera").GetComponent<CameraController>();
        uiController = GameObject.Find("UI").GetComponent<UIController>();
        animationController = GameObject.Find("RootNode").GetComponent<AnimationController>();

        // v-sync
        var refreshRate = Screen.currentResolution.refreshRate;
        // Examples: 60 Hz gives 1, 120 Hz gives 2, and 144 Hz gives ceil(2.4) = 3, about 48 fps.
        vSyncCount = (int)Mathf.Ceil(refreshRate / 60.0f); // projected monitor refresh to closest 60hz. eg: 120hz -> x2
        // Uses = rather than +=, so it replaces any earlier handler on VSyncOn.
        VSyncOn.OnChange = (bool on) => { updateVSync(); };
        updateVSync();

        // if anything in the scene changes:
        animationController.Playing.OnChange += (bool on) => { PushInteractionTimed(); };
        mainCam.GetComponent<CameraController>().OnResolutionChange += (Vector2 res) => { PushInteractionTimed(); };

        // if we load another scene
        Action<bool> onBoolChange = (bool val) => { PushInteractionTimed(); };
        Action<int> onIntChange = (int val) => { PushInteractionTimed(); };
        Action<float> onFloatChange = (float val) => { PushInteractionTimed(); };
        var sceneLoader = GameObject.Find("RootNode").GetComponent<SceneLoader>();
        sceneLoader.UseProxyLOD.OnChange += onBoolChange;
        sceneLoader.CosmosLoadLOD0.OnChange += onBoolChange;
        var env = GameObject.Find("Sun").GetComponent<EnvironmentController>();
        env.ShadowsQuality.OnChange += onIntChange;
        env.AutoExposureON.OnChange += onBoolChange;
        env.AutoExposureCompensation.OnChange += onFloatChange;
        env.AutomaticIBLSun.OnChange += onBoolChange;
        env.ToneMapMode.OnChange += onIntChange;
        env.PostExposure.OnChange += onFloatChange;
        env.PostContrast.OnChange += onFloatChange;
        env.PostSaturation.OnChange += onFloatChange;
        env.PostTemperature.OnChange += onFloatChange;
        env.PostTint.OnChange += onFloatChange;
        env.AmbientModeON.OnChange += onBoolChange;
        env.AmbientLightIntensity.OnChange += onFloatChange;
        env.DepthOfFieldON.OnChange += onBoolChange;
        camController.TemporalAntialiasingON.OnChange += onBoolChange;
    }

    public void Update()
    {

    }

    /// <summary>
    /// A request to disable that fails the vsync or animation check falls through to the else
    /// branch, which re-enables a disabled camera.
    /// </summary>
    void enableOrDisalbeCamera(bool enable)
    {
        if (!enable && VSyncOn.Value && !animationController.Playing.Value)
        {

            // get current camera texture, crop it to the dimensions of the camera, show it in the UI panel, and disable 
            var fr = camController.Capture(Screen.width, Screen.height, 0);
            if (mainCam.pixelWidth < Screen.width)
            {
                var wspace = (int)((Screen.width - mainCam.pixelWidth) / 2);
                Color[] tmp = new Color[wspace * Screen.height];
                tmp.Fill<Color>(CameraController.cropedBackgroundColor);
                fr.SetPixels(0, 0, wspace, Screen.height, tmp);
                fr.SetPixels(wspace + mainCam.pixelWidth, 0, wspace, Screen.height, tmp);
            }
            if (mainCam.pixelHeight < Screen.height)
            {
                var hspace = (int)((Screen.height - mainCam.pixelHeight) / 2);
                Color[] tmp = new Color[hspace * Screen.width];
                tmp.Fill<Color>(CameraController.cropedBackgroundColor);
                fr.SetPixels(0, 0, Screen.width, hspace, tmp);
                fr.SetPixels(0, hspace + mainCam.pixelHeight, Screen.width, hspace, tmp);
            }

            // Applies the painted bars before the texture is handed to the UI.
            fr.Apply();
            uiController.showBackgroundImage(fr);
            // The camera is turned off only after the still image is shown.
            mainCam.enabled = false;
        }
        // if the user has made an interaction, show the camera in the UI again.
        else if (!mainCam.enabled)
        {
            mainCam.enabled = true;
            uiController.hideBakcgroundImage();
        }
    }

    /// <summary>
    /// To be called every time a new scene is loaded that needs high quality renderings.
    /// </summary>
    public void PushInteraction()
    {
        NumInteractions++;
        enableOrDisalbeCamera(true);
    }

    /// <summary>
    /// To be called every time a new scene is loaded.
    /// </summary>
    public void PopInteraction()
    {
        NumInteractions--;
        if (NumInteractions <= 0)
        {
            NumInteractions = 0;
            enableOrDisalbeCamera(false);
        }
    }

    /// <summary>
    /// Overlapping calls stack, so the still frame returns only after the last timeout expires.
    /// </summary>
    public void PushInteractionTimed(float timeoutSeconds = 1.9f)
    {
        PushInteraction();
        PopInteractionIn(timeoutSeconds);
    }

    /// <summary>
    /// Disables (after seconds) the high quality rendering that usually comes with interactions. 
    /// </summary>
    /// <param name="timeoutSeconds"></param>
    public void PopInteractionIn(float timeoutSeconds)
    {
        // Requires at least 60 frames to pass, as well as the timeout.
        StartCoroutine(DoPopInteractionIn(timeoutSeconds, 60));
    }

    /// <summary>
    /// Disables (after seconds) the high quality rendering that usually comes with interactions. 
    /// </summary>
    /// <param name="seconds"></param>
    IEnumerator DoPopInteractionIn(float seconds, int minDiffFrames = 0)
    {
        int lastFrameNum = Time.frameCount;
        yield return new WaitForSeconds(seconds);
        // Example: if 1.9 s passed in only 40 frames, the coroutine waits 20 more end-of-frame
        // points before popping.
        int diffFrames = Time.frameCount - lastFrameNum;
        if (diffFrames < minDiffFrames)
        {
            yield return WaitForNumFrames(minDiffFrames - diffFrames);
        }
        PopInteraction();
    }

    public static IEnumerator WaitForNumFrames(int numFrames)
    {
        int i = 0;
        do
        {
            yield return new WaitForEndOfFrame();
            ++i;
        } while (i < numFrames);
    }

    /// <summary>
    /// Runs cb only after at least one end-of-frame wait.
    /// </summary>
    public static IEnumerator ExecuteAfterNFrames(int numFrames, Action cb)
    {
        yield return WaitForNumFrames(numFrames);
        cb();
    }
}
