using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

#if UNITY_EDITOR
using UnityEditor;
using System.IO;
#endif
using UnityEngine.UI;
using VUI;
using UnityEngine.InputSystem;
using selratia;
using Mat4 = colibri.Mat4;
using Camera = UnityEngine.Camera;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine.EventSystems;
using System.Collections;

public class CameraController : MonoBehaviour
{
    public Action OnCameraInit;

    public Action<Vector2> OnResolutionChange;

    public Action TransformChanged;

    public struct FlyState
    {
        public bool forward;
        public bool backward;
        public bool left;
        public bool right;
        public bool up;
        public bool down;

        public bool IsFlying() => forward || backward || left || right || up || down;
    }

    private class CameraInteractionTracker
    {
        public Action OnStart;
        public Action OnEnd;

        private bool oldState;
        private Dictionary<string, bool> States = new Dictionary<string, bool>();

        public void SetValue(string stateName, bool value)
        {
            if (!States.ContainsKey(stateName) || States[stateName] != value)
            {
                States[stateName] = value;
                Notify();
            }
        }

        public void Reset()
        {
            States.Clear();
            Notify();
        }

        public bool this[string stateName]
        {
            get
            {
                return States.ContainsKey(stateName) && States[stateName];
            }
            set
            {
                SetValue(stateName, value);
            }
        }

        private bool HasActive()
        {
            return States.ContainsValue(true);
        }

        private void Notify()
        {
            bool active = HasActive();
            if (oldState != active)
            {
                oldState = active;
                if (active)
                {
                    OnStart?.Invoke();
                    return;
                }
                OnEnd?.Invoke();
            }
        }
    }

    private class CameraSmoothInterpolator
    {
        private float yaw;
        private float pitch;
        private float roll;
        private float x;
        private float y;
        private float z;

        public bool end;

        public void SetFromTransform(Transform t)
        {
            pitch = t.eulerAngles.x;
            yaw = t.eulerAngles.y;
            roll = t.eulerAngles.z;
            x = t.position.x;
            y = t.position.y;
            z = t.position.z;
        }

        public void Translate(Vector3 translation)
        {
            x += translation.x;
            y += translation.y;
            z += translation.z;
            end = false;
        }

        public void Rotate(float yaw, float pitch)
        {
            this.yaw += yaw;
            this.pitch += pitch;
            end = false;
        }

        public void LerpTowards(CameraSmoothInterpolator target, float positionLerpPct, float rotationLerpPct)
        {
            yaw = Mathf.Lerp(yaw, target.yaw, rotationLerpPct);
            pitch = Mathf.Lerp(pitch, target.pitch, rotationLerpPct);
            roll = Mathf.Lerp(roll, target.roll, rotationLerpPct);
            x = Mathf.Lerp(x, target.x, positionLerpPct);
            y = Mathf.Lerp(y, target.y, positionLerpPct);
            z = Mathf.Lerp(z, target.z, positionLerpPct);
        }

        public void UpdateTransform(Transform t)
        {
            t.eulerAngles = new Vector3(pitch, yaw, 0.0f);
            t.position = new Vector3(x, y, z);
        }

        public void Step(CameraSmoothInterpolator target, Transform transform, float delay, float flySpeed)
        {
            float rotationThreshold = 0.0008f;
            float positionThreshold = rotationThreshold * flySpeed;

            if (!target.end && (DiffPosition(target) > positionThreshold || DiffRotation(target) > rotationThreshold))
            {
                float positionLerpPct = 1.0f - Mathf.Exp(Mathf.Log(0.00999999f) / delay * Time.deltaTime);
                float rotationLerpPct = 1.0f - Mathf.Exp(Mathf.Log(0.00999999f) / delay * Time.deltaTime);
                float minLerpPct = 0.003f;

                if (positionLerpPct > minLerpPct && rotationLerpPct > minLerpPct)
                {
                    LerpTowards(target, positionLerpPct, rotationLerpPct);
                    UpdateTransform(transform);
                }
                return;
            }

            target.end = true;
            target.SetFromTransform(transform);
            SetFromTransform(transform);
        }

        private float DiffPosition(CameraSmoothInterpolator target)
        {
            return 0.0f + Mathf.Abs(x - target.x) + Mathf.Abs(y - target.y) + Mathf.Abs(z - target.z);
        }

        private float DiffRotation(CameraSmoothInterpolator target)
        {
            return 0.0f + Mathf.Abs(yaw - target.yaw) + Mathf.Abs(pitch - target.pitch) + Mathf.Abs(roll - target.roll);
        }
    }

    private CameraSmoothInterpolator m_TargetCameraState = new CameraSmoothInterpolator();
    private CameraSmoothInterpolator m_InterpolatingCameraState = new CameraSmoothInterpolator();
    private CameraInteractionTracker interactionState = new CameraInteractionTracker();

    private Vector3 sceneCenter = new Vector3(0.0f, 0.0f, 0.0f);
    public Vector3 center = new Vector3(0.0f, 0.0f, 0.0f);
    private Vector3 initialPos;

    private float orbitSpeedX = 0.3f * 1500.0f;
    private float orbitSpeedY = 430.0f;
    private float panSpeed = 0.1997f * 100.0f;
    private float zoomSpeed = 2.2f * 40.0f;

    [NonSerialized]
    public UIParam<bool> BlockInput = new UIParam<bool>(false);
    [NonSerialized]
    public UIParam<bool> IsFlying = new UIParam<bool>(true);
    [NonSerialized]
    public UIParam<bool> FreeFlight = new UIParam<bool>(true);
    [NonSerialized]
    public UIParam<bool> TiledRendering = new UIParam<bool>(true);
    [NonSerialized]
    public UIParam<bool> TemporalAntialiasingON = new UIParam<bool>(true);
    [NonSerialized]
    public UIParam<float> FlySpeed = new UIParam<float>(1);
    [NonSerialized]
    public UIParam<float> MouseSensitivity = new UIParam<float>(0.04f);
    [NonSerialized]
    public UIParam<float> EaseOutDelay = new UIParam<float>(0.5f);
    [NonSerialized]
    public UIEnumParam<ViewportFitType> ViewportFit = new UIEnumParam<ViewportFitType>(ViewportFitType.FullScreen);

