// Stand-in for the game engine's render pipeline (UnityEngine.Rendering, .HighDefinition): volumes, light/camera data, sky framework, no-op recorders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided }
    public enum IndexFormat { UInt16, UInt32 }
    public enum VertexAttribute { Position, Normal, Tangent, Color, TexCoord0 }
    public enum TextureDimension { None = 0, Tex2D = 2, Cube = 4 }
    public enum DefaultReflectionMode { Skybox, Custom }
    public enum ReflectionProbeMode { Baked, Realtime }
    public enum ReflectionProbeRefreshMode { OnAwake, EveryFrame, ViaScripting }
    public enum ReflectionProbeTimeSlicingMode { AllFacesAtOnce, IndividualFaces, NoTimeSlicing }
    [Flags] public enum ClearFlag { None = 0 }
    public enum PerObjectData { None = 0 }
    [Flags] public enum SortingCriteria { None = 0 }

    public class VolumeParameter { public bool overrideState { get; set; } }
    public class VolumeParameter<T> : VolumeParameter
    {
        T _value;
        public virtual T value { get => _value; set => _value = value; }
        public VolumeParameter() { }
        public VolumeParameter(T value, bool overrideState = false) { _value = value; this.overrideState = overrideState; }
        /// <summary>
        /// Hashes the value alone, while HDRP's parameter hash also mixes in overrideState, so
        /// toggling an override leaves this hash unchanged.
        /// </summary>
        public override int GetHashCode() => _value?.GetHashCode() ?? 0;
    }
    // a value kept within [min, max], both settable
    public class ClampedParameter<T> : VolumeParameter<T> where T : IComparable<T>
    {
        public T min, max;
        public ClampedParameter(T value, T min, T max, bool overrideState = false) : base(value, overrideState) { this.min = min; this.max = max; }
        public override T value { get => base.value; set => base.value = value.CompareTo(min) < 0 ? min : value.CompareTo(max) > 0 ? max : value; }
    }
    public class FloatParameter : VolumeParameter<float> { public FloatParameter(float v, bool o = false) : base(v, o) { } }
    public class MinFloatParameter : ClampedParameter<float> { public MinFloatParameter(float v, float min, bool o = false) : base(v, min, float.MaxValue, o) { } }
    public class ClampedFloatParameter : ClampedParameter<float> { public ClampedFloatParameter(float v, float min, float max, bool o = false) : base(v, min, max, o) { } }
    public class ClampedIntParameter : ClampedParameter<int> { public ClampedIntParameter(int v, int min, int max, bool o = false) : base(v, min, max, o) { } }
    public class IntParameter : VolumeParameter<int> { public IntParameter(int v, bool o = false) : base(v, o) { } }
    public class BoolParameter : VolumeParameter<bool> { public BoolParameter(bool v, bool o = false) : base(v, o) { } }
    public class ColorParameter : VolumeParameter<Color> { public ColorParameter(Color v, bool o = false) : base(v, o) { } }
    public class Vector4Parameter : VolumeParameter<Vector4> { public Vector4Parameter(Vector4 v, bool o = false) : base(v, o) { } }
    public class TextureParameter : VolumeParameter<Texture> { public TextureParameter(Texture v, bool o = false) : base(v, o) { } }

    public class VolumeComponent : ScriptableObject
    {
        public bool active { get; set; } = true;
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();
        /// <summary>
        /// OfType also matches subclasses of T, while HDRP's TryGet matches only the exact type.
        /// </summary>
        public bool TryGet<T>(out T component) where T : VolumeComponent { component = components.OfType<T>().FirstOrDefault(); return component != null; }
    }

    public class Volume : MonoBehaviour
    {
        public VolumeProfile sharedProfile = new VolumeProfile();
        /// <summary>
        /// Returns sharedProfile itself, so edits reach the shared asset. In HDRP the getter first
        /// makes an instance copy of sharedProfile and returns that.
        /// </summary>
        public VolumeProfile profile { get => sharedProfile; set => sharedProfile = value; }
    }

    [AttributeUsage(AttributeTargets.Class)] public class VolumeComponentMenu : Attribute { public VolumeComponentMenu(string menu) { } }

    public struct ScriptableCullingParameters { }
    public struct CullingResults { }
    public struct ShaderTagId { public string name; public ShaderTagId(string name) { this.name = name; } }
    public struct RenderQueueRange { public int upperBound; public static RenderQueueRange all => new RenderQueueRange { upperBound = 5000 }; }
    public struct RendererList { }

    // records only the colour clear: the stand-in draws nothing
    public class CommandBuffer : IDisposable
    {
        internal Color? clear;
        public string name { get; set; }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1) { if (clearColor) clear = backgroundColor; }
        public void BeginSample(string n) { }
        public void EndSample(string n) { }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex = 0, int shaderPass = -1, MaterialPropertyBlock properties = null) { }
        public void Clear() => clear = null;
        public void Dispose() { }
    }

    public struct ScriptableRenderContext
    {
        RenderTexture target;
        public void SetupCameraProperties(Camera camera) => target = camera.targetTexture ?? RenderTexture.Screen;
        /// <summary>
        /// Fills the target at once, whereas Unity only queues the buffer's commands until Submit.
        /// </summary>
        public void ExecuteCommandBuffer(CommandBuffer cb) { if (cb.clear is Color c) target?.Fill(c); }
        public CullingResults Cull(ref ScriptableCullingParameters p) => new CullingResults();
        public RendererList CreateRendererList(RendererUtils.RendererListDesc desc) => new RendererList();
        public void Submit() { }
    }

    public static class CoreUtils
    {
        public static void SetRenderTarget(CommandBuffer cmd, RenderTexture rt, ClearFlag clearFlag = ClearFlag.None, int miplevel = 0) { }
        public static void DrawRendererList(ScriptableRenderContext context, CommandBuffer cmd, RendererList list) { }
        public static Material CreateEngineMaterial(Shader shader) => new Material(shader) { hideFlags = HideFlags.HideAndDontSave };
        public static void Destroy(Object o) => Object.Destroy(o);
        public static void DrawFullScreen(CommandBuffer cmd, Material material, MaterialPropertyBlock properties = null, int shaderPassId = 0) => Graphics.Keep(material, properties, shaderPassId);
    }

    public class ProfilingSampler { public ProfilingSampler(string name) { } }
    public struct ProfilingScope : IDisposable
    {
        public ProfilingScope(CommandBuffer cmd, ProfilingSampler sampler) { }
        public void Dispose() { }
    }

    public static class OnDemandRendering { public static bool willCurrentFrameRender => true; }
}

