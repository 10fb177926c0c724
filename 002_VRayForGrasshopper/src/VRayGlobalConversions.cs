// Conversion helpers of VRayGlobal that the rig goos and the sizeable attributes call.
using System.Drawing;
using Rhino.Display;
using Rhino.Geometry;

namespace VRayForGrasshopper
{
    public static partial class VRayGlobal
    {
        /// <summary>
        /// These four call ToVRay or ToTransform on the value; the overload is picked by the
        /// argument's type.
        /// </summary>
        public static VRayColor ToVRayColor(Color color) => color.ToVRay();
        public static VRayColor ToVRayColor(Color4f color) => color.ToVRay();
        public static VRay.Vector ToVRayVector(Vector3d vector) => vector.ToVRay();
        public static VRay.Transform ToVRayTransform(VRay.Vector direction) => direction.ToTransform();

        public static Point2d ToPoint2d(PointF point) => new Point2d(point.X, point.Y);
        /// <summary>
        /// Narrowing to float keeps about seven significant digits, so a coordinate of 16777217
        /// comes back as 16777216.
        /// </summary>
        public static PointF FromPoint2d(Point2d point) => new PointF((float)point.X, (float)point.Y);
        /// <summary>
        /// For (1, 2) and (3, 4) this gives 1·3 + 2·4 = 11; a result of zero means the vectors are
        /// perpendicular.
        /// </summary>
        public static double Dot(Vector2d a, Vector2d b) => a.X * b.X + a.Y * b.Y;
        public static Vector2d Scale(Vector2d vector, double factor) => new Vector2d(vector.X * factor, vector.Y * factor);
    }
}
