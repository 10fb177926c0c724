// Stand-in for the renderer SDK's typed plugin classes: each property reads and writes the parameter of its name (Plugin.Get/Set).
using System.Collections.Generic;
using System.Linq;

namespace VRay.Plugins
{
    public class BRDFToonOverride : Plugin { }

    /// <summary>
    /// A parameter never set reads here as the C# default (0, false or null) through Plugin.Get,
    /// while the SDK returns the plugin type's own default; so FresnelIor, RefractIor and
    /// ReflectDepth read 0 here where the SDK gives nonzero values.
    /// </summary>
    public class BRDFVRayMtl : Plugin
    {
        public object Diffuse { get => Get<object>(); set => Set(value); }
        public bool Fresnel { get => Get<bool>(); set => Set(value); }
        public float FresnelIor { get => Get<float>(); set => Set(value); }
        public bool FresnelIorLock { get => Get<bool>(); set => Set(value); }
        public float HilightGlossiness { get => Get<float>(); set => Set(value); }
        public object Opacity { get => Get<object>(); set => Set(value); }
        public int OpacitySource { get => Get<int>(); set => Set(value); }
        public object Reflect { get => Get<object>(); set => Set(value); }
        public int ReflectDepth { get => Get<int>(); set => Set(value); }
        public object ReflectGlossiness { get => Get<object>(); set => Set(value); }
        public object Refract { get => Get<object>(); set => Set(value); }
        public bool RefractAffectShadows { get => Get<bool>(); set => Set(value); }
        public float RefractIor { get => Get<float>(); set => Set(value); }
        public object SelfIllumination { get => Get<object>(); set => Set(value); }
    }

    public class BitmapBuffer : Plugin
    {
        public string File { get => Get<string>(); set => Set(value); }
        public int TransferFunction { get => Get<int>(); set => Set(value); }
    }

    /// <summary>
    /// When never set, FNumber, FilmWidth, FocalLength, ISO and ShutterSpeed read 0 in this stub,
    /// while the SDK returns a nonzero default for each of them.
    /// </summary>
    public class CameraPhysical : Plugin
    {
        public int Exposure { get => Get<int>(); set => Set(value); }
        public float FNumber { get => Get<float>(); set => Set(value); }
        public float FilmWidth { get => Get<float>(); set => Set(value); }
        public float FocalLength { get => Get<float>(); set => Set(value); }
        public float FocusDistance { get => Get<float>(); set => Set(value); }
        public float Fov { get => Get<float>(); set => Set(value); }
        public float ISO { get => Get<float>(); set => Set(value); }
        public float ShutterSpeed { get => Get<float>(); set => Set(value); }
        public bool SpecifyFocus { get => Get<bool>(); set => Set(value); }
        public bool SpecifyFov { get => Get<bool>(); set => Set(value); }
        public bool UseDof { get => Get<bool>(); set => Set(value); }
        public float Vignetting { get => Get<float>(); set => Set(value); }
        public Color WhiteBalance { get => Get<Color>(); set => Set(value); }
    }

    public class EnvironmentFog : Plugin
    {
        public bool AffectBackground { get => Get<bool>(); set => Set(value); }
        public Color Color { get => Get<Color>(); set => Set(value); }
        public float Distance { get => Get<float>(); set => Set(value); }
        public Color Emission { get => Get<Color>(); set => Set(value); }
        public float Height { get => Get<float>(); set => Set(value); }
        public int LightMode { get => Get<int>(); set => Set(value); }
        public IList<object> Lights { get => Get<IList<object>>(); set => Set(value); }
        public bool ScatterGi { get => Get<bool>(); set => Set(value); }
    }

    public class FilterLanczos : Plugin
    {
        public int Size { get => Get<int>(); set => Set(value); }
    }

    public class GeomDisplacedMesh : Plugin
    {
        public IPluginRef Mesh { get => Get<IPluginRef>(); set => Set(value); }
    }

    public class GeomInstancer : Plugin
    {
        public IPluginRef InstancesGenerator { get => Get<IPluginRef>(); set => Set(value); }
        public bool UseRayserver { get => Get<bool>(); set => Set(value); }
    }

    public class GeomMeshFile : Plugin
    {
        public string File { get => Get<string>(); set => Set(value); }
    }

    public class GeomPlane : Plugin { }

