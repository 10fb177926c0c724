/*
 * Keeps a registry of named containers, each holding the ECS entities built for one scene node,
 * and turns nodes into render entities whose world matrix is the root transform times a stored
 * model matrix. UpdateNode turns a plain node into one entity, one entity per layered pass, or one
 * entity per submesh. Scene nodes and LOD groups also get a non-rendering main entity that
 * children can parent to. Update calls on change-tracked containers mark every id they produce and
 * destroy the rest afterwards. Instancers and ground planes are queued and only built in
 * ExecuteChanges, where planes are sized from the bounds of everything else.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Unity.Entities;
using Unity.Transforms;
using Unity.Rendering;
using Unity.Mathematics;
using Unity.Collections;
using SelratiaNode = selratia.ColibriNode;

namespace selratia.dots
{
    class NodeMgrDOTS : INodeMgr
    {
        /// <summary>
        /// Holds the matrix of an entity before the root transform is applied, so
        /// UpdateRootTransform can rebuild LocalToWorld as root times this value whenever the root
        /// moves.
        /// </summary>
        public class NodeComponentData : IComponentData
        {
            public float4x4 ModelMatrix;
        }

        /// <summary>
        /// Marker added to ground-plane entities so calculateSceneBounds can leave them out when
        /// sizing the plane mesh.
        /// </summary>
        public class InfinitePlaneTag : IComponentData
        {

        }

        /// <summary>
        /// Bit flags on a container; several can be combined with |=, and ExecuteChanges tests them
        /// to decide whether and how a node may be used as an instancing source.
        /// </summary>
        [Flags]
        public enum NodeFeature
        {
            None = 0,
            Lod = 1 << 0,
            LayeredMaterial = 1 << 1,
            Mutimaterial = 1 << 2,
            Scene = 1 << 3,
            SceneChild = 1 << 4,
            Instancer = 1 << 5
        }

        /// <summary>
        /// Container for all entities built for one named node. MainEntity stays null unless
        /// AddMainEntity is called, which only scene nodes and LOD groups do, so only those can act
        /// as parents for other nodes.
        /// </summary>
        private abstract class NodeDOTS
        {
            public NodeFeature Features;
            protected EntityManager entityManager;

            public NodeDOTS(EntityManager entityManager)
            {
                this.entityManager = entityManager;
            }

            public Entity? MainEntity { get; set; }

            /// <summary>
            /// Delegates to the subclass's AddEntity, so on a change-tracked container an existing
            /// entity with the same id is reused and becomes the main entity again.
            /// </summary>
            public Entity AddMainEntity(EntityArchetype archetype, string id = null)
            {
                Entity e = AddEntity(archetype, id);
                MainEntity = e;
                return e;
            }

            public abstract Entity AddEntity(EntityArchetype archetype, string id = null);

            public abstract void ClearEntities();

            public abstract void ForEach(Action<Entity> cb);

            public abstract int Count();

            /// <summary>
            /// BeginChange and EndChange bracket an update: ids added between them survive, and on
            /// the change-tracked subclass every other entity is destroyed at EndChange.
            /// </summary>
            public abstract void BeginChange();

            public abstract void EndChange();
        }

        /// <summary>
        /// Change-tracked container keyed by entity id, so repeated updates of the same node reuse
        /// its entities instead of creating duplicates.
        /// </summary>
        private class NodeUpdateAware : NodeDOTS
        {
            private Dictionary<string, Entity> Entities = new Dictionary<string, Entity>();

            public NodeUpdateAware(EntityManager entityManager) : base(entityManager)
            {
            }

            public override Entity AddEntity(EntityArchetype archetype, string id)
            {
                // Marks the id as produced in this pass before the early return, so a reused
                // entity also survives the coming EndChange.
                CurrentChange[id] = true;

                // On a repeated id the archetype argument is ignored and the existing entity is
                // returned unchanged; callers then overwrite its data.
                if (Entities.ContainsKey(id))
                {
                    return Entities[id];
                }
                Entity e = entityManager.CreateEntity(archetype);

                SetEntityName(entityManager, e, id);

                Entities[id] = e;

                return e;
            }

            /// <summary>
            /// Only forgets the entities; it does not destroy them in the EntityManager.
            /// </summary>
            public override void ClearEntities()
            {
                Entities.Clear();
            }

            public override int Count()
            {
                return Entities.Count;
            }

            public override void ForEach(Action<Entity> cb)
            {
                foreach (var entity in Entities.Values)
                {
                    cb.Invoke(entity);
                }
            }

            /// <summary>
            /// Per-id flag for the current pass: false means not yet produced since BeginChange,
            /// true means produced.
            /// </summary>
            Dictionary<string, bool> CurrentChange = new Dictionary<string, bool>();

            /// <summary>
            /// Resets every known id to not-produced; AddEntity then flips the ids that are still
            /// generated.
            /// </summary>
            public override void BeginChange()
            {
                foreach (var kv in Entities)
                {
                    CurrentChange[kv.Key] = false;
                }
            }

            /// <summary>
            /// Example: a node had submeshes 0 to 2 and now has two, so the id ending in sublesh2
            /// stays false here and its entity is destroyed and dropped from the map.
            /// </summary>
            public override void EndChange()
            {
                foreach (var kv in CurrentChange)
                {
                    var name = kv.Key;

                    if (!kv.Value)
                    {
                        // entity dissaperead since last update
                        Entity nonExistingEntity = Entities[name];
                        entityManager.DestroyEntity(nonExistingEntity);
                        Entities.Remove(name);
                    }
                }
                // Emptied so the next BeginChange starts from the current entity set only.
                CurrentChange.Clear();
            }
        }

        /// <summary>
        /// Untracked list of entities, used for instancer results whose entities are created by
        /// instantiating other entities and are only ever replaced as a whole.
        /// </summary>
        private class NodeSimple : NodeDOTS
        {
            private readonly List<Entity> entities = new List<Entity>();

            public NodeSimple(EntityManager entityManager) : base(entityManager)
            {
            }

            public override Entity AddEntity(EntityArchetype archetype, string id = null)
            {
                Entity e = entityManager.CreateEntity(archetype);

                SetEntityName(entityManager, e, id);

                entities.Add(e);

                return e;
            }

            /// <summary>
            /// Adopts an entity created elsewhere, such as an Instantiate copy, without creating a
            /// new one.
            /// </summary>
            public void AddEntity(Entity e)
            {
                entities.Add(e);
            }

            public override void ClearEntities()
            {
                entities.Clear();
            }

            public override int Count()
            {
                return entities.Count;
            }

            public override void ForEach(Action<Entity> cb)
            {
                entities.ForEach(cb);
            }

            /// <summary>
            /// No change tracking here; an instancer's container is removed and rebuilt completely
            /// in ExecuteChanges.
            /// </summary>
            public override void BeginChange()
            {
            }

            public override void EndChange()
            {
            }
        }

        // DOTS
        EntityManager entityManager;

        MaterialMgr materialMgr;

        MeshMgr meshMgr;

        TransformWrapper root;

        private EntityArchetype nodeArchetype;

        private EntityArchetype sceneNodeArchetype;

        private EntityArchetype lodGroupArchetype;

        /// <summary>
        /// One mesh shared by every ground-plane entity; ApplyInfinitePlanes regenerates its
        /// geometry and replaceInfinitePlanesMesh assigns it again.
        /// </summary>
        Mesh planeMesh = new Mesh();

        /// <summary>
        /// Instancers queued by UpdateInstancer and built in ExecuteChanges, after the nodes they
        /// copy from are in place.
        /// </summary>
        private List<Instancer> delayedInstances = new List<Instancer>();

        /// <summary>
        /// Ground planes queued by UpdateInfinitePlane; created or updated and then cleared in
        /// ApplyInfinitePlanes.
        /// </summary>
        private List<SelratiaNode> infinitePlanes = new List<SelratiaNode>();

        /// <summary>
        /// Subset of the nodes map holding plane containers, so their mesh can be swapped when the
        /// scene bounds change.
        /// </summary>
        Dictionary<string, NodeDOTS> planes = new Dictionary<string, NodeDOTS>();

        /// <summary>
        /// Every container by name: regular nodes, scene nodes, LOD groups, instancer results and
        /// planes share this one key space.
        /// </summary>
        Dictionary<string, NodeDOTS> nodes = new Dictionary<string, NodeDOTS>();

        /// <summary>
        /// Used when a node has no UV scale of its own (w not above zero) or for submeshes other
        /// than the first.
        /// </summary>
        float4 defaultNodeUVScale = new float4(1f, 1f, 1f, 1f);

        public NodeMgrDOTS(
            EntityManager entityManager,
            MaterialMgr materialMgr,
            MeshMgr meshMgr,
            TransformWrapper transformWrapper)
        {
            this.entityManager = entityManager;
            this.materialMgr = materialMgr;
            this.meshMgr = meshMgr;

            this.root = transformWrapper;

            // Full render archetype: mesh, bounds, motion-vector and per-instance material
            // overrides for normal strength, UV scale and parallax displacement.
            nodeArchetype = entityManager.CreateArchetype(
                typeof(NodeComponentData),
                typeof(RenderMesh),
                typeof(LocalToWorld),
                typeof(RenderBounds),
                typeof(WorldRenderBounds),
                typeof(BuiltinMaterialPropertyUnity_MatrixPreviousM),
                typeof(BuiltinMaterialPropertyUnity_MotionVectorsParams),
                typeof(BuiltinMaterialPropertyUnity_RenderingLayer),
                typeof(BuiltinMaterialPropertyUnity_WorldTransformParams),
                typeof(PerInstanceCullingTag),
                typeof(BlendProbeTag),
                typeof(WorldToLocal_Tag),
                typeof(MtlOverrideNormalMult),
                typeof(MtlOverrideNodeUVScale),
                typeof(MtlOverridePomAmount),
                typeof(MtlOverridePomLayers),
                typeof(MtlOverridePomDisplacementScale)
                );

            // No RenderMesh, so a scene node draws nothing; it only carries a transform that other
            // entities can parent to.
            sceneNodeArchetype = entityManager.CreateArchetype(
                typeof(NodeComponentData),
                typeof(LocalToWorld),
                typeof(RenderBounds),
                typeof(WorldRenderBounds));

            // No bounds components, so calculateSceneBounds skips LOD group entities; only their
            // member meshes count.
            lodGroupArchetype = entityManager.CreateArchetype(
                typeof(NodeComponentData),
                typeof(LocalToWorld),
                typeof(MeshLODGroupComponent));
        }

        /// <summary>
        /// Fills every render component of an entity created from nodeArchetype. NodeComponentData
        /// keeps the node's own matrix, and LocalToWorld gets root times that matrix. Any exception
        /// is logged and the entity is still returned, possibly only partly set up.
        /// </summary>
        Entity SetupRenderData(Entity nodeEntity, Mesh mesh, Material mat, SelratiaNode node, Entity? parent = null, int submeshIndex = 0, int layer = 0)
        {
            Matrix4x4 localModelMatrix = Convert.Matrix(node.worldMatrix); ;

            try
            {

                var shadowcasting = UnityEngine.Rendering.ShadowCastingMode.TwoSided;
                // Layered passes after the first (layer above zero) never cast shadows, so only
                // the base pass casts; a material tag can also switch shadows off.
                if (mat.GetTag("no_shadow_cast", false) == "true" || layer > 0)
                {
                    shadowcasting = UnityEngine.Rendering.ShadowCastingMode.Off;
                }

                // A displacement with a name means parallax mapping is used; the flag is written
                // on the material object itself, so it is shared by every entity using that
                // material.
                var hasDisplacement = node.displacement.name != null;

                mat.SetInt("pom_enabled", hasDisplacement ? 1 : 0);

                // The layer mask here and the rendering-layer component set further down carry the
                // same value.
                entityManager.SetSharedComponentData<RenderMesh>(nodeEntity, new RenderMesh
                {
                    material = mat,
                    mesh = mesh,
                    subMesh = submeshIndex,
                    castShadows = shadowcasting,
                    receiveShadows = true,
                    layer = 0,
                    needMotionVectorPass = true,
                    layerMask = 257
                });
                // Root first, then the node's matrix, so the node is placed in root space;
                // UpdateRootTransform repeats this product later from NodeComponentData.
                var LocalToWorldMatrix = math.mul(root.CurrentTransform, localModelMatrix);

                entityManager.SetComponentData(nodeEntity, new NodeComponentData{
                    ModelMatrix = localModelMatrix
                });
                
                entityManager.SetComponentData(nodeEntity, new LocalToWorld
                {
                    Value = LocalToWorldMatrix
                });

                entityManager.SetComponentData(nodeEntity, new RenderBounds
                {
                    // Bounding box is only used for culling
                    // Calculate a proper bounding box in local space. 
                    // It will be transformed to world space by the ChunkRenderBoundsUpdateSystem
                    Value = mesh.bounds.ToAABB()
                });

                entityManager.SetComponentData(nodeEntity, new BuiltinMaterialPropertyUnity_MotionVectorsParams
                {
                    Value = new float4(1, 1, -0.1f, 1),
                });

                entityManager.SetComponentData(nodeEntity, new BuiltinMaterialPropertyUnity_RenderingLayer
                {
                    Value = new uint4(257, 0, 0, 0),
                }) ;

                entityManager.SetComponentData(nodeEntity, new BuiltinMaterialPropertyUnity_WorldTransformParams
                {
                    Value = new uint4(0, 0, 0, 1),
                });

                // +1 or -1 depending on whether the node's world matrix mirrors space, passed to
                // the shader as a normal multiplier.
                entityManager.SetComponentData(nodeEntity, new MtlOverrideNormalMult
                {
                    Value = GetAxisOrientationSign(LocalToWorldMatrix)
                });

                // The cast applies before the division, so this is integer division: 20
                // subdivisions give 2 layers and anything below 8 gives 0.
                entityManager.SetComponentData(nodeEntity, new MtlOverridePomLayers
                {
                    Value = (int) node.displacement.maxSubdivisions / 8
                });

                entityManager.SetComponentData(nodeEntity, new MtlOverridePomAmount
                {
                    Value = node.displacement.amount
                });

                // Only the first submesh takes the node's own UV scale, and only when w is
                // positive; its xyz also scales the displacement.
                if (node.uvScale.w > 0 && submeshIndex == 0)
                {
                    

                    entityManager.SetComponentData(nodeEntity, new MtlOverrideNodeUVScale
                    {
                        Value = Convert.Float4(node.uvScale)
                    });

                    entityManager.SetComponentData(nodeEntity, new MtlOverridePomDisplacementScale
                    {
                        Value = new float3(node.uvScale.x, node.uvScale.y, node.uvScale.z)
                    });


                } else
                {
                    entityManager.SetComponentData(nodeEntity, new MtlOverrideNodeUVScale
                    {
                        Value = defaultNodeUVScale
                    });

                    entityManager.SetComponentData(nodeEntity, new MtlOverridePomDisplacementScale
                    {
                        Value = new float3(1, 1, 1)
                    });

                    // Replaces the amount written above for this branch: an amount of 3 becomes
                    // 0.1.
                    entityManager.SetComponentData(nodeEntity, new MtlOverridePomAmount
                    {
                        Value = node.displacement.amount / 30
                    });
                }

                // Only set when the parent container has a main entity, so children of scene nodes
                // and LOD groups get a Parent link, and children of plain nodes get none.
                if (parent != null)
                {
                    entityManager.AddComponentData(nodeEntity, new Parent { Value = parent.Value });
                    // The same node matrix used for LocalToWorld is also used as the matrix
                    // relative to the parent.
                    entityManager.AddComponentData(nodeEntity, new LocalToParent { Value = localModelMatrix });
                }

            } catch (Exception e)
            {
                Debug.LogError("Creating entity failed: " + e.Message);
            }
            return nodeEntity;
        }

        /// <summary>
        /// Builds or refreshes the render entities of one node in the given container. Ids are
        /// derived from the node name so a later update reuses the same entities. The optional
        /// callback receives each entity, which UpdateLodNode uses to attach LOD data.
        /// </summary>
        void CreateEntitiesForNode(SelratiaNode node, NodeDOTS dotsNode, Action<Entity> cb = null)
        {
            Entity? parentEntity = null;
            if (node.parent != null && nodes.ContainsKey(node.parent))
            {
                parentEntity = nodes[node.parent].MainEntity;
            }

            Mesh mesh = meshMgr.GetMesh(node.geometry);

            IVRayMaterial selratiaMat = materialMgr.GetMaterial(node.material);

            // Binds the node's displacement map to its material before any pass or submesh
            // material is taken from it.
            if (node.displacement.name != null && selratiaMat != null)
            {
                selratiaMat.BindAdditionalTexture("displacement", node.displacement.map, true);
            }

            // Without a material, a mesh or at least one submesh no entity is added, so on a
            // tracked container EndChange then destroys the node's earlier entities.
            if (selratiaMat != null && mesh != null && mesh.subMeshCount > 0)
            {
                if (mesh.subMeshCount == 1)
                {
                    // Layered passes are looked up only for single-submesh meshes; each pass
                    // becomes its own entity drawing the same submesh 0.
                    var layeredMaterials = selratiaMat.GetPasses(0);

                    if (layeredMaterials != null && layeredMaterials.Length > 0)
                    { // gets the first submesh

                        dotsNode.Features |= NodeFeature.LayeredMaterial;

                        for (int i = 0; i < layeredMaterials.Length; i++)
                        {
                            var idOverride = String.Format("{0}@Layer_{1}", node.name, i);
                            var e = dotsNode.AddEntity(nodeArchetype, idOverride);

                            SetupRenderData(e, mesh, layeredMaterials[i], node, parentEntity, 0, i);

                            // Here the callback runs after the render data is set, while in the
                            // two other branches it runs before.
                            cb?.Invoke(e);

                            // Tells the shader which layer this entity draws; its index also
                            // decides shadow casting in SetupRenderData.
                            entityManager.AddComponentData(e, new MtlOverrideLayer
                            {
                                Value = i
                            });
                        }
                    }
                    else
                    {
                        // normal gemetry
                        var idNormal = node.name;
                        var e = dotsNode.AddEntity(nodeArchetype , idNormal);

                        cb?.Invoke(e);

                        SetupRenderData(e, mesh, selratiaMat.GetSingleMaterial(), node, parentEntity);
                    }
                } else
                {
                    dotsNode.Features |= NodeFeature.Mutimaterial;

                    // One material per submesh, indexed 0 to subMeshCount-1 and used with the
                    // matching submesh index.
                    var materials = selratiaMat.GetMultiMaterial(mesh.subMeshCount);

                    for (int m = 0; m < mesh.subMeshCount; m++)
                    {
                        var idOverride = String.Format("{0}@sublesh{1}", node.name, m);
                        var e = dotsNode.AddEntity(nodeArchetype, idOverride);

                        cb?.Invoke(e);

                        SetupRenderData(e, mesh, materials[m], node, parentEntity, m);
                    }
                }
            }

            // Applies to every entity in the container, not only the ones just made; when several
            // LOD nodes share one container, the last call's active value is what all of them end
            // up with.
            dotsNode.ForEach((Entity e) => {
                entityManager.SetEnabled(e, node.active == 1);
            });

        }

        /// <summary>
        /// Creates the tracked container on first sight of the name, then runs one Begin/Create/End
        /// pass so entities no longer produced by the node are destroyed.
        /// </summary>
        public void UpdateNode(SelratiaNode node)
        {
            NodeDOTS dotsNode;


            if (nodes.ContainsKey(node.name))
            {
                dotsNode = nodes[node.name];

            } else
            {
                dotsNode = new NodeUpdateAware(entityManager);
                nodes[node.name] = dotsNode;
            }

            dotsNode.BeginChange();

            CreateEntitiesForNode(node, dotsNode);

            dotsNode.EndChange();
        }

        /// <summary>
        /// The first call creates a container with only a non-rendering main entity and returns.
        /// Later calls only move that entity.
        /// </summary>
        public void UpdateSceneNode(SelratiaNode node)
        {
            Matrix4x4 localModelMatrix = Convert.Matrix(node.worldMatrix);

            if (!nodes.ContainsKey(node.name))
            {
                NodeUpdateAware dotsNode = new NodeUpdateAware(entityManager);

                Entity e = dotsNode.AddMainEntity(sceneNodeArchetype, "Scene@" + node.name);

                entityManager.SetComponentData(e, new NodeComponentData
                {
                    ModelMatrix = localModelMatrix
                }) ;
                entityManager.SetComponentData(e, new LocalToWorld
                {
                    Value = math.mul(root.CurrentTransform, localModelMatrix)
                });

                dotsNode.Features = NodeFeature.Scene;

                nodes[node.name] = dotsNode;
                // Returns before any Begin/End pass, since the scene node has nothing else to
                // track.
                return;
            }

            var actualDotsNode = nodes[node.name];

            // A container under this name without a main entity was not made here, for example by
            // UpdateNode under the same name. It is removed, and the next call takes the create
            // path.
            if (actualDotsNode.MainEntity != null)
            {
                Entity sceneEntity = (Entity)actualDotsNode.MainEntity;

                entityManager.SetComponentData(sceneEntity, new NodeComponentData
                {
                    ModelMatrix = localModelMatrix
                });

                entityManager.SetComponentData(sceneEntity, new LocalToWorld
                {
                    Value = math.mul(root.CurrentTransform, localModelMatrix)
                });
            } else
            {
                Debug.LogError("Failed to update scene node: '" + node.name + "' is missing the main Entity. Forcing cleanup.");
                RemoveByName(node.name);
            }
        }

        /// <summary>
        /// Builds one LOD group entity and the meshes of up to four LODs tagged to it, with switch
        /// distances derived from the group's world-space size. An empty array leaves any existing
        /// group unchanged.
        /// </summary>
        public void UpdateLodNode(string name, LodData[] lods)
        {
            if (lods.Length == 0)
            {
                return;
            }

            NodeDOTS dotsNode;

            // An existing but empty container is replaced by a new one, so a name first used by an
            // empty node is rebuilt as an LOD group.
            if (nodes.ContainsKey(name) && (nodes[name].Count() > 0))
            {
                dotsNode = nodes[name];

            }
            else
            {
                dotsNode = new NodeUpdateAware(entityManager);
                dotsNode.Features = NodeFeature.Lod;
                nodes[name] = dotsNode;
            }

            dotsNode.BeginChange();

            // Fixed id, so repeated updates keep the same group entity and the Begin/End pass
            // keeps it alive.
            Entity lodGroupEntity = dotsNode.AddMainEntity(lodGroupArchetype, name + " LOD Group");

            nodes[name] = dotsNode;

            int numLods = Math.Min(lods.Length, 4); // We only support up to 8 but distances for only four of them

            // If the first LOD's mesh is missing, the union starts from the default zero-size box
            // at the origin, so the origin ends up inside the group bounds.
            Bounds groupBounds = new Bounds();

            for (int i = 0; i < numLods; i++)
            {
                var lod = lods[i];
                var mesh = meshMgr.GetMesh(lod.Node.geometry);

                if (mesh != null)
                {
                    if (i == 0)
                    {
                        groupBounds = mesh.bounds;
                    } else
                    {
                        groupBounds.Encapsulate(mesh.bounds);
                    }
                }

            }

            // The group's position comes from LOD 0's matrix; its bounds are the union of all LOD
            // meshes in local space.
            float4x4 lodGroupLocalModelMatrix = Convert.Matrix(lods[0].Node.worldMatrix);

            var localToWorld = math.mul(root.CurrentTransform, lodGroupLocalModelMatrix);

            float4 boundsCenter = math.mul(localToWorld, new float4(groupBounds.center.x, groupBounds.center.y, groupBounds.center.z, 1.0f));
            float4 boundsMax = math.mul(localToWorld, new float4(groupBounds.max.x, groupBounds.max.y, groupBounds.max.z, 1.0f));

            // Distance from the world-space centre to the transformed max corner, about half the
            // diagonal; with a 2×2×2 box and identity matrices it is sqrt(3).
            float boundSize = math.length(boundsCenter - boundsMax);

            // Slots left at this value never switch; that covers the last LOD, LODs with a missing
            // mesh and unused slots when there are fewer than four LODs.
            float4 distances = new float4(100000, 100000, 100000, 100000);

            for (int i = 0; i < numLods; i++)
            {
                var lod = lods[i];
                var mesh = meshMgr.GetMesh(lod.Node.geometry);

                if (mesh != null)
                {

                    if (i != (numLods - 1))
                    {
                        // Distance at which the group fills the screen fraction across a 40-degree
                        // angle: with size 5 and factor 0.5, tan(20°) ≈ 0.364 gives about 13.7.
                        // The factor is clamped to at least 0.01 to avoid a near-zero tangent.
                        distances[i] = boundSize / math.tan(math.max(lods[i].ScreenFactor, 0.01f) * math.radians(40));
                    }

                    // lod is declared inside the loop, so each callback sees its own LOD's level
                    // when it builds the mask bit.
                    CreateEntitiesForNode(lod.Node, dotsNode, (Entity parent) => {

                        entityManager.AddComponentData(parent, new MeshLODComponent
                        {
                            Group = lodGroupEntity,
                            LODMask = 1 << lod.Level
                        });
                    });

                }
            }

            // The reference point is the local centre of the merged bounds.
            entityManager.SetComponentData(lodGroupEntity, new MeshLODGroupComponent
            {
                LODDistances0 = distances,
                LocalReferencePoint = groupBounds.center
            });

            entityManager.SetComponentData(lodGroupEntity, new NodeComponentData
            {
                ModelMatrix = lodGroupLocalModelMatrix,
            });

            entityManager.SetComponentData(lodGroupEntity, new LocalToWorld
            {
                Value = localToWorld
            }) ;

            dotsNode.EndChange();
        }

        /// <summary>
        /// Destroys every entity of the container and then drops the name. The planes map is not
        /// touched here; DeleteInfinitePlane removes that entry itself.
        /// </summary>
        public void RemoveByName(string name)
        {
            if (nodes.ContainsKey(name))
            {
                var toRemove = nodes[name];

                toRemove.ForEach((Entity e) => {
                    entityManager.DestroyEntity(e);
                });

                nodes.Remove(name);
            }
        }

        public void RemoveNode(SelratiaNode node)
        {
            RemoveByName(node.name);
        }

        /// <summary>
        /// Recomputes every tracked entity's world matrix as the current root transform times its
        /// stored NodeComponentData, so it relies on each entity carrying that component; all three
        /// archetypes and their instantiated copies do.
        /// </summary>
        public void UpdateRootTransform()
        {
            foreach (var node in nodes.Values)
            {
                node.ForEach((Entity entity) => {

                    var nodeRef = entityManager.GetComponentData<NodeComponentData>(entity);

                    entityManager.SetComponentData(entity, new LocalToWorld
                    {
                        Value = math.mul(root.CurrentTransform, nodeRef.ModelMatrix)
                    }) ;
                });
            }
        }

        /// <summary>
        /// Destroys all tracked entities and empties both maps; queued instancers and queued planes
        /// are kept for the next ExecuteChanges.
        /// </summary>
        public void Clear()
        {
            planes.Clear();

            foreach (var node in nodes.Values)
            {
                node.ForEach((Entity entity) =>
                {
                    entityManager.DestroyEntity(entity);
                });
            }

            nodes.Clear();
        }

        private void ForEach(Action<Entity> cb)
        {
            foreach (var node in nodes.Values)
            {
                node.ForEach(cb);
            }
        }

        /// <summary>
        /// Counts containers, so a name whose container holds no entities still makes the scene
        /// non-empty.
        /// </summary>
        public bool SceneEmpty()
        {
            return nodes.Count == 0;
        }

        // Helpers
        static void SetEntityName(EntityManager entityManager, Entity e, string name)
        {
        }


        /// <summary>
        /// Scalar triple product of the first three columns, which is the determinant of the 3×3
        /// part; negative means the matrix mirrors space. A scale of (-1,1,1) gives -1, an
        /// unmirrored matrix gives 1.
        /// </summary>
        unsafe float GetAxisOrientationSign(Matrix4x4 matrix)
        {
            Vector3 xAxis = matrix.GetColumn(0);
            Vector3 yAxis = matrix.GetColumn(1);
            Vector3 zAxis = matrix.GetColumn(2);

            float result = Vector3.Dot(zAxis, Vector3.Cross(xAxis, yAxis));

            // compute sign and convert it to 1.0f or -1.0f
            float* ptr = &result;
            // Reads the float's bits through a pointer so the sign can be copied onto 1.0f without
            // a branch; a result of -0 also yields -1.
            uint bits = *(uint*)ptr;       // reinterpret as unsigned integer for bitwise operations
            bits &= 0x80000000;         // keep the sign bit only, 1 if < 0
            bits |= 0x3F800000;         // now setting either 1.0f or -1.0f
            return *(float*)&bits;
        }


        public Bounds CalculateWorldBounds()
        {
            return calculateSceneBounds(true);
        }

        /// <summary>
        /// Unions the current WorldRenderBounds of every tracked entity that has them. Starting
        /// from a default Bounds means the origin is always inside the result. Entities without
        /// bounds, such as LOD group and scene entities, are skipped.
        /// </summary>
        private Bounds calculateSceneBounds(bool includingInfinitePlanes)
        {
            Bounds res = new Bounds();

            ForEach((Entity node) => {


                if (entityManager.HasComponent<WorldRenderBounds>(node))
                {
                    if (includingInfinitePlanes || !entityManager.HasComponent<InfinitePlaneTag>(node))
                    {
                        var wbound = entityManager.GetComponentData<WorldRenderBounds>(node);

                        res.Encapsulate(wbound.Value.ToBounds());
                    }
                }
            });

            return res;
        }

        /// <summary>
        /// Only queues the instancer; its entities appear on the next ExecuteChanges.
        /// </summary>
        public void UpdateInstancer(Instancer instancer)
        {
            delayedInstances.Add(instancer);
        }

        public void DeleteInstancer(Instancer instancer)
        {
            RemoveByName(instancer.name);
        }

        /// <summary>
        /// Rebuilds every queued instancer from scratch, then sizes and creates the ground planes.
        /// Planes come after the instancers, so their copies already count toward the scene bounds.
        /// </summary>
        public unsafe void ExecuteChanges()
        {

            foreach (var instancer in delayedInstances)
            {
                // Removing first lets a hidden instancer (visible not 1) simply disappear, and a
                // visible one be rebuilt without leftover copies.
                RemoveByName(instancer.name);

                if (instancer.visible == 1)
                {
                    var result = new NodeSimple(entityManager);

                    result.Features = NodeFeature.Instancer;

                    for (var i = 0; i < instancer.numNodes; i++)
                    {
                        var instanceData = instancer.nodes[i];

                        var key = instanceData.nodeName;

                        // Sources must already be built and non-empty; names not found are skipped
                        // silently, and scene nodes are never copied.
                        if (nodes.ContainsKey(key) && nodes[key].Count() > 0)
                        {
                            var source = nodes[key];

                            if (!source.Features.HasFlag(NodeFeature.Scene) && !source.Features.HasFlag(NodeFeature.SceneChild))
                            {
                                // An LOD source copies its group entity once per instance and then
                                // copies each LOD mesh and re-points it to the matching group
                                // copy, so each instance switches LODs on its own.
                                if (source.Features.HasFlag(NodeFeature.Lod) && source.MainEntity != null)
                                {
                                    Entity sourcePrefab = (Entity)source.MainEntity;

                                    if (!entityManager.HasComponent<MeshLODGroupComponent>(sourcePrefab))
                                    {
                                        Debug.LogError("Main entity for: " + key + " is missing the Mesh LOD Group Component");
                                        // Leaves the loop over this instancer's source entries;
                                        // the entries already built are still stored under the
                                        // instancer name below.
                                        break;
                                    }

                                    var lodGroupComponent = entityManager.GetComponentData<MeshLODGroupComponent>(sourcePrefab);

                                    var groupModelMatrix = entityManager.GetComponentData<NodeComponentData>(sourcePrefab).ModelMatrix;

                                    var instancedGroups = entityManager.Instantiate(sourcePrefab, instanceData.numInstances, Allocator.Temp);

                                    for (var j = 0; j < instanceData.numInstances; j++)
                                    {
                                        // Each source entry owns a run of transforms: start 10
                                        // with 3 instances reads transforms 10, 11 and 12.
                                        var instanceMatrix = math.mul((float4x4)Convert.Matrix(instancer.tranforms[instanceData.start + j]), groupModelMatrix);

                                        entityManager.SetComponentData(instancedGroups[j], new NodeComponentData()
                                        {
                                            ModelMatrix = instanceMatrix
                                        });

                                        entityManager.SetComponentData(instancedGroups[j], new LocalToWorld
                                        {
                                            Value = math.mul(root.CurrentTransform, instanceMatrix)
                                        });

                                        // Enabled explicitly so copies are shown regardless of the
                                        // source's active state.
                                        entityManager.SetEnabled(instancedGroups[j], true);

                                        result.AddEntity(instancedGroups[j]);
                                    }

                                    source.ForEach((e) => {
                                        if (entityManager.HasComponent<MeshLODComponent>(e))
                                        {
                                            var loddedPrefabModelMatrix = entityManager.GetComponentData<NodeComponentData>(e);

                                            var instances = entityManager.Instantiate(e, instanceData.numInstances, Allocator.Temp);


                                            var lodComponent = entityManager.GetComponentData<MeshLODComponent>(e);

                                            for (var j = 0; j < instanceData.numInstances; j++)
                                            {
                                                var instanceMatrix = (float4x4)Convert.Matrix(instancer.tranforms[instanceData.start + j]);

                                                // The mask is kept from the source mesh, but the
                                                // group is switched to instance j's group copy so
                                                // the mesh follows that copy's LOD choice.
                                                entityManager.SetComponentData(instances[j], new MeshLODComponent
                                                {
                                                    LODMask = lodComponent.LODMask,
                                                    Group = instancedGroups[j]
                                                });

                                                // The instance transform is applied on top of the
                                                // LOD mesh's own matrix, and the root is added only
                                                // for LocalToWorld, matching what
                                                // UpdateRootTransform recomputes.
                                                entityManager.SetComponentData(instances[j], new NodeComponentData()
                                                {
                                                    ModelMatrix = math.mul(instanceMatrix, loddedPrefabModelMatrix.ModelMatrix)
                                                });

                                                entityManager.SetComponentData(instances[j], new LocalToWorld
                                                {
                                                    Value = math.mul(root.CurrentTransform, math.mul(instanceMatrix, loddedPrefabModelMatrix.ModelMatrix))
                                                });

                                                entityManager.SetEnabled(instances[j], true);

                                                result.AddEntity(instances[j]);
                                            }
                                        }
                                    });

                                    // Skips the plain copy path below, which would otherwise copy
                                    // the LOD entities a second time.
                                    continue;
                                }

                                source.ForEach((e) =>
                                {
                                    var prefabModelMatrix = entityManager.GetComponentData<NodeComponentData>(e).ModelMatrix;

                                    var instances = entityManager.Instantiate(e, instanceData.numInstances, Allocator.Temp);

                                    for (var j = 0; j < instanceData.numInstances; j++)
                                    {
                                        var instanceMatrix = (float4x4)Convert.Matrix(instancer.tranforms[instanceData.start + j]);
                                        var fullInstanceMat = math.mul(root.CurrentTransform, instanceMatrix);

                                        // World matrix is root, then instance, then the source
                                        // entity's own matrix; NodeComponentData holds instance
                                        // times source matrix, matching UpdateRootTransform.
                                        entityManager.SetComponentData(instances[j], new NodeComponentData()
                                        {
                                            ModelMatrix = math.mul(instanceMatrix, prefabModelMatrix)
                                        });

                                        entityManager.SetComponentData(instances[j], new LocalToWorld
                                        {
                                            Value = math.mul(fullInstanceMat, prefabModelMatrix)
                                        });

                                        entityManager.SetEnabled(instances[j], true);

                                        result.AddEntity(instances[j]);
                                    }
                                });
                            }                            
                        }
                    }

                    // Stored under the instancer's name, so DeleteInstancer and the next rebuild
                    // find and destroy all copies.
                    nodes[instancer.name] = result;
                }


            }

            delayedInstances.Clear();

            ApplyInfinitePlanes();
        }

        public void RenderInstances()
        {
            // not necessary 
        }

        /// <summary>
        /// Points every existing plane entity at the shared plane mesh and refreshes its local
        /// bounds after the mesh geometry changed.
        /// </summary>
        void replaceInfinitePlanesMesh()
        {
            foreach (var plane in planes.Values)
            {
                plane.ForEach((Entity e) => {
                    var meshRef = entityManager.GetSharedComponentData<RenderMesh>(e);
                    meshRef.mesh = planeMesh;

                    entityManager.SetComponentData(e, new RenderBounds
                    {
                        // Bounding box is only used for culling
                        // Calculate a proper bounding box in local space. 
                        // It will be transformed to world space by the ChunkRenderBoundsUpdateSystem
                        Value = planeMesh.bounds.ToAABB()
                    }) ;

                    // Written back after the bounds because RenderMesh is a shared component and
                    // changing the copy alone has no effect.
                    entityManager.SetSharedComponentData<RenderMesh>(e, meshRef);
                });

            }
        }

        /// <summary>
        /// Planes are left out of the bounds so their own size never feeds back into the next size.
        /// Example: scene extents (3,4,0) give a size value of 5 for the plane geometry.
        /// </summary>
        void ApplyInfinitePlanes()
        {
            var worldBounds = calculateSceneBounds(false);

            MeshUtils.populateMeshWithPlaneGeometry(planeMesh, worldBounds.extents.magnitude);

            replaceInfinitePlanesMesh();

            createOrUpdatePlaneNodes();

            infinitePlanes.Clear();
        }

        /// <summary>
        /// Builds each queued plane like a single-material node but with the shared plane mesh, in
        /// its own Begin/End pass.
        /// </summary>
        void createOrUpdatePlaneNodes()
        {
            foreach (var node in infinitePlanes)
            {
                NodeDOTS dotsNode;

                // A name already known is reused, but only a container made here is also added to
                // planes for later mesh swaps.
                if (nodes.ContainsKey(node.name))
                {
                    dotsNode = nodes[node.name];
                }
                else
                {
                    dotsNode = new NodeUpdateAware(entityManager);

                    nodes[node.name] = dotsNode;
                    planes[node.name] = dotsNode;
                }

                dotsNode.BeginChange();

                // search parent
                Entity? parentEntity = null;
                if (node.parent != null && nodes.ContainsKey(node.parent))
                {
                    parentEntity = nodes[node.parent].MainEntity;
                }

                var mesh = planeMesh;

                // expects only one geometry
                var selratiaMat = materialMgr.GetMaterial(node.material);

                // A missing material adds no entity, so EndChange destroys the plane's earlier
                // entity.
                if (selratiaMat != null)
                {
                    var idNormal = node.name;
                    var parent = dotsNode.AddEntity(nodeArchetype, idNormal);

                    // The tag is what lets calculateSceneBounds exclude this entity when the plane
                    // is resized.
                    entityManager.AddComponentData(parent, new InfinitePlaneTag());

                    SetupRenderData(parent, mesh, selratiaMat.GetSingleMaterial(), node, parentEntity);
                }

                dotsNode.ForEach((Entity e) =>
                {
                    entityManager.SetEnabled(e, node.active == 1);
                });

                dotsNode.EndChange();
            }
        }

        /// <summary>
        /// Only queues the plane; it is built or updated on the next ExecuteChanges.
        /// </summary>
        public void UpdateInfinitePlane(SelratiaNode plane)
        {
            infinitePlanes.Add(plane);
        }

        /// <summary>
        /// Removes the entities right away and also drops the plane from the mesh-swap map.
        /// </summary>
        public void DeleteInfinitePlane(SelratiaNode plane)
        {
            RemoveByName(plane.name);
            planes.Remove(plane.name);
        }
    }
}
