// Stand-in for the visual-programming host's data wrappers ("goo") and their casts (Grasshopper.Kernel.Types).
using System;
using System.Drawing;
using System.Globalization;
using GH_IO.Serialization;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    /// <summary>
    /// The host's IGH_Goo also declares IsValidWhyNot and EmitProxy; in this stub those exist only
    /// on GH_Goo&lt;T&gt;, so code holding just the interface cannot reach them here.
    /// </summary>
    public interface IGH_Goo
    {
        bool IsValid { get; }
        string TypeName { get; }
        string TypeDescription { get; }
        IGH_Goo Duplicate();
        bool CastFrom(object source);
        bool CastTo<T>(out T target);
        object ScriptVariable();
        bool Write(GH_IWriter writer);
        bool Read(GH_IReader reader);
    }

    /// <summary>
    /// The host's geometric-goo interface also declares members for transforming, morphing,
    /// duplicating and loading referenced geometry; this stub keeps only the bounding box and the
    /// reference id.
    /// </summary>
    public interface IGH_GeometricGoo : IGH_Goo
    {
        BoundingBox Boundingbox { get; }
        Guid ReferenceID { get; set; }
    }

    public enum GH_QuickCastType { @bool, @int, num, text, col, complex }

    /// <summary>
    /// The host's quick-cast interface also offers number, boolean, text and colour conversions and
    /// a type query; here only the integer cast is declared, so QC_Bool and QC_Col on some wrappers
    /// are ordinary methods, not interface members.
    /// </summary>
    public interface IGH_QuickCast
    {
        int QC_Int();
    }

    public interface IGH_GooProxy
    {
        string FormatInstance();
        bool FromString(string @in);
    }

    public abstract class GH_GooProxy<T> : IGH_GooProxy where T : IGH_Goo
    {
        protected GH_GooProxy(T owner) { Owner = owner; }
        public T Owner { get; }
        public virtual string FormatInstance() => Owner?.ToString();
        public virtual bool FromString(string @in) => false;
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected T m_value;
        protected GH_Goo() { }
        protected GH_Goo(T value) { m_value = value; }
        protected GH_Goo(GH_Goo<T> other) { m_value = other.m_value; }
        public virtual T Value { get => m_value; set => m_value = value; }
        public abstract bool IsValid { get; }
        public virtual string IsValidWhyNot => IsValid ? "" : "Invalid " + TypeName;
        public abstract string TypeName { get; }
        public abstract string TypeDescription { get; }
        public abstract IGH_Goo Duplicate();
        public virtual IGH_GooProxy EmitProxy() => null;
        public virtual bool CastFrom(object source)
        {
            if (source is T t) { m_value = t; return true; }
            if (source is GH_Goo<T> g) { m_value = g.m_value; return true; }
            return false;
        }
        public virtual bool CastTo<Q>(ref Q target)
        {
            if (m_value is Q q) { target = q; return true; }
            return false;
        }
        bool IGH_Goo.CastTo<Q>(out Q target) { target = default; return CastTo(ref target); }
        public virtual object ScriptVariable() => m_value;
        public virtual bool Write(GH_IWriter writer) => true;
        public virtual bool Read(GH_IReader reader) => true;
        public override string ToString() => m_value?.ToString() ?? "Null";
    }

    // Conversions shared by the stock wrappers.
    public static class GH_Convert
    {
        static object Unwrap(object o) => o is IGH_Goo g ? g.ScriptVariable() : o;
        public static bool ToDouble(object o, out double d)
        {
            d = 0; o = Unwrap(o);
            switch (o)
            {
                case double x: d = x; return true;
                case float x: d = x; return true;
                case int x: d = x; return true;
                case long x: d = x; return true;
                case bool x: d = x ? 1 : 0; return true;
                case string s: return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) || double.TryParse(s, out d);
                default: return false;
            }
        }
        public static bool ToInt32(object o, out int i)
        {
            i = 0; if (!ToDouble(o, out var d) || double.IsNaN(d) || Math.Abs(d) > int.MaxValue) return false; i = (int)Math.Round(d); return true;
        }
        public static bool ToBoolean(object o, out bool b)
        {
            b = false; var u = Unwrap(o);
            if (u is bool x) { b = x; return true; }
            if (u is string s) { if (bool.TryParse(s.Trim(), out b)) return true; if (s.Trim() == "1" || s.Trim() == "0") { b = s.Trim() == "1"; return true; } return false; }
            if (ToDouble(u, out var d)) { b = d != 0; return true; }
            return false;
        }
        public static bool ToColor(object o, out Color c)
        {
            c = Color.Empty; var u = Unwrap(o);
            switch (u)
            {
                case Color x: c = x; return true;
                case Rhino.Display.Color4f x: c = x.AsSystemColor(); return true;
                case int i: c = Color.FromArgb(i); return true;
                case string s: c = Color.FromName(s.Trim()); if (c.IsKnownColor) return true; try { c = ColorTranslator.FromHtml(s.Trim()); return true; } catch { return false; }
                default: return false;
            }
        }
        public static IGH_Goo ToGoo(object o) => o switch
        {
            null => null,
            IGH_Goo g => g,
            bool b => new GH_Boolean(b),
            int i => new GH_Integer(i),
            double d => new GH_Number(d),
            float f => new GH_Number(f),
            string s => new GH_String(s),
            Color c => new GH_Colour(c),
            Point3d p => new GH_Point(p),
            Vector3d v => new GH_Vector(v),
            Plane p => new GH_Plane(p),
            Interval i => new GH_Interval(i),
            Line l => new GH_Line(l),
            Circle c => new GH_Circle(c),
            Arc a => new GH_Arc(a),
            Rectangle3d r => new GH_Rectangle(r),
            Box b => new GH_Box(b),
            Transform t => new GH_Transform(t),
            Mesh m => new GH_Mesh(m),
            Brep b => new GH_Brep(b),
            Surface s => new GH_Surface(s.ToBrep()),
            Curve c => new GH_Curve(c),
            _ => new GH_ObjectWrapper(o)
        };
    }

    public class GH_ObjectWrapper : GH_Goo<object>
    {
        public GH_ObjectWrapper() { }
        public GH_ObjectWrapper(object o) : base(o) { }
        public override bool IsValid => m_value != null;
        public override string TypeName => m_value?.GetType().Name ?? "Null";
        public override string TypeDescription => "Wrapped object";
        public override IGH_Goo Duplicate() => new GH_ObjectWrapper(m_value);
        public override bool CastFrom(object source) { m_value = source is IGH_Goo g ? g.ScriptVariable() : source; return true; }
    }

    public class GH_Number : GH_Goo<double>, IGH_QuickCast
    {
        public GH_Number() { }
        public GH_Number(double v) : base(v) { }
        public override bool IsValid => !double.IsNaN(m_value);
        public override string TypeName => "Number";
        public override string TypeDescription => "A double precision floating point number";
        public override IGH_Goo Duplicate() => new GH_Number(m_value);
        public override bool CastFrom(object source) { if (GH_Convert.ToDouble(source, out var d)) { m_value = d; return true; } return false; }
        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q) == typeof(int) || typeof(Q) == typeof(GH_Integer)) { int i = (int)Math.Round(m_value); target = (Q)(typeof(Q) == typeof(int) ? (object)i : new GH_Integer(i)); return true; }
            if (typeof(Q) == typeof(bool)) { target = (Q)(object)(m_value != 0); return true; }
            if (typeof(Q) == typeof(GH_String) || typeof(Q) == typeof(string)) { target = (Q)(typeof(Q) == typeof(string) ? (object)ToString() : new GH_String(ToString())); return true; }
            return base.CastTo(ref target);
        }
        public override bool Write(GH_IWriter writer) { writer.SetDouble("number", m_value); return true; }
        public override bool Read(GH_IReader reader) { m_value = reader.GetDouble("number"); return true; }
        public override string ToString() => m_value.ToString(CultureInfo.InvariantCulture);
        public int QC_Int() => (int)Math.Round(m_value);
    }

    public class GH_Integer : GH_Goo<int>, IGH_QuickCast
    {
        public GH_Integer() { }
        public GH_Integer(int v) : base(v) { }
        public override bool IsValid => true;
        public override string TypeName => "Integer";
        public override string TypeDescription => "A 32-bit signed integer";
        public override IGH_Goo Duplicate() => new GH_Integer(m_value);
        public override bool CastFrom(object source) { if (GH_Convert.ToInt32(source, out var i)) { m_value = i; return true; } return false; }
        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q) == typeof(double)) { target = (Q)(object)(double)m_value; return true; }
            if (typeof(Q) == typeof(GH_Number)) { target = (Q)(object)new GH_Number(m_value); return true; }
            if (typeof(Q) == typeof(bool)) { target = (Q)(object)(m_value != 0); return true; }
            if (typeof(Q) == typeof(string)) { target = (Q)(object)ToString(); return true; }
            return base.CastTo(ref target);
        }
        public override bool Write(GH_IWriter writer) { writer.SetInt32("number", m_value); return true; }
        public override bool Read(GH_IReader reader) { m_value = reader.GetInt32("number"); return true; }
        public int QC_Int() => m_value;
    }

    public class GH_Boolean : GH_Goo<bool>, IGH_QuickCast
    {
        public GH_Boolean() { }
        public GH_Boolean(bool v) : base(v) { }
        public override bool IsValid => true;
        public override string TypeName => "Boolean";
        public override string TypeDescription => "A boolean value";
        public override IGH_Goo Duplicate() => new GH_Boolean(m_value);
        public override bool CastFrom(object source) { if (GH_Convert.ToBoolean(source, out var b)) { m_value = b; return true; } return false; }
        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q) == typeof(int)) { target = (Q)(object)(m_value ? 1 : 0); return true; }
            if (typeof(Q) == typeof(double)) { target = (Q)(object)(m_value ? 1.0 : 0.0); return true; }
            return base.CastTo(ref target);
        }
        public override bool Write(GH_IWriter writer) { writer.SetBoolean("boolean", m_value); return true; }
        public override bool Read(GH_IReader reader) { m_value = reader.GetBoolean("boolean"); return true; }
        public override string ToString() => m_value ? "True" : "False";
        public bool QC_Bool() => m_value; public int QC_Int() => m_value ? 1 : 0;
    }

    public class GH_String : GH_Goo<string>, IGH_QuickCast
    {
        public GH_String() { m_value = ""; }
        public GH_String(string v) : base(v) { }
        public GH_String(GH_String other) : base(other) { }
        public override bool IsValid => m_value != null;
        public override string TypeName => "Text";
        public override string TypeDescription => "A text string";
        public override IGH_Goo Duplicate() => new GH_String(m_value);
        public override bool CastFrom(object source)
        {
            var u = source is IGH_Goo g ? g.ScriptVariable() : source;
            if (u == null) return false;
            m_value = u is double d ? d.ToString(CultureInfo.InvariantCulture) : u.ToString(); return true;
        }
        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q) == typeof(double) && GH_Convert.ToDouble(m_value, out var d)) { target = (Q)(object)d; return true; }
            if (typeof(Q) == typeof(int) && GH_Convert.ToInt32(m_value, out var i)) { target = (Q)(object)i; return true; }
            if (typeof(Q) == typeof(bool) && GH_Convert.ToBoolean(m_value, out var b)) { target = (Q)(object)b; return true; }
            return base.CastTo(ref target);
        }
        public override bool Write(GH_IWriter writer) { writer.SetString("string", m_value ?? ""); return true; }
        public override bool Read(GH_IReader reader) { m_value = reader.GetString("string"); return true; }
        public override string ToString() => m_value ?? "";
        public int QC_Int() { GH_Convert.ToInt32(m_value, out var i); return i; }
    }

    public class GH_Colour : GH_Goo<Color>, IGH_QuickCast
    {
        public GH_Colour() { }
        public GH_Colour(Color v) : base(v) { }
        public override bool IsValid => true;
        public override string TypeName => "Colour";
        public override string TypeDescription => "An ARGB colour";
        public override IGH_Goo Duplicate() => new GH_Colour(m_value);
        public override bool CastFrom(object source) { if (GH_Convert.ToColor(source, out var c)) { m_value = c; return true; } return false; }
        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q) == typeof(Rhino.Display.Color4f)) { target = (Q)(object)new Rhino.Display.Color4f(m_value); return true; }
            return base.CastTo(ref target);
        }
        public override bool Write(GH_IWriter writer) { writer.SetDrawingColor("colour", m_value); return true; }
        public override bool Read(GH_IReader reader) { m_value = reader.GetDrawingColor("colour"); return true; }
        public override string ToString() => $"{m_value.R},{m_value.G},{m_value.B},{m_value.A}";
        public int QC_Int() => m_value.ToArgb(); public Color QC_Col() => m_value;
    }

    public abstract class GH_GeometricGoo<T> : GH_Goo<T>, IGH_GeometricGoo, IGH_PreviewData
    {
        protected GH_GeometricGoo() { }
        protected GH_GeometricGoo(T v) : base(v) { }
        public abstract BoundingBox Boundingbox { get; }
        // Preview: meshes and breps draw shaded; wires are not drawn.
        public BoundingBox ClippingBox => Boundingbox;
        /// <summary>
        /// In the host, point, line and curve wrappers draw themselves in this wire pass; in this
        /// stub nothing is ever drawn here, so those types produce no preview at all.
        /// </summary>
        public void DrawViewportWires(GH_PreviewWireArgs args) { }
        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { if (m_value is Mesh m) args.Pipeline.DrawMeshShaded(m, args.Material); else if (m_value is Brep b) args.Pipeline.DrawBrepShaded(b, args.Material); }
        public Guid ReferenceID { get; set; }
        public override bool IsValid => m_value != null;
        public override string TypeDescription => TypeName;
        /// <summary>
        /// MemberwiseClone is a shallow copy, so for reference-type geometry such as Mesh, Brep,
        /// Curve or SubD the duplicate wraps the very same object as the original, and an edit
        /// through one shows in the other; the host's geometry wrappers copy the geometry itself
        /// when duplicating.
        /// </summary>
        public override IGH_Goo Duplicate() { var g = (GH_GeometricGoo<T>)MemberwiseClone(); return g; }
    }

    public class GH_Point : GH_GeometricGoo<Point3d>
    {
        public GH_Point() { }
        public GH_Point(Point3d p) : base(p) { }
        public override string TypeName => "Point";
        public override BoundingBox Boundingbox => new BoundingBox(m_value, m_value);
        public override bool CastFrom(object source)
        {
            var u = source is IGH_Goo g ? g.ScriptVariable() : source;
            switch (u) { case Point3d p: m_value = p; return true; case Vector3d v: m_value = new Point3d(v); return true; case Plane pl: m_value = pl.Origin; return true; }
            return false;
        }
        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q) == typeof(Vector3d)) { target = (Q)(object)new Vector3d(m_value); return true; }
            if (typeof(Q) == typeof(GH_Vector)) { target = (Q)(object)new GH_Vector(new Vector3d(m_value)); return true; }
            return base.CastTo(ref target);
        }
        public override bool Write(GH_IWriter writer) { writer.SetDoubleArray("point", new[] { m_value.X, m_value.Y, m_value.Z }); return true; }
        public override bool Read(GH_IReader reader) { var a = reader.GetDoubleArray("point"); m_value = new Point3d(a[0], a[1], a[2]); return true; }
    }

    public class GH_Vector : GH_GeometricGoo<Vector3d>
    {
        public GH_Vector() { }
        public GH_Vector(Vector3d v) : base(v) { }
        public override string TypeName => "Vector";
        public override BoundingBox Boundingbox => new BoundingBox(Point3d.Origin, new Point3d(m_value));
        public override bool CastFrom(object source)
        {
            var u = source is IGH_Goo g ? g.ScriptVariable() : source;
            switch (u) { case Vector3d v: m_value = v; return true; case Point3d p: m_value = new Vector3d(p); return true; }
            return false;
        }
        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q) == typeof(Point3d)) { target = (Q)(object)new Point3d(m_value); return true; }
            return base.CastTo(ref target);
        }
        public override bool Write(GH_IWriter writer) { writer.SetDoubleArray("vector", new[] { m_value.X, m_value.Y, m_value.Z }); return true; }
        public override bool Read(GH_IReader reader) { var a = reader.GetDoubleArray("vector"); m_value = new Vector3d(a[0], a[1], a[2]); return true; }
    }

    public class GH_Plane : GH_GeometricGoo<Plane>
    {
        public GH_Plane() { m_value = Plane.WorldXY; }
        public GH_Plane(Plane p) : base(p) { }
        public override string TypeName => "Plane";
        public override BoundingBox Boundingbox => new BoundingBox(m_value.Origin, m_value.Origin);
        public override bool CastFrom(object source)
        {
            var u = source is IGH_Goo g ? g.ScriptVariable() : source;
            switch (u) { case Plane p: m_value = p; return true; case Point3d p: m_value = new Plane(p, Vector3d.XAxis, Vector3d.YAxis); return true; }
            return false;
        }
        public override bool CastTo<Q>(ref Q target)
        {
            if (typeof(Q) == typeof(Point3d)) { target = (Q)(object)m_value.Origin; return true; }
            return base.CastTo(ref target);
        }
        public override bool Write(GH_IWriter writer)
        {
            var p = m_value; writer.SetDoubleArray("plane", new[] { p.Origin.X, p.Origin.Y, p.Origin.Z, p.XAxis.X, p.XAxis.Y, p.XAxis.Z, p.YAxis.X, p.YAxis.Y, p.YAxis.Z }); return true;
        }
        public override bool Read(GH_IReader reader)
        {
            var a = reader.GetDoubleArray("plane"); m_value = new Plane(new Point3d(a[0], a[1], a[2]), new Vector3d(a[3], a[4], a[5]), new Vector3d(a[6], a[7], a[8])); return true;
        }
    }

    public class GH_Interval : GH_Goo<Interval>
    {
        public GH_Interval() { }
        public GH_Interval(Interval i) : base(i) { }
        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Domain";
        public override string TypeDescription => "A numeric domain";
        public override IGH_Goo Duplicate() => new GH_Interval(m_value);
        public override bool CastFrom(object source)
        {
            if (base.CastFrom(source)) return true;
            if (GH_Convert.ToDouble(source, out var d)) { m_value = new Interval(0, d); return true; }
            return false;
        }
        public override bool Write(GH_IWriter writer) { writer.SetInterval1D("interval", new GH_IO.Types.GH_Interval1D(m_value.T0, m_value.T1)); return true; }
        public override bool Read(GH_IReader reader) { var i = reader.GetInterval1D("interval"); m_value = new Interval(i.a, i.b); return true; }
    }

    public struct UVInterval
    {
        public Interval U, V;
        public UVInterval(Interval u, Interval v) { U = u; V = v; }
        public double U0 => U.T0; public double U1 => U.T1; public double V0 => V.T0; public double V1 => V.T1;
        public bool IsValid => U.IsValid && V.IsValid;
    }

    public class GH_Interval2D : GH_Goo<UVInterval>
    {
        public GH_Interval2D() { }
        public GH_Interval2D(UVInterval i) : base(i) { }
        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Domain²";
        public override string TypeDescription => "A two-dimensional domain";
        public override IGH_Goo Duplicate() => new GH_Interval2D(m_value);
    }

    public class GH_Transform : GH_Goo<Transform>
    {
        public GH_Transform() { m_value = Transform.Identity; }
        public GH_Transform(Transform t) : base(t) { }
        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Transform";
        public override string TypeDescription => "A 4x4 transformation matrix";
        public override IGH_Goo Duplicate() => new GH_Transform(m_value);
        public override bool CastFrom(object source)
        {
            var u = source is IGH_Goo g ? g.ScriptVariable() : source;
            switch (u) { case Transform t: m_value = t; return true; case Plane p: m_value = Transform.ChangeBasis(p, Plane.WorldXY); return true; case Vector3d v: m_value = Transform.Translation(v); return true; }
            return false;
        }
    }

    public class GH_Line : GH_GeometricGoo<Line> { public GH_Line() { } public GH_Line(Line l) : base(l) { } public override string TypeName => "Line"; public override BoundingBox Boundingbox => m_value.BoundingBox; }
    public class GH_Circle : GH_GeometricGoo<Circle> { public GH_Circle() { } public GH_Circle(Circle c) : base(c) { } public override string TypeName => "Circle"; public override BoundingBox Boundingbox => m_value.BoundingBox; }
    public class GH_Arc : GH_GeometricGoo<Arc> { public GH_Arc() { } public GH_Arc(Arc a) : base(a) { } public override string TypeName => "Arc"; public override BoundingBox Boundingbox => m_value.ToNurbsCurve().GetBoundingBox(true); }
    public class GH_Rectangle : GH_GeometricGoo<Rectangle3d> { public GH_Rectangle() { } public GH_Rectangle(Rectangle3d r) : base(r) { } public override string TypeName => "Rectangle"; public override BoundingBox Boundingbox => m_value.BoundingBox; }
    public class GH_Box : GH_GeometricGoo<Box>
    {
        public GH_Box() { } public GH_Box(Box b) : base(b) { }
        public override string TypeName => "Box"; public override BoundingBox Boundingbox => m_value.BoundingBox;
        public override bool CastFrom(object source)
        {
            var u = source is IGH_Goo g ? g.ScriptVariable() : source;
            switch (u) { case Box b: m_value = b; return true; case BoundingBox bb: m_value = new Box(bb); return true; }
            return false;
        }
    }
    public class GH_Curve : GH_GeometricGoo<Curve>
    {
        public GH_Curve() { } public GH_Curve(Curve c) : base(c) { }
        public override string TypeName => "Curve"; public override BoundingBox Boundingbox => m_value?.GetBoundingBox(true) ?? BoundingBox.Empty;
        public override bool CastFrom(object source)
        {
            var u = source is IGH_Goo g ? g.ScriptVariable() : source;
            switch (u) { case Curve c: m_value = c; return true; case Line l: m_value = l.ToNurbsCurve(); return true; case Circle c: m_value = c.ToNurbsCurve(); return true; case Arc a: m_value = a.ToNurbsCurve(); return true; case Rectangle3d r: m_value = r.ToNurbsCurve(); return true; }
            return false;
        }
    }
    public class GH_Surface : GH_GeometricGoo<Brep> { public GH_Surface() { } public GH_Surface(Brep b) : base(b) { } public override string TypeName => "Surface"; public override BoundingBox Boundingbox => m_value?.GetBoundingBox(true) ?? BoundingBox.Empty; }
    public class GH_Brep : GH_GeometricGoo<Brep>
    {
        public GH_Brep() { } public GH_Brep(Brep b) : base(b) { }
        public override string TypeName => "Brep"; public override BoundingBox Boundingbox => m_value?.GetBoundingBox(true) ?? BoundingBox.Empty;
        public override bool CastFrom(object source)
        {
            var u = source is IGH_Goo g ? g.ScriptVariable() : source;
            switch (u) { case Brep b: m_value = b; return true; case Box b: m_value = Brep.CreateFromBox(b); return true; case BoundingBox bb: m_value = Brep.CreateFromBox(bb); return true; }
            return false;
        }
    }
    public class GH_SubD : GH_GeometricGoo<SubD> { public GH_SubD() { } public GH_SubD(SubD s) : base(s) { } public override string TypeName => "SubD"; public override BoundingBox Boundingbox => m_value?.GetBoundingBox(true) ?? BoundingBox.Empty; }
    public class GH_Mesh : GH_GeometricGoo<Mesh>
    {
        public GH_Mesh() { } public GH_Mesh(Mesh m) : base(m) { }
        public override string TypeName => "Mesh"; public override BoundingBox Boundingbox => m_value?.GetBoundingBox(true) ?? BoundingBox.Empty;
        public override bool CastFrom(object source)
        {
            var u = source is IGH_Goo g ? g.ScriptVariable() : source;
            switch (u) { case Mesh m: m_value = m; return true; case Box b: m_value = Mesh.CreateFromBox(b, 1, 1, 1); return true; case Brep b: m_value = new Mesh(); foreach (var m in Mesh.CreateFromBrep(b, MeshingParameters.Default)) m_value.Append(m); return true; }
            return false;
        }
    }

    public class GH_Material : GH_Goo<Rhino.Display.DisplayMaterial>
    {
        public GH_Material() { m_value = new Rhino.Display.DisplayMaterial(); }
        public GH_Material(Color c) { m_value = new Rhino.Display.DisplayMaterial { Diffuse = c }; }
        public override bool IsValid => m_value != null;
        public override string TypeName => "Shader";
        public override string TypeDescription => "A display material";
        public override IGH_Goo Duplicate() => new GH_Material(m_value.Diffuse);
        public Rhino.Render.RenderMaterial MaterialBestGuess() => new Rhino.Render.RenderMaterial { Name = m_value.Diffuse.Name };
    }
}