    public class GeomScatter : Plugin
    {
        public IList<object> AreaModifiers { get => Get<IList<object>>(); set => Set(value); }
        public IList<int> AreaModifiersAxis { get => Get<IList<int>>(); set => Set(value); }
        public IList<float> AreaModifiersDensity { get => Get<IList<float>>(); set => Set(value); }
        public IList<float> AreaModifiersFalloffFar { get => Get<IList<float>>(); set => Set(value); }
        public IList<float> AreaModifiersFalloffNear { get => Get<IList<float>>(); set => Set(value); }
        public IList<int> AreaModifiersOperation { get => Get<IList<int>>(); set => Set(value); }
        public IList<float> AreaModifiersScale { get => Get<IList<float>>(); set => Set(value); }
        public bool AvoidCollisions { get => Get<bool>(); set => Set(value); }
        public float AvoidCollisionsSpacing { get => Get<float>(); set => Set(value); }
        public bool CameraClippingEnabled { get => Get<bool>(); set => Set(value); }
        public float CameraClippingExtendView { get => Get<float>(); set => Set(value); }
        public float CameraClippingFarDistance { get => Get<float>(); set => Set(value); }
        public float CameraClippingNearDistance { get => Get<float>(); set => Set(value); }
        public bool CameraClippingNearFarEnabled { get => Get<bool>(); set => Set(value); }
        public int EdgeTrimmingEnabled { get => Get<int>(); set => Set(value); }
        public int InstanceCountLimit { get => Get<int>(); set => Set(value); }
        public int MapChannel { get => Get<int>(); set => Set(value); }
        public IList<float> ModelFrequencies { get => Get<IList<float>>(); set => Set(value); }
        public IList<int> ModelParents { get => Get<IList<int>>(); set => Set(value); }
        public IList<object> Models { get => Get<IList<object>>(); set => Set(value); }
        public int ScatterType { get => Get<int>(); set => Set(value); }
        public int Seed { get => Get<int>(); set => Set(value); }
        public float SplineFollowAmount { get => Get<float>(); set => Set(value); }
        public float SplineJitter { get => Get<float>(); set => Set(value); }
        public float SplineOffset { get => Get<float>(); set => Set(value); }
        public float SplineSpacing { get => Get<float>(); set => Set(value); }
        public IList<int> SplineVertexCounts { get => Get<IList<int>>(); set => Set(value); }
        public IList<Vector> SplineVertices { get => Get<IList<Vector>>(); set => Set(value); }
        public float SurfaceMapJitterU { get => Get<float>(); set => Set(value); }
        public float SurfaceMapJitterV { get => Get<float>(); set => Set(value); }
        public bool SurfaceMapLockV { get => Get<bool>(); set => Set(value); }
        public float SurfaceMapOffsetU { get => Get<float>(); set => Set(value); }
        public float SurfaceMapOffsetV { get => Get<float>(); set => Set(value); }
        public int SurfaceMapPattern { get => Get<int>(); set => Set(value); }
        public bool SurfaceMapPlanar { get => Get<bool>(); set => Set(value); }
        public float SurfaceMapSpacingU { get => Get<float>(); set => Set(value); }
        public float SurfaceMapSpacingV { get => Get<float>(); set => Set(value); }
        public int SurfaceRandomCount { get => Get<int>(); set => Set(value); }
        public object SurfaceRandomDensityMap { get => Get<object>(); set => Set(value); }
        public float SurfaceRandomEdgeSize { get => Get<float>(); set => Set(value); }
        public bool SurfaceRandomUseDensity { get => Get<bool>(); set => Set(value); }
        public int SurfaceScatterMode { get => Get<int>(); set => Set(value); }
        public bool SurfaceSlopeLimitEnabled { get => Get<bool>(); set => Set(value); }
        public float SurfaceSlopeLimitMax { get => Get<float>(); set => Set(value); }
        public float SurfaceSlopeLimitMin { get => Get<float>(); set => Set(value); }
        public int SurfaceSlopeLimitMode { get => Get<int>(); set => Set(value); }
        public IList<float> TargetFactors { get => Get<IList<float>>(); set => Set(value); }
        public IList<object> Targets { get => Get<IList<object>>(); set => Set(value); }
        public Vector TransformsRotationFrom { get => Get<Vector>(); set => Set(value); }
        public float TransformsRotationNormalAlignment { get => Get<float>(); set => Set(value); }
        public float TransformsRotationStep { get => Get<float>(); set => Set(value); }
        public Vector TransformsRotationTo { get => Get<Vector>(); set => Set(value); }
        public Vector TransformsScaleFrom { get => Get<Vector>(); set => Set(value); }
        public float TransformsScaleStep { get => Get<float>(); set => Set(value); }
        public Vector TransformsScaleTo { get => Get<Vector>(); set => Set(value); }
        public Vector TransformsTranslationFrom { get => Get<Vector>(); set => Set(value); }
        public float TransformsTranslationStep { get => Get<float>(); set => Set(value); }
        public Vector TransformsTranslationTo { get => Get<Vector>(); set => Set(value); }
        public int VolumeRandomCount { get => Get<int>(); set => Set(value); }
        public float VolumeRandomEdgeSize { get => Get<float>(); set => Set(value); }
        public bool VolumeRandomUseDensity { get => Get<bool>(); set => Set(value); }
    }

