// Stand-in for the engine's math package (Unity.Mathematics): vector/matrix value types and the math functions.
using System;
using UnityEngine;

namespace Unity.Mathematics
{
    public struct float3
    {
        public float x, y, z;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static float3 operator *(float3 a, float3 b) => new float3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float3 operator *(float3 a, float b) => new float3(a.x * b, a.y * b, a.z * b);
        public static float3 operator *(float b, float3 a) => a * b;
        public static float3 operator /(float3 a, float b) => new float3(a.x / b, a.y / b, a.z / b);
        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);
        public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);
        public override string ToString() => $"float3({x}f, {y}f, {z}f)";
    }

    public struct float4
    {
        public float x, y, z, w;
        public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public float4(float3 v, float w) : this(v.x, v.y, v.z, w) { }
        public float3 xyz { get => new float3(x, y, z); set { x = value.x; y = value.y; z = value.z; } }
        public float this[int i]
        {
            get => i == 0 ? x : i == 1 ? y : i == 2 ? z : w;
            set { if (i == 0) x = value; else if (i == 1) y = value; else if (i == 2) z = value; else w = value; }
        }
        public static float4 operator +(float4 a, float4 b) => new float4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
        public static float4 operator -(float4 a, float4 b) => new float4(a.x - b.x, a.y - b.y, a.z - b.z, a.w - b.w);
        public static float4 operator *(float4 a, float b) => new float4(a.x * b, a.y * b, a.z * b, a.w * b);
        public static implicit operator float4(uint4 v) => new float4(v.x, v.y, v.z, v.w);
        public static implicit operator float4(Vector4 v) => new float4(v.x, v.y, v.z, v.w);
        public static implicit operator Vector4(float4 v) => new Vector4(v.x, v.y, v.z, v.w);
        public override string ToString() => $"float4({x}f, {y}f, {z}f, {w}f)";
    }

    public struct int3
    {
        public int x, y, z;
    }

    public struct uint4
    {
        public uint x, y, z, w;
        public uint4(uint x, uint y, uint z, uint w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    // four columns
    public struct float4x4
    {
        public float4 c0, c1, c2, c3;
        public float4x4(float4 c0, float4 c1, float4 c2, float4 c3) { this.c0 = c0; this.c1 = c1; this.c2 = c2; this.c3 = c3; }
        public static float4x4 identity => new float4x4(new float4(1, 0, 0, 0), new float4(0, 1, 0, 0), new float4(0, 0, 1, 0), new float4(0, 0, 0, 1));
        public static float4x4 Translate(float3 t) { var m = identity; m.c3 = new float4(t, 1); return m; }
        public static implicit operator float4x4(Matrix4x4 m) => new float4x4(m.GetColumn(0), m.GetColumn(1), m.GetColumn(2), m.GetColumn(3));
        public static implicit operator Matrix4x4(float4x4 m) => new Matrix4x4(m.c0, m.c1, m.c2, m.c3);
        public override string ToString() => ((Matrix4x4)this).ToString();
    }

    public static class math
    {
        public const float PI = (float)Math.PI;
        public static float4 mul(float4x4 m, float4 v) => m.c0 * v.x + m.c1 * v.y + m.c2 * v.z + m.c3 * v.w;
        public static float4x4 mul(float4x4 a, float4x4 b) => new float4x4(mul(a, b.c0), mul(a, b.c1), mul(a, b.c2), mul(a, b.c3));
        public static float4x4 inverse(float4x4 m) => ((Matrix4x4)m).inverse;
        /// <summary>
        /// The result is divided by w here; Unity.Mathematics' math.transform returns the xyz of
        /// the transformed point without dividing, so the two differ for projective matrices.
        /// </summary>
        public static float3 transform(float4x4 m, float3 p) { var r = mul(m, new float4(p, 1)); return r.xyz / r.w; }
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float dot(float4 a, float4 b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        public static float3 cross(float3 a, float3 b) => new float3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float lengthsq(float3 v) => dot(v, v);
        public static float length(float3 v) => (float)Math.Sqrt(dot(v, v));
        public static float length(float4 v) => (float)Math.Sqrt(dot(v, v));
        public static float tan(float x) => (float)Math.Tan(x);
        public static float cos(float x) => (float)Math.Cos(x);
        public static float radians(float x) => x * PI / 180f;
        public static float max(float a, float b) => Math.Max(a, b);
        public static int min(int a, int b) => Math.Min(a, b);
        public static float3 abs(float3 v) => new float3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));
    }

    public struct AABB
    {
        public float3 Center, Extents;
        public float3 Size => Extents * 2;
    }

    public static class AABBExtensions
    {
        public static AABB ToAABB(this Bounds b) => new AABB { Center = b.center, Extents = b.extents };
        public static Bounds ToBounds(this AABB a) => new Bounds(a.Center, a.Size);
    }
}
