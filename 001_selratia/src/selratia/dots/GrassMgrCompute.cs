/*
 * Builds GPU-instanced grass for each active node whose fur asset name contains "grass". The
 * node's mesh is transformed to world space and triangles that are not near-horizontal are
 * dropped. The rest are subdivided and uploaded as TriangleCS records to a per-node copy of the
 * instancer compute shader, which appends instances and indirect draw arguments. Render re-runs
 * that kernel on a node's first frame or after any camera move, and draws every config
 * procedurally from its arguments buffer on each call. The configs dictionary, keyed by node name,
 * owns each node's buffers, shader copy and material until RemoveNode or Clear releases them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using Unity.Rendering;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Rendering;

using Random = System.Random;
using Action = colibri.Action;

namespace selratia.dots
{
    internal class GrassMgrCompute : IGrassMgr
    {
        private readonly MaterialMgr materialMgr;
        private readonly TransformWrapper rootTransform;

        private readonly TransformWrapper camTransform;

        private readonly UnityEngine.Camera camera;
        private readonly ComputeShader baseInstancerComputeShader;

        /// <summary>
        /// Cosine of 80 degrees, about 0.174: a 45-degree slope (dot 0.707) keeps grass and a wall
        /// (dot 0) is skipped.
        /// </summary>
        private readonly float TiltThreshold;

        /// <summary>
        /// Raised by the camera's TransformChanged event and lowered after Render has gone through
        /// every config, so one camera move regenerates every node once.
        /// </summary>
        private bool cameraChanged;

        private readonly Asset grassAsset1;

        /// <summary>
        /// Uploaded byte for byte with sizeof(TriangleCS) as the stride, so field order and packing
        /// must match what the kernel reads from GroundTriangles.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TriangleCS
        {
            public Triangle triangle;
            public float4 uvScale;
            public float area;
            public int maxStrands;

            public TriangleCS(Triangle t, float4 uvScale, int strandsPerArea)
            {
                this.triangle = t;
                this.uvScale = uvScale;
                // With 100 strands per unit area, a right triangle with legs of 0.2 has area 0.02
                // and 2 strands. Legs of 0.1 give 0.5, which truncates to 0.
                this.area = 0.5f * math.length(math.cross(t.v1 - t.v0, t.v2 - t.v0));
                this.maxStrands = (int)(strandsPerArea * this.area);
            }
        }

        // Precomputed asset data ready for GPU upload
        private struct Asset
        {
            public Mesh mesh;
            public Material material;

            public float height;

            public GraphicsBuffer vertexBuffer, indexBuffer;
            /// <summary>
            /// packOffset holds the vertex stride in bytes and the other three are attribute byte
            /// offsets inside one vertex; all four are handed to the material for reading the raw
            /// vertex buffer.
            /// </summary>
            public int packOffset, positionOffset, normalOffset, uvOffset;
        }

        private readonly int INDIRECT_VERT_STRIDE = 3 * 6 * 4; // 72 bytes;
        /// <summary>
        /// Arguments in Unity's indirect order: vertices per instance, instance count, start
        /// vertex, start instance. The vertex count is zero before each dispatch.
        /// </summary>
        private readonly int[] INDIRECT_ARGS_DEFAULT = { 0, 1, 0, 0 };
        private readonly int INDIRECT_ARGS_STRIDE = sizeof(int) * 4;

        private readonly float3 up = new float3(0, 1, 0);

        private readonly Dictionary<string, GrassConfig> configs = new Dictionary<string, GrassConfig>();

        public GrassMgrCompute(MaterialMgr materialMgr, TransformWrapper rootTransform)
        {
            this.materialMgr = materialMgr;
            this.rootTransform = rootTransform;

            // The camera and ShaderRefs objects are looked up by name, so construction throws if
            // either is absent.
            camera = GameObject.Find("Camera").GetComponent<UnityEngine.Camera>();
            camera.GetComponent<CameraController>().TransformChanged += () => this.cameraChanged = true;
            TiltThreshold = math.cos(math.radians(80));

            var shaderRefs = GameObject.Find("ShaderRefs").GetComponent<ShaderRefs>();
            this.baseInstancerComputeShader = shaderRefs.InstantiateGrass;

            var mesh = Resources.Load<GameObject>("3D/vgrass_02/asset").GetComponent<MeshFilter>().sharedMesh;
            var grassMtl1 = Resources.Load<Material>("3D/vgrass_02/grass2_compute");
            grassMtl1.enableInstancing = true;
            // Raw targets let both buffers be bound as byte-address buffers; they must be set
            // before UploadMeshData(true), which uploads the mesh and frees its CPU copy.
            mesh.vertexBufferTarget |= GraphicsBuffer.Target.Raw;
            mesh.indexBufferTarget |= GraphicsBuffer.Target.Raw;
            mesh.UploadMeshData(true);
            grassAsset1 = new Asset
            {
                mesh = mesh,
                material = grassMtl1,
                height = 0.15f,
                vertexBuffer = mesh.GetVertexBuffer(0),
                indexBuffer = mesh.GetIndexBuffer(),
                packOffset = mesh.GetVertexBufferStride(0),
                positionOffset = mesh.GetVertexAttributeOffset(VertexAttribute.Position),
                normalOffset = mesh.GetVertexAttributeOffset(VertexAttribute.Normal),
                uvOffset = mesh.GetVertexAttributeOffset(VertexAttribute.TexCoord0)
            };
        }

        class GrassConfig
        {
            public Asset asset;
            public Bounds totalBounds;
            public ComputeBuffer groundTriangles, outInstanceArray, outIndirectArgsBuf;
            public ComputeShader instancerComputeShader;
            public int instancerKernelID;
            public bool firstFrame = true;

            /// <summary>
            /// A failure is logged, not thrown, so Clear goes on to the next config.
            /// </summary>
            public void Release()
            {
                try
                {
                    this.groundTriangles.Release();
                    this.outIndirectArgsBuf.Release();
                    this.outInstanceArray.Release();
                    UnityEngine.Object.Destroy(instancerComputeShader);
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.LogError("An error occured while releasing grass config resources: " + ex.Message);
                }
            }
        }

        public void Clear()
        {
            foreach (var kv in this.configs)
            {
                kv.Value.Release();
            }
            this.configs.Clear();
        }

        public void RemoveNode(ColibriNode node)
        {
            if (configs.ContainsKey(node.name))
            {
                var config = configs[node.name];
                this.materialMgr.DeleteMaterial(config.asset.material.name);
                config.Release();
                configs.Remove(node.name);
            }
        }

        /// <summary>
        /// Only nodes whose active flag is 1 are handled. Earlier grass for the node is removed
        /// first, so a repeated call replaces it rather than adding to it. The action argument is
        /// not read.
        /// </summary>
        public void Handle(Action action, ColibriNode node)
        {
            if (node.active == 1)
            {
                this.RemoveNode(node);

                if (node.furData.assetName != null && node.furData.assetName.ToLower().Contains("grass"))
                {
                    this.DistributeAsset(this.grassAsset1, node);
                }
            }
        }

        public void UpdateRootTransform() { }

        public bool Empty()
        {
            return configs.Count == 0;
        }

        private unsafe void DistributeAsset(Asset prefab, ColibriNode node)
        {
            this.RemoveNode(node);

            var config = new GrassConfig();
            var groundTriangles = this.subdivideGroundMesh(config, node, out int finalMaxStrands);
            // Returns before any buffer, shader copy or material exists, so no config is left
            // behind.
            if (finalMaxStrands == 0)
            {
                Debug.LogWarning("Ground mesh generated no triangles");
                return;
            }
            // The cap is one million records, about 69 MB at 72 bytes each.
            finalMaxStrands = math.min(finalMaxStrands, 1000000);

            config.asset = prefab;
            // Bindings live on the shader object, so each node gets its own copy and one node's
            // buffers are not overwritten by the next.
            config.instancerComputeShader = UnityEngine.Object.Instantiate(this.baseInstancerComputeShader);
            config.instancerKernelID = config.instancerComputeShader.FindKernel("CSMain");

            // The name includes the node, so RemoveNode can delete this material. The diffuse slot
            // is copied from the node's material when that material exists.
            var vrayMat = this.materialMgr.CreateMaterial("FUR " + node.name + " " + node.material, prefab.material);
            var res = this.materialMgr.GetMaterial(node.material);
            if (res != null)
            {
                vrayMat.CopyVRaySlotProps(res.GetSingleMaterial(), "diffuse");
            }
            this.materialMgr.AddMaterialDependency(node.material, vrayMat);
            config.asset.material = vrayMat;

            config.outInstanceArray = new ComputeBuffer(finalMaxStrands, INDIRECT_VERT_STRIDE, ComputeBufferType.Append);
            config.outInstanceArray.SetCounterValue(0);
            config.outIndirectArgsBuf = new ComputeBuffer(1, INDIRECT_ARGS_STRIDE, ComputeBufferType.IndirectArguments);

            config.groundTriangles = new ComputeBuffer(groundTriangles.Count, sizeof(TriangleCS));
            config.groundTriangles.SetData(groundTriangles);

            var mat = config.asset.material;
            mat.SetBuffer("Instances", config.outInstanceArray);
            mat.SetBuffer("AssetVertBuffer", prefab.vertexBuffer);
            mat.SetBuffer("AssetIndexBuffer", prefab.indexBuffer);
            mat.SetInt("AssetPackOffset", prefab.packOffset);
            mat.SetInt("AssetPositionOffset", prefab.positionOffset);
            mat.SetInt("AssetNormalOffset", prefab.normalOffset);
            mat.SetInt("AssetUVOffset", prefab.uvOffset);
            mat.SetInt("AssetNumVertices", prefab.indexBuffer.count);

            this.configs[node.name] = config;

            // Scales the fur length by the root's y scale; for example, length 0.3 at scale 1
            // against the asset's 0.15 gives AssetHeightActualToDesired = 2.
            float desiredHeight = node.furData.length * this.rootTransform.Scale.y;
            config.totalBounds.Encapsulate(config.totalBounds.max + new Vector3(0, desiredHeight, 0));

            config.instancerComputeShader.SetBuffer(config.instancerKernelID, "GroundTriangles", config.groundTriangles);
            config.instancerComputeShader.SetBuffer(config.instancerKernelID, "ResultInstances", config.outInstanceArray);
            config.instancerComputeShader.SetBuffer(config.instancerKernelID, "ResultArgsBuffer", config.outIndirectArgsBuf);
            config.instancerComputeShader.SetInt("AssetNumVertices", prefab.indexBuffer.count);
            config.instancerComputeShader.SetInt("GroundTrianglesCount", config.groundTriangles.count);
            config.instancerComputeShader.SetFloat("AssetHeightActualToDesired", desiredHeight / config.asset.height);
            config.instancerComputeShader.SetFloat("AssetHeightVariation", node.furData.lengthVariation);

            Debug.Log("Generated grass for node " + node.name + "\n" +
                      $" Asset vertices: {prefab.indexBuffer.count},\n" +
                      $" NumInstances: {finalMaxStrands},\n" +
                      $" Total vertices: {prefab.indexBuffer.count * finalMaxStrands}\n" +
                      $" Instance memory: {finalMaxStrands * INDIRECT_VERT_STRIDE / 1048576.0}MB\n" +
                      $" Ground triangles momory: {groundTriangles.Count * sizeof(TriangleCS) / 1048576.0}MB\n");
        }

        private unsafe List<TriangleCS> subdivideGroundMesh(GrassConfig grassConfig, ColibriNode node, out int finalMaxStrands)
        {
            // Root transform times the node's world matrix, evaluated once, when the grass is
            // built.
            var totalWorldMatrix = math.mul(this.rootTransform.CurrentTransform, Convert.Matrix(node.furData.worldMatrix));

            var triangles = new List<TriangleCS>();
            var vertices = (Vector3*)node.furData.mesh.vertices;
            var uvs = (Vector3*)node.furData.mesh.uvs;
            var maxStrands = 0;
            for (var submeshNum = 0; submeshNum < node.furData.mesh.numSubmeshes; submeshNum++)
            {
                var uvScale = new float3(1, 1, 1);
                // The node's uv scale applies only to the first submesh and only when its w is
                // positive.
                if (node.uvScale.w > 0 && submeshNum == 0)
                    uvScale = new float3(node.uvScale.x, node.uvScale.y, node.uvScale.z);

                var submesh = node.furData.mesh.GetSubmeshTriangles(submeshNum);
                var colibriTriangles = (int3*)submesh.triangles;
                for (var t = 0; t < submesh.numTriangles; t++)
                {
                    var colibriTriangle = colibriTriangles[t];
                    var triangle = new Triangle(
                        math.transform(totalWorldMatrix, vertices[colibriTriangle.x]),
                        math.transform(totalWorldMatrix, vertices[colibriTriangle.y]),
                        math.transform(totalWorldMatrix, vertices[colibriTriangle.z]),
                        uvs[colibriTriangle.x],
                        uvs[colibriTriangle.y],
                        uvs[colibriTriangle.z]
                    );

                    if (math.dot(triangle.normal, up) < this.TiltThreshold)
                        continue; // Only create grass on horizontal grounds

                    // Every piece grows the draw bounds, but only pieces with at least one strand
                    // are kept and counted toward the buffer size.
                    triangle.Subdivide(120, (in Triangle t) =>
                    {
                        grassConfig.totalBounds.Encapsulate(t.v0);
                        grassConfig.totalBounds.Encapsulate(t.v1);
                        grassConfig.totalBounds.Encapsulate(t.v2);

                        var gt = new TriangleCS(t, new float4(), 100);
                        if (gt.maxStrands > 0)
                        {
                            gt.triangle.uv0 *= uvScale;
                            gt.triangle.uv1 *= uvScale;
                            gt.triangle.uv2 *= uvScale;
                            triangles.Add(gt);
                            maxStrands += gt.maxStrands;
                        }
                    });
                }
            }

            finalMaxStrands = maxStrands;
            return triangles;
        }

        private void printGrassStats(GrassConfig config)
        {
        }

        public void Render()
        {
            foreach (var config in configs.Values)
            {
                if (cameraChanged || config.firstFrame)
                {
                    // Resets are required before dispatch so the kernel's output replaces the
                    // previous instances instead of adding to them.
                    config.outInstanceArray.SetCounterValue(0);
                    config.outIndirectArgsBuf.SetData(INDIRECT_ARGS_DEFAULT);

                    config.instancerComputeShader.SetVector("CameraPosition", camera.transform.position);
                    config.instancerComputeShader.SetVector("CameraDirection", camera.transform.forward);
                    // One thread group per 128 triangles, rounded up: 300 triangles give 3 groups.
                    config.instancerComputeShader.Dispatch(config.instancerKernelID, Mathf.CeilToInt(config.groundTriangles.count / 128f), 1, 1);

                    config.firstFrame = false;
                    this.printGrassStats(config);
                }

                Graphics.DrawProceduralIndirect(config.asset.material, config.totalBounds, MeshTopology.Triangles, config.outIndirectArgsBuf);
            }

            this.cameraChanged = false;
        }
    }
}