    // Crop
    public static readonly Color cropedBackgroundColor = new Color(0.007f, 0.007f, 0.007f, 1.0f);


    private Camera cam;
    private selratia.Camera lastCbCam;
    private Vector2Int lastScreenSize;
    private float lastOrthographicSize;
    private Ray ray;
    private RaycastHit hit;
    private EnvironmentController envController;
    private SceneLoader sceneLoader;
    private selratia.dots.SceneManager sceneMgr;
    private selratia.SceneSettings sceneSettings;
    private float horizontalFov;
    private float sceneSize = 1;
    private float lastZoomAt = 0;
    private Material worldPosMaterial;
    private Material exractExposureMaterial;

    private GameObject rootNode;
    private FPSController fpsController;

    UnityEngine.Rendering.HighDefinition.HDAdditionalCameraData hdCam;

    private Vector3 worldUP = new Vector3(0.0f, 1.0f, 0.0f);
    private Vector3[] initialViewMat = new Vector3[3];

    // Transformed camera to world matrix
    selratia.Mat4 animatedTransform;

    Text loadingText;

    private RenderTexture offscreenRenderTarget;
    private RenderTexture cubemapRT;
    private Texture2D dstTex;

    private float oldFov;
    private Rect oldRect;
    private bool oldAutoEV;
    private bool oldSSR;
    private bool oldBloom;
    private bool oldChromaticAberration;
    private bool oldUseProxyLOD;
    private Vector2 oldShift;

    public void Init(selratia.Camera cbCam)
    {
        OnCameraInit?.Invoke();
        animatedTransform = cbCam.transform;
        ParseCbCam(cbCam);
    }

    private void ParseCbCam(selratia.Camera cbCam)
    {
        Transform s = rootNode.transform;
        if (cam == null)
        {
            cam = GetComponent<Camera>();
        }

        lastCbCam = cbCam;

        horizontalFov = 57.29578f * cbCam.fovH;

        Matrix4x4 transform = Convert.Matrix(animatedTransform);

        initialViewMat[0] = s.TransformDirection(transform.GetColumn(0));                    // right
        initialViewMat[1] = s.TransformDirection(transform.GetColumn(1));                    // up
        initialViewMat[2] = -s.TransformDirection(transform.GetColumn(2));   // front
        initialViewMat[0].x*= -1;
        initialViewMat[1].x*= -1;
        initialViewMat[2].x*= -1;
        initialPos = s.TransformPoint(transform.GetColumn(3));

        worldUP = s.TransformDirection(Convert.Vector(cbCam.upAxis));

        SyncFrustum();
        SyncOrientation();
        updateViewportFit();


        GameObject.Find("TargetSphere").transform.position = center;

    }

    public void Clear()
    {

    }
    public void SetAnimatiedTransform(selratia.Mat4 mat)
    {
        animatedTransform = mat;
        ParseCbCam(lastCbCam);
    }


    public void Awake()
    {
        hdCam = GetComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalCameraData>();
        ViewportFit.OnChange += (ViewportFitType newFit) => {
            updateViewportFit();
        };

        TemporalAntialiasingON.OnChange += (bool on) =>
        {
            var flag = on ? UnityEngine.Rendering.HighDefinition.HDAdditionalCameraData.AntialiasingMode.TemporalAntialiasing : UnityEngine.Rendering.HighDefinition.HDAdditionalCameraData.AntialiasingMode.FastApproximateAntialiasing;
            hdCam.antialiasing = flag;
        };

        TiledRendering.OnChange += (bool on) =>
        {
            // https://github.com/Unity-Technologies/Graphics/blob/master/com.unity.render-pipelines.high-definition/Runtime/RenderPipeline/FrameSettings.cs#L200
            var flag = UnityEngine.Rendering.HighDefinition.FrameSettingsField.DeferredTile;
            hdCam.renderingPathCustomFrameSettings.SetEnabled(flag, on);
        };
    }

    // Start is called before the first frame update
    public virtual void Start()
    {
        fpsController = GetComponent<FPSController>();
        rootNode = GameObject.Find("RootNode");
        sceneLoader = rootNode.GetComponent<SceneLoader>();
        sceneMgr = sceneLoader.GetComponent<selratia.dots.SceneManager>();
        loadingText = GameObject.Find("info_status").GetComponent<Text>();
        transform.LookAt(center, worldUP);
        cam = GetComponent<Camera>();
        lastScreenSize.x = cam.pixelWidth;
        lastScreenSize.y = cam.pixelHeight;

        // attempt find environment controller
        envController = GameObject.Find("Sun")?.GetComponent<EnvironmentController>();
        if (envController == null)
            throw new Exception("Could not find EnvironmentController");
        interactionState.OnStart = () => envController.SetDesiredQualityLevel(EnvironmentController.Quality.FastRendering);
        interactionState.OnEnd = () => envController.SetDesiredQualityLevel(EnvironmentController.Quality.HighQuality);
    }

    private void ResetSmoothFlyState()
    {
        m_TargetCameraState.SetFromTransform(transform);
        m_InterpolatingCameraState.SetFromTransform(transform);
    }

