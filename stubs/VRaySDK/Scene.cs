// Stand-in for the renderer SDK's scene readers: scene preview of a .vrscene and the mesh proxy file (both as scene text).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VRay.Plugins;
using VRScene;

namespace VRay
{
    internal static class SceneValues
    {
        /// <summary>A scene text value as an SDK value: numbers, strings, colours, vectors, matrices, transforms, lists; a name stays a string.</summary>
        internal static object ToObject(SceneValue v)
        {
            if (!v.IsCall)
            {
                if (v.IsString) return v.Atom;
                if (int.TryParse(v.Atom, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var i)) return i;
                if (float.TryParse(v.Atom, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var f)) return f;
                return v.Atom;
            }
            var a = v.Args.Select(ToObject).ToArray();
            float F(int k) => Convert.ToSingle(a[k]);
            switch (v.Call)
            {
                case "Color": return new Color(F(0), F(1), F(2));
                case "AColor": return new AColor(F(0), F(1), F(2), F(3));
                case "Vector": return new Vector(F(0), F(1), F(2));
                case "Matrix": return new Matrix((Vector)a[0], (Vector)a[1], (Vector)a[2]);
                case "Transform": return new Transform((Matrix)a[0], (Vector)a[1]);
                case "ListInt": return a.Select(Convert.ToInt32).ToArray();
                case "ListFloat": return a.Select(Convert.ToSingle).ToArray();
                case "ListVector": return a.Cast<Vector>().ToArray();
                case "ListString": return a.Cast<string>().ToArray();
                // Only the value of the first key is kept, so an animated parameter always reads
                // as its first keyframe. V-Ray evaluates it at the current time.
                case "interpolate": return a.Length > 0 && a[0] is object[] key && key.Length > 1 ? key[1] : null;
                default: return a;
            }
        }

        internal static object Get(ScenePlugin p, string param) => p.Value(param) is SceneValue v ? ToObject(v) : null;
        internal static Vector[] Vectors(ScenePlugin p, string param) => (Get(p, param) as System.Collections.IEnumerable)?.OfType<Vector>().ToArray();
        internal static int[] Ints(ScenePlugin p, string param) => (Get(p, param) as System.Collections.IEnumerable)?.Cast<object>().Select(Convert.ToInt32).ToArray();

        internal static Proxy.Box Bounds(IEnumerable<Vector> points)
        {
            var box = new Proxy.Box { pmin = new Vector(float.MaxValue, float.MaxValue, float.MaxValue), pmax = new Vector(float.MinValue, float.MinValue, float.MinValue) };
            foreach (var p in points)
            {
                box.pmin = new Vector(Math.Min(box.pmin.X, p.X), Math.Min(box.pmin.Y, p.Y), Math.Min(box.pmin.Z, p.Z));
                box.pmax = new Vector(Math.Max(box.pmax.X, p.X), Math.Max(box.pmax.Y, p.Y), Math.Max(box.pmax.Z, p.Z));
            }
            return box;
        }
    }

    public class ProxyCreateParams
    {
        public enum PreviewTypes { None, Combined, MeshManagedFaces }
        public string Destination { get; set; }
        public PreviewTypes PreviewType { get; set; }
        public int MergeVoxels { get; set; }
        public int ElementsPerVoxel { get; set; }
        public int AnimOn { get; set; }
        public int StartFrame { get; set; }
        public int EndFrame { get; set; }
    }

    /// <summary>The mesh proxy file: one GeomStaticMesh block per mesh (vertices, faces, face_mtlIDs), in scene text.</summary>
    public static class Proxy
    {
        public class Box { public Vector pmin, pmax; }
        public class ReadParams { public string file; }
        public class ReadDataFlags { public bool Vertices, GeometryMeshesBBoxes, MtlIDs; }
        public class ReadData { public Vector[] vertices = new Vector[0]; public int[] vertexIndices = new int[0]; public Box[] geometryVoxelsBBoxes = new Box[0]; public int[] materialIDs = new int[0]; }
        public class PreviewData { public Vector[] vertices; public int[] indices; }

