/*
 * Converts the scene library's records to engine values. A Mat4 is read as row R, column C (mRC)
 * with the axes in columns 0-2 and the position in column 3, so GetColumn(0) is the x axis and
 * GetColumn(3) the position. Being global, this class is found before System.Convert, so it also
 * carries the one System.Convert call the code makes (ToInt32 of a bool).
 */
using System.Globalization;
using Unity.Mathematics;
using UnityEngine;
using selratia;

public static class Convert
{
    public static Matrix4x4 Matrix(Mat4 m)
    {
        return new Matrix4x4(
            new Vector4(m.m00, m.m10, m.m20, m.m30),
            new Vector4(m.m01, m.m11, m.m21, m.m31),
            new Vector4(m.m02, m.m12, m.m22, m.m32),
            new Vector4(m.m03, m.m13, m.m23, m.m33));
    }

    public static Matrix4x4 MatrixTransposed(Mat4 m)
    {
        return Matrix(m).transpose;
    }

    public static Vector3 Vector(Vec3 v)
    {
        return new Vector3(v.x, v.y, v.z);
    }

    public static Vector4 Vector(Vec4 v)
    {
        return new Vector4(v.x, v.y, v.z, v.w);
    }

    public static float4 Float4(Vec4 v)
    {
        return new float4(v.x, v.y, v.z, v.w);
    }

    public static Color Color(Vec3 c)
    {
        return new Color(c.x, c.y, c.z, 1);
    }

    public static Color Color(Vec4 c)
    {
        return new Color(c.x, c.y, c.z, c.w);
    }

    /// <summary>
    /// "#RRGGBB" or "#RRGGBBAA"; "#83DCFF" gives (0.51, 0.86, 1, 1).
    /// </summary>
    public static Color Color(string hex)
    {
        hex = hex.TrimStart('#');
        float channel(int i) => i + 2 <= hex.Length ? int.Parse(hex.Substring(i, 2), NumberStyles.HexNumber) / 255f : 1f;
        return new Color(channel(0), channel(2), channel(4), channel(6));
    }

    /// <summary>
    /// Lengths of the three axis vectors.
    /// </summary>
    public static Vector3 ExtractScale(Mat4 m)
    {
        return new Vector3(
            new Vector3(m.m00, m.m10, m.m20).magnitude,
            new Vector3(m.m01, m.m11, m.m21).magnitude,
            new Vector3(m.m02, m.m12, m.m22).magnitude);
    }

    /// <summary>
    /// Places a transform by the matrix, relative to its parent. The z axis becomes the forward
    /// direction, or the backward one with flipForward (scene lights shine along -z, engine lights
    /// along +z); the scale follows the axis lengths.
    /// </summary>
    public static void TransformLocal(Transform transform, Mat4 m, bool flipForward)
    {
        var mat = Matrix(m);
        Vector3 forward = mat.GetColumn(2);
        transform.localPosition = mat.GetColumn(3);
        transform.localRotation = Quaternion.LookRotation(flipForward ? -forward : forward, mat.GetColumn(1));
        transform.localScale = ExtractScale(m);
    }

    public static int ToInt32(bool value)
    {
        return value ? 1 : 0;
    }
}