    private void SyncOrientation()
    {
        if (Vector3.Dot(initialViewMat[2], worldUP) < -0.9999f)
        {
            transform.Rotate(Vector3.forward, 180);
        }


        transform.position = initialPos;
        transform.LookAt(transform.position + initialViewMat[2] * 5.0f, initialViewMat[1]);
        center = transform.position + transform.forward * (transform.position - sceneCenter).magnitude;

        fpsController.PushInteractionTimed(2);
        ResetSmoothFlyState();
    }

    private void SyncFrustum()
    {
        cam.orthographic = (lastCbCam.orthographic == 1);

        if (cam.orthographic)
        {
            float valueX = 1;
            valueX = lastCbCam.orthographicWidth * lastCbCam.focusDistance * Mathf.Tan(lastCbCam.fovH / 2.0f) * lastCbCam.zoom;
            cam.orthographicSize = valueX / cam.aspect / 2.0f * lastCbCam.metersScale;
        }
        else
        {
            cam.usePhysicalProperties = true;
        }
        horizontalFov = 114.59156f * Mathf.Atan(Mathf.Tan(lastCbCam.fovH / 2) * lastCbCam.zoom);
        cam.sensorSize = new Vector2(cam.sensorSize.x, cam.sensorSize.x / cam.aspect);
        cam.lensShift = new Vector2(lastCbCam.filmTransform.x / 2.0f / lastCbCam.zoom, lastCbCam.filmTransform.y * cam.aspect / 2.0f / lastCbCam.zoom);
        cam.lensShift += new Vector2(-lastCbCam.frameOffset.x, -lastCbCam.frameOffset.y * cam.aspect);
    }

    private void RecalculateFar()
    {
        var distanceFromSceneCenter = (transform.position - sceneCenter).magnitude;
        cam.farClipPlane = Math.Max(10, Math.Max(sceneSize * 2, distanceFromSceneCenter + sceneSize) * 1.1f);
        envController.SetShadowDistance(cam.farClipPlane);
    }

    private float GetSpeedFromZoom()
    {
        var center = this.center;
        var dist = Vector3.Distance(transform.position, center);
        float speed = dist / 8.5f;
        return speed;
    }


    // Update is called once per frame
    public virtual void Update()
    {
        if (BlockInput.Value)
        {
            RecalculateFar();
            return;
        }
        if (lastScreenSize.x != cam.pixelWidth || lastScreenSize.y != cam.pixelHeight)
        {
            lastScreenSize = new Vector2Int(cam.pixelWidth, cam.pixelHeight);
            if (lastCbCam.name != null)
                SyncFrustum();
            updateViewportFit();
            envController.UpdateVignette(sceneSettings);

            OnResolutionChange?.Invoke(cam.pixelRect.size);
        }

        if (IsFlying.Value)
        {
            // should be easing finished ?
            var finished = m_TargetCameraState.end;
            if (finished)
            {
                interactionState["Flying"] = false;
            }
            else
            {
                float flySpeed = FlySpeed.Value;
                m_InterpolatingCameraState.Step(m_TargetCameraState, transform, EaseOutDelay.Value, flySpeed);
                interactionState["Flying"] = true;
            }
        }


        if (transform.hasChanged || (cam.orthographic && cam.orthographicSize != lastOrthographicSize))
        {
            transform.hasChanged = false;
            RecalculateFar();

            updateTargetSphereSize();

            EnvironmentController.UpdateDirectLightShadows();

            TransformChanged?.Invoke();
        }
    }


    private void ResetCameraUp()
    {
        Vector3 angles = transform.eulerAngles;
        transform.eulerAngles = new Vector3(angles.x, angles.y, 0);
    }

    #region Callbacks
    public void onStartOrbit(bool forceUpdateCenter = true)
    {
        interactionState["Orbiting"] = true;
        if(forceUpdateCenter)
        {
            updateCenter();// new center for orbiting
        }
        enableTargetSphere(true);
        ResetCameraUp();
    }

    public void onEndOrbit()
    {
        interactionState["Orbiting"] = false;
        enableTargetSphere(false);
    }

    public void onStartZoom(bool forceUpdateCenter = true)
    {
        interactionState["Zooming"] = true;

        if (IsFlying.Value == false && (!cam.orthographic))
        {
            if(forceUpdateCenter)
            {
                updateCenter(); // new center for zooming
            }
            enableTargetSphere(false);
        }

        ResetCameraUp();
    }

    internal void onEndZoom()
    {
        interactionState["Zooming"] = false;
        enableTargetSphere(false);
    }

    public void onStartPan()
    {
        interactionState["Panning"] = true;
        ResetCameraUp();
    }
    public void onEndPan()
    {
        interactionState["Panning"] = false;
        ResetCameraUp();
    }

    public void onStartLookAround()
    {
        interactionState["LookingAround"] = true;
        hideCursor();
    }
    public void onEndLookAround()
    {
        interactionState["LookingAround"] = false;
        showCursor();
    }

    public void onStartFlying()
    {
        ResetSmoothFlyState();
    }
    public void onEndFlying()
    {
    }

    public void onOrbit(float horizontalDelta, float verticalDelta)
    {
        Vector2 d = getScaledDelta(horizontalDelta, verticalDelta,
            acordingMouseSpeed: true, accordingAspect: false ,accordingFOV: false);
        horizontalDelta = d.x;
        verticalDelta = d.y;

        transform.RotateAround(center, transform.right, orbitSpeedY * -verticalDelta);
        transform.RotateAround(center, worldUP, orbitSpeedX * horizontalDelta);
        ResetSmoothFlyState();
    }

    public void onPan(float horizontalDelta, float verticalDelta)
    {
        Vector2 d = getScaledDelta(horizontalDelta, verticalDelta, 
            acordingMouseSpeed: true, accordingAspect: true, accordingFOV: true, accordingMonitorRes: false);
        horizontalDelta = d.x;
        verticalDelta = d.y;

        float speed = GetSpeedFromZoom();

        Vector3 new_hpos = transform.right * (horizontalDelta * panSpeed * speed);
        Vector3 new_vpos = transform.up * (verticalDelta * panSpeed * speed);
        
        this.center += new_hpos + new_vpos;
        transform.position += new_hpos + new_vpos;
        ResetSmoothFlyState();
    }