namespace UnityEngine.Rendering.RendererUtils
{
    public struct RendererListDesc
    {
        public PerObjectData rendererConfiguration;
        public RenderQueueRange renderQueueRange;
        public SortingCriteria sortingCriteria;
        public bool excludeObjectMotionVectors;
        public Material overrideMaterial;
        public int overrideMaterialPassIndex;
        public RendererListDesc(ShaderTagId[] passNames, CullingResults cullingResults, Camera camera) : this() { }
    }
}

namespace UnityEngine.Rendering.HighDefinition
{
    public enum HDLightType { Spot, Directional, Point, Area }
    public enum LightUnit { Lumen, Candela, Lux }
    public enum ShadowUpdateMode { EveryFrame, OnEnable, OnDemand }
    public enum SpotLightShape { Cone, Pyramid }
    [Flags] public enum LightLayerEnum { Nothing = 0, LightLayerDefault = 1, LightLayer2 = 4 }
    public enum ExposureMode { Fixed = 0, UsePhysicalCamera = 3, AutomaticHistogram = 4 }
    public enum AdaptationMode { Fixed, Progressive }
    public enum TonemappingMode { None, Neutral, ACES, Custom }
    public enum FogColorMode { ConstantColor, SkyColor }
    public enum EnvironmentUpdateMode { OnChanged }
    public enum FrameSettingsField { DeferredTile = 4 }

    [RequireComponent(typeof(Light))]
    public class HDAdditionalLightData : MonoBehaviour
    {
        public HDLightType type { get; set; } = HDLightType.Point;
        public LightUnit lightUnit { get; set; }
        public float intensity { get; set; } = 1;
        public Color color { get => GetComponent<Light>()?.color ?? c; set { c = value; var l = GetComponent<Light>(); if (l != null) l.color = value; } }
        Color c = Color.white;
        public float range { get; set; } = 10;
        public float angularDiameter { get; set; } = 0.5f;
        public float aspectRatio { get; set; } = 1;
        public float shapeWidth { get; set; } = 0.5f;
        public float shapeHeight { get; set; } = 0.5f;
        public float shapeRadius { get; set; }
        public SpotLightShape spotLightShape { get; set; }
        public float spotAngle { get; private set; } = 30;
        public float innerSpotPercent { get; private set; }
        public bool interactsWithSky { get; set; } = true;
        public LightLayerEnum lightlayersMask { get; set; } = LightLayerEnum.LightLayerDefault;
        public float lightShadowRadius { get; set; }
        public ShadowUpdateMode shadowUpdateMode { get; set; }
        public int shadowResolution { get; private set; } = 512;
        public bool shadowsEnabled { get; private set; }
        public int shadowRequests { get; private set; }
        public Texture cookie { get; private set; }
        public void SetSpotAngle(float angle, float innerPercent = 0) { spotAngle = angle; innerSpotPercent = innerPercent; }
        public void SetShadowResolution(int r) => shadowResolution = r;
        public void EnableShadows(bool on) => shadowsEnabled = on;
        public void RequestShadowMapRendering() => shadowRequests++;
        public void SetCookie(Texture t) => cookie = t;
    }