    public class GeomScatterSpline : Plugin
    {
        public IList<Vector> Vertices { get => Get<IList<Vector>>(); set => Set(value); }
    }

    public class GeomStaticMesh : Plugin
    {
        public int DynamicGeometry { get => Get<int>(); set => Set(value); }
        public IList<int> FaceMtlIDs { get => Get<IList<int>>(); set => Set(value); }
        public IList<int> FaceNormals { get => Get<IList<int>>(); set => Set(value); }
        public IList<int> Faces { get => Get<IList<int>>(); set => Set(value); }
        public IList<object> MapChannels { get => Get<IList<object>>(); set => Set(value); }
        public IList<string> MapChannelsNames { get => Get<IList<string>>(); set => Set(value); }
        public IList<Vector> Normals { get => Get<IList<Vector>>(); set => Set(value); }
        public IList<Vector> Vertices { get => Get<IList<Vector>>(); set => Set(value); }
        public float WeldThreshold { get => Get<float>(); set => Set(value); }
    }

    public class InfoRenderEngine : Plugin
    {
        public string Build { get => Get<string>(); set => Set(value); }
        public string BuildDate { get => Get<string>(); set => Set(value); }
        public string EngineType { get => Get<string>(); set => Set(value); }
        public string Host { get => Get<string>(); set => Set(value); }
        public string HostVersion { get => Get<string>(); set => Set(value); }
        public string Version { get => Get<string>(); set => Set(value); }
    }

    public class Instancer : Plugin
    {
        // Each instance comes back as a list that also answers Skip when the caller reaches it as dynamic.
        public IList<dynamic> Instances { get => Get<IList<object>>()?.Select(o => o is IList<object> l ? new ValueList(l) : o).ToList(); set => Set(value); }
        public class ValueList : List<object> { public ValueList(IEnumerable<object> items) : base(items) { } public IEnumerable<object> Skip(int count) => Enumerable.Skip(this, count); }
        public int RenderIdsGenMode { get => Get<int>(); set => Set(value); }
    }

    /// <summary>
    /// Enabled reads false when never set, here and in the other light classes of this file, while
    /// the SDK's lights default to enabled.
    /// </summary>
    public class LightDome : Plugin
    {
        public bool DomeSpherical { get => Get<bool>(); set => Set(value); }
        public object DomeTex { get => Get<object>(); set => Set(value); }
        public bool Enabled { get => Get<bool>(); set => Set(value); }
        public float Intensity { get => Get<float>(); set => Set(value); }
        public bool Invisible { get => Get<bool>(); set => Set(value); }
        public Transform Transform { get => Get<Transform>(); set => Set(value); }
        public int Units { get => Get<int>(); set => Set(value); }
        public bool UseDomeTex { get => Get<bool>(); set => Set(value); }
    }

    public class LightIES : Plugin
    {
        public Color Color { get => Get<Color>(); set => Set(value); }
        public bool Enabled { get => Get<bool>(); set => Set(value); }
        public string IesFile { get => Get<string>(); set => Set(value); }
        public float IesLightDiameter { get => Get<float>(); set => Set(value); }
        public int IesLightShape { get => Get<int>(); set => Set(value); }
        public float Power { get => Get<float>(); set => Set(value); }
        public int SoftShadows { get => Get<int>(); set => Set(value); }
        public Transform Transform { get => Get<Transform>(); set => Set(value); }
    }