    public void onZoomWithMouseScroll(float forwardDelta)
    {
        interactionState["ZoomingWithScroll"] = true;
        fpsController.PushInteractionTimed(0.3f);
        onZoom(forwardDelta * 10, true);

        StartCoroutine(FPSController.ExecuteAfterNFrames(2, () => { interactionState["ZoomingWithScroll"] = false; }));
    }

    public void onZoom(float delta, bool zoomWithScroll = false)
    {
        if (!zoomWithScroll)
        {
            delta = getScaledDelta(0, delta,
                acordingMouseSpeed: true, accordingAspect: false, accordingFOV: false).y;
        }

        // orthograhic camera don't go behind the object. distance to target don't care.
        if (cam.orthographic)
        {
            float newSize = cam.orthographicSize - delta * zoomSpeed * (sceneSize / 20.0f);
            if (newSize < 0.0f) return; // small view does nothing
            cam.orthographicSize = newSize;
            return;
        }


        // perspective camera	
        var speed = GetSpeedFromZoom();
        if (IsFlying.Value)
        {
            m_TargetCameraState.Translate(transform.forward * ((zoomSpeed * delta) * speed));
            return;
        }
        var dif = (center - this.cam.transform.position).normalized;
        transform.Translate(dif * ((zoomSpeed * delta) * speed), Space.World);
        fpsController.PushInteractionTimed(EaseOutDelay.Value+1.0f);
        ResetSmoothFlyState();
    }

    public void onLookArounde(float horizontalDelta, float verticalDelta)
    {
        Vector2 d = getScaledDelta(horizontalDelta, verticalDelta,
            accordingFOV: true, accordingMonitorRes: false, acordingWindowRes: false, acordingMouseSpeed: true);
        horizontalDelta = d.x * 1.96f;
        verticalDelta = d.y * 1.96f;

        m_TargetCameraState.Rotate(horizontalDelta * MouseSensitivity.Value, -verticalDelta * MouseSensitivity.Value);
        fpsController.PushInteractionTimed(EaseOutDelay.Value + 2.0f);
    }

    public void onChangeFlyMode()
    {
        IsFlying.Value = !IsFlying.Value;
        interactionState.Reset();
    }

    public void increaseFlySpeed()
    {
        var diff = FlySpeed.Value + 0.1f;
        var newSpeed = (float)System.Math.Round(diff, 2);

        FlySpeed.Value = newSpeed;
        loadingText.text = "Fly speed set to: " + newSpeed.ToString();
    }

    public void decreaseFlySpeed()
    {
        var diff = FlySpeed.Value - 0.1f;
        var newSpeed = (float)System.Math.Round(diff, 2);

        if (FlySpeed.Value >= 0.1)
        {
            FlySpeed.Value = newSpeed;
            loadingText.text = "Fly speed set to: " + newSpeed.ToString();
        }
    }

    public void Fly(FlyState flyState, bool increaseSpeed)
    {
        var diff = new Vector3();
        Vector3 horizontViewForward = new Vector3(transform.forward.x, 0, transform.forward.z);

        var flySpeed = FlySpeed.Value * Time.deltaTime;
        if (increaseSpeed)
        {
            flySpeed *= 3;
        }

        if (flyState.forward)
        {
            diff += (FreeFlight.Value ? transform.forward.normalized : horizontViewForward.normalized);
        }

        if (flyState.backward)
        {
            diff += (FreeFlight.Value ? -transform.forward.normalized : -horizontViewForward.normalized);
        }

        if (flyState.left)
        {
            Vector3 RotatedVector = Quaternion.Euler(0, -90, 0) * horizontViewForward;
            diff += RotatedVector.normalized;
        }

        if (flyState.right)
        {
            Vector3 RotatedVector = Quaternion.Euler(0, 90, 0) * horizontViewForward;
            diff += RotatedVector.normalized;
        }

        if (flyState.up)
        {
            diff += worldUP;
        }

        if (flyState.down)
        {
            diff += -worldUP;
        }   

        m_TargetCameraState.Translate(diff.normalized * flySpeed);
        fpsController.PushInteractionTimed(EaseOutDelay.Value + 1.0f);
    }
    #endregion

    #region CursorStateControl
    private void hideCursor()
    {
        Cursor.visible = false;
    }

    private void showCursor()
    {
        Cursor.visible = true;
    }
    #endregion

    #region InputChecker
    static public bool isMouseOverGameViewport()
    {
        return true;
    }

    static public bool isMouseOverCanvas()
    {

        PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
        var mousePosition = Mouse.current.position.ReadValue();
        eventDataCurrentPosition.position = new Vector2(mousePosition.x, mousePosition.y);
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
        var camera = GameObject.Find("Camera").GetComponent<Camera>();
        bool cameraMove = results.Count == 0 || (!camera.enabled && results.Count == 1);

        bool intable = 4f < mousePosition.x && mousePosition.x < (Screen.width - 4) && 4f < mousePosition.y && mousePosition.y < (Screen.height - 4);
        return cameraMove && intable && isMouseOverGameViewport();
    }

    #endregion
    public Vector2 getScaledDelta
    (Vector2 delta, bool accordingAspect = false,
    bool accordingFOV = false, bool accordingMonitorRes = true,
    bool acordingWindowRes = true, bool acordingMouseSpeed = true)
    {
        return getScaledDelta(delta.x, delta.y, accordingAspect, accordingFOV,
            accordingMonitorRes, acordingWindowRes, acordingMouseSpeed);
    }