    public class HDPhysicalCamera
    {
        public float aperture { get; set; } = 16;
        public int iso { get; set; } = 200;
        public float shutterSpeed { get; set; } = 1 / 200f;
    }

    public class FrameSettings
    {
        readonly HashSet<FrameSettingsField> on = new HashSet<FrameSettingsField>();
        public void SetEnabled(FrameSettingsField f, bool value) { if (value) on.Add(f); else on.Remove(f); }
    }

    public class HDCamera { public Camera camera; }

    public class HDAdditionalCameraData : MonoBehaviour
    {
        public enum AntialiasingMode { None, FastApproximateAntialiasing, TemporalAntialiasing }
        public enum TAAQualityLevel { Low, Medium, High }
        public AntialiasingMode antialiasing;
        public TAAQualityLevel TAAQuality = TAAQualityLevel.Medium;
        public float taaSharpenStrength = 0.5f, taaHistorySharpening = 0.35f, taaAntiFlicker = 0.5f, taaMotionVectorRejection;
        public bool taaAntiHistoryRinging;
        public FrameSettings renderingPathCustomFrameSettings = new FrameSettings();
        public HDPhysicalCamera physicalParameters = new HDPhysicalCamera();
        public event Action<ScriptableRenderContext, HDCamera> customRender;
        internal void RaiseCustomRender(ScriptableRenderContext c, HDCamera h) => customRender?.Invoke(c, h);
    }

    public class DecalProjector : MonoBehaviour
    {
        public Material material { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 pivot { get; set; }
    }

    // sky framework: the frame step renders the sky whose unique id the active volumes' VisualEnvironment names
    [AttributeUsage(AttributeTargets.Class)]
    public class SkyUniqueID : Attribute { public readonly int uniqueID; public SkyUniqueID(int uniqueID) { this.uniqueID = uniqueID; } }
    public enum SkyType { Gradient = 3, PhysicallyBased = 4 }

    public abstract class SkySettings : VolumeComponent
    {
        public ClampedFloatParameter rotation = new ClampedFloatParameter(0, 0, 360);
        public MinFloatParameter multiplier = new MinFloatParameter(1, 0);
        public VolumeParameter<EnvironmentUpdateMode> updateMode = new VolumeParameter<EnvironmentUpdateMode>(EnvironmentUpdateMode.OnChanged);
        public abstract Type GetSkyRendererType();
        public override int GetHashCode() => rotation.GetHashCode() * 23 + multiplier.GetHashCode();
    }

    public class DebugDisplaySettings { }
    public class BuiltinSkyParameters
    {
        public CommandBuffer commandBuffer = new CommandBuffer();
        public SkySettings skySettings;
        public DebugDisplaySettings debugSettings;
        public Matrix4x4 pixelCoordToViewDirMatrix = Matrix4x4.identity;
        public Camera camera;
    }

    public abstract class SkyRenderer
    {
        public abstract void Build();
        public abstract void Cleanup();
        protected virtual bool Update(BuiltinSkyParameters builtinParams) => false;
        public abstract void RenderSky(BuiltinSkyParameters builtinParams, bool renderForCubemap, bool renderSunDisk);
        /// <summary>
        /// Uses the multiplier alone; HDRP derives the intensity from the sky's intensity mode,
        /// which may be exposure or lux instead.
        /// </summary>
        protected static float GetSkyIntensity(SkySettings s, DebugDisplaySettings d) => s.multiplier.value;
        internal bool DoUpdate(BuiltinSkyParameters p) => Update(p);

