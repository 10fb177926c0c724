/*
 * Turns the ground of each active "grass" node into entities instead of GPU buffers. One
 * ScatterConfig entity holds the node's prefab, material and height settings. Each near-horizontal
 * ground triangle is subdivided, and every piece becomes an entity with ScatterTriangle data,
 * fixed LOD distances and a translation to its centre. Each piece also gets a shared
 * ScatterConfigChild that points back to the config. The nodes dictionary maps node names to
 * config entities, and removal walks from that entity to its children.
 */
using System.Collections.Generic;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Rendering;
using Unity.Transforms;
using UnityEngine;

using Random = System.Random;
using Action = colibri.Action;

namespace selratia.dots
{
    internal class GrassMgrDOTS : IGrassMgr
    {
        private MaterialMgr materialMgr;

        private EntityManager entityManager;
        private TransformWrapper transformWrapper;
        /// <summary>
        /// Triangle entities are created with these three components; the shared ScatterConfigChild
        /// is added to each one afterwards.
        /// </summary>
        private EntityArchetype triangleArchetype;
        private EntityArchetype scatterConfigArchetype;
        private Entity baseEntity;

        private readonly float TiltThreshold;

        private Dictionary<string, Entity> nodes = new Dictionary<string, Entity>();

        private readonly float3 up = new float3(0, 1, 0);

        public GrassMgrDOTS(EntityManager entityManager, MaterialMgr materialMgr, TransformWrapper transformWrapper)
        {
            this.entityManager = entityManager;
            this.materialMgr = materialMgr;
            this.transformWrapper = transformWrapper;

            this.triangleArchetype = entityManager.CreateArchetype(
                typeof(ScatterTriangle),
                typeof(MeshLODGroupComponent),
                typeof(LocalToWorld)
            );

            this.scatterConfigArchetype = entityManager.CreateArchetype(
                typeof(ScatterConfig)
            );

            TiltThreshold = math.cos(math.radians(80));
        }


        public void Clear()
        {
            // IncludePrefab makes the query also match entities that carry the Prefab tag, so one
            // call destroys every config and child this manager created.
            var queryDesc = new EntityQueryDesc
            {
                Any = new ComponentType[] { typeof(ScatterConfig), typeof(ScatterConfigChild) },
                Options = EntityQueryOptions.IncludePrefab
            };
            var query = this.entityManager.CreateEntityQuery(queryDesc);
            this.entityManager.DestroyEntity(query);
            query.Dispose();
            nodes.Clear();
        }

        public void RemoveNode(ColibriNode node)
        {
            if (nodes.ContainsKey(node.name))
            {
                var entity = nodes[node.name];
                // Children are matched by the shared value that points at this config and
                // destroyed first. The config's baseEntity is read before the config itself is
                // destroyed.
                var childQuery = this.entityManager.CreateEntityQuery(new ComponentType[] { typeof(ScatterConfigChild) });
                childQuery.SetSharedComponentFilter(new ScatterConfigChild {  Config = entity });
                this.entityManager.DestroyEntity(childQuery);
                childQuery.Dispose();
                var scatterConfig = entityManager.GetComponentData<ScatterConfig>(entity);
                entityManager.DestroyEntity(scatterConfig.baseEntity);
                entityManager.DestroyEntity(entity);
                nodes.Remove(node.name);
            }
        }

        public void Handle(Action action, ColibriNode node)
        {
            if (node.active == 1)
            {
                this.RemoveNode(node);

                if (node.furData.assetName != null && node.furData.assetName.ToLower().Contains("grass"))
                {
                    // Loaded on every call and renamed to the node's asset name; the rename
                    // changes the loaded asset object itself.
                    var prefab = Resources.Load<GameObject>("3D/vgrass_02/asset");
                    if (prefab)
                    {
                        prefab.name = node.furData.assetName;
                        this.DistributeAsset(prefab, node);
                    }
                }
            }
        }

        public void UpdateRootTransform() { }

