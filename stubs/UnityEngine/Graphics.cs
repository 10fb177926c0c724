// Stand-in for the game engine's graphics objects (Shader, Material, textures, Mesh, Camera, Light, renderers): they hold their data, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Unity.Collections;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the engine's graphics types as plain data holders, and nothing is drawn. Shaders,
    /// materials and property blocks keep their values in dictionaries keyed by name. Integer
    /// property ids are mapped back to names through Shader's shared id table. Textures keep one
    /// Color per pixel, meshes keep vertex and index arrays, and buffers keep a copy of the array
    /// given to them. Draw calls through Graphics are recorded in a list that is cleared when the
    /// frame count changes, and camera rendering only fills the target texture with the background
    /// color.
    /// </summary>
    public enum TextureFormat { R8 = 63, RG16 = 62, RGB24 = 3, RGBA32 = 4, BGRA32 = 14, RFloat = 18, RGBAHalf = 17, RGBAFloat = 20 }
    public enum RenderTextureFormat { ARGB32 = 0, ARGBHalf = 2, ARGBFloat = 11 }
    public enum CubemapFace { PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ, NegativeZ }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum LODFadeMode { None }
    public enum MeshTopology { Triangles = 0 }
    public enum ComputeBufferType { Default = 0, Append = 2, IndirectArguments = 256 }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        internal static readonly Dictionary<string, object> globals = new Dictionary<string, object>();
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        /// <summary>
        /// Any name gives a Shader here: it is made on the first request and reused after that.
        /// Unity instead gives null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => found.TryGetValue(name, out var s) ? s : found[name] = new Shader { name = name };
        public static int PropertyToID(string name) { lock (ids) return ids.TryGetValue(name, out var i) ? i : ids[name] = ids.Count + 1; }
        internal static string IdName(int id) { lock (ids) return ids.First(p => p.Value == id).Key; }
        public static void SetGlobalFloat(string n, float v) => globals[n] = v;
        public static void SetGlobalInt(string n, int v) => globals[n] = v;
        public static void SetGlobalVectorArray(string n, Vector4[] v) => globals[n] = v.ToArray();
    }

    // properties held by name (shared by Material and MaterialPropertyBlock)
    public class PropertySet
    {
        internal Dictionary<string, object> props = new Dictionary<string, object>();
        T Get<T>(string n) => props.TryGetValue(n, out var v) && v is T t ? t : default;
        public void SetFloat(string n, float v) => props[n] = v;
        public void SetFloat(int id, float v) => props[Shader.IdName(id)] = v;
        public void SetInt(string n, int v) => props[n] = v;
        public void SetColor(string n, Color v) => props[n] = v;
        public void SetVector(string n, Vector4 v) => props[n] = v;
        public void SetVector(int id, Vector4 v) => props[Shader.IdName(id)] = v;
        public void SetMatrix(string n, Matrix4x4 v) => props[n] = v;
        public void SetMatrix(int id, Matrix4x4 v) => props[Shader.IdName(id)] = v;
        public void SetTexture(string n, Texture v) => props[n] = v;
        public void SetTexture(int id, Texture v) => props[Shader.IdName(id)] = v;
        public void SetBuffer(string n, ComputeBuffer v) => props[n] = v;
        public void SetBuffer(string n, GraphicsBuffer v) => props[n] = v;
        public float GetFloat(string n) => props.TryGetValue(n, out var v) ? System.Convert.ToSingle(v is bool b ? (b ? 1 : 0) : v is float || v is int ? v : 0) : 0;
        public int GetInt(string n) => (int)GetFloat(n);
        public Color GetColor(string n) => props.TryGetValue(n, out var v) && v is Vector4 w ? (Color)w : Get<Color>(n);
        public Matrix4x4 GetMatrix(string n) => Get<Matrix4x4>(n);
        public Texture GetTexture(string n) => Get<Texture>(n);
        public bool HasProperty(string n) => props.ContainsKey(n);
        public void Clear() => props.Clear();
    }

    public class MaterialPropertyBlock : PropertySet { }

    public class Material : Object
    {
        readonly PropertySet set = new PropertySet();
        readonly Dictionary<string, string> tags = new Dictionary<string, string>();
        internal Renderer owner;
        public Shader shader { get; set; }
        public bool enableInstancing { get; set; }
        public int renderQueue { get; set; } = -1;
        internal Material() { shader = new Shader(); }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name; enableInstancing = source.enableInstancing; renderQueue = source.renderQueue;
            set.props = new Dictionary<string, object>(source.set.props); tags = new Dictionary<string, string>(source.tags);
        }
        internal override Object CloneObject() => new Material(this);
        public void SetFloat(string n, float v) => set.SetFloat(n, v);
        public void SetInt(string n, int v) => set.SetInt(n, v);
        public void SetColor(string n, Color v) => set.SetColor(n, v);
        public void SetVector(string n, Vector4 v) => set.SetVector(n, v);
        public void SetMatrix(string n, Matrix4x4 v) => set.SetMatrix(n, v);
        public void SetTexture(string n, Texture v) => set.SetTexture(n, v);
        public void SetBuffer(string n, ComputeBuffer v) => set.SetBuffer(n, v);
        public void SetBuffer(string n, GraphicsBuffer v) => set.SetBuffer(n, v);
        public float GetFloat(string n) => set.GetFloat(n);
        public int GetInt(string n) => set.GetInt(n);
        public Color GetColor(string n) => set.GetColor(n);
        public Matrix4x4 GetMatrix(string n) => set.GetMatrix(n);
        public Texture GetTexture(string n) => set.GetTexture(n);
        public bool HasProperty(string n) => set.HasProperty(n);
        public void SetOverrideTag(string tag, string value) => tags[tag] = value;
        /// <summary>
        /// Only tags set through SetOverrideTag are found here, and searchFallbacks is ignored.
        /// Unity also reads the tags of the material's shader.
        /// </summary>
        public string GetTag(string tag, bool searchFallbacks, string defaultValue = "") => tags.TryGetValue(tag, out var v) ? v : defaultValue;
        /// <summary>
        /// Every pass name gives -1 here, unlike Unity, which gives the index of a pass the shader
        /// has.
        /// </summary>
        public int FindPass(string passName) => -1;
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        internal Color[] pixels = new Color[0];
        internal static int Bpp(TextureFormat f) =>
            f == TextureFormat.R8 ? 1 : f == TextureFormat.RG16 ? 2 : f == TextureFormat.RGB24 ? 3 : f == TextureFormat.RFloat || f == TextureFormat.RGBA32 || f == TextureFormat.BGRA32 ? 4 : f == TextureFormat.RGBAHalf ? 8 : 16;
        internal void Allocate(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }
        internal void CopyRect(Color[] src, int srcW, int srcH, RectInt r, int dx, int dy)
        {
            for (int y = 0; y < r.height; y++)
                for (int x = 0; x < r.width; x++)
                {
                    int sx = r.x + x, sy = r.y + y, tx = dx + x, ty = dy + y;
                    if (sx >= 0 && sy >= 0 && sx < srcW && sy < srcH && tx >= 0 && ty >= 0 && tx < width && ty < height) pixels[ty * width + tx] = src[sy * srcW + sx];
                }
        }
    }
    internal struct RectInt { public int x, y, width, height; public RectInt(int x, int y, int w, int h) { this.x = x; this.y = y; width = w; height = h; } }

    public partial class Texture2D : Texture
    {
        public TextureFormat format { get; private set; }
        public int requestedMipmapLevel { get; set; }
        public int mipmapCount { get; private set; } = 1;
        internal Texture2D() : this(1, 1) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) { Allocate(width, height); format = textureFormat; }
        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear) { Allocate(width, height); format = textureFormat; mipmapCount = mipCount; }
        public bool Reinitialize(int w, int h) { Allocate(w, h); return true; }
        public bool Reinitialize(int w, int h, TextureFormat f, bool hasMipMap) { Allocate(w, h); format = f; return true; }
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge here, whatever wrapMode says.
        /// Unity repeats them when the wrap mode is Repeat.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[Math.Min(Math.Max(y, 0), height - 1) * width + Math.Min(Math.Max(x, 0), width - 1)];
        public Color[] GetPixels() => pixels.ToArray();
        public void SetPixels(int x, int y, int w, int h, Color[] c) => CopyRect(c, w, h, new RectInt(0, 0, w, h), x, y);
        public NativeArray<T> GetPixelData<T>(int mipLevel) where T : struct => new NativeArray<T>((T[])(object)pixels);
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            var src = RenderTexture.active ?? RenderTexture.Screen;
            CopyRect(src.pixels, src.width, src.height, new RectInt((int)source.x, (int)source.y, (int)source.width, (int)source.height), destX, destY);
        }
        // raw rows bottom-up in the texture's format (first mip level only)
        public void LoadRawTextureData(IntPtr data, int size)
        {
            var raw = new byte[Math.Min(size, width * height * Bpp(format))];
            Marshal.Copy(data, raw, 0, raw.Length);
            int bpp = Bpp(format);
            for (int i = 0; i < raw.Length / bpp; i++)
            {
                int o = i * bpp;
                float B(int k) => raw[o + k] / 255f;
                float F(int k) => BitConverter.ToSingle(raw, o + 4 * k);
                float H(int k) => Half(BitConverter.ToUInt16(raw, o + 2 * k));
                switch (format)
                {
                    case TextureFormat.R8: pixels[i] = new Color(B(0), 0, 0, 1); break;
                    case TextureFormat.RG16: pixels[i] = new Color(B(0), B(1), 0, 1); break;
                    case TextureFormat.RGB24: pixels[i] = new Color(B(0), B(1), B(2), 1); break;
                    case TextureFormat.RGBA32: pixels[i] = new Color(B(0), B(1), B(2), B(3)); break;
                    case TextureFormat.BGRA32: pixels[i] = new Color(B(2), B(1), B(0), B(3)); break;
                    case TextureFormat.RFloat: pixels[i] = new Color(F(0), 0, 0, 1); break;
                    case TextureFormat.RGBAHalf: pixels[i] = new Color(H(0), H(1), H(2), H(3)); break;
                    default: pixels[i] = new Color(F(0), F(1), F(2), F(3)); break;
                }
            }
        }
        static float Half(ushort h)
        {
            int e = (h >> 10) & 31, m = h & 1023; float s = (h & 0x8000) != 0 ? -1 : 1;
            return e == 0 ? s * m * (float)Math.Pow(2, -24) : e == 31 ? (m == 0 ? s * float.PositiveInfinity : float.NaN) : s * (1 + m / 1024f) * (float)Math.Pow(2, e - 15);
        }
    }

    public class Cubemap : Texture
    {
        internal readonly Color[][] faces = new Color[6][];
        public TextureFormat format { get; }
        internal Cubemap() : this(1, TextureFormat.RGBA32, false) { }
        public Cubemap(int size, TextureFormat format, bool mipChain)
        {
            width = height = size; this.format = format;
            for (int i = 0; i < 6; i++) faces[i] = new Color[size * size];
        }
        public NativeArray<T> GetPixelData<T>(int mipLevel, CubemapFace face) where T : struct => new NativeArray<T>((T[])(object)faces[(int)face]);
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
        public void IncrementUpdateCount() { }
    }

    public class RenderTexture : Texture
    {
        internal static RenderTexture Screen => screen.width == UnityEngine.Screen.width && screen.height == UnityEngine.Screen.height ? screen : screen = new RenderTexture(UnityEngine.Screen.width, UnityEngine.Screen.height, 24);
        static RenderTexture screen = new RenderTexture(1, 1, 0);
        public static RenderTexture active { get; set; }
        public int depth { get; }
        public RenderTextureFormat format { get; }
        public TextureDimension dimension { get; set; } = TextureDimension.Tex2D;
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.ARGB32) { Allocate(width, height); this.depth = depth; this.format = format; }
        public bool Create() => true;
        public void Release() { }
        internal void Fill(Color c) { for (int i = 0; i < pixels.Length; i++) pixels[i] = c; }
    }

    public class Sprite : Object { }

    public class Font : Object { }

    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        readonly List<int[]> submeshes = new List<int[]> { new int[0] };
        public Vector3[] vertices { get => _vertices.ToArray(); set { _vertices = value.ToArray(); RecalculateBounds(); } }
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public IndexFormat indexFormat { get; set; }
        public Bounds bounds { get; set; }
        public GraphicsBuffer.Target vertexBufferTarget { get; set; }
        public GraphicsBuffer.Target indexBufferTarget { get; set; }
        public int subMeshCount
        {
            get => submeshes.Count;
            set { while (submeshes.Count < value) submeshes.Add(new int[0]); if (value < submeshes.Count) submeshes.RemoveRange(value, submeshes.Count - value); }
        }
        public int[] triangles { get => submeshes.SelectMany(s => s).ToArray(); set { subMeshCount = 1; submeshes[0] = value.ToArray(); } }
        public void SetTriangles(int[] t, int submesh) { if (submesh >= subMeshCount) subMeshCount = submesh + 1; submeshes[submesh] = t.ToArray(); }
        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(_vertices[0], Vector3.zero); foreach (var v in _vertices) b.Encapsulate(v); bounds = b;
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            var t = triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                var f = Vector3.Cross(_vertices[t[i + 1]] - _vertices[t[i]], _vertices[t[i + 2]] - _vertices[t[i]]);
                n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
            }
            normals = n.Select(v => v.normalized).ToArray();
        }
        /// <summary>
        /// Tangents come back as all-zero vectors here, unlike Unity, which computes them from
        /// positions, normals and uv.
        /// </summary>
        public void RecalculateTangents() => tangents = new Vector4[_vertices.Length];
        public void UploadMeshData(bool markNoLongerReadable) { }
        // vertex stream 0 holds position, normal, uv0 interleaved (32 bytes a vertex); the index buffer holds 32-bit indices
        public int GetVertexBufferStride(int stream) => 32;
        /// <summary>
        /// Offsets are fixed here whatever the mesh holds, and any attribute other than position,
        /// normal and uv0 gives -1. In Unity, the stride and offsets follow the mesh's actual
        /// vertex layout, and only an absent attribute gives -1.
        /// </summary>
        public int GetVertexAttributeOffset(VertexAttribute a) => a == VertexAttribute.Position ? 0 : a == VertexAttribute.Normal ? 12 : a == VertexAttribute.TexCoord0 ? 24 : -1;
        public GraphicsBuffer GetVertexBuffer(int stream)
        {
            var data = new float[_vertices.Length * 8];
            for (int i = 0; i < _vertices.Length; i++)
            {
                var n = i < normals.Length ? normals[i] : Vector3.zero; var u = i < uv.Length ? uv[i] : Vector2.zero;
                new[] { _vertices[i].x, _vertices[i].y, _vertices[i].z, n.x, n.y, n.z, u.x, u.y }.CopyTo(data, i * 8);
            }
            var b = new GraphicsBuffer(GraphicsBuffer.Target.Raw, _vertices.Length, 32); b.SetData(data); return b;
        }
        public GraphicsBuffer GetIndexBuffer() { var t = triangles; var b = new GraphicsBuffer(GraphicsBuffer.Target.Raw, t.Length, 4); b.SetData(t); return b; }

        internal static Mesh Primitive(PrimitiveType type)
        {
            var m = new Mesh { name = type.ToString() };
            var v = new List<Vector3>(); var t = new List<int>();
            if (type == PrimitiveType.Sphere || type == PrimitiveType.Cylinder)
            {
                const int seg = 24, rings = 12;
                for (int r = 0; r <= rings; r++)
                    for (int s = 0; s <= seg; s++)
                    {
                        double th = Math.PI * r / rings, ph = 2 * Math.PI * s / seg;
                        v.Add(type == PrimitiveType.Sphere
                            ? new Vector3((float)(Math.Sin(th) * Math.Cos(ph)), (float)Math.Cos(th), (float)(Math.Sin(th) * Math.Sin(ph))) * 0.5f
                            : new Vector3((float)Math.Cos(ph) * 0.5f, 1 - 2f * r / rings, (float)Math.Sin(ph) * 0.5f));
                        if (r < rings && s < seg) { int a = r * (seg + 1) + s, b = a + seg + 1; t.AddRange(new[] { a, a + 1, b, b, a + 1, b + 1 }); }
                    }
            }
            else
            {
                for (int f = 0; f < 6; f++)
                {
                    var n = new Vector3[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back }[f];
                    var a = new Vector3(n.y, n.z, n.x); var b = Vector3.Cross(n, a); int o = v.Count;
                    foreach (var (i, j) in new[] { (-1, -1), (1, -1), (1, 1), (-1, 1) }) v.Add((n + a * i + b * j) * 0.5f);
                    t.AddRange(new[] { o, o + 2, o + 1, o, o + 3, o + 2 });
                }
            }
            m.vertices = v.ToArray(); m.triangles = t.ToArray(); m.RecalculateNormals();
            return m;
        }
    }

    public class GraphicsBuffer : IDisposable
    {
        public enum Target { Raw = 32 }
        internal Array data;
        public int count { get; }
        public int stride { get; }
        public GraphicsBuffer(Target target, int count, int stride) { this.count = count; this.stride = stride; }
        public void SetData(Array d) => data = (Array)d.Clone();
        public void Release() => data = null;
        public void Dispose() => Release();
    }

    public class ComputeBuffer : IDisposable
    {
        internal Array data;
        public int count { get; }
        public int stride { get; }
        public ComputeBufferType type { get; }
        internal uint counter;
        public ComputeBuffer(int count, int stride, ComputeBufferType type = ComputeBufferType.Default) { this.count = count; this.stride = stride; this.type = type; }
        public void SetData(Array d) => data = (Array)d.Clone();
        public void SetData<T>(List<T> d) where T : struct => data = d.ToArray();
        public void SetCounterValue(uint v) => counter = v;
        public void Release() => data = null;
        public void Dispose() => Release();
    }

    public class ComputeShader : Object
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        internal ComputeShader() { }
        internal override Object CloneObject() { var c = new ComputeShader { name = name }; foreach (var p in values) c.values[p.Key] = p.Value; return c; }
        /// <summary>
        /// Every kernel name gives 0 here, and Dispatch runs nothing. Unity looks up the named
        /// kernel and runs it on the GPU.
        /// </summary>
        public int FindKernel(string name) => 0;
        public void SetBuffer(int kernel, string n, ComputeBuffer b) => values[n] = b;
        public void SetInt(string n, int v) => values[n] = v;
        public void SetFloat(string n, float v) => values[n] = v;
        public void SetVector(string n, Vector4 v) => values[n] = v;
        public void Dispatch(int kernel, int x, int y, int z) { }
    }

    public struct RenderParams
    {
        public Material material;
        public ShadowCastingMode shadowCastingMode;
        public bool receiveShadows;
        public MaterialPropertyBlock matProps;
        public RenderParams(Material mat) : this() { material = mat; shadowCastingMode = ShadowCastingMode.On; receiveShadows = true; }
    }

    // draw calls are kept for the current frame only (nothing is drawn)
    public static class Graphics
    {
        public static readonly List<object[]> drawn = new List<object[]>();
        static int frame = -1;
        internal static void Keep(params object[] call) { if (frame != Time.frameCount) { drawn.Clear(); frame = Time.frameCount; } drawn.Add(call); }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, bool castShadows) =>
            Keep(mesh, matrix, material, layer, camera, submeshIndex, properties, castShadows);
        public static void RenderMeshInstanced<T>(in RenderParams rparams, Mesh mesh, int submeshIndex, T[] instanceData) where T : struct =>
            Keep(rparams, mesh, submeshIndex, instanceData.ToArray());
        public static void DrawProceduralIndirect(Material material, Bounds bounds, MeshTopology topology, ComputeBuffer bufferWithArgs) => Keep(material, bounds, topology, bufferWithArgs);
        public static void CopyTexture(Texture src, Texture dst)
        {
            if (src is Cubemap a && dst is Cubemap b) { for (int i = 0; i < 6; i++) Array.Copy(a.faces[i], b.faces[i], Math.Min(a.faces[i].Length, b.faces[i].Length)); }
            else dst.CopyRect(src.pixels, src.width, src.height, new RectInt(0, 0, src.width, src.height), 0, 0);
        }
    }

    public class Renderer : Component
    {
        Material[] _shared = new Material[0];
        internal MaterialPropertyBlock block;
        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public Material sharedMaterial { get => _shared.FirstOrDefault(); set => _shared = new[] { value }; }
        public Material[] sharedMaterials { get => _shared.ToArray(); set => _shared = value.ToArray(); }
        public Material material
        {
            get { var m = sharedMaterial; if (m != null && m.owner != this) sharedMaterial = m = Own(m); return m; }
            set => sharedMaterial = value;
        }
        public Material[] materials
        {
            get { for (int i = 0; i < _shared.Length; i++) if (_shared[i] != null && _shared[i].owner != this) _shared[i] = Own(_shared[i]); return _shared.ToArray(); }
            set => _shared = value.ToArray();
        }
        public virtual Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                var m = transform.localToWorldMatrix; var b0 = mesh.bounds;
                var b = new Bounds(m.MultiplyPoint3x4(b0.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(m.MultiplyPoint3x4(b0.center + Vector3.Scale(b0.extents, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1))));
                return b;
            }
        }
        // .material/.materials give this renderer its own copies, as the engine does
        Material Own(Material m) => new Material(m) { name = m.name + " (Instance)", owner = this };
        public void SetPropertyBlock(MaterialPropertyBlock p) => block = p;
    }
    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;
        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers) { this.screenRelativeTransitionHeight = screenRelativeTransitionHeight; this.renderers = renderers; }
    }
    public class LODGroup : Component
    {
        LOD[] lods = new LOD[0];
        public LODFadeMode fadeMode { get; set; }
        public Vector3 localReferencePoint { get; set; }
        public float size { get; set; }
        public void SetLODs(LOD[] l) => lods = l.ToArray();
        public void RecalculateBounds()
        {
            var rs = lods.SelectMany(l => l.renderers ?? new Renderer[0]).Where(r => r != null).ToList();
            if (rs.Count == 0) return;
            var b = rs[0].bounds; foreach (var r in rs) b.Encapsulate(r.bounds);
            localReferencePoint = transform.InverseTransformPoint(b.center); size = Math.Max(b.size.x, Math.Max(b.size.y, b.size.z));
        }
    }

    public enum ReflectionProbeClearFlags { Skybox = 1 }
    public class ReflectionProbe : Behaviour
    {
        int renders;
        public int resolution { get; set; } = 128;
        public Vector3 size { get; set; } = Vector3.one * 10;
        public int cullingMask { get; set; } = -1;
        public bool hdr { get; set; } = true;
        public ReflectionProbeClearFlags clearFlags { get; set; }
        public ReflectionProbeMode mode { get; set; }
        public ReflectionProbeRefreshMode refreshMode { get; set; }
        public ReflectionProbeTimeSlicingMode timeSlicingMode { get; set; }
        public Texture texture { get; private set; }
        /// <summary>
        /// The probe's texture is replaced at once by a new blank cubemap, and the returned id
        /// already counts as finished. Unity renders the surroundings into the probe.
        /// </summary>
        public int RenderProbe() { texture = new Cubemap(resolution, hdr ? TextureFormat.RGBAHalf : TextureFormat.RGBA32, true); return ++renders; }
        public bool IsFinishedRendering(int renderId) => renderId <= renders;
    }

    public static class RenderSettings
    {
        public static Cubemap customReflection { get; set; }
        public static DefaultReflectionMode defaultReflectionMode { get; set; }
    }
    public static class DynamicGI { public static void UpdateEnvironment() { } }

    public enum LightType { Spot, Directional, Point }
    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public int renderingLayerMask { get; set; } = 1;
    }

    public class Camera : Behaviour
    {
        Rect _rect = new Rect(0, 0, 1, 1);
        float? _aspect;
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.tag == "MainCamera");
        public float fieldOfView { get; set; } = 60;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5;
        public Vector2 lensShift { get; set; }
        public Vector2 sensorSize { get; set; } = new Vector2(36, 24);
        public bool usePhysicalProperties { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0);
        public RenderTexture targetTexture { get; set; }
        public float aspect { get => _aspect ?? (float)pixelWidth / Math.Max(1, pixelHeight); set => _aspect = value; }
        public Rect rect { get => _rect; set => _rect = value; }
        public Rect pixelRect
        {
            get { float w = targetTexture?.width ?? Screen.width, h = targetTexture?.height ?? Screen.height; return new Rect(_rect.x * w, _rect.y * h, _rect.width * w, _rect.height * h); }
            set { float w = targetTexture?.width ?? Screen.width, h = targetTexture?.height ?? Screen.height; _rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h); }
        }
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1, 1, -1)) * transform.worldToLocalMatrix;
        public Matrix4x4 projectionMatrix
        {
            get
            {
                float n = nearClipPlane, f = farClipPlane, a = aspect;
                if (orthographic) { float s = orthographicSize; return new Matrix4x4 { m00 = 1 / (s * a), m11 = 1 / s, m22 = -2 / (f - n), m23 = -(f + n) / (f - n), m33 = 1 }; }
                float t = 1 / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
                return new Matrix4x4 { m00 = t / a, m11 = t, m02 = lensShift.x * 2, m12 = lensShift.y * 2, m22 = -(f + n) / (f - n), m23 = -2 * f * n / (f - n), m32 = -1 };
            }
        }
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var r = pixelRect;
            var ndc = new Vector4((p.x - r.x) / r.width * 2 - 1, (p.y - r.y) / r.height * 2 - 1, 0, 1);
            var inv = (projectionMatrix * worldToCameraMatrix).inverse;
            var near = inv * new Vector4(ndc.x, ndc.y, -1, 1); var far = inv * new Vector4(ndc.x, ndc.y, 1, 1);
            Vector3 a = (Vector3)near / near.w, b = (Vector3)far / far.w;
            float depth = Vector3.Dot(b - a, transform.forward);
            return a + (b - a) * ((p.z - nearClipPlane) / (depth == 0 ? 1 : depth));
        }
        public static float HorizontalToVerticalFieldOfView(float hFov, float aspect) =>
            2 * (float)Math.Atan(Math.Tan(hFov * Mathf.Deg2Rad / 2) / aspect) * Mathf.Rad2Deg;
        public bool TryGetCullingParameters(out ScriptableCullingParameters p) { p = new ScriptableCullingParameters(); return true; }
        /// <summary>
        /// Only clears the target to the background color and raises the HD custom render callback,
        /// unlike Unity, which renders the scene into the target.
        /// </summary>
        public void Render()
        {
            var target = targetTexture ?? RenderTexture.Screen;
            target.Fill(backgroundColor);
            var hd = GetComponent<Rendering.HighDefinition.HDAdditionalCameraData>();
            hd?.RaiseCustomRender(new ScriptableRenderContext(), new Rendering.HighDefinition.HDCamera { camera = this });
        }
    }
}
