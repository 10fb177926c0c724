// Stand-in for the renderer SDK's math types: colours, vectors, 3x3 matrices (three columns) and transforms.
using System;
using System.Globalization;

namespace VRay
{
    public struct Color
    {
        public float R, G, B;
        public Color(double r, double g, double b) { R = (float)r; G = (float)g; B = (float)b; }
        public Color(float[] rgb) : this(rgb[0], rgb[1], rgb[2]) { }
        public static Color Black => new Color(0, 0, 0);
        public static Color White => new Color(1, 1, 1);
        public float GetIntensity() => (R + G + B) / 3;
        public static Color operator *(Color a, Color b) => new Color(a.R * b.R, a.G * b.G, a.B * b.B);
        public override string ToString() => $"Color({F(R)}, {F(G)}, {F(B)})";
        internal static string F(float f) => f.ToString("R", CultureInfo.InvariantCulture);
    }

    public struct AColor
    {
        public Color Color;
        public float Alpha;
        public AColor(double r, double g, double b, double a = 1) { Color = new Color(r, g, b); Alpha = (float)a; }
        public AColor(float[] rgba) : this(rgba[0], rgba[1], rgba[2], rgba.Length > 3 ? rgba[3] : 1) { }
        public AColor(Color c, float a = 1) { Color = c; Alpha = a; }
        public float R { get => Color.R; set => Color.R = value; }
        public float G { get => Color.G; set => Color.G = value; }
        public float B { get => Color.B; set => Color.B = value; }
        public override string ToString() => $"AColor({Color.F(R)}, {Color.F(G)}, {Color.F(B)}, {Color.F(Alpha)})";
    }

    public struct Vector
    {
        public float X, Y, Z;
        public Vector(double x, double y, double z) { X = (float)x; Y = (float)y; Z = (float)z; }
        public float this[int i]
        {
            get => i == 0 ? X : i == 1 ? Y : Z;
            set { if (i == 0) X = value; else if (i == 1) Y = value; else Z = value; }
        }
        public float GetLength() => (float)Math.Sqrt(X * X + Y * Y + Z * Z);
        public Vector Normalize() { var l = GetLength(); return l == 0 ? this : this * (1 / l); }
        public static Vector operator +(Vector a, Vector b) => new Vector(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector operator -(Vector a) => new Vector(-a.X, -a.Y, -a.Z);
        public static Vector operator *(Vector a, float f) => new Vector(a.X * f, a.Y * f, a.Z * f);
        public static Vector operator ^(Vector a, Vector b) => new Vector(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        public static bool operator ==(Vector a, Vector b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector a, Vector b) => !(a == b);
        public override bool Equals(object o) => o is Vector v && v == this;
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() * 3 ^ Z.GetHashCode() * 5;
        public override string ToString() => $"Vector({Color.F(X)}, {Color.F(Y)}, {Color.F(Z)})";
    }

    public class Matrix
    {
        public Vector Column0, Column1, Column2;
        public Matrix(Vector c0, Vector c1, Vector c2) { Column0 = c0; Column1 = c1; Column2 = c2; }
        public Matrix(float diagonal) : this(new Vector(diagonal, 0, 0), new Vector(0, diagonal, 0), new Vector(0, 0, diagonal)) { }
        public static Matrix Identity => new Matrix(1);
        public Vector this[int i]
        {
            get => i == 0 ? Column0 : i == 1 ? Column1 : Column2;
            set { if (i == 0) Column0 = value; else if (i == 1) Column1 = value; else Column2 = value; }
        }
        public Matrix Transpose() => new Matrix(new Vector(Column0.X, Column1.X, Column2.X), new Vector(Column0.Y, Column1.Y, Column2.Y), new Vector(Column0.Z, Column1.Z, Column2.Z));
        public static bool operator ==(Matrix a, Matrix b) => ReferenceEquals(a, b) || a is object && b is object && a.Column0 == b.Column0 && a.Column1 == b.Column1 && a.Column2 == b.Column2;
        public static bool operator !=(Matrix a, Matrix b) => !(a == b);
        public override bool Equals(object o) => o is Matrix m && m == this;
        public override int GetHashCode() => Column0.GetHashCode() ^ Column1.GetHashCode() * 3 ^ Column2.GetHashCode() * 5;
        public static Matrix MakeDiagonal(Vector d) => new Matrix(new Vector(d.X, 0, 0), new Vector(0, d.Y, 0), new Vector(0, 0, d.Z));
        public static Matrix MakeRotationMatrixX(float a) => new Matrix(new Vector(1, 0, 0), new Vector(0, Math.Cos(a), Math.Sin(a)), new Vector(0, -Math.Sin(a), Math.Cos(a)));
        public static Matrix MakeRotationMatrixZ(float a) => new Matrix(new Vector(Math.Cos(a), Math.Sin(a), 0), new Vector(-Math.Sin(a), Math.Cos(a), 0), new Vector(0, 0, 1));
        public static Vector operator *(Matrix m, Vector v) => m.Column0 * v.X + m.Column1 * v.Y + m.Column2 * v.Z;
        public static Matrix operator *(Matrix a, Matrix b) => new Matrix(a * b.Column0, a * b.Column1, a * b.Column2);
        public override string ToString() => $"Matrix({Column0}, {Column1}, {Column2})";
    }

    public struct Transform
    {
        Matrix matrix;
        public Matrix Matrix { get => matrix ?? Matrix.Identity; set => matrix = value; }
        public Vector Offset;
        public Transform(Matrix m, Vector offset) { matrix = m; Offset = offset; }
        public Transform(float diagonal) : this(new Matrix(diagonal), default) { }
        public static Transform Identity => new Transform(1);
        public Transform ReplaceMatrix(Matrix m) => new Transform(m, Offset);
        public Transform ReplaceOffset(Vector offset) => new Transform(Matrix, offset);
        public static bool operator ==(Transform a, Transform b) => a.Matrix == b.Matrix && a.Offset == b.Offset;
        public static bool operator !=(Transform a, Transform b) => !(a == b);
        public override bool Equals(object o) => o is Transform t && t == this;
        public override int GetHashCode() => Matrix.GetHashCode() ^ Offset.GetHashCode() * 7;
        public static Vector operator *(Transform t, Vector v) => t.Matrix * v + t.Offset;
        public static Transform operator *(Transform a, Transform b) => new Transform(a.Matrix * b.Matrix, a * b.Offset);
        public override string ToString() => $"Transform({Matrix}, {Offset})";
    }
}