    public class LightMesh : Plugin
    {
        public bool Enabled { get => Get<bool>(); set => Set(value); }
        public IPluginRef Geometry { get => Get<IPluginRef>(); set => Set(value); }
        public float Intensity { get => Get<float>(); set => Set(value); }
        public bool Invisible { get => Get<bool>(); set => Set(value); }
        public object Tex { get => Get<object>(); set => Set(value); }
        public int TexResolution { get => Get<int>(); set => Set(value); }
        public int Units { get => Get<int>(); set => Set(value); }
        public bool UseTex { get => Get<bool>(); set => Set(value); }
    }

    public class LightOmni : Plugin
    {
        public Color Color { get => Get<Color>(); set => Set(value); }
        public bool Enabled { get => Get<bool>(); set => Set(value); }
        public float Intensity { get => Get<float>(); set => Set(value); }
        public float ShadowRadius { get => Get<float>(); set => Set(value); }
        public Transform Transform { get => Get<Transform>(); set => Set(value); }
        public int Units { get => Get<int>(); set => Set(value); }
    }

    public class LightRectangle : Plugin
    {
        public Color Color { get => Get<Color>(); set => Set(value); }
        public float Directional { get => Get<float>(); set => Set(value); }
        public bool Enabled { get => Get<bool>(); set => Set(value); }
        public float Intensity { get => Get<float>(); set => Set(value); }
        public bool Invisible { get => Get<bool>(); set => Set(value); }
        public bool IsDisc { get => Get<bool>(); set => Set(value); }
        public Transform Transform { get => Get<Transform>(); set => Set(value); }
        public float USize { get => Get<float>(); set => Set(value); }
        public int Units { get => Get<int>(); set => Set(value); }
        public float VSize { get => Get<float>(); set => Set(value); }
    }

    public class LightSphere : Plugin
    {
        public Color Color { get => Get<Color>(); set => Set(value); }
        public bool Enabled { get => Get<bool>(); set => Set(value); }
        public float Intensity { get => Get<float>(); set => Set(value); }
        public bool Invisible { get => Get<bool>(); set => Set(value); }
        public float Radius { get => Get<float>(); set => Set(value); }
        public Transform Transform { get => Get<Transform>(); set => Set(value); }
        public int Units { get => Get<int>(); set => Set(value); }
    }

    public class LightSpot : Plugin
    {
        public Color Color { get => Get<Color>(); set => Set(value); }
        public float ConeAngle { get => Get<float>(); set => Set(value); }
        public bool Enabled { get => Get<bool>(); set => Set(value); }
        public float Intensity { get => Get<float>(); set => Set(value); }
        public float PenumbraAngle { get => Get<float>(); set => Set(value); }
        public float ShadowRadius { get => Get<float>(); set => Set(value); }
        public Transform Transform { get => Get<Transform>(); set => Set(value); }
        public int Units { get => Get<int>(); set => Set(value); }
    }

    public class MayaLightDirect : Plugin
    {
        public Color Color { get => Get<Color>(); set => Set(value); }
        public bool Enabled { get => Get<bool>(); set => Set(value); }
        public float Intensity { get => Get<float>(); set => Set(value); }
        public float ShadowRadius { get => Get<float>(); set => Set(value); }
        public int ShadowRadiusMode { get => Get<int>(); set => Set(value); }
        public float SpecularContribution { get => Get<float>(); set => Set(value); }
        public Transform Transform { get => Get<Transform>(); set => Set(value); }
    }

    public class MtlMulti : Plugin
    {
        public IList<int> IdsList { get => Get<IList<int>>(); set => Set(value); }
        public IList<object> MtlsList { get => Get<IList<object>>(); set => Set(value); }
        public bool WrapId { get => Get<bool>(); set => Set(value); }
    }

    public class MtlSingleBRDF : Plugin
    {
        public IPluginRef Brdf { get => Get<IPluginRef>(); set => Set(value); }
    }

    public class MtlWrapper : Plugin
    {
        public bool AffectAlpha { get => Get<bool>(); set => Set(value); }
        public int AlphaContribution { get => Get<int>(); set => Set(value); }
        public IPluginRef BaseMaterial { get => Get<IPluginRef>(); set => Set(value); }
        public bool MatteSurface { get => Get<bool>(); set => Set(value); }
        public bool Shadows { get => Get<bool>(); set => Set(value); }
    }

