// Stand-in for the scene records of the viewer's native scene library (see README, "Stand-ins").
using System;

namespace colibri
{
    public enum Action { Create, Delete, Replace }

    public struct Animation
    {
        public enum PluginType { Camera, Sun }
        public string name, propertyName;
        public PluginType pluginType;
        public int totalFrames;
        // One sample per frame, filled for the track's kind: transforms, directions or four-float values.
        public selratia.Mat4[] matData;
        public selratia.Vec3[] vector3Data;
        public selratia.Vec4[] vector4Data;
    }

    // Kept only as the target of an unused alias (CameraController.cs); the files use selratia.Mat4.
    public struct Mat4 { }
}

// Namespaces the files import without using a name of them; a type makes each exist in the assembly.
namespace colibri.Scripts { internal static class Namespace { } }
namespace Colibri { internal static class Namespace { } }
namespace Colibri.Integration { internal static class Namespace { } }

// Names of another version of the records, kept only as targets of aliases.
namespace Colibri_net.Colibri
{
    public struct Geometry { }
    public struct Material { }
    public struct Decal { }
    public struct Light { }
    public struct LightLinker { }
    public struct Area { }
    public struct Spotlight { }
    public struct Pointlight { }
    public struct DirectionalLight { }
}

namespace selratia
{
    public enum PluginChangeResult { Success, Retry }
    public enum LogLevel { Debug, Info, Warning, Error }
    public enum CbResult { OK, Error }
    public enum MaterialType { Single, Multi, Layered, BRDFLight }
    [Flags] public enum MaterialFlags { None = 0, CarPaint = 1, CarPaintV2 = 2, CompensateExposure = 4, SelfIlluminationCompensateExposure = 8, Fresnel = 16, MetalRough = 32 }
    public enum SpotLightShape { SpotCircleCone }

    public struct Vec3
    {
        public float x, y, z;
        public Vec3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public Vec3(Vec4 v) : this(v.x, v.y, v.z) { }
        public float Value() => Math.Max(x, Math.Max(y, z));
        public float Intensity() => (x + y + z) / 3;
        public static Vec3 Lerp(Vec3 a, Vec3 b, float t) => new Vec3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
    }

    public struct Vec4
    {
        public float x, y, z, w;
        public Vec4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public struct IVec2 { public int x, y; }

    /// <summary>mRC is row R, column C: columns 0-2 hold the axes, column 3 the offset (row 3 is 0 0 0 1).</summary>
    public struct Mat4
    {
        public float m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33;
        public static readonly Mat4 Identity = new Mat4 { m00 = 1, m11 = 1, m22 = 1, m33 = 1 };
        public Vec3 position => new Vec3(m03, m13, m23);

        public unsafe static Mat4 Lerp(Mat4 a, Mat4 b, float t)
        {
            var r = new Mat4();
            float* pa = &a.m00, pb = &b.m00, pr = &r.m00;
            for (int i = 0; i < 16; i++)
                pr[i] = pa[i] + (pb[i] - pa[i]) * t;
            return r;
        }
    }

    public struct ColibriBitmap
    {
        public enum ColorType { R, RG, RGB, RGBA, RGBAF, BGRA, RGBAHalf, RFloat }
        public ColorType type;
        public IntPtr data;
        public string fileName;
        public uint width, height;
        public int numMipmaps;
    }

    public struct ColibriTexture
    {
        public enum Type { Null, Color, Bitmap, TexSky, TriPlanar }
        public Type type;
        public string Name, slotName;
        public ColibriBitmap bitmap;
        public Vec4 color, colorBlend;
        public Mat4 uvMatrix, proceduralParams, randomizerVarianceParams;
        public float postCcGamma, preCcGamma;
        public int channel, uvGenIsRandomizer, baked;
        public Vec3 randomizerModeSeedBlend, gain;
    }

    public struct SubmeshTriangles { public int numTriangles; public IntPtr triangles; }

    public struct ColibriGeometry
    {
        public string name;
        public int numVertices, numSubmeshes;
        public IntPtr vertices, normals, uvs;
        internal SubmeshTriangles[] submeshes;
        public SubmeshTriangles GetSubmeshTriangles(int i) => submeshes[i];
    }

    public struct ColibriNode
    {
        public enum LodType { None, LodGroup, ProxyPreview }
        public struct Displacement { public string name; public ColibriTexture map; public float amount; public int maxSubdivisions; }
        public struct Fur { public string assetName; public float length, lengthVariation; public Mat4 worldMatrix; public ColibriGeometry mesh; }
        public string name, geometry, material, parent, lodName;
        public Mat4 worldMatrix;
        public Vec4 uvScale;
        public int active, clipper, isInfinitePlane, isScene, lodLevel;
        public LodType lodType;
        public Displacement displacement;
        public Fur furData;
    }

    public struct ColibriMaterial
    {
        public enum Transparency { None, OpacityBitmap, OpacityBitmapClip, Refraction, Translucency }
        public struct Submaterial { public string name; public ColibriTexture mask; }
        public string name;
        public MaterialType type;
        public MaterialFlags flags;
        public Transparency transparencyType;
        public int numSubmats, bumpIsNormalmap;
        public float bumpAmount, fogMult;
        public ColibriTexture diffuse, selfIllumination, ior, reflect, reflectGlossiness, metalness, coat, opacity,
            refract, refractGlossiness, fog, translucency, bump;
        internal Submaterial[] submaterials;
        public string GetSubmaterialName(int i) => submaterials[i].name;
        public Submaterial GetSubmaterial(int i) => submaterials[i];
        public bool HasSelfIllumination() => selfIllumination.type != ColibriTexture.Type.Null;
    }

