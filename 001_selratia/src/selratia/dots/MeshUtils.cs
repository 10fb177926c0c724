/*
 * Fills a mesh with a square ground plane in its local XY plane (the scene's ground, normal +z),
 * reaching size from the origin in each direction. UVs are the plane coordinates, so textures
 * repeat once per scene unit before the node's UV scale.
 */
using UnityEngine;

namespace selratia.dots
{
    internal static class MeshUtils
    {
        public static void populateMeshWithPlaneGeometry(Mesh mesh, float size)
        {
            mesh.vertices = new[]
            {
                new Vector3(-size, -size, 0), new Vector3(size, -size, 0),
                new Vector3(size, size, 0), new Vector3(-size, size, 0)
            };
            mesh.normals = new[] { Vector3.forward, Vector3.forward, Vector3.forward, Vector3.forward };
            mesh.uv = new[]
            {
                new Vector2(-size, -size), new Vector2(size, -size),
                new Vector2(size, size), new Vector2(-size, size)
            };
            mesh.triangles = new[] { 0, 2, 1, 0, 3, 2 };
        }
    }
}