    /// <summary>
    /// Visible reads false when never set, while the SDK's Node defaults to visible.
    /// </summary>
    public class Node : Plugin
    {
        public IPluginRef Geometry { get => Get<IPluginRef>(); set => Set(value); }
        public IPluginRef Material { get => Get<IPluginRef>(); set => Set(value); }
        public Transform Transform { get => Get<Transform>(); set => Set(value); }
        public string UserAttributes { get => Get<string>(); set => Set(value); }
        public bool Visible { get => Get<bool>(); set => Set(value); }
    }

    public class RTEngine : Plugin { }

    public class RenderChannelDenoiser : Plugin
    {
        public int Engine { get => Get<int>(); set => Set(value); }
        public int GenerateRenderElements { get => Get<int>(); set => Set(value); }
        public int Mode { get => Get<int>(); set => Set(value); }
        public int Preset { get => Get<int>(); set => Set(value); }
        public string RenderChannelDenoiserName { get => Get<string>(); set => Set(value); }
        public int RenderChannelDenoiserType { get => Get<int>(); set => Set(value); }
        public bool UseGpu { get => Get<bool>(); set => Set(value); }
    }

    public class RenderChannelLightingAnalysis : Plugin
    {
        public int Display { get => Get<int>(); set => Set(value); }
        public bool DrawLegend { get => Get<bool>(); set => Set(value); }
        public bool FadeBackgroundImage { get => Get<bool>(); set => Set(value); }
        public int GridHorizontalSpacing { get => Get<int>(); set => Set(value); }
        public int GridVerticalSpacing { get => Get<int>(); set => Set(value); }
        public int MaxValue { get => Get<int>(); set => Set(value); }
        public int MinValue { get => Get<int>(); set => Set(value); }
        public int Quantity { get => Get<int>(); set => Set(value); }
        public string RenderChannelLightingAnalysisName { get => Get<string>(); set => Set(value); }
        public int Scale { get => Get<int>(); set => Set(value); }
    }

    public class RenderView : Plugin
    {
        public float Fov { get => Get<float>(); set => Set(value); }
        public bool Orthographic { get => Get<bool>(); set => Set(value); }
        public float OrthographicWidth { get => Get<float>(); set => Set(value); }
        public float StereoEyeDistance { get => Get<float>(); set => Set(value); }
        public int StereoOn { get => Get<int>(); set => Set(value); }
        public Transform Transform { get => Get<Transform>(); set => Set(value); }
        public bool UseSceneOffset { get => Get<bool>(); set => Set(value); }
    }

    public class SettingsCamera : Plugin
    {
        public int AutoCorrectionsMode { get => Get<int>(); set => Set(value); }
        public int AutoExposure { get => Get<int>(); set => Set(value); }
        public int AutoWhiteBalance { get => Get<int>(); set => Set(value); }
        public float Fov { get => Get<float>(); set => Set(value); }
        public float Height { get => Get<float>(); set => Set(value); }
        public int SettingsCameraType { get => Get<int>(); set => Set(value); }
    }

    /// <summary>
    /// Gamma reads 0 when never set, while the SDK's colour mapping gamma defaults to 1.
    /// </summary>
    public class SettingsColorMapping : Plugin
    {
        public int AdaptationOnly { get => Get<int>(); set => Set(value); }
        public float Gamma { get => Get<float>(); set => Set(value); }
        public int SettingsColorMappingType { get => Get<int>(); set => Set(value); }
    }

    public class SettingsDMCGI : Plugin
    {
        public int Depth { get => Get<int>(); set => Set(value); }
    }

    public class SettingsDMCSampler : Plugin
    {
        public bool UseLocalSubdivs { get => Get<bool>(); set => Set(value); }
    }

    public class SettingsEnvironment : Plugin
    {
        public object BgTex { get => Get<object>(); set => Set(value); }
        public IList<object> EnvironmentVolume { get => Get<IList<object>>(); set => Set(value); }
        public object GiTex { get => Get<object>(); set => Set(value); }
        public object ReflectTex { get => Get<object>(); set => Set(value); }
        public object RefractTex { get => Get<object>(); set => Set(value); }
        public object SecondaryMatteTex { get => Get<object>(); set => Set(value); }
    }

    public class SettingsGI : Plugin
    {
        public bool On { get => Get<bool>(); set => Set(value); }
        public int PrimaryEngine { get => Get<int>(); set => Set(value); }
        public int SecondaryEngine { get => Get<int>(); set => Set(value); }
    }