    public Vector2 getScaledDelta
    (float horizonstalDelta, float verticalDelta, bool accordingAspect = false,
    bool accordingFOV = false, bool accordingMonitorRes = true,
    bool acordingWindowRes = true, bool acordingMouseSpeed = true)
    {
        float scaleHorizontal = 1f;
        float scaleVertical = 1f;

        // screen resolution diferences
        if (acordingWindowRes)
        {
            scaleHorizontal /= Screen.width;
            scaleVertical /= Screen.height;
        }

        // mouse speed
        if (acordingMouseSpeed)
        {
            float mouseSpeed = NativeAPI.CbGetMouseSpeed();
            scaleHorizontal *= mouseSpeed;
            scaleVertical *= mouseSpeed;
        }

        // monitor resolution normalizing
        if (accordingMonitorRes)
        {
            float normalizingWidth = (float)Screen.currentResolution.width / 1920.0f;
            float normalizingHeigh = (float)Screen.currentResolution.height / 1200.0f;

            scaleHorizontal *= normalizingWidth;
            scaleVertical *= normalizingHeigh;
        }

        // aspect ratio resize
        if (accordingAspect)
        {
            scaleVertical /= cam.aspect;
        }

        // fov resizer
        if (accordingFOV)
        {
            var tan = Mathf.Tan(Mathf.Deg2Rad * horizontalFov * 0.5f);
            scaleHorizontal *= tan;
            scaleVertical *= tan;
        }

        horizonstalDelta *= scaleHorizontal;
        verticalDelta *= scaleVertical;

        return new Vector2(horizonstalDelta, verticalDelta);

    }

    //DEBUG
    public void ResetPosition()
    {
        SyncOrientation();
    }

    public void SetSceneBounds(Bounds b)
    {
        if (!Mathf.Approximately(sceneSize, b.extents.magnitude))
        {
            sceneSize = b.extents.magnitude;
            FlySpeed.Value = Mathf.Clamp(sceneSize * 0.1f, 2, 20);
        }
        sceneCenter = b.center;
        center = sceneCenter;
        RecalculateFar();
    }

    public selratia.SceneSettings SceneSettings
    {
        get
        {
            return sceneSettings;
        }
        set
        {
            sceneSettings = value;
            updateViewportFit();
        }
    }

    #region Resizzing functions
    public enum ViewportFitType
    {
        FullScreen = 0,
        Aspect = 1,
        Size = 2
    };


    #region CropHelpers
    public static Rect CropByCenter(int sourceWidth, int sourceHeight,
        int targetWidth, int targetHeight)
    {
        var x = Mathf.FloorToInt((sourceWidth - targetWidth) / 2);
        var y = Mathf.FloorToInt((sourceHeight - targetHeight) / 2);

        return new Rect(x, y, targetWidth, targetHeight);
    }

    static Rect CropByAspectRatio(float aspectRatio)
    {
        var originalWidth = Screen.width;
        var originalHeight = Screen.height;

        int targetWidth = (int)(aspectRatio * originalHeight);
        int targetHeight = originalHeight;

        if (targetWidth > originalWidth)
        {
            targetWidth = originalWidth;
            targetHeight = (int)(originalWidth / aspectRatio);
        }

        return CropByCenter(originalWidth, originalHeight, targetWidth, targetHeight);
    }
    #endregion

    private void fitFullScreen()
    {
        var rect = new Rect(0, 0, Screen.width, Screen.height);
        cam.pixelRect = rect;

        var aspectScreen = (float)Screen.width / (float)Screen.height;
        //set FOV to keward has been set
        cam.fieldOfView = Camera.HorizontalToVerticalFieldOfView(horizontalFov, aspectScreen);
    }

    private void fitSceneAspect()
    {
        if (SceneSettings.outputSize.x > 0 && SceneSettings.outputSize.y > 0)
        {
            var targetArspectRatio = (float)SceneSettings.outputSize.x / (float)SceneSettings.outputSize.y;
            cam.pixelRect = CropByAspectRatio(targetArspectRatio);
            //repair fov (fit only vertical people view)
            cam.fieldOfView = Camera.HorizontalToVerticalFieldOfView(horizontalFov, targetArspectRatio);
            UnityEngine.Object.FindObjectOfType<SafeFramePanels>().updatePanelsSize();
        }
    }

    private void fitSceneSize()
    {
        int targetWidth = SceneSettings.outputSize.x;
        int targetHeight = SceneSettings.outputSize.y;
        int originalWidth = Screen.width;
        int originalHeight = Screen.height;

        cam.pixelRect = CropByCenter(originalWidth, originalHeight, targetWidth, targetHeight);

        //repair fov (fit only vertical people view)
        if ((targetWidth < originalWidth && targetHeight >= originalHeight) ||
            (targetWidth > originalWidth && targetHeight > originalHeight))
        {
            var targetArspectRatio = (float)targetWidth / (float)originalHeight;
            cam.fieldOfView = Camera.HorizontalToVerticalFieldOfView(horizontalFov, targetArspectRatio);
            return;
        }

        var aspect = (float)targetWidth / (float)targetHeight;
        cam.fieldOfView = Camera.HorizontalToVerticalFieldOfView(horizontalFov, aspect);

    }

    void updateViewportFit()
    {
        switch (ViewportFit.Value)
        {
            case ViewportFitType.FullScreen:
                this.fitFullScreen();
                return;
            case ViewportFitType.Aspect:
                this.fitSceneAspect();
                return;
            case ViewportFitType.Size:
                this.fitSceneSize();
                return;
        }
    }

    public float getHoorizontalFov()
    {
        return lastCbCam.fovH;
    }
    #endregion

