// Stand-in for the CAD host's geometry value types (Rhino.Geometry): points, vectors, planes, transforms, boxes, intervals.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    public struct Point2d
    {
        public double X, Y;
        public Point2d(double x, double y) { X = x; Y = y; }
        public static Point2d Unset => new Point2d(RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y);
        public static Vector2d operator -(Point2d a, Point2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
        public static Point2d operator +(Point2d a, Vector2d b) => new Point2d(a.X + b.X, a.Y + b.Y);
        public static Point2d operator -(Point2d a, Vector2d b) => new Point2d(a.X - b.X, a.Y - b.Y);
        public override string ToString() => $"{X},{Y}";
    }

    public struct Point2f
    {
        public float X, Y;
        public Point2f(double x, double y) { X = (float)x; Y = (float)y; }
    }

    public struct Vector2d
    {
        public double X, Y;
        public Vector2d(double x, double y) { X = x; Y = y; }
        public double Length => Math.Sqrt(X * X + Y * Y);
        public bool Unitize() { double l = Length; if (l <= 0) return false; X /= l; Y /= l; return true; }
        public static Vector2d operator *(Vector2d a, double s) => new Vector2d(a.X * s, a.Y * s);
        public static double operator *(Vector2d a, Vector2d b) => a.X * b.X + a.Y * b.Y;
        // Ordered by X, then Y.
        public static bool operator <(Vector2d a, Vector2d b) => a.X < b.X || (a.X == b.X && a.Y < b.Y);
        public static bool operator >(Vector2d a, Vector2d b) => b < a;
    }

    public struct Point3f
    {
        public float X, Y, Z;
        public Point3f(float x, float y, float z) { X = x; Y = y; Z = z; }
        public static implicit operator Point3d(Point3f p) => new Point3d(p.X, p.Y, p.Z);
    }

    public struct Vector3f
    {
        public float X, Y, Z;
        public Vector3f(float x, float y, float z) { X = x; Y = y; Z = z; }
    }

    public struct Point3d
    {
        public double X, Y, Z;
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3d(Vector3d v) : this(v.X, v.Y, v.Z) { }
        public double this[int i] => i == 0 ? X : i == 1 ? Y : Z;
        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
        public double DistanceTo(Point3d o) => (this - o).Length;
        public void Transform(Transform t) => this = t * this;
        public static Point3d operator +(Point3d a, Vector3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3d operator -(Point3d a, Vector3d b) => new Point3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public static explicit operator Vector3d(Point3d p) => new Vector3d(p.X, p.Y, p.Z);
        public static implicit operator Point3d(Vector3d v) => new Point3d(v.X, v.Y, v.Z);
        public override bool Equals(object o) => o is Point3d p && p == this;
        public override int GetHashCode() => (X, Y, Z).GetHashCode();
        public override string ToString() => $"{X},{Y},{Z}";
    }

    public struct Vector3d
    {
        public double X, Y, Z;
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Vector3d(Point3d p) : this(p.X, p.Y, p.Z) { }
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public static Vector3d Zero => new Vector3d(0, 0, 0);
        public double this[int i] { get => i == 0 ? X : i == 1 ? Y : Z; set { if (i == 0) X = value; else if (i == 1) Y = value; else Z = value; } }
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
        public bool IsZero => X == 0 && Y == 0 && Z == 0;
        public bool IsTiny() => IsTiny(1e-12);
        public bool IsTiny(double tol) => Math.Abs(X) <= tol && Math.Abs(Y) <= tol && Math.Abs(Z) <= tol;
        public bool Unitize() { double l = Length; if (l <= 0 || !IsValid) return false; X /= l; Y /= l; Z /= l; return true; }
        public bool Rotate(double angle, Vector3d axis) { this = Geometry.Transform.Rotation(angle, axis, Point3d.Origin) * this; return true; }
        public static Vector3d CrossProduct(Vector3d a, Vector3d b) => new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public static double VectorAngle(Vector3d a, Vector3d b)
        {
            if (!a.Unitize() || !b.Unitize()) return RhinoMath.UnsetValue;
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, a * b)));
        }
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public static Vector3d operator *(Vector3d a, double s) => new Vector3d(a.X * s, a.Y * s, a.Z * s);
        public static Vector3d operator *(double s, Vector3d a) => a * s;
        public static Vector3d operator /(Vector3d a, double s) => new Vector3d(a.X / s, a.Y / s, a.Z / s);
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static bool operator ==(Vector3d a, Vector3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);
        public override bool Equals(object o) => o is Vector3d v && v == this;
        public override int GetHashCode() => (X, Y, Z).GetHashCode();
        public override string ToString() => $"{X},{Y},{Z}";
    }

    public struct Interval
    {
        public double T0, T1;
        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }
        public static Interval Unset => new Interval(RhinoMath.UnsetValue, RhinoMath.UnsetValue);
        public double Min => Math.Min(T0, T1);
        public double Max => Math.Max(T0, T1);
        public double Mid => 0.5 * (T0 + T1);
        public double Length => T1 - T0;
        public bool IsValid => RhinoMath.IsValidDouble(T0) && RhinoMath.IsValidDouble(T1);
        public bool IsIncreasing => T0 < T1;
        public bool MakeIncreasing() { if (T0 > T1) Swap(); return T0 < T1; }
        public void Swap() { var t = T0; T0 = T1; T1 = t; }
        public double ParameterAt(double t) => T0 + t * (T1 - T0);
        public void Grow(double v)
        {
            if (!RhinoMath.IsValidDouble(v)) return;
            if (!IsValid) { T0 = T1 = v; return; }
            if (T0 <= T1) { if (v < T0) T0 = v; else if (v > T1) T1 = v; }
            else { if (v > T0) T0 = v; else if (v < T1) T1 = v; }
        }
        public static bool operator ==(Interval a, Interval b) => a.T0 == b.T0 && a.T1 == b.T1;
        public static bool operator !=(Interval a, Interval b) => !(a == b);
        public override bool Equals(object o) => o is Interval i && i == this;
        public override int GetHashCode() => (T0, T1).GetHashCode();
        public override string ToString() => $"{T0} To {T1}";
    }

    public struct Plane
    {
        public Point3d Origin;
        public Vector3d XAxis, YAxis, ZAxis;
        public Plane(Point3d origin, Vector3d normal)
        {
            Origin = origin; ZAxis = normal; ZAxis.Unitize();
            XAxis = Math.Abs(ZAxis.Z) < 0.9 ? Vector3d.CrossProduct(Vector3d.ZAxis, ZAxis) : Vector3d.CrossProduct(ZAxis, Vector3d.XAxis) * -1.0;
            if (Math.Abs(ZAxis.Z) >= 0.9) XAxis = Vector3d.CrossProduct(Vector3d.YAxis, ZAxis);
            XAxis.Unitize(); YAxis = Vector3d.CrossProduct(ZAxis, XAxis);
        }
        public Plane(Point3d origin, Vector3d xDir, Vector3d yDir)
        {
            Origin = origin; XAxis = xDir; XAxis.Unitize();
            ZAxis = Vector3d.CrossProduct(xDir, yDir); ZAxis.Unitize();
            YAxis = Vector3d.CrossProduct(ZAxis, XAxis);
        }
        public Vector3d Normal => ZAxis;
        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);
        public static Plane WorldYZ => new Plane(Point3d.Origin, Vector3d.YAxis, Vector3d.ZAxis);
        public static Plane WorldZX => new Plane(Point3d.Origin, Vector3d.ZAxis, Vector3d.XAxis);
        public Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;
        public Point3d PointAt(double u, double v, double w) => Origin + XAxis * u + YAxis * v + ZAxis * w;
        public bool Transform(Transform t)
        {
            Point3d o = t * Origin;
            Origin = o; XAxis = t * XAxis; YAxis = t * YAxis; XAxis.Unitize(); YAxis.Unitize();
            ZAxis = Vector3d.CrossProduct(XAxis, YAxis); ZAxis.Unitize(); return true;
        }
    }

    public struct Transform
    {
        public double M00, M01, M02, M03, M10, M11, M12, M13, M20, M21, M22, M23, M30, M31, M32, M33;
        public Transform(double diagonal) : this() { M00 = M11 = M22 = M33 = diagonal; }
        public static Transform Identity => new Transform(1.0);
        /// <summary>
        /// Only the four diagonal entries hold RhinoMath.UnsetValue in this stub, and the other
        /// twelve are zero. RhinoCommon's Transform.Unset fills all sixteen entries with the unset
        /// value. IsValid reports false for both.
        /// </summary>
        public static Transform Unset => new Transform(RhinoMath.UnsetValue);
        public double this[int r, int c]
        {
            get { return r switch { 0 => c switch { 0 => M00, 1 => M01, 2 => M02, _ => M03 }, 1 => c switch { 0 => M10, 1 => M11, 2 => M12, _ => M13 }, 2 => c switch { 0 => M20, 1 => M21, 2 => M22, _ => M23 }, _ => c switch { 0 => M30, 1 => M31, 2 => M32, _ => M33 } }; }
            set
            {
                switch (r * 4 + c)
                {
                    case 0: M00 = value; break; case 1: M01 = value; break; case 2: M02 = value; break; case 3: M03 = value; break;
                    case 4: M10 = value; break; case 5: M11 = value; break; case 6: M12 = value; break; case 7: M13 = value; break;
                    case 8: M20 = value; break; case 9: M21 = value; break; case 10: M22 = value; break; case 11: M23 = value; break;
                    case 12: M30 = value; break; case 13: M31 = value; break; case 14: M32 = value; break; default: M33 = value; break;
                }
            }
        }
        public bool IsValid { get { for (int i = 0; i < 16; i++) if (!RhinoMath.IsValidDouble(this[i / 4, i % 4])) return false; return true; } }
        public static Transform Translation(Vector3d v) { var t = Identity; t.M03 = v.X; t.M13 = v.Y; t.M23 = v.Z; return t; }
        public static Transform Translation(double x, double y, double z) => Translation(new Vector3d(x, y, z));
        public static Transform Scale(Point3d anchor, double s) => Scale(new Plane(anchor, Vector3d.XAxis, Vector3d.YAxis), s, s, s);
        public static Transform Scale(Plane plane, double x, double y, double z)
        {
            var s = new Transform(1.0); s.M00 = x; s.M11 = y; s.M22 = z;
            return PlaneToPlane(Plane.WorldXY, plane) * s * PlaneToPlane(plane, Plane.WorldXY);
        }
        public static Transform Rotation(double angle, Vector3d axis, Point3d center)
        {
            axis.Unitize(); double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c, x = axis.X, y = axis.Y, z = axis.Z;
            var r = Identity;
            r.M00 = t * x * x + c; r.M01 = t * x * y - s * z; r.M02 = t * x * z + s * y;
            r.M10 = t * x * y + s * z; r.M11 = t * y * y + c; r.M12 = t * y * z - s * x;
            r.M20 = t * x * z - s * y; r.M21 = t * y * z + s * x; r.M22 = t * z * z + c;
            return Translation((Vector3d)center) * r * Translation(-(Vector3d)center);
        }
        // Maps plane0 coordinates to plane1 coordinates' world placement.
        public static Transform PlaneToPlane(Plane from, Plane to) => Frame(to) * Frame(from).Inverse();
        // Coordinates relative to plane0 to coordinates relative to plane1.
        public static Transform ChangeBasis(Plane plane0, Plane plane1) => Frame(plane1).Inverse() * Frame(plane0);
        static Transform Frame(Plane p)
        {
            var t = Identity;
            t.M00 = p.XAxis.X; t.M10 = p.XAxis.Y; t.M20 = p.XAxis.Z;
            t.M01 = p.YAxis.X; t.M11 = p.YAxis.Y; t.M21 = p.YAxis.Z;
            t.M02 = p.ZAxis.X; t.M12 = p.ZAxis.Y; t.M22 = p.ZAxis.Z;
            t.M03 = p.Origin.X; t.M13 = p.Origin.Y; t.M23 = p.Origin.Z; return t;
        }
        public bool TryGetInverse(out Transform inverse)
        {
            var a = new double[4, 8];
            for (int r = 0; r < 4; r++) { for (int c = 0; c < 4; c++) a[r, c] = this[r, c]; a[r, r + 4] = 1; }
            for (int c = 0; c < 4; c++)
            {
                int p = c; for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) p = r;
                inverse = Unset;
                if (Math.Abs(a[p, c]) < 1e-300) return false;
                for (int k = 0; k < 8; k++) { var tmp = a[c, k]; a[c, k] = a[p, k]; a[p, k] = tmp; }
                double d = a[c, c]; for (int k = 0; k < 8; k++) a[c, k] /= d;
                for (int r = 0; r < 4; r++) if (r != c) { double f = a[r, c]; for (int k = 0; k < 8; k++) a[r, k] -= f * a[c, k]; }
            }
            inverse = new Transform(); for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) inverse[r, c] = a[r, c + 4];
            return true;
        }
        Transform Inverse() { TryGetInverse(out var i); return i; }
        public float[] ToFloatArray(bool rowDominant)
        {
            var f = new float[16]; for (int i = 0; i < 16; i++) f[i] = (float)(rowDominant ? this[i / 4, i % 4] : this[i % 4, i / 4]); return f;
        }
        public static Transform operator *(Transform a, Transform b)
        {
            var t = new Transform();
            for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) { double s = 0; for (int k = 0; k < 4; k++) s += a[r, k] * b[k, c]; t[r, c] = s; }
            return t;
        }
        public static Point3d operator *(Transform t, Point3d p)
        {
            double w = t.M30 * p.X + t.M31 * p.Y + t.M32 * p.Z + t.M33; if (w == 0) w = 1;
            return new Point3d((t.M00 * p.X + t.M01 * p.Y + t.M02 * p.Z + t.M03) / w, (t.M10 * p.X + t.M11 * p.Y + t.M12 * p.Z + t.M13) / w, (t.M20 * p.X + t.M21 * p.Y + t.M22 * p.Z + t.M23) / w);
        }
        public static Vector3d operator *(Transform t, Vector3d v) =>
            new Vector3d(t.M00 * v.X + t.M01 * v.Y + t.M02 * v.Z, t.M10 * v.X + t.M11 * v.Y + t.M12 * v.Z, t.M20 * v.X + t.M21 * v.Y + t.M22 * v.Z);
        public static bool operator ==(Transform a, Transform b) { for (int i = 0; i < 16; i++) if (a[i / 4, i % 4] != b[i / 4, i % 4]) return false; return true; }
        public static bool operator !=(Transform a, Transform b) => !(a == b);
        public override bool Equals(object o) => o is Transform t && t == this;
        public override int GetHashCode() { int h = 17; for (int i = 0; i < 16; i++) h = h * 31 + this[i / 4, i % 4].GetHashCode(); return h; }
    }

    public struct BoundingBox
    {
        public Point3d Min, Max;
        public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }
        public BoundingBox(double x0, double y0, double z0, double x1, double y1, double z1) : this(new Point3d(x0, y0, z0), new Point3d(x1, y1, z1)) { }
        public BoundingBox(IEnumerable<Point3d> points) : this() { this = Empty; foreach (var p in points) Union(p); }
        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 1, 1), new Point3d(-1, -1, -1));
        public static BoundingBox Unset => new BoundingBox(Point3d.Unset, Point3d.Unset);
        public bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
        public Point3d PointAt(double tx, double ty, double tz) => new Point3d(Min.X + tx * (Max.X - Min.X), Min.Y + ty * (Max.Y - Min.Y), Min.Z + tz * (Max.Z - Min.Z));
        public Point3d[] GetCorners()
        {
            var c = new Point3d[8]; for (int i = 0; i < 8; i++) c[i] = PointAt(i & 1, (i >> 1) & 1, (i >> 2) & 1); return c;
        }
        public void Union(Point3d p)
        {
            if (!IsValid) { Min = Max = p; return; }
            Min = new Point3d(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y), Math.Min(Min.Z, p.Z));
            Max = new Point3d(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y), Math.Max(Max.Z, p.Z));
        }
        public void Union(BoundingBox b) { if (!b.IsValid) return; Union(b.Min); Union(b.Max); }
        public static BoundingBox Union(BoundingBox a, BoundingBox b) { a.Union(b); return a; }
        public static BoundingBox Union(BoundingBox a, Point3d p) { a.Union(p); return a; }
        public void Inflate(double d) => Inflate(d, d, d);
        public void Inflate(double x, double y, double z) { if (!IsValid) return; Min -= new Vector3d(x, y, z); Max += new Vector3d(x, y, z); }
        public bool Transform(Transform t) { if (!IsValid) return false; this = new BoundingBox(GetCorners().Select(p => t * p)); return true; }
    }
}