    public class SettingsImageSampler : Plugin
    {
        public int ProgressiveEffectsUpdate { get => Get<int>(); set => Set(value); }
        public int ProgressiveMaxTime { get => Get<int>(); set => Set(value); }
        public int SettingsImageSamplerType { get => Get<int>(); set => Set(value); }
    }

    public class SettingsIrradianceMap : Plugin
    {
        public bool Multipass { get => Get<bool>(); set => Set(value); }
        public bool ShowDirectLight { get => Get<bool>(); set => Set(value); }
    }

    public class SettingsLightCache : Plugin
    {
        public int NumPasses { get => Get<int>(); set => Set(value); }
        public bool Prefilter { get => Get<bool>(); set => Set(value); }
        public int PrefilterSamples { get => Get<int>(); set => Set(value); }
        public bool Premultiplied { get => Get<bool>(); set => Set(value); }
        public bool RetraceEnabled { get => Get<bool>(); set => Set(value); }
        public float RetraceLeakPrevention { get => Get<float>(); set => Set(value); }
        public bool UseForGlossyRays { get => Get<bool>(); set => Set(value); }
    }

    public class SettingsOptions : Plugin
    {
        public int DrAssetsCacheLimitType { get => Get<int>(); set => Set(value); }
        public int DrAssetsCacheLimitValue { get => Get<int>(); set => Set(value); }
        public bool DrOverwriteLocalCacheSettings { get => Get<bool>(); set => Set(value); }
        public int MiscLowThreadPriority { get => Get<int>(); set => Set(value); }
        public bool MiscTransferAssets { get => Get<bool>(); set => Set(value); }
        public int NumProbabilisticLights { get => Get<int>(); set => Set(value); }
        public int ProbabilisticLightsOn { get => Get<int>(); set => Set(value); }
        public int RayMaxIntensity { get => Get<int>(); set => Set(value); }
        public bool RayMaxIntensityOn { get => Get<bool>(); set => Set(value); }
    }

    public class SettingsOutput : Plugin
    {
        public int AnimEnd { get => Get<int>(); set => Set(value); }
        public int AnimFramePadding { get => Get<int>(); set => Set(value); }
        public int AnimStart { get => Get<int>(); set => Set(value); }
        public int BmpHeight { get => Get<int>(480); set => Set(value); }
        public int BmpWidth { get => Get<int>(640); set => Set(value); }
        public int FrameStart { get => Get<int>(); set => Set(value); }
        public IList<object> Frames { get => Get<IList<object>>(); set => Set(value); }
        public float FramesPerSecond { get => Get<float>(); set => Set(value); }
        public string ImgDir { get => Get<string>(); set => Set(value); }
        public string ImgFile { get => Get<string>(); set => Set(value); }
        public bool ImgFileNeedFrameNumber { get => Get<bool>(); set => Set(value); }
        public int ImgHeight { get => Get<int>(480); set => Set(value); }
        public int ImgWidth { get => Get<int>(640); set => Set(value); }
        public int RHeight { get => Get<int>(); set => Set(value); }
        public int RLeft { get => Get<int>(); set => Set(value); }
        public int RTop { get => Get<int>(); set => Set(value); }
        public int RWidth { get => Get<int>(); set => Set(value); }
        public int RgnHeight { get => Get<int>(480); set => Set(value); }
        public int RgnLeft { get => Get<int>(); set => Set(value); }
        public int RgnTop { get => Get<int>(); set => Set(value); }
        public int RgnWidth { get => Get<int>(640); set => Set(value); }
    }

    public class SettingsRTEngine : Plugin
    {
        public int CpuBundleSize { get => Get<int>(); set => Set(value); }
        public int CpuSamplesPerPixel { get => Get<int>(); set => Set(value); }
        public int EnableBucketSampler { get => Get<int>(); set => Set(value); }
        public int GiDepth { get => Get<int>(); set => Set(value); }
        public int GpuBundleSize { get => Get<int>(); set => Set(value); }
        public int GpuSamplesPerPixel { get => Get<int>(); set => Set(value); }
        public int Interactive { get => Get<int>(); set => Set(value); }
        public bool LowGpuThreadPriority { get => Get<bool>(); set => Set(value); }
        public int MaxDrawInterval { get => Get<int>(); set => Set(value); }
        public float MaxRenderTime { get => Get<float>(); set => Set(value); }
        public int MinDrawInterval { get => Get<int>(); set => Set(value); }
        public int OpenclResizeTextures { get => Get<int>(); set => Set(value); }
        public int OpenclTextureFormat { get => Get<int>(); set => Set(value); }
        public bool ProgressiveSamplesPerPixel { get => Get<bool>(); set => Set(value); }
        public int TraceDepth { get => Get<int>(); set => Set(value); }
        public int Undersampling { get => Get<int>(); set => Set(value); }
    }