    #region Target Sphear
    public Vector3 GetWorldPosFromMousePositionHandleClickOutsideMesh()
    {
        var toCenter = GetWorldPosFromMousePosition();

        if (toCenter.magnitude.Equals(0.0f))
        {
            var depth = (cam.transform.position - center).magnitude;
            var mousePosition = Mouse.current.position.ReadValue();
            Vector3 rayCastForward = cam.ScreenToWorldPoint(new Vector3(mousePosition.x, mousePosition.y, depth));
            toCenter = rayCastForward;
        }
        return toCenter;
    }

    public void updateCenter()
    {
        var targetSphere = GameObject.Find("TargetSphere");

        var toCenter = GetWorldPosFromMousePosition();
        if (toCenter.magnitude.Equals(0.0f))
        {
            var depth = (cam.transform.position - center).magnitude;
            var mousePosition = Mouse.current.position.ReadValue();
            Vector3 rayCastForward = cam.ScreenToWorldPoint(new Vector3(mousePosition.x, mousePosition.y, depth));
            toCenter = rayCastForward;
        }

        targetSphere.transform.position = toCenter;
        this.center = toCenter;
    }
    #endregion

    // Mouse out of camera and in pivot pixel Nan
    private Vector2 screenToRenderTexturePoint(Vector3 screenPoint)
    {
        Vector2 pixelPos = (Vector2)screenPoint;

        pixelPos.y = Screen.height - pixelPos.y;
        float leftBorder = (Screen.width - cam.pixelWidth) / 2.0f;
        float bottomBorder = (Screen.height - cam.pixelHeight) / 2.0f;
        if (pixelPos.x <= leftBorder)
        {
            pixelPos.x = leftBorder + 1;
        }
        else if ((Screen.width - leftBorder) <= pixelPos.x)
        {
            pixelPos.x = Screen.width - leftBorder - 1;
        }

        if (pixelPos.y <= bottomBorder)
        {
            pixelPos.y = bottomBorder + 1;
        }
        else if ((Screen.height - bottomBorder) <= pixelPos.y)
        {
            pixelPos.y = Screen.height - bottomBorder - 1;
        }

        float widthScale = (float)Screen.width / (float)cam.pixelWidth;
        float heightScale = (float)Screen.height / (float)cam.pixelHeight;

        pixelPos.x = (pixelPos.x - leftBorder) * widthScale;
        pixelPos.y = (pixelPos.y - bottomBorder) * heightScale;

        return pixelPos;
    }

    public void ClearCaptureCache()
    {
        if (offscreenRenderTarget != null)
        {
            offscreenRenderTarget.Release();
            Destroy(offscreenRenderTarget);
            offscreenRenderTarget = null;
        }

        if (cubemapRT != null)
        {
            cubemapRT.Release();
            Destroy(cubemapRT);
            cubemapRT = null;
        }

        Destroy(dstTex);
        dstTex = null;
    }

    #region CaptureFunctions

    private UnityEngine.RenderTexture getOffscreenTexture(int width, int height, int depthBuffer, UnityEngine.RenderTextureFormat format)
    {        
        if (offscreenRenderTarget != null)
        {
            if (offscreenRenderTarget.width != width
                || offscreenRenderTarget.height != height
                || offscreenRenderTarget.depth != depthBuffer
                || offscreenRenderTarget.format != format)
            {
                offscreenRenderTarget.Release();
                Destroy(offscreenRenderTarget);
                offscreenRenderTarget = null;
            }
        }

        if (offscreenRenderTarget == null)
        {
            offscreenRenderTarget = new UnityEngine.RenderTexture(width, height, depthBuffer, format);
            offscreenRenderTarget.name = "CB_OffscreenRT";
            offscreenRenderTarget.Create();
        }

        return offscreenRenderTarget;
    }

    private UnityEngine.RenderTexture getCubemapRenderTexture(int width, int height, int depthBuffer, UnityEngine.RenderTextureFormat format)
    {
        if (cubemapRT != null)
        {
            if (cubemapRT.width != width
                || cubemapRT.height != height
                || cubemapRT.depth != depthBuffer
                || cubemapRT.format != format)
            {
                cubemapRT.Release();
                Destroy(cubemapRT);
                cubemapRT = null;
            }
        }

        if (cubemapRT == null)
        {
            cubemapRT = new RenderTexture(width, height, depthBuffer, format);
            cubemapRT.name = "CB_CubemapRT";
            cubemapRT.dimension = UnityEngine.Rendering.TextureDimension.Cube;
            cubemapRT.Create();
        }

        return cubemapRT;
    }

    private Texture2D getDestinationTexture(int width, int height, TextureFormat format)
    {
        if (dstTex != null)
        {
            if (dstTex.width != width || dstTex.height != height)
            {
                dstTex.Reinitialize(width, height);
            }

            if (dstTex.format != format)
            {
                Destroy(dstTex);
                dstTex = null;
            }
        }

        if (dstTex == null)
        {
            dstTex = new Texture2D(width, height, format, mipChain: false);
            dstTex.name = "CB_CaptureTargetTex";
        }

        return dstTex;
    }

    public Texture2D Capture(int width, int height, int accumulate = 0)
    {
        float aspectScreen = (float)Screen.width / (float)Screen.height;
        float scale;

        if ((float)width / (float)height > aspectScreen)
        {
            scale = (float)width / (float)Screen.width;
        }
        else
        {
            scale = (float)height / (float)Screen.height;
        }

        var scaled_FullScreenWidth = (int)(Screen.width * scale);
        var scaled_FullScreenHeight = (int)(Screen.height * scale);

        var rect = CropByCenter(scaled_FullScreenWidth, scaled_FullScreenHeight, width, height);

        // The size of the screen (or other device that the game is playing on) in pixels. (Read Only)
        //Select the largest texture size that can be returned by the current video driver.->[16384
        //On Mac OS X up to 13-inch MacBook Pro Retina and Mac Mini5,1 platforms are supported. Retina displays on MacBook Pro 15-inch and 17-inch are not supported. Therefore: Apple - ?
        //https://docs.unity3d.com/ScriptReference/Texture2D.Compress.html
        //Content larger than 8192 pixels can't be shown in TGA and CLM format
        //DDS must have dimensions that are a power of two
        // do it same as in cg png export module:
        if (rect.width > 8192.0f)
        {
            var aspectRect = rect.width / rect.height;
            rect.width = 8192.0f;
            rect.height = (int)(rect.width / aspectRect);
        }
        // png input image height is restricted to 8192.
        if (rect.height > 8192.0f)
        {
            var aspectRect = rect.width / rect.height;
            rect.height = 8192.0f;
            rect.width = (int)(rect.height * aspectRect);
        }

        return Capture(rect, accumulate);
    }