        public bool Empty()
        {
            return nodes.Count == 0;
        }

        private static readonly float4 lodDistances = new float4(200, 400, 800, 1600);

        private unsafe void DistributeAsset(GameObject prefab, ColibriNode node)
        {
            var res = this.materialMgr.GetMaterial(node.material);
            var renderer = prefab.GetComponent<Renderer>();
            var mtl0 = renderer.sharedMaterial ? renderer.sharedMaterial : renderer.material;
            Material mat;
            // Only a VRayMtl node material gets a per-node copy that takes its diffuse slot.
            // Otherwise the prefab's own material is used, so the texture_lod set below changes
            // that material for every user.
            if (res is VRayMtl singleMtl)
            {
                var vrayMat = this.materialMgr.CreateMaterial("FUR " + node.material, mtl0);
                vrayMat.CopyVRaySlotProps(singleMtl, "diffuse");
                mat = vrayMat;
            }
            else
            {
                mat = mtl0;
            }

            Texture tex = mat.GetTexture("diffuse_tex");
            if (tex != null)
            {
                // Counts halvings of the larger side until it is 64 or less: 1024 gives 4, 100
                // gives 1, and 64 or smaller gives 0.
                int size = Mathf.Max(tex.width, tex.height);
                int i = 0;
                while (size > 64)
                {
                    size /= 2;
                    i++;
                }
                mat.SetInt("texture_lod", i);
            }

            var totalWorldMatrix = math.mul(transformWrapper.CurrentTransform, Convert.Matrix(node.furData.worldMatrix));

            var config = entityManager.CreateEntity(scatterConfigArchetype);
            var configData = new ScatterConfig(config, prefab, 65, mat);
            // Height and its variation are both scaled by the root's y scale.
            configData.height = node.furData.length * transformWrapper.Scale.y;
            configData.heightVariation = node.furData.lengthVariation * transformWrapper.Scale.y;
            entityManager.SetComponentData(config, configData);
            this.nodes[node.name] = config;

            var vertices = (Vector3*)node.furData.mesh.vertices;
            var uvs = (Vector3*)node.furData.mesh.uvs;
            for (var submeshNum = 0; submeshNum < node.furData.mesh.numSubmeshes; submeshNum++)
            {
                var uvScale = new float4(1, 1, 1, 1);
                if (node.uvScale.w > 0 && submeshNum == 0)
                    uvScale = Convert.Float4(node.uvScale);

                var submesh = node.furData.mesh.GetSubmeshTriangles(submeshNum);
                var triangles = (int3*)submesh.triangles;
                // Restarts at 0 for each submesh, so an index is unique only within its submesh.
                var triangleUniqueID = 0;
                for (var t = 0; t < submesh.numTriangles; t++)
                {
                    var colibriTriangle = triangles[t];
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

                    // Each piece becomes its own entity, placed at its centre with the shared LOD
                    // distances and a link to the config.
                    triangle.Subdivide(120, (in Triangle t) =>
                    {
                        var data = new ScatterTriangle
                        {
                            index = triangleUniqueID++,
                            configEntity = config,
                            v0 = t.v0,
                            v1 = t.v1,
                            v2 = t.v2,
                            uv0 = t.uv0,
                            uv1 = t.uv1,
                            uv2 = t.uv2,
                            normal = t.normal,
                            center = t.center,
                            uvScale = uvScale
                        };
                        data.UpdateAutoProps();

                        var entity = entityManager.CreateEntity(triangleArchetype);

                        entityManager.SetComponentData(entity, data);
                        entityManager.SetComponentData(entity, new MeshLODGroupComponent
                        {
                            LODDistances0 = lodDistances
                        });
                        entityManager.SetComponentData(entity, new LocalToWorld
                        {
                            Value = float4x4.Translate(t.center)
                        });
                        entityManager.AddSharedComponentData(entity, new ScatterConfigChild
                        {
                            Config = config
                        });
                    });
                }
            }
        }

        public void Render()
        {

        }
    }
}