    public class SettingsRaycaster : Plugin
    {
        public bool EmbreeHair { get => Get<bool>(); set => Set(value); }
        public bool EmbreeUse { get => Get<bool>(); set => Set(value); }
        public bool EmbreeUseMB { get => Get<bool>(); set => Set(value); }
    }

    public class SettingsRegionsGenerator : Plugin
    {
        public int Xc { get => Get<int>(); set => Set(value); }
        public int Yc { get => Get<int>(); set => Set(value); }
    }

    public class SettingsUnitsInfo : Plugin
    {
        public float FramesScale { get => Get<float>(); set => Set(value); }
        public float MetersScale { get => Get<float>(); set => Set(value); }
        public float PhotometricScale { get => Get<float>(); set => Set(value); }
        public int RgbColorSpace { get => Get<int>(); set => Set(value); }
        public float SecondsScale { get => Get<float>(); set => Set(value); }
    }

    public class SettingsVFB : Plugin
    {
        public bool EnableVfb2 { get => Get<bool>(); set => Set(value); }
    }

    /// <summary>
    /// IntensityMultiplier, SizeMultiplier and Turbidity read 0 when never set, while the SDK gives
    /// each of them a nonzero default.
    /// </summary>
    public class SunLight : Plugin
    {
        public float BlendAngle { get => Get<float>(); set => Set(value); }
        public int CausticSubdivs { get => Get<int>(); set => Set(value); }
        public int ColorMode { get => Get<int>(); set => Set(value); }
        public bool Enabled { get => Get<bool>(); set => Set(value); }
        public Color FilterColor { get => Get<Color>(); set => Set(value); }
        public Color GroundAlbedo { get => Get<Color>(); set => Set(value); }
        public float HorizIllum { get => Get<float>(); set => Set(value); }
        public float HorizonOffset { get => Get<float>(); set => Set(value); }
        public float IntensityMultiplier { get => Get<float>(); set => Set(value); }
        public float Ozone { get => Get<float>(); set => Set(value); }
        public float PhotonRadius { get => Get<float>(); set => Set(value); }
        public float SizeMultiplier { get => Get<float>(); set => Set(value); }
        public int SkyModel { get => Get<int>(); set => Set(value); }
        public Transform TargetTransform { get => Get<Transform>(); set => Set(value); }
        public Transform Transform { get => Get<Transform>(); set => Set(value); }
        public float Turbidity { get => Get<float>(); set => Set(value); }
        public Vector UpVector { get => Get<Vector>(); set => Set(value); }
    }

    public class TexAColorOp : Plugin
    {
        public IPluginRef ColorA { get => Get<IPluginRef>(); set => Set(value); }
        public int Mode { get => Get<int>(); set => Set(value); }
        public float MultA { get => Get<float>(); set => Set(value); }
    }

    public class TexBitmap : Plugin
    {
        public IPluginRef Bitmap { get => Get<IPluginRef>(); set => Set(value); }
        public IPluginRef Uvwgen { get => Get<IPluginRef>(); set => Set(value); }
    }

    /// <summary>
    /// TextureMultiplier and ResultMultiplier read 0 when never set, while the SDK defaults both to
    /// 1.
    /// </summary>
    public class TexCombineColor : Plugin
    {
        public Color Color { get => Get<Color>(); set => Set(value); }
        public bool ResultInvert { get => Get<bool>(); set => Set(value); }
        public float ResultMultiplier { get => Get<float>(); set => Set(value); }
        public object Texture { get => Get<object>(); set => Set(value); }
        public float TextureMultiplier { get => Get<float>(); set => Set(value); }
    }

    /// <summary>
    /// TextureMultiplier reads 0 when never set, while the SDK defaults it to 1.
    /// </summary>
    public class TexCombineFloat : Plugin
    {
        public IPluginRef Texture { get => Get<IPluginRef>(); set => Set(value); }
        public float TextureMultiplier { get => Get<float>(); set => Set(value); }
        public float Value { get => Get<float>(); set => Set(value); }
    }