    public Texture2D Capture(Rect rect, int accumulate)
    {
        int targetTextureWidth = (int)(2.0f * rect.x + rect.width);
        int targetTextureHeight = (int)(2.0f * rect.y + rect.height);

        UnityEngine.RenderTexture targetTexture = getOffscreenTexture(targetTextureWidth, targetTextureHeight, depthBuffer: 32, RenderTextureFormat.ARGBHalf);
        Texture2D dstTex = getDestinationTexture((int)rect.width, (int)rect.height, TextureFormat.RGBAHalf);

        cam.targetTexture = targetTexture;

        for (var i = -1; i < accumulate; ++i)
        {
            sceneMgr.RenderInstances();
            cam.Render();
        }

        cam.targetTexture = null;
        RenderTexture.active = targetTexture;
        dstTex.ReadPixels(rect, 0, 0);
        RenderTexture.active = null;

        return dstTex;
    }

    public void AdjustCameraSettingsBeforeCapture()
    {
        // adjust for correct result
        oldFov = cam.fieldOfView;
        oldRect = cam.rect;
        oldAutoEV = envController.AutoExposureON.Value;
        oldSSR = envController.ScreenSpaceReflectionsON.Value;
        oldBloom = envController.BloomON.Value;
        oldChromaticAberration = envController.ChromaticAberrationON.Value;
        oldShift = cam.lensShift;
        envController.AutoExposureON.Value = false;
        envController.ScreenSpaceReflectionsON.Value = false;
        envController.BloomON.Value = false;
        envController.ChromaticAberrationON.Value = false;
        cam.rect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
        cam.fieldOfView = 90f;
        cam.lensShift = new Vector2(0f, 0f);
        oldUseProxyLOD = sceneLoader.UseProxyLOD.Value;
        sceneLoader.UseProxyLOD.Value = false;
    }

    public void RestoreCameraSettingsAfterCapture()
    {
        // restore changes dome for capture
        envController.AutoExposureON.Value = oldAutoEV;
        envController.ScreenSpaceReflectionsON.Value = oldSSR;
        envController.BloomON.Value = oldBloom;
        envController.ChromaticAberrationON.Value = oldChromaticAberration;
        sceneLoader.UseProxyLOD.Value = oldUseProxyLOD;
        cam.fieldOfView = oldFov;
        cam.rect = oldRect;
        cam.lensShift = oldShift;
    }

    private Vector3 renderToTextureAndReadPixel(Action<ScriptableRenderContext, HDCamera> customRender, Vector2 pixelPos, Vector2Int textureSize)
    {
        RenderTexture temRT = getOffscreenTexture(textureSize.x, textureSize.y, depthBuffer: 32, RenderTextureFormat.ARGBFloat);

        Texture2D temTex = new Texture2D(1, 1, TextureFormat.RGBAFloat, false);
        temTex.hideFlags = UnityEngine.HideFlags.HideAndDontSave;

        cam.targetTexture = temRT;
        hdCam.customRender += customRender;
        int underMapLayerInt = LayerMask.NameToLayer("Custom UI"); // same and barier overlay
        int cullingLayer = 1 << underMapLayerInt;
        //https://docs.unity3d.com/ScriptReference/LayerMask.NameToLayer.html
        int cullingLayerNeg = ~cullingLayer;
        int oldCullingMask = cam.cullingMask;
        cam.cullingMask = cam.cullingMask & cullingLayerNeg;
        cam.Render();
        cam.cullingMask = oldCullingMask;
        cam.targetTexture = null;
        hdCam.customRender -= customRender;

        RenderTexture.active = temRT;
        temTex.ReadPixels(new Rect(pixelPos.x, pixelPos.y, 1, 1), 0, 0);
        RenderTexture.active = null;

        var pixelColor = temTex.GetPixel(0, 0);

        Destroy(temTex);

        return new Vector3(pixelColor.r, pixelColor.g, pixelColor.b);
    }

    private Vector3 GetWorldPosFromMousePosition()
    {
        Vector3 mousPos = Mouse.current.position.ReadValue();
        Vector2 pixelPos = screenToRenderTexturePoint(mousPos);
        Vector2Int textureSize = new Vector2Int(Screen.width, Screen.height);
        return renderToTextureAndReadPixel(GetWorldPosPassCallback, pixelPos, textureSize);
    }

