/*
 * Entity components of the DOTS path. The MtlOverride* values override one material property per
 * entity (normal sign, node UV scale, parallax amount/layers/scale, layer index). The Scatter*
 * components describe grass: a ScatterConfig per grass node (blade mesh and material held by a
 * prefab base entity, blades per unit area, height and its variation), a ScatterTriangle per
 * ground piece, and the shared ScatterConfigChild linking pieces and the base entity to their
 * config. ScatterRenderSystem (namespace selratia.dots.components) draws the blades.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Rendering;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Rendering;

namespace selratia.dots
{
    public struct MtlOverrideNormalMult : IComponentData { public float Value; }
    public struct MtlOverrideNodeUVScale : IComponentData { public float4 Value; }
    public struct MtlOverridePomAmount : IComponentData { public float Value; }
    public struct MtlOverridePomLayers : IComponentData { public int Value; }
    public struct MtlOverridePomDisplacementScale : IComponentData { public float3 Value; }
    public struct MtlOverrideLayer : IComponentData { public int Value; }

    public struct ScatterTriangle : IComponentData
    {
        public int index;
        public Entity configEntity;
        public float3 v0, v1, v2;
        public float3 uv0, uv1, uv2;
        public float3 normal, center;
        public float4 uvScale;
        public float area;

        /// <summary>
        /// Derives the area from the unnormalised normal (its length is twice the area) and
        /// makes the normal unit length.
        /// </summary>
        public void UpdateAutoProps()
        {
            area = 0.5f * math.length(normal);
            if (area > 0)
                normal /= 2 * area;
        }
    }

    public class ScatterConfig : IComponentData
    {
        public Entity baseEntity;
        public int strandsPerArea;
        public float height, heightVariation;

        public ScatterConfig() { }

        /// <summary>
        /// Creates the prefab base entity carrying the blade mesh of prefab with material; it is
        /// tagged as a child of config, so clearing by ScatterConfigChild also removes it.
        /// </summary>
        public ScatterConfig(Entity config, GameObject prefab, int strandsPerArea, Material material)
        {
            this.strandsPerArea = strandsPerArea;
            var entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            baseEntity = entityManager.CreateEntity(typeof(Prefab), typeof(LocalToWorld));
            entityManager.AddSharedComponentData(baseEntity, new RenderMesh
            {
                mesh = prefab.GetComponent<MeshFilter>().sharedMesh,
                material = material,
                castShadows = ShadowCastingMode.On,
                receiveShadows = true
            });
            entityManager.AddSharedComponentData(baseEntity, new ScatterConfigChild { Config = config });
        }
    }

    public struct ScatterConfigChild : ISharedComponentData
    {
        public Entity Config;
    }
}

namespace selratia.dots.components
{
    /// <summary>
    /// Draws the grass of every ScatterTriangle each frame, one instanced draw per piece. A piece
    /// gets strandsPerArea × area blades at fixed random points (seeded by its index), halved for
    /// each LOD distance the camera is beyond and none past the last. Blades turn randomly about
    /// the up axis and are scaled to the config height ± its variation (the blade asset is 0.15
    /// high).
    /// </summary>
    public static class ScatterRenderSystem
    {
        const float assetHeight = 0.15f;

        public static void Update(EntityManager entityManager)
        {
            var cameraPosition = (float3)GameObject.Find("Camera").transform.position;
            var query = entityManager.CreateEntityQuery(typeof(ScatterTriangle));
            foreach (var entity in query.ToEntityArray(Unity.Collections.Allocator.Temp))
            {
                var piece = entityManager.GetComponentData<ScatterTriangle>(entity);
                var config = entityManager.GetComponentData<ScatterConfig>(piece.configEntity);
                var lodDistances = entityManager.GetComponentData<MeshLODGroupComponent>(entity).LODDistances0;
                float distance = math.length(piece.center - cameraPosition);
                int count = (int)(config.strandsPerArea * piece.area);
                for (int i = 0; i < 4 && count > 0; i++)
                    if (distance > lodDistances[i])
                        count = i == 3 ? 0 : count / 2;
                if (count == 0)
                    continue;

                var random = new System.Random(piece.index * 7919 + piece.configEntity.Index);
                var matrices = new Matrix4x4[count];
                for (int i = 0; i < count; i++)
                {
                    float a = (float)random.NextDouble(), b = (float)random.NextDouble();
                    if (a + b > 1) { a = 1 - a; b = 1 - b; }
                    var position = piece.v0 + a * (piece.v1 - piece.v0) + b * (piece.v2 - piece.v0);
                    float height = (config.height + config.heightVariation * (2 * (float)random.NextDouble() - 1)) / assetHeight;
                    var rotation = Quaternion.Euler(0, 360 * (float)random.NextDouble(), 0);
                    matrices[i] = Matrix4x4.TRS(position, rotation, new Vector3(1, height, 1));
                }
                var renderMesh = entityManager.GetSharedComponentData<RenderMesh>(config.baseEntity);
                var renderParams = new RenderParams(renderMesh.material) { shadowCastingMode = renderMesh.castShadows, receiveShadows = true };
                Graphics.RenderMeshInstanced(in renderParams, renderMesh.mesh, 0, matrices);
            }
            query.Dispose();
        }
    }
}