        /// <summary>
        /// V-Ray writes a binary .vrmesh with voxels and a preview mesh. This stub writes one
        /// scene-text block per mesh and ignores PreviewType, MergeVoxels, ElementsPerVoxel, AnimOn
        /// and the frame range of p.
        /// </summary>
        public static bool CreateCombinedMeshFile(IEnumerable<GeomStaticMesh> meshes, IEnumerable<Transform> transforms, ProxyCreateParams p)
        {
            var list = meshes?.ToList() ?? new List<GeomStaticMesh>();
            if (list.Count == 0 || string.IsNullOrEmpty(p?.Destination)) return false;
            var tms = transforms?.ToList();
            var blocks = list.Select((m, i) =>
            {
                var block = VRayRenderer.ToScene(m);
                if (tms != null && i < tms.Count && m.Vertices != null)
                    block["vertices"] = SceneText.Format(m.Vertices.Select(v => tms[i] * v).ToArray());
                return block;
            });
            try { SceneText.Write(p.Destination, blocks); }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException) { return false; }
            return true;
        }

        /// <summary>All meshes of the file joined into one (indices offset), one box per mesh, one material id per face.</summary>
        public static ReadData ReadFullData(ReadParams p, ReadDataFlags flags)
        {
            if (p?.file == null || !File.Exists(p.file)) return null;
            var verts = new List<Vector>(); var faces = new List<int>(); var boxes = new List<Box>(); var ids = new List<int>();
            foreach (var mesh in SceneText.Read(p.file).Where(b => b.Type == "GeomStaticMesh"))
            {
                var v = SceneValues.Vectors(mesh, "vertices") ?? new Vector[0];
                var f = SceneValues.Ints(mesh, "faces") ?? new int[0];
                faces.AddRange(f.Select(i => i + verts.Count));
                verts.AddRange(v);
                boxes.Add(SceneValues.Bounds(v));
                ids.AddRange(SceneValues.Ints(mesh, "face_mtlIDs") ?? new int[f.Length / 3]);
            }
            var data = new ReadData();
            if (flags == null || flags.Vertices) { data.vertices = verts.ToArray(); data.vertexIndices = faces.ToArray(); }
            // A real proxy gives one box per voxel. This file has no voxels, so each mesh block
            // counts as one.
            if (flags == null || flags.GeometryMeshesBBoxes) data.geometryVoxelsBBoxes = boxes.ToArray();
            if (flags == null || flags.MtlIDs) data.materialIDs = ids.ToArray();
            return data;
        }

        /// <summary>
        /// frame is ignored, and the preview is the whole joined mesh. V-Ray instead reads the
        /// reduced preview mesh stored in the .vrmesh file.
        /// </summary>
        public static PreviewData ReadPreviewGeometry(ReadParams p, int frame)
        {
            var d = ReadFullData(p, new ReadDataFlags { Vertices = true });
            return new PreviewData { vertices = d?.vertices ?? new Vector[0], indices = d?.vertexIndices ?? new int[0] };
        }
    }

    /// <summary>The meshes of a .vrscene file: each Node whose geometry is a GeomStaticMesh block.</summary>
    public class ScenePreview
    {
        public enum ObjectType { Mesh, Light, Other }

        public class Settings { public bool usePreview; public int previewFacesCount, minPreviewFaces, maxPreviewFaces; }

        public class SceneObject
        {
            internal Vector[] vertices; internal int[] faces; internal Transform transform;
            public Vector[] GetMeshVertices() => vertices;
            public int[] GetMeshFaces() => faces;
            public Transform GetTransform() => transform;
            public Proxy.Box GetWorldBoundingBox() => SceneValues.Bounds(vertices.Select(v => transform * v));
        }

        readonly List<SceneObject> meshes = new List<SceneObject>();

        public ScenePreview(string file, Settings settings)
        {
            var blocks = SceneText.Read(file);
            var byName = blocks.GroupBy(b => b.Name).ToDictionary(g => g.Key, g => g.Last());
            foreach (var node in blocks.Where(b => b.Type == "Node"))
                if (node.Value("geometry")?.Atom is string g && byName.TryGetValue(g.Split(':')[0], out var mesh) && mesh.Type == "GeomStaticMesh")
                {
                    var faces = SceneValues.Ints(mesh, "faces") ?? new int[0];
                    if (settings != null && settings.usePreview)
                        faces = faces.Take(3 * Math.Max(settings.minPreviewFaces, Math.Min(settings.previewFacesCount, settings.maxPreviewFaces > 0 ? settings.maxPreviewFaces : int.MaxValue))).ToArray();
                    meshes.Add(new SceneObject
                    {
                        vertices = SceneValues.Vectors(mesh, "vertices") ?? new Vector[0],
                        faces = faces,
                        transform = SceneValues.Get(node, "transform") is Transform t ? t : Transform.Identity,
                    });
                }
        }

        public IEnumerable<SceneObject> GetObjects(ObjectType type) => type == ObjectType.Mesh ? meshes : Enumerable.Empty<SceneObject>();
    }
}