    public void GetWorldPosPassCallback(ScriptableRenderContext context, HDCamera camera) // camera == this ->  this.cam = GetComponent<Camera>();
    {
        var cmd = new UnityEngine.Rendering.CommandBuffer { name = "Render Camera" };
        context.SetupCameraProperties(camera.camera);
        cmd.ClearRenderTarget(true, true, new Color(0, 0, 0, 0), 1.0f);
        cmd.BeginSample("Render Camera");
        context.ExecuteCommandBuffer(cmd);
        cmd.Clear();

        camera.camera.TryGetCullingParameters(out var scriptableCulling);
        UnityEngine.Rendering.CullingResults cull = context.Cull(ref scriptableCulling);

        if (worldPosMaterial == null)
        {
            worldPosMaterial = new Material(Shader.Find("Shader Graphs/WorldPos"));
            worldPosMaterial.SetFloat("_CullModeForward", 0);
        }

        ShaderTagId[] shaderTags =
        {
            new ShaderTagId("GBuffer"),
            new ShaderTagId("Forward"),
            new ShaderTagId("ForwardOnly"), // <Pass Name="ForwardOnly"
            new ShaderTagId("SRPDefaultUnlit"),
            new ShaderTagId("FirstPass")
        };

        var rendList = context.CreateRendererList(new UnityEngine.Rendering.RendererUtils.RendererListDesc(shaderTags, cull, camera.camera)
        {
            rendererConfiguration = PerObjectData.None,
            renderQueueRange = RenderQueueRange.all,
            sortingCriteria = SortingCriteria.None,
            excludeObjectMotionVectors = true,
            overrideMaterial = worldPosMaterial,
            overrideMaterialPassIndex = worldPosMaterial.FindPass("ForwardOnly") // <Pass Name="ForwardOnly"
        });
        CoreUtils.SetRenderTarget(cmd, camera.camera.targetTexture, ClearFlag.None, 0);  //https://docs.unity3d.com/ScriptReference/Rendering.CoreUtils.SetRenderTarget.html
        CoreUtils.DrawRendererList(context, cmd, rendList);
        cmd.EndSample("Render Camera");
        context.ExecuteCommandBuffer(cmd);
        cmd.Clear();

        context.Submit();
    }

    public float ExtractExposureValue()
    {
        return renderToTextureAndReadPixel(ExtractExposureCallback,
            new Vector2(0, 0), new Vector2Int(1, 1)).x;
    }

    public void ExtractExposureCallback(ScriptableRenderContext context, HDCamera camera)
    {
        // setup command buffer
        // https://docs.unity3d.com/ScriptReference/Rendering.CoreUtils.html
        var cmd = new UnityEngine.Rendering.CommandBuffer { name = "Render Camera" };

        if (exractExposureMaterial == null)
        {
            exractExposureMaterial = new Material(Shader.Find("Shader Graphs/ExtractExposure"));
        }

        Camera cUnityCamera = camera.camera;
        context.SetupCameraProperties(cUnityCamera);

        CoreUtils.SetRenderTarget(cmd, cUnityCamera.targetTexture, ClearFlag.None, 0);  //https://docs.unity3d.com/ScriptReference/Rendering.CoreUtils.SetRenderTarget.html

        cmd.ClearRenderTarget(true, true, new Color(0.0f, 0.0f, 0.0f, 0.0f), 1.0f);

        //Quad
        //https://docs.unity3d.com/ScriptReference/Graphics.DrawMesh.html
        Mesh myMesh = new Mesh();
        var widthShift = cUnityCamera.targetTexture.width / 2.0f;
        var heightShift = cUnityCamera.targetTexture.height / 2.0f;
        Vector3[] newVertices = {
                                new Vector3 (-widthShift, -heightShift, 0),
                                new Vector3 (widthShift, -heightShift, 0),
                                new Vector3 (-widthShift, heightShift, 0),
                                new Vector3 (heightShift, heightShift, 0)
                            };
        myMesh.vertices = newVertices;

        int[] newTriangles = {  0, 2, 1,
                                2, 3, 1,
                             };
        myMesh.triangles = newTriangles;

        Vector3[] newNormals = { -Vector3.forward, -Vector3.forward, -Vector3.forward, -Vector3.forward };
        myMesh.normals = newNormals;

        Vector2[] newUV = { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
        myMesh.uv = newUV;

        Matrix4x4 meshT = Matrix4x4.Translate(cUnityCamera.transform.forward + cUnityCamera.transform.position);
        Matrix4x4 meshR = Matrix4x4.Rotate(cUnityCamera.transform.rotation);
        cmd.DrawMesh(myMesh, meshT * meshR, exractExposureMaterial);

        context.ExecuteCommandBuffer(cmd);

        cmd.Clear();

        context.Submit();

        Destroy(myMesh);
    }

    public void enableTargetSphere(bool enable)
    {
        var targetSphear = GameObject.Find("TargetSphere");

        var renderer = targetSphear.GetComponent<Renderer>();
        //Create Instance of Material
        var mat = renderer.material;

        Color _Color = new Color(1, 1, 1);
        renderer.material.SetColor("unlit_color", _Color);

        targetSphear.GetComponent<Renderer>().enabled = enable;

        if (enable)
        {
            updateTargetSphereSize();
        }
    }

    private void updateTargetSphereSize()
    {
        var targetSphear = GameObject.Find("TargetSphere");

        float scale = getScaleWhichCorespondendOfDistanceToCamera(targetSphear.transform.position);
        targetSphear.transform.localScale = new Vector3(scale, scale, scale);
    }

    public float getScaleWhichCorespondendOfDistanceToCamera(Vector3 position)
    {
        float scale = 1;
        if (cam.orthographic)
        {
            float fieldOfView = 30;

            scale = cam.orthographicSize / fieldOfView;
        }
        else
        {
            float DefaultFovInDegree = 43.20039f;
            float fieldOfView = !float.IsNaN(cam.fieldOfView) ? cam.fieldOfView : DefaultFovInDegree;

            var distanceToTargetSphear = (cam.transform.position - position).magnitude / 100.0f;

            scale = distanceToTargetSphear;
            scale *= fieldOfView / DefaultFovInDegree;
        }
        return scale;
    }

    #endregion

    public static IEnumerator WaitForNumFrames(int numFrames)
    {
        int i = 0;
        do
        {
            yield return new WaitForEndOfFrame();
            ++i;
        } while (i < numFrames);
    }

}
