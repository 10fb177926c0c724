/*
 * Holds a triangle with per-vertex positions and UVs, a face normal and a centroid. Subdivide
 * recursively halves the longest edge at its midpoint, interpolating the UV there the same way,
 * and hands each resulting triangle to the callback once all of its edges are shorter than the
 * square root of maxSizeSqr.
 */
using Unity.Mathematics;

namespace selratia
{
    public struct Triangle
    {
        public delegate void TriangleCB(in Triangle t);

        public float3 v0;
        public float3 v1;
        public float3 v2;

        public float3 uv0;
        public float3 uv1;
        public float3 uv2;

        public float3 normal;
		public float3 center;

		public Triangle(float3 v0, float3 v1, float3 v2, float3 uv0, float3 uv1, float3 uv2)
		{
			this.v0 = v0;
			this.v1 = v1;
			this.v2 = v2;
			this.uv0 = uv0;
			this.uv1 = uv1;
			this.uv2 = uv2;
			// The normal is not normalized: its length is twice the triangle's area, and its
			// direction follows the v0, v1, v2 order, which every child below keeps.
			normal = math.cross(v2 - v0, v1 - v0);
			center = (v0 + v1 + v2) / 3f;
		}
		public void Subdivide(float maxSizeSqr, TriangleCB cb)
         {
            // calculate lengths of three sides
            var v01 = v1 - v0;
            var v02 = v2 - v0;
            var v21 = v2 - v1;
            // Squared lengths are compared directly with maxSizeSqr, so no square roots are
            // needed.
            var v01lensq = math.lengthsq(v01);
            var v02lensq = math.lengthsq(v02);
            var v21lensq = math.lengthsq(v21);

            // check if need to subdivide
            if (math.max(math.max(v01lensq, v02lensq), v21lensq) < maxSizeSqr)
            {
                cb(this);
                return;
            }

            // For example, v0=(0,0,0), v1=(3,0,0), v2=(0,1,0) with maxSizeSqr 4 give 9, 1 and 10,
            // so the v1–v2 edge is split at (1.5,0.5,0). When the longest length is shared, one of
            // the longest edges is split, preferring v0–v1.
            Triangle t;
            if (v01lensq >= v02lensq && v01lensq >= v21lensq)
            {
                var m = v0 + v01 / 2.0f;
                var cm = (uv0 + uv1) / 2.0f;
                t = new Triangle(v0, m, v2, uv0, cm, uv2);     // create two new triangles and recurse
                t.Subdivide(maxSizeSqr, cb);
                t = new Triangle(m, v1, v2, cm, uv1, uv2);
                t.Subdivide(maxSizeSqr, cb);
            }
            else if (v02lensq > v01lensq && v02lensq > v21lensq)
            {
                var m = v0 + v02 / 2.0f;
                var cm = (uv0 + uv2) / 2.0f;
                t = new Triangle(v0, v1, m, uv0, uv1, cm);     // create two new triangles and recurse
                t.Subdivide(maxSizeSqr, cb);
                t = new Triangle(m, v1, v2, cm, uv1, uv2);
                t.Subdivide(maxSizeSqr, cb);
            }
            else
            {
                var m = v1 + v21 / 2.0f;
                var cm = (uv2 + uv1) / 2.0f;
                t = new Triangle(v0, v1, m, uv0, uv1, cm);     // create two new triangles and recurse
                t.Subdivide(maxSizeSqr, cb);
                t = new Triangle(v0, m, v2, uv0, cm, uv2);
                t.Subdivide(maxSizeSqr, cb);
            }
        }
    }
}
