// Stand-in for the CAD host's shapes, curves (held as polylines), surfaces, boxes-as-breps and meshes (Rhino.Geometry).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace Rhino.Geometry
{
    public struct Line
    {
        public Point3d From, To;
        public Line(Point3d from, Point3d to) { From = from; To = to; }
        public double ToZ { get => To.Z; set => To.Z = value; }
        public double Length => From.DistanceTo(To);
        public Vector3d Direction => To - From;
        public Point3d ClosestPoint(Point3d p, bool limitToFiniteSegment)
        {
            var d = Direction; double l = d * d; if (l == 0) return From;
            double t = ((p - From) * d) / l; if (limitToFiniteSegment) t = Math.Max(0, Math.Min(1, t));
            return From + d * t;
        }
        public double DistanceTo(Point3d p, bool limitToFiniteSegment) => p.DistanceTo(ClosestPoint(p, limitToFiniteSegment));
        public BoundingBox BoundingBox => new BoundingBox(new[] { From, To });
        public bool Transform(Transform t) { From = t * From; To = t * To; return true; }
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(new[] { From, To });
    }

    public struct Circle
    {
        public Plane Plane; public double Radius;
        public Circle(Plane plane, double radius) { Plane = plane; Radius = radius; }
        public Circle(Point3d center, double radius) : this(new Plane(center, Vector3d.XAxis, Vector3d.YAxis), radius) { }
        public Circle(Plane plane, Point3d center, double radius) : this(plane, radius) { Plane.Origin = center; }
        public Point3d Center => Plane.Origin;
        public Point3d PointAt(double t) => Plane.PointAt(Radius * Math.Cos(t), Radius * Math.Sin(t));
        public BoundingBox BoundingBox
        {
            get
            {
                Vector3d x = Plane.XAxis, y = Plane.YAxis;
                var e = new Vector3d(Radius * Math.Sqrt(x.X * x.X + y.X * y.X), Radius * Math.Sqrt(x.Y * x.Y + y.Y * y.Y), Radius * Math.Sqrt(x.Z * x.Z + y.Z * y.Z));
                return new BoundingBox(Center - e, Center + e);
            }
        }
        public bool Transform(Transform t) { Point3d p = t * PointAt(0); Plane.Transform(t); Radius = Plane.Origin.DistanceTo(p); return true; }
        public NurbsCurve ToNurbsCurve() => new Arc(this, new Interval(0, 2 * Math.PI)).ToNurbsCurve();
    }

    public struct Arc
    {
        public Circle Circle; public Interval AngleDomain;
        public Arc(Circle circle, Interval angles) { Circle = circle; AngleDomain = angles; }
        /// <summary>
        /// Gives a polyline, not a curve: one segment per pi/32 of sweep, rounded up, with at least
        /// two segments, so a half circle gives 32 segments and a full circle 64. Rhino returns an
        /// exact rational NURBS arc.
        /// </summary>
        public NurbsCurve ToNurbsCurve()
        {
            int n = Math.Max(2, (int)Math.Ceiling(Math.Abs(AngleDomain.Length) / (Math.PI / 32)));
            var c = Circle; var d = AngleDomain;
            return new NurbsCurve(Enumerable.Range(0, n + 1).Select(i => c.PointAt(d.ParameterAt((double)i / n))));
        }
    }

    public struct Ellipse
    {
        public Plane Plane; public double Radius1, Radius2;
        public Ellipse(Plane plane, double radius1, double radius2) { Plane = plane; Radius1 = radius1; Radius2 = radius2; }
        /// <summary>
        /// Gives a polyline of 65 points taken pi/32 apart around one full turn, where Rhino gives
        /// an exact rational NURBS ellipse.
        /// </summary>
        public NurbsCurve ToNurbsCurve()
        {
            var e = this;
            return new NurbsCurve(Enumerable.Range(0, 65).Select(i => e.Plane.PointAt(e.Radius1 * Math.Cos(i * Math.PI / 32), e.Radius2 * Math.Sin(i * Math.PI / 32))));
        }
    }

    public struct Rectangle3d
    {
        public Plane Plane; public Interval X, Y;
        public Rectangle3d(Plane plane, Interval x, Interval y) { Plane = plane; X = x; Y = y; }
        public Point3d Corner(int i) => Plane.PointAt(i == 0 || i == 3 ? X.T0 : X.T1, i < 2 ? Y.T0 : Y.T1);
        public BoundingBox BoundingBox => new BoundingBox(Enumerable.Range(0, 4).Select(Corner));
        public NurbsCurve ToNurbsCurve() { var r = this; return new NurbsCurve(new[] { 0, 1, 2, 3, 0 }.Select(r.Corner)); }
    }

    public struct Sphere
    {
        public Point3d Center; public double Radius;
        public Sphere(Point3d center, double radius) { Center = center; Radius = radius; }
        public BoundingBox BoundingBox => new BoundingBox(Center - new Vector3d(Radius, Radius, Radius), Center + new Vector3d(Radius, Radius, Radius));
    }

    public struct Cone
    {
        public Plane Plane; public double Height, Radius;
        public Cone(Plane plane, double height, double radius) { Plane = plane; Height = height; Radius = radius; }
        public Point3d ApexPoint => Plane.Origin;
        public Point3d BasePoint => Plane.Origin + Plane.ZAxis * Height;
    }

    public struct Box
    {
        public Plane Plane; public Interval X, Y, Z;
        public Box(BoundingBox b) : this(Plane.WorldXY, new Interval(b.Min.X, b.Max.X), new Interval(b.Min.Y, b.Max.Y), new Interval(b.Min.Z, b.Max.Z)) { }
        public Box(Plane plane, Interval x, Interval y, Interval z) { Plane = plane; X = x; Y = y; Z = z; }
        public Point3d PointAt(double tx, double ty, double tz) => Plane.PointAt(X.ParameterAt(tx), Y.ParameterAt(ty), Z.ParameterAt(tz));
        public Point3d[] GetCorners() { var b = this; return Enumerable.Range(0, 8).Select(i => b.PointAt(i & 1, (i >> 1) & 1, (i >> 2) & 1)).ToArray(); }
        public BoundingBox BoundingBox => new BoundingBox(GetCorners());
        public bool Transform(Transform t)
        {
            var c = GetCorners().Select(p => t * p).ToArray();
            var plane = new Plane(c[0], c[1] - c[0], c[2] - c[0]);
            this = new Box(plane, new Interval(0, c[0].DistanceTo(c[1])), new Interval(0, c[0].DistanceTo(c[2])), new Interval(0, c[0].DistanceTo(c[4])));
            return true;
        }
    }

    public abstract class GeometryBase
    {
        public abstract bool Transform(Transform t);
        public abstract BoundingBox GetBoundingBox(bool accurate);
    }

    // A curve is held as its polyline: the points it passes through in order.
    public class Curve : GeometryBase
    {
        public List<Point3d> Points = new List<Point3d>();
        public Curve(IEnumerable<Point3d> points) { Points.AddRange(points); }
        public override bool Transform(Transform t) { for (int i = 0; i < Points.Count; i++) Points[i] = t * Points[i]; return true; }
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Points);
        /// <summary>
        /// All four tolerances are ignored and the stored points come back as they are. Rhino
        /// instead approximates the curve within the given tolerances.
        /// </summary>
        public PolylineCurve ToPolyline(double tolerance, double angleTolerance, double minEdge, double maxEdge) => new PolylineCurve(Points);
    }
    public class NurbsCurve : Curve { public NurbsCurve(IEnumerable<Point3d> points) : base(points) { } }
    public class PolylineCurve : Curve
    {
        public PolylineCurve(IEnumerable<Point3d> points) : base(points) { }
        public int PointCount => Points.Count;
        public Point3d Point(int i) => Points[i];
    }

    // A brep is held as its planar quad faces (what boxes and plane surfaces give).
    public class Brep : GeometryBase
    {
        public List<Point3d[]> Faces = new List<Point3d[]>();
        public static Brep CreateFromBox(Box box)
        {
            var c = box.GetCorners(); var b = new Brep();
            foreach (var f in new[] { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } })
                b.Faces.Add(f.Select(i => c[i]).ToArray());
            return b;
        }
        public static Brep CreateFromBox(BoundingBox box) => CreateFromBox(new Box(box));
        public override bool Transform(Transform t) { foreach (var f in Faces) for (int i = 0; i < f.Length; i++) f[i] = t * f[i]; return true; }
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Faces.SelectMany(f => f));
    }

    public class Surface : GeometryBase
    {
        protected Brep brep = new Brep();
        public Brep ToBrep() { var b = new Brep(); b.Faces.AddRange(brep.Faces.Select(f => (Point3d[])f.Clone())); return b; }
        public override bool Transform(Transform t) => brep.Transform(t);
        public override BoundingBox GetBoundingBox(bool accurate) => brep.GetBoundingBox(accurate);
    }
    public class PlaneSurface : Surface
    {
        public PlaneSurface(Plane plane, Interval x, Interval y)
        {
            var r = new Rectangle3d(plane, x, y); brep.Faces.Add(Enumerable.Range(0, 4).Select(r.Corner).ToArray());
        }
    }

    // A subdivision object is held as its control mesh.
    public class SubD : GeometryBase
    {
        public Mesh ControlNet = new Mesh();
        public override bool Transform(Transform t) => ControlNet.Transform(t);
        public override BoundingBox GetBoundingBox(bool accurate) => ControlNet.GetBoundingBox(accurate);
    }

    public enum MeshType { Default, Render, Analysis, Preview, Any }

    public class MeshingParameters
    {
        /// <summary>
        /// The three presets are identical empty objects here, and the mesh builders ignore them.
        /// In Rhino they carry different meshing densities.
        /// </summary>
        public static MeshingParameters Default => new MeshingParameters();
        public static MeshingParameters QualityRenderMesh => new MeshingParameters();
        public static MeshingParameters DefaultAnalysisMesh => new MeshingParameters();
    }

    public struct MeshFace
    {
        public int A, B, C, D;
        public MeshFace(int a, int b, int c) : this(a, b, c, c) { }
        public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }
        public bool IsQuad => C != D;
        public bool IsTriangle => C == D;
    }

    public class MeshVertexList : List<Point3f>
    {
        public int Add(double x, double y, double z) { base.Add(new Point3f((float)x, (float)y, (float)z)); return Count - 1; }
        public int Add(Point3d p) => Add(p.X, p.Y, p.Z);
        public void AddVertices(IEnumerable<Point3f> points) => AddRange(points);
        public void AddVertices(IEnumerable<Point3d> points) { foreach (var p in points) Add(p); }
    }

    public class MeshFaceList : List<MeshFace>
    {
        public new int Count { get => base.Count; set { if (value < base.Count) RemoveRange(value, base.Count - value); while (base.Count < value) Add(new MeshFace()); } }
        public int AddFace(int a, int b, int c) { Add(new MeshFace(a, b, c)); return Count - 1; }
        public int AddFace(int a, int b, int c, int d) { Add(new MeshFace(a, b, c, d)); return Count - 1; }
        public bool SetFace(int index, int a, int b, int c) { this[index] = new MeshFace(a, b, c); return true; }
        public int CullDegenerateFaces()
        {
            return RemoveAll(f => f.A == f.B || f.B == f.C || f.A == f.C || (f.IsQuad && (f.D == f.A || f.D == f.B)));
        }
        /// <summary>
        /// Every quad is split along its A–C diagonal, where Rhino splits along the shorter
        /// diagonal. Here the result is true only when at least one quad was split.
        /// </summary>
        public bool ConvertQuadsToTriangles()
        {
            var res = new List<MeshFace>();
            foreach (var f in this) { res.Add(new MeshFace(f.A, f.B, f.C)); if (f.IsQuad) res.Add(new MeshFace(f.A, f.C, f.D)); }
            bool changed = res.Count != base.Count; Clear(); AddRange(res); return changed;
        }
    }

    public class MeshVertexNormalList : List<Vector3f>
    {
        internal Mesh mesh;
        public bool ComputeNormals()
        {
            var n = new Vector3d[mesh.Vertices.Count];
            foreach (var f in mesh.Faces)
            {
                Point3d a = mesh.Vertices[f.A], b = mesh.Vertices[f.B], c = mesh.Vertices[f.C], d = mesh.Vertices[f.D];
                var fn = Vector3d.CrossProduct(c - a, d - b); if (f.IsTriangle) fn = Vector3d.CrossProduct(b - a, c - a);
                n[f.A] += fn; n[f.B] += fn; n[f.C] += fn; if (f.IsQuad) n[f.D] += fn;
            }
            Clear();
            foreach (var v in n) { var u = v; u.Unitize(); Add(new Vector3f((float)u.X, (float)u.Y, (float)u.Z)); }
            return true;
        }
    }

    public class Mesh : GeometryBase
    {
        public MeshVertexList Vertices { get; } = new MeshVertexList();
        public MeshFaceList Faces { get; } = new MeshFaceList();
        public MeshVertexNormalList Normals { get; }
        public List<Color> VertexColors { get; } = new List<Color>();
        public List<Point2f> TextureCoordinates { get; } = new List<Point2f>();
        readonly Dictionary<Guid, Point3d[]> cachedCoordinates = new Dictionary<Guid, Point3d[]>();
        public Mesh() { Normals = new MeshVertexNormalList { mesh = this }; }

        public void Append(IEnumerable<Mesh> others) { foreach (var m in others) Append(m); }
        /// <summary>
        /// Only vertices and faces are copied, with face indices shifted by the earlier vertex
        /// count. Rhino's Append also carries over normals, colours and texture coordinates.
        /// </summary>
        public void Append(Mesh other)
        {
            int o = Vertices.Count;
            Vertices.AddRange(other.Vertices);
            Faces.AddRange(other.Faces.Select(f => new MeshFace(f.A + o, f.B + o, f.C + o, f.D + o)));
        }
        public Mesh DuplicateMesh()
        {
            var m = new Mesh(); m.Vertices.AddRange(Vertices); m.Faces.AddRange(Faces); m.Normals.AddRange(Normals);
            m.VertexColors.AddRange(VertexColors); m.TextureCoordinates.AddRange(TextureCoordinates); return m;
        }
        public bool RebuildNormals() => Normals.ComputeNormals();
        /// <summary>
        /// Only degenerate faces are dropped and unreferenced vertices stay. Rhino's Compact also
        /// removes unused vertices and reindexes the faces.
        /// </summary>
        public bool Compact() { Faces.CullDegenerateFaces(); return true; }
        public override bool Transform(Transform t)
        {
            for (int i = 0; i < Vertices.Count; i++) { Point3d p = t * (Point3d)Vertices[i]; Vertices[i] = new Point3f((float)p.X, (float)p.Y, (float)p.Z); }
            if (Normals.Count > 0) Normals.ComputeNormals();
            return true;
        }
        public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Vertices.Select(v => (Point3d)v));

        // Texture coordinates from a mapping: the mapped point of each vertex (through the object transform).
        public bool SetTextureCoordinates(Render.TextureMapping mapping, Transform xform, bool lazy)
        {
            TextureCoordinates.Clear();
            foreach (var v in Vertices) { var p = mapping.Map(xform * (Point3d)v); TextureCoordinates.Add(new Point2f(p.X, p.Y)); }
            return true;
        }
        public void SetCachedTextureCoordinates(Render.TextureMapping mapping, ref Transform xform)
        {
            var t = xform; cachedCoordinates[mapping.Id] = Vertices.Select(v => mapping.Map(t * (Point3d)v)).ToArray();
        }
        public Point3d[] GetCachedTextureCoordinates(Guid mappingId) => cachedCoordinates.TryGetValue(mappingId, out var c) ? c : null;

        /// <summary>
        /// The three counts are ignored: each side is one quad with its own four corners, 24
        /// vertices in all. Rhino divides each side into the given counts.
        /// </summary>
        public static Mesh CreateFromBox(Box box, int xCount, int yCount, int zCount) => FromQuads(Brep.CreateFromBox(box).Faces);
        /// <summary>
        /// The meshing parameters are ignored and all faces go into one mesh, where Rhino returns
        /// one mesh per brep face.
        /// </summary>
        public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters parameters) => brep == null ? null : new[] { FromQuads(brep.Faces) };
        /// <summary>
        /// The density is ignored and the control net is copied as is, where Rhino meshes the limit
        /// surface.
        /// </summary>
        public static Mesh CreateFromSubD(SubD subd, int displayDensity) { var m = new Mesh(); m.Append(subd.ControlNet); return m; }
        static Mesh FromQuads(IEnumerable<Point3d[]> faces)
        {
            var m = new Mesh();
            foreach (var f in faces)
            {
                int o = m.Vertices.Count; m.Vertices.AddVertices(f);
                if (f.Length == 4) m.Faces.AddFace(o, o + 1, o + 2, o + 3); else m.Faces.AddFace(o, o + 1, o + 2);
            }
            m.Normals.ComputeNormals(); return m;
        }
    }
}