    public class TexRamp : Plugin
    {
        public IList<object> Colors { get => Get<IList<object>>(); set => Set(value); }
        public int Interpolation { get => Get<int>(); set => Set(value); }
        public IList<object> Positions { get => Get<IList<object>>(); set => Set(value); }
        public int TexRampType { get => Get<int>(); set => Set(value); }
        public IPluginRef Uvwgen { get => Get<IPluginRef>(); set => Set(value); }
    }

    public class TexSky : Plugin
    {
        public IPluginRef Sun { get => Get<IPluginRef>(); set => Set(value); }
        public int SunDirOnly { get => Get<int>(); set => Set(value); }
    }

    public class TexUVW : Plugin
    {
        public IPluginRef Uvwgen { get => Get<IPluginRef>(); set => Set(value); }
    }

    public class UVWGenChannel : Plugin
    {
        public int CropU { get => Get<int>(); set => Set(value); }
        public int CropV { get => Get<int>(); set => Set(value); }
        public int UvwChannel { get => Get<int>(); set => Set(value); }
        public Transform UvwTransform { get => Get<Transform>(); set => Set(value); }
        public int WrapMode { get => Get<int>(); set => Set(value); }
        public int WrapU { get => Get<int>(); set => Set(value); }
        public int WrapV { get => Get<int>(); set => Set(value); }
    }

    public class UVWGenEnvironment : Plugin
    {
        public int CropU { get => Get<int>(); set => Set(value); }
        public int CropV { get => Get<int>(); set => Set(value); }
        public string MappingType { get => Get<string>(); set => Set(value); }
        public Matrix UvwMatrix { get => Get<Matrix>(); set => Set(value); }
        public Transform UvwTransform { get => Get<Transform>(); set => Set(value); }
        public int WrapU { get => Get<int>(); set => Set(value); }
        public int WrapV { get => Get<int>(); set => Set(value); }
    }

    public class VRayClipper : Plugin
    {
        public bool AffectLight { get => Get<bool>(); set => Set(value); }
        public IPluginRef ClipMesh { get => Get<IPluginRef>(); set => Set(value); }
        public bool ExclusionMode { get => Get<bool>(); set => Set(value); }
        public IList<object> ExclusionNodes { get => Get<IList<object>>(); set => Set(value); }
        public int InvertInside { get => Get<int>(); set => Set(value); }
        public IPluginRef Material { get => Get<IPluginRef>(); set => Set(value); }
        public bool OnlyCameraRays { get => Get<bool>(); set => Set(value); }
        public Transform Transform { get => Get<Transform>(); set => Set(value); }
        public bool UseObjMtl { get => Get<bool>(); set => Set(value); }
    }

    public class VRayScene : Plugin
    {
        public bool AddLights { get => Get<bool>(); set => Set(value); }
        public bool Disable { get => Get<bool>(); set => Set(value); }
        public string Filepath { get => Get<string>(); set => Set(value); }
        public Transform Transform { get => Get<Transform>(); set => Set(value); }
    }

    public class VolumeAerialPerspective : Plugin
    {
        public bool AffectEnv { get => Get<bool>(); set => Set(value); }
        public float AtmHeight { get => Get<float>(); set => Set(value); }
        public float Distance { get => Get<float>(); set => Set(value); }
        public Color FilterColor { get => Get<Color>(); set => Set(value); }
        public float InscatMult { get => Get<float>(); set => Set(value); }
        public IPluginRef Sun { get => Get<IPluginRef>(); set => Set(value); }
    }

    public class VolumeVRayToon : Plugin
    {
        public bool CompensateExposure { get => Get<bool>(); set => Set(value); }
        public IList<object> ExcludeList { get => Get<IList<object>>(); set => Set(value); }
        public bool ExcludeType { get => Get<bool>(); set => Set(value); }
        public bool HideInnerEdges { get => Get<bool>(); set => Set(value); }
        public bool InnerLineControl { get => Get<bool>(); set => Set(value); }
        public Color LineColor { get => Get<Color>(); set => Set(value); }
        public Color LineColorInner { get => Get<Color>(); set => Set(value); }
        public float LineWidth { get => Get<float>(); set => Set(value); }
        public float LineWidthInner { get => Get<float>(); set => Set(value); }
        public float Opacity { get => Get<float>(); set => Set(value); }
        public int ToonMaterialOnly { get => Get<int>(); set => Set(value); }
        public int WidthType { get => Get<int>(); set => Set(value); }
    }

}