        static readonly Dictionary<SkySettings, SkyRenderer> renderers = new Dictionary<SkySettings, SkyRenderer>();
        // called by the frame step: renders each active volume's chosen sky with its renderer
        internal static void Step()
        {
            var cam = Camera.main ?? Object.FindObjectOfType<Camera>();
            // Renders one sky per enabled Volume, while HDRP blends volumes by priority and weight
            // and renders the one resulting sky per camera.
            foreach (var v in Object.FindObjectsOfType<Volume>().Where(v => v.enabled))
            {
                if (!v.profile.TryGet(out VisualEnvironment env)) continue;
                var sky = v.profile.components.OfType<SkySettings>().FirstOrDefault(s => s.active &&
                    (s.GetType().GetCustomAttributes(typeof(SkyUniqueID), true).FirstOrDefault() as SkyUniqueID)?.uniqueID == env.skyType.value);
                if (sky == null) continue;
                if (!renderers.TryGetValue(sky, out var r))
                {
                    var type = sky.GetSkyRendererType();
                    // Built once per settings object and kept; this stub never calls Cleanup,
                    // which HDRP calls when it releases a renderer.
                    r = renderers[sky] = type == null ? null : (SkyRenderer)Activator.CreateInstance(type, true);
                    try { r?.Build(); } catch (Exception e) { Debug.LogException(e); }
                }
                if (r == null) continue;
                var p = new BuiltinSkyParameters { skySettings = sky, camera = cam, debugSettings = new DebugDisplaySettings() };
                try { r.DoUpdate(p); r.RenderSky(p, false, false); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    [SkyUniqueID((int)SkyType.PhysicallyBased)]
    public class PhysicallyBasedSky : SkySettings { public override Type GetSkyRendererType() => null; }
    [SkyUniqueID((int)SkyType.Gradient)]
    public class GradientSky : SkySettings
    {
        public ColorParameter top = new ColorParameter(Color.blue), middle = new ColorParameter(new Color(0.3f, 0.7f, 1)), bottom = new ColorParameter(Color.white);
        /// <summary>
        /// Likewise null, so a gradient sky chosen by VisualEnvironment is skipped, unlike HDRP,
        /// which renders it with its gradient sky renderer.
        /// </summary>
        public override Type GetSkyRendererType() => null;
    }

    public class VisualEnvironment : VolumeComponent { public IntParameter skyType = new IntParameter(0); }
    public class Exposure : VolumeComponent
    {
        public VolumeParameter<ExposureMode> mode = new VolumeParameter<ExposureMode>(ExposureMode.Fixed);
        public FloatParameter fixedExposure = new FloatParameter(0), compensation = new FloatParameter(0);
        public VolumeParameter<AdaptationMode> adaptationMode = new VolumeParameter<AdaptationMode>(AdaptationMode.Progressive);
        public MinFloatParameter adaptationSpeedDarkToLight = new MinFloatParameter(3, 0.001f), adaptationSpeedLightToDark = new MinFloatParameter(1, 0.001f);
    }
    public class Fog : VolumeComponent
    {
        public BoolParameter enabled = new BoolParameter(false), enableVolumetricFog = new BoolParameter(false);
        public VolumeParameter<FogColorMode> colorMode = new VolumeParameter<FogColorMode>(FogColorMode.SkyColor);
        public ColorParameter color = new ColorParameter(Color.gray), tint = new ColorParameter(Color.white), albedo = new ColorParameter(Color.white);
        public MinFloatParameter maxFogDistance = new MinFloatParameter(5000, 0), meanFreePath = new MinFloatParameter(400, 1), maximumHeight = new MinFloatParameter(50, 0);
        public ClampedFloatParameter mipFogMaxMip = new ClampedFloatParameter(0.5f, 0, 1), anisotropy = new ClampedFloatParameter(0, -1, 1);
        public FloatParameter baseHeight = new FloatParameter(0);
    }
    public class Bloom : VolumeComponent { }
    public class Vignette : VolumeComponent { public ClampedFloatParameter intensity = new ClampedFloatParameter(0, 0, 1); }
    public class LiftGammaGain : VolumeComponent { public Vector4Parameter gain = new Vector4Parameter(new Vector4(1, 1, 1, 0)); }
    public class Tonemapping : VolumeComponent { public VolumeParameter<TonemappingMode> mode = new VolumeParameter<TonemappingMode>(TonemappingMode.None); }
    public class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0);
        public ClampedFloatParameter contrast = new ClampedFloatParameter(0, -100, 100), saturation = new ClampedFloatParameter(0, -100, 100);
    }
    public class WhiteBalance : VolumeComponent { public ClampedFloatParameter temperature = new ClampedFloatParameter(0, -100, 100), tint = new ClampedFloatParameter(0, -100, 100); }
    public class DepthOfField : VolumeComponent { public MinFloatParameter focusDistance = new MinFloatParameter(10, 0.1f); }
    public class ChromaticAberration : VolumeComponent { }
    public class ScreenSpaceReflection : VolumeComponent
    {
        public BoolParameter enabled = new BoolParameter(false);
        public ClampedFloatParameter accumulationFactor = new ClampedFloatParameter(0.75f, 0, 1);
    }
    public class HDShadowSettings : VolumeComponent
    {
        public MinFloatParameter maxShadowDistance = new MinFloatParameter(500, 0);
        public ClampedIntParameter cascadeShadowSplitCount = new ClampedIntParameter(4, 1, 4);
        public ClampedFloatParameter cascadeShadowSplit0 = new ClampedFloatParameter(0.05f, 0, 1);
        public ClampedFloatParameter cascadeShadowBorder0 = new ClampedFloatParameter(0, 0, 1);
    }
}
