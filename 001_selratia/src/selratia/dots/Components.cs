/*
 * Entity components of the DOTS path. The MtlOverride* values override one material property per
 * entity (normal sign, node UV scale, parallax amount/layers/scale, layer index). The Scatter*
 * components describe grass: a ScatterConfig per grass node (blade mesh and material held by a
 * prefab base entity, blades per unit area, height and its variation), a ScatterTriangle per
 * ground piece, and the shared ScatterConfigChild linking pieces and the base entity to their
 * config. The engine draws the entities itself.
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
}