    public struct ColibriDecal
    {
        public string name, baseMaterial, decalMaterialName;
        public ColibriTexture mask;
        public float width, height, length;
        public Mat4 worldMatrix;
        public int isEnabled;
    }

    public struct SceneSettings
    {
        public struct Sun { public float intensity, size; public Vec3 dir; public int enabled; }
        public struct Environment { public ColibriTexture indirect, background; }
        public struct PhysicalCamera { public int enabled, exposureEnabled, dofEnabled; public float iso, aperture, speed, vignetting, focusDistance; public Vec3 whiteBalance; }
        public struct VolumetricEnvironment
        {
            public int enabled, type, lightMode;
            public float atmosphereHeight, visibilityRange, lightMultiplier, height, distance, emissionMultiplier;
            public Vec3 filterColor, color, emission;
        }
        public struct Clouds { public int on; public float density, offset_x, offset_y, phase_x, phase_y, variety, cirrus_amount, height, thickness; }
        public IVec2 outputSize;
        public float gamma;
        public Vec3 colorMappingExposure;
        public Sun sun;
        public Environment environment;
        public PhysicalCamera physicalCamera;
        public VolumetricEnvironment volumetricEnvironment;
        public Clouds clouds;
    }

    public struct Camera
    {
        public string name;
        public Mat4 transform;
        public float fovH, orthographicWidth, focusDistance, zoom, metersScale, photometricScale;
        public int orthographic;
        public Vec4 filmTransform, frameOffset;
        public Vec3 upAxis;
    }

    public struct RectAreaLight { public string name; public Mat4 transform; public float width, height, intensity; public int isDisc, units, enabled, castShadows, invisible; public Vec3 color; }
    public struct SpotLight { public string name; public Mat4 transform; public float intensity, fullSpotAngle, angle, penumbraAngle, aspect; public int units, enabled, castShadows; public Vec3 color; public SpotLightShape shape; }
    public struct OmniLight { public string name; public Mat4 transform; public float intensity, shpereRadius; public int units, enabled, castShadows, invisible; public Vec3 color; }
    public struct DirectLight { public string name; public Mat4 transform; public float intensity, shadowRadius; public int units, enabled, castShadows; public Vec3 color; }
    public struct IESLight { public string name; public Mat4 transform; public float intensity; public int units, enabled, castShadows; public Vec3 color; public string iesFileName, iesFileData; }

    public struct InstanceData { public string nodeName; public int start, numInstances; }
    public unsafe struct Instancer { public string name; public int visible, numNodes; public InstanceData[] nodes; public Mat4* tranforms; }

    public struct CbCommand
    {
        public enum Command { CmdReloadFile, CmdReadFileStart, CmdReadFileEnd }
        public Command command;
    }

    public enum CbTexResult { Success }
    public struct CbTextureAction { public string name, matName, matSlot; public ColibriTexture tex; public CbTexResult result; public IntPtr errorString; }
    public struct PluginChangeProgress { public int current, total; public string loadingMessage; }
    public struct CbSettings { public int cosmosHighestLodLevel; }
    public struct CustomExporterData { public string name, data; }

    public struct CbVideoConfig
    {
        public enum Codec { WebM }
        public string outputFile;
        public int fps, width, height;
        public Codec codec;
    }

    /// <summary>The cached samples of one animation track.</summary>
    public class AnimationCached
    {
        public colibri.Animation animation;
        public Mat4[] matData;
        public Vec3[] vector3Data;
        public Vec4[] vector4Data;
        public AnimationCached(colibri.Animation a) { animation = a; matData = a.matData; vector3Data = a.vector3Data; vector4Data = a.vector4Data; }
    }

    public delegate void OnLogMessage(string message);

    public interface IPluginChangeHandler
    {
        void LogMessage(string message, LogLevel level);
        PluginChangeResult Handle(colibri.Action action, ColibriMaterial material);
        PluginChangeResult Handle(colibri.Action action, ColibriGeometry geometry);
        PluginChangeResult Handle(colibri.Action action, ColibriNode node);
        PluginChangeResult Handle(colibri.Action action, ColibriDecal decal);
        PluginChangeResult Handle(colibri.Action action, SceneSettings settings);
        PluginChangeResult Handle(colibri.Action action, Camera camera);
        PluginChangeResult Handle(colibri.Action action, CbCommand command);
        PluginChangeResult Handle(colibri.Action action, CbTextureAction texture);
        PluginChangeResult Handle(colibri.Action action, PluginChangeProgress progress);
        PluginChangeResult Handle(colibri.Action action, RectAreaLight light);
        PluginChangeResult Handle(colibri.Action action, SpotLight light);
        PluginChangeResult Handle(colibri.Action action, OmniLight light);
        PluginChangeResult Handle(colibri.Action action, DirectLight light);
        PluginChangeResult Handle(colibri.Action action, IESLight light);
        PluginChangeResult Handle(colibri.Action action, colibri.Animation animation);
        PluginChangeResult Handle(colibri.Action action, Instancer instancer);
        PluginChangeResult Handle(colibri.Action action, CustomExporterData data);
    }
}
