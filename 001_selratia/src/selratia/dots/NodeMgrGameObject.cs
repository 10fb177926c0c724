/*
 * Builds and draws the scene as plain GameObjects under the object named RootNode, with object
 * names acting as keys. Nodes, scene nodes and LOD groups are created, replaced and removed
 * through GameObject.Find. Instancers and infinite planes are not objects: their updates are
 * queued and turned into draw data only in ExecuteChanges. This is because instancers read mesh
 * and material from nodes that must already exist, and the plane mesh is sized from the built
 * scene's bounds. RenderInstances must then run every frame, as it issues one-frame draws for all
 * batches and active planes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Rendering;

using Matrix4x4 = UnityEngine.Matrix4x4;

namespace selratia.dots
{
    internal class NodeMgrGameObject : INodeMgr
    {
        /// <summary>
        /// Prepared state of one infinite plane, kept in planes under its node name. objectToWorld
        /// already includes the root transform as it was when the plane was applied.
        /// </summary>
        private struct InfinitePlane
        {
            public IVRayMaterial material;
            public Matrix4x4 objectToWorld;
            public float normalMult;
            public Vector4 uvScale;
            public bool shadowsOn;
            public bool active;
        }

        /// <summary>
        /// Largest batch sent in one instanced draw. A node's instances are cut into runs of this
        /// size, so 2500 instances become batches of 1023, 1023 and 454.
        /// </summary>
        private const int UNITY_MAX_RENDER_INSTANCED_INSTANCES = 1023;

        /// <summary>
        /// Data for one instanced draw call: one mesh, one submesh index, one material and at most
        /// 1023 per-instance records.
        /// </summary>
        private struct InstanceList
        {
            public struct Data
            {
                public Matrix4x4 objectToWorld;
                public float normal_mult;
            }

            public Data[] PerInstanceData;

            public Mesh Mesh;
            public Material Material;
            public int SubmeshIndex;
        }

        // Delayed (scheduled) instances
        private List<Instancer> delayedInstances = new List<Instancer>();
        /// <summary>
        /// Planes received since the last ExecuteChanges. Two updates for one name end as the later
        /// one, because both write the same key.
        /// </summary>
        private List<ColibriNode> delayedPlanes = new List<ColibriNode>();

        // Storage for already prepared instances
        private Dictionary<string, InfinitePlane> planes = new Dictionary<string, InfinitePlane>();
        /// <summary>
        /// A single mesh is shared by all planes. ApplyInfinitePlanes regenerates it so its size
        /// follows the current scene bounds.
        /// </summary>
        private Mesh planeMesh = new Mesh();
        /// <summary>
        /// Prepared batches per instancer name. An update replaces the whole array and a delete
        /// drops it.
        /// </summary>
        private readonly Dictionary<string, InstanceList[]> instancers = new Dictionary<string, InstanceList[]>();

        private MaterialMgr materialMgr;
        private MeshMgr meshMgr;
        /// <summary>
        /// Its CurrentTransform is baked into instance and plane matrices when they are prepared,
        /// not when they are drawn.
        /// </summary>
        private TransformWrapper rootTramsform;

        /// <summary>
        /// Looked up once at construction, so RootNode must exist by then. Nodes whose parent is
        /// not found hang under it.
        /// </summary>
        private GameObject rootGo;

        /// <summary>
        /// Used wherever a material pass slot is null.
        /// </summary>
        private readonly Material fallbackMtl;

        public NodeMgrGameObject(MaterialMgr materialMgr, MeshMgr meshMgr, TransformWrapper transformWrapper)
        {
            this.materialMgr = materialMgr;
            this.meshMgr = meshMgr;
            rootTramsform = transformWrapper;
            rootGo = GameObject.Find("RootNode");
            fallbackMtl = Resources.Load<Material>("FallbackMtl");
        }

        /// <summary>
        /// Rebuilds the node from scratch with forceCreateNew, then sets renderer visibility from
        /// node.active. Exceptions are logged and swallowed, so one bad node does not stop the rest
        /// of the update.
        /// </summary>
        public void UpdateNode(ColibriNode node)
        {
            try
            {
                var go = createRenderableGameObject(node, node.name, node.geometry, node.material, Convert.Matrix(node.worldMatrix), node.parent, Convert.Vector(node.uvScale), true);
                EnableRenderingRecursive(go, node.active == 1);
            }
            catch (Exception e)
            {
                Debug.LogError($"ERROR: Caught exception in AddNode: {e.Message}");
            }
        }

        /// <summary>
        /// Scene nodes are grouping objects: an existing object with the same name is kept,
        /// reparented and repositioned.
        /// </summary>
        public void UpdateSceneNode(ColibriNode node)
        {
            try
            {
                var go = createGameObject(node.name, node.parent, false);
                UpdateGameObjectTransform(go, Convert.Matrix(node.worldMatrix));
            }
            catch (Exception e)
            {
                Debug.LogError($"ERROR: Caught exception in AddNode: {e.Message}");
            }
        }

        /// <summary>
        /// Builds a LODGroup object called name with one full renderable child per level.
        /// lodData[0] supplies the group's parent and active state.
        /// </summary>
        public void UpdateLodNode(string name, LodData[] lodData)
        {
            if (lodData.Length == 0)
            {
                Debug.LogWarning("Tried to create node with LOD but less than 2 levels provided for node " + name);
                return;
            }

            var baseNode = lodData[0].Node;

            var parentGo = createGameObject(name, baseNode.parent, true);
            // The group's scale and rotation are reset to identity, while each level keeps its own
            // host world matrix.
            parentGo.transform.localScale = new Vector3(1f, 1f, 1f);
            parentGo.transform.localEulerAngles = new Vector3(0, 0, 0);

            LODGroup lodGroup = parentGo.AddComponent<LODGroup>();
            LOD[] lods = new LOD[lodData.Length];
            for (int i = 0; i < lodData.Length; i++)
            {
                var lodNode = lodData[i].Node;
                try
                {
                    // Passing the group name as parent lets createGameObject find the group just
                    // made. The explicit parent assignment then ensures the level sits under this
                    // group.
                    var renderObjectGo = createRenderableGameObject(lodNode, lodNode.name, lodNode.geometry, lodNode.material, Convert.Matrix(lodNode.worldMatrix), name, Convert.Vector(lodNode.uvScale), true);
                    renderObjectGo.transform.parent = parentGo.transform;
                    Renderer[] childRenderers = renderObjectGo.GetComponentsInChildren<Renderer>();
                    // A level that throws leaves its LOD slot at the default value, and the other
                    // levels are still built.
                    lods[i] = new LOD(lodData[i].ScreenFactor, childRenderers);
                }
                catch (Exception e)
                {
                    Debug.LogError($"ERROR: Caught exception in AddNodeLod: {e.Message}");
                }
            }

            // Levels switch without cross-fade. SetLODs takes levels in array order, so lodData is
            // expected to go from most to least detailed with decreasing ScreenFactor.
            lodGroup.fadeMode = LODFadeMode.None;
            lodGroup.SetLODs(lods);
            lodGroup.RecalculateBounds();

            EnableRenderingRecursive(parentGo, baseNode.active == 1);
        }

        public void RemoveByName(string name)
        {
            RemoveNode(name);
        }

        public void RemoveNode(ColibriNode node)
        {
            RemoveNode(node.name);
        }

        public void UpdateRootTransform()
        {
        }

        /// <summary>
        /// Stops instance and plane drawing by dropping the prepared data. Objects under RootNode
        /// and queued updates are left as they are.
        /// </summary>
        public void Clear()
        {
            instancers.Clear();
            planes.Clear();
        }

        /// <summary>
        /// Counts only objects under RootNode; prepared instancers and planes do not make the scene
        /// non-empty.
        /// </summary>
        public bool SceneEmpty()
        {
            return rootGo.transform.childCount == 0;
        }

        public Bounds CalculateWorldBounds()
        {
            return calculateSceneBounds(true);
        }

        /// <summary>
        /// Starts from a zero-size box at the origin, so the origin is always inside the result.
        /// Only direct children of RootNode that have a MeshRenderer add their bounds, so nested
        /// LOD levels and layer clones do not. Planes are optional because the plane mesh itself is
        /// sized from the bounds without them.
        /// </summary>
        private Bounds calculateSceneBounds(bool includingInfinitePlanes)
        {
            Bounds res = new Bounds();

            ForEach((node) =>
            {
                if (node.TryGetComponent(out MeshRenderer meshRenderer))
                {
                    res.Encapsulate(meshRenderer.bounds);
                }
            });

            if (includingInfinitePlanes)
            {
                foreach (var plane in planes.Values)
                    res.Encapsulate(calculatePlaneMeshWorldBounds(plane.objectToWorld));
            }

            return res;
        }

        private void ForEach(System.Action<GameObject> cb)
        {
            var rootTransform = rootGo.transform;

            foreach (Transform node in rootTransform)
            {
                cb.Invoke(node.gameObject);
            }
        }

        /// <summary>
        /// Finds or creates the object by name across the whole scene, removing an existing one
        /// first when forceCreateNew is set. The parent is found by name, with RootNode used when
        /// it is missing or not given. A MeshRenderer and a MeshFilter are added on every call.
        /// </summary>
        private GameObject createGameObject(string objName, string parentName, bool forceCreateNew)
        {
            var go = GameObject.Find(objName);

            if (forceCreateNew && go != null)
            {
                RemoveNode(objName);
                go = null;
            }

            if (go == null)
            {
                go = new GameObject(objName);
            }

            if (parentName != null)
            {
                var parent = GameObject.Find(parentName);
                go.transform.SetParent(parent ? parent.transform : rootGo.transform);
            }
            else
            {
                go.transform.SetParent(rootGo.transform);
            }

            go.AddComponent<MeshRenderer>();
            go.AddComponent<MeshFilter>();

            return go;
        }

        /// <summary>
        /// Destroys the first object found with this name, together with its children.
        /// </summary>
        private void RemoveNode(string name)
        {
            GameObject.Destroy(GameObject.Find(name));
        }

        /// <summary>
        /// Splits a host matrix into local position, rotation and scale. The fourth column is the
        /// position and the lengths of the first three columns are the scales. The rotation looks
        /// along the Z column with the Y column as up.
        /// </summary>
        public static void UpdateGameObjectTransform(GameObject go, Matrix4x4 mat)
        {
            Vector3 localX = mat.GetColumn(0);
            Vector3 localY = mat.GetColumn(1);
            Vector3 localZ = mat.GetColumn(2);

            var absX = localX.normalized;
            var absY = localY.normalized;
            var absZ = localZ.normalized;

            // For a non-mirrored basis, cross(Y, Z) points along X, so the dot product below is 1;
            // it is -1 when X is flipped, and that sign goes into the X scale. Example: columns
            // X=(-2,0,0), Y=(0,1,0) and Z=(0,0,1) give a dot of -1, an X scale of -2 and an
            // identity rotation.
            var cameraFace = Vector3.Cross(absY, absZ);

            float facingCamera = Vector3.Dot(cameraFace.normalized, absX);

            go.transform.localPosition = mat.GetColumn(3);
            go.transform.localScale = new Vector3(localX.magnitude * facingCamera, localY.magnitude, localZ.magnitude);
            go.transform.localRotation = Quaternion.LookRotation(absZ, absY);
        }

        /// <summary>
        /// Builds or reuses the object, places it, assigns the mesh and then picks materials. A
        /// single-submesh mesh uses the material's passes if it has any, otherwise its single
        /// material; a multi-submesh mesh gets one material per submesh. Per-node values go through
        /// a MaterialPropertyBlock, so shared materials are not changed by them.
        /// </summary>
        private GameObject createRenderableGameObject(ColibriNode node, string objName, string meshName, string materialName,
                                             Matrix4x4 wrldMatrix, string parent, Vector4 uvScale, bool forceCreateNew)
        {
            var mesh = meshMgr.GetMesh(meshName);

            IVRayMaterial material = materialMgr.GetMaterial(materialName);

            var go = createGameObject(objName, parent, forceCreateNew);

            UpdateGameObjectTransform(go, wrldMatrix);

            var renderer = go.GetComponent<MeshRenderer>();
            var filter = go.GetComponent<MeshFilter>();

            filter.sharedMesh = mesh;

            // Parallax occlusion mapping is on when the node names a displacement map. The amount
            // is scaled by 0.1, so 5 becomes 0.5, and maxSubdivisions divided by 8 is sent as
            // displacement_layers.
            bool isPomActive = node.displacement.name != null;

            var block = new MaterialPropertyBlock();
            block.SetInt("pom_enabled", isPomActive ? 1 : 0);

            if (isPomActive)
            {
                material?.BindAdditionalTexture("displacement", node.displacement.map);
                block.SetFloat("displacement_amount", node.displacement.amount * 0.1f);
                block.SetFloat("displacement_layers", node.displacement.maxSubdivisions / 8);
            }

            if (material != null && mesh != null)
            {
                if (mesh.subMeshCount == 1)
                {
                    // A positive w marks a node-specific UV scale; otherwise the material's own
                    // scale applies.
                    if(uvScale.w > 0f)
                        block.SetVector("node_uv_scale", uvScale);

                    var layers = material.GetPasses();

                    if (layers != null && layers.Length > 0)
                    {
                        if (layers[0] == null)
                            layers[0] = fallbackMtl;

                        renderer.sharedMaterial = layers[0];
                        // A material tagged no_shadow_cast turns shadow casting off for this
                        // renderer.
                        if (layers[0].GetTag("no_shadow_cast", false) == "true")
                        {
                            renderer.shadowCastingMode = ShadowCastingMode.Off;
                        }

                        // Create additional game objects with layers
                        if (layers.Length > 1)
                        {
                            // Extra passes go on a clone of this object carrying the same mesh,
                            // parented under it. SetParent keeps its world placement, so the clone
                            // overlays the node exactly. Because the clone is made before the
                            // block is set on the original, it gets the block separately below.
                            var layersGo = GameObject.Instantiate(go, rootGo.transform, true);
                            layersGo.name = go.name + "@LAYERS";
                            layersGo.transform.SetParent(go.transform);

                            var additionalMats = new List<Material>();
                            for (int i = 1; i < layers.Length; ++i)
                            {
                                if (layers[i] != null)
                                {
                                    // Each pass learns its index through the layer float on its
                                    // shared material. Null passes are skipped, so the clone can
                                    // have fewer materials than there are layers.
                                    layers[i].SetFloat("layer", i);
                                    additionalMats.Add(layers[i]);
                                }
                            }

                            var layersRenderer = layersGo.GetComponent<Renderer>();
                            layersRenderer.sharedMaterials = additionalMats.ToArray();
                            layersRenderer.shadowCastingMode = ShadowCastingMode.Off; // Compute the shadows of the first layer only!
                            layersRenderer.SetPropertyBlock(block);
                        }
                    }
                    else
                    {
                        renderer.sharedMaterial =  material.GetSingleMaterial();
                        if (renderer.sharedMaterial == null)
                            renderer.sharedMaterial = fallbackMtl;

                        if (renderer.sharedMaterial.GetTag("no_shadow_cast", false) == "true")
                        {
                            renderer.shadowCastingMode = ShadowCastingMode.Off;
                        }
                    }
                }
                else if (mesh.subMeshCount > 1)
                {
                    if (uvScale.w > 0f)
                    {
                        // Has to be a copy of the original array (not the reference to it, as referenced array is supposed to be a shared/pooled object.
                        renderer.materials = material.GetMultiMaterial(mesh.subMeshCount);
                        var materials = renderer.materials;
                        // Only the first submesh's material gets the node UV scale, on the
                        // renderer's own copy, which is then written back.
                        materials[0].SetVector("node_uv_scale", uvScale);
                        renderer.materials = materials;
                    }
                    else
                    {
                        renderer.sharedMaterials = material.GetMultiMaterial(mesh.subMeshCount);
                    }
                }

                // The block carries the POM values and, for single-submesh meshes, the UV scale.
                // It replaces any block set earlier on this renderer.
                renderer.SetPropertyBlock(block);
            }

            return go;
        }

        /// <summary>
        /// Takes a node's slice of an instancer's transforms, data.numInstances entries from
        /// data.start, and appends batches of at most 1023 to dstList. All batches share one mesh,
        /// submesh and material. Each final matrix is root × (instance × node), where the node
        /// matrix comes from the object's local position, rotation and scale.
        /// </summary>
        private unsafe void GetPerInstanceDataBatched(List<InstanceList> dstList, Mesh mesh, int submeshIndex, Material material, Instancer instancer, InstanceData data, GameObject node)
        {
            // Prepare data for per-instance render
            int numBatches = Mathf.CeilToInt(data.numInstances / (float)UNITY_MAX_RENDER_INSTANCED_INSTANCES);
            Mat4* transforms = instancer.tranforms + data.start;

            Matrix4x4 nodeTransform = Matrix4x4.TRS(node.transform.localPosition, node.transform.localRotation, node.transform.localScale);

            // Copy transforms
            for (int i = 0; i < numBatches; i++)
            {
                // Split in 1023-sized chunks
                int startIdx = i * UNITY_MAX_RENDER_INSTANCED_INSTANCES;
                // The last batch stops at numInstances; with 1500 instances the second batch
                // covers 1023 to 1499, which is 477 records.
                int endIdx = Math.Min(data.numInstances, startIdx + UNITY_MAX_RENDER_INSTANCED_INSTANCES);

                InstanceList.Data[] resData = new InstanceList.Data[endIdx - startIdx];

                // Populate result data
                Parallel.For(startIdx, endIdx, (globalIndex) =>
                {
                    int localIndex = globalIndex - startIdx;

                    // Instance transform
                    Matrix4x4 instanceTransform = Convert.Matrix(transforms[globalIndex]);

                    // Node transform
                    Matrix4x4 targetTransform = (Matrix4x4)rootTramsform.CurrentTransform * (instanceTransform * nodeTransform);

                    // Offset for a single mesh instance
                    resData[localIndex].objectToWorld = targetTransform;
                    resData[localIndex].normal_mult = -1f;
                });

                // Populate batch data
                dstList.Add(new InstanceList()
                {
                    Mesh = mesh,
                    Material = material,
                    SubmeshIndex = submeshIndex,
                    PerInstanceData = resData
                });
            }
        }

        /// <summary>
        /// Only queued here; batches are built in ExecuteChanges, once the referenced nodes exist.
        /// </summary>
        public void UpdateInstancer(Instancer instancer)
        {
            delayedInstances.Add(instancer);
        }

        /// <summary>
        /// Takes effect at once and drops the prepared batches for that name.
        /// </summary>
        public void DeleteInstancer(Instancer instancer)
        {
            if (instancers.ContainsKey(instancer.name))
                instancers.Remove(instancer.name);
        }

        /// <summary>
        /// Builds batches for every queued instancer, replacing its earlier entry, then clears the
        /// queue and applies queued planes. Nodes that are missing, or lack a renderer, a mesh or
        /// matching materials, are skipped, and their instances are not drawn.
        /// </summary>
        public unsafe void ExecuteChanges()
        {
            foreach (var instancer in delayedInstances)
            {
                // Batch for per-instance data list
                var batchesPerInstancer = new List<InstanceList>();

                // For each node
                for (int i = 0; i < instancer.numNodes; i++)
                {
                    InstanceData nodeData = instancer.nodes[i];

                    GameObject go = GameObject.Find(nodeData.nodeName);
                    // Nodes are looked up by name, so one that has not been built yet is silently
                    // skipped.
                    if (go == null)
                        continue;

                    // Step into LOD group to get to the LOD0 node
                    if (go.transform.childCount > 0 && go.TryGetComponent<LODGroup>(out _))
                    {
                        go = go.transform.GetChild(0).gameObject; // Expect node with LOD group to have only one child
                    }

                    // get mesh
                    Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;

                    // get material
                    var meshRenderer = go.GetComponent<MeshRenderer>();

                    if (meshRenderer == null)
                    {
                        Debug.LogWarning("Can't find MeshRenderer for instanced object " + nodeData.nodeName);
                        continue;
                    }

                    if (mesh == null)
                    {
                        Debug.LogWarning("Can't find Mesh for instanced object " + nodeData.nodeName);
                        continue;
                    }

                    if (mesh.subMeshCount == 1)
                    {
                        // Reading .material gives this renderer its own material copy, and the
                        // batches draw with that copy.
                        Material material = go.GetComponent<MeshRenderer>().material;

                        if (material == null)
                        {
                            Debug.LogWarning("Can't find Material for instanced object " + nodeData.nodeName);
                            continue;
                        }

                        GetPerInstanceDataBatched(batchesPerInstancer, mesh, 0, material, instancer, nodeData, go);
                    }
                    else
                    {
                        // Note: material can have null elements! Do we always get at least one attached?
                        var materials = meshRenderer.materials ?? meshRenderer.sharedMaterials;

                        // One material per submesh is required; a count mismatch skips the whole
                        // node.
                        if (materials == null || materials.Length != mesh.subMeshCount)
                        {
                            Debug.LogWarning("Can't find Material array for instanced multimaterial object " + nodeData.nodeName);
                            continue;
                        }

                        // Each submesh gets its own batches, so 3 submeshes with 2500 instances
                        // give 9 batches.
                        for (int s = 0; s < mesh.subMeshCount; s++)
                        {
                            GetPerInstanceDataBatched(batchesPerInstancer, mesh, s, materials[s], instancer, nodeData, go);
                        }
                    }
                }

                // Update result
                instancers[instancer.name] = batchesPerInstancer.ToArray();
            }
            delayedInstances.Clear();

            ApplyInfinitePlanes();
        }

        /// <summary>
        /// Regenerates the shared plane mesh from the extent of the scene without planes, then
        /// turns each queued plane into draw state. The resize affects every plane, including ones
        /// applied earlier, since they all draw this mesh.
        /// </summary>
        private void ApplyInfinitePlanes()
        {
            var sceneBounds = calculateSceneBounds(false);
            MeshUtils.populateMeshWithPlaneGeometry(planeMesh, sceneBounds.extents.magnitude);

            foreach (var plane in delayedPlanes)
            {
                InfinitePlane infinitePlane = new InfinitePlane();

                // The root transform is baked in here, and the plane keeps this placement until it
                // is applied again.
                infinitePlane.objectToWorld = (Matrix4x4)rootTramsform.CurrentTransform * Convert.Matrix(plane.worldMatrix);
                infinitePlane.uvScale = Convert.Float4(plane.uvScale);
                infinitePlane.material = materialMgr.GetMaterial(plane.material);
                infinitePlane.active = plane.active == 1;

                planes[plane.name] = infinitePlane;
            }

            delayedPlanes.Clear();
        }

        /// <summary>
        /// Issues one instanced draw per prepared batch, then the plane draws. These draws last a
        /// single frame, so this must run every frame.
        /// </summary>
        public void RenderInstances()
        {
            foreach (var meshList in instancers.Values)
            {
                foreach (var sublist in meshList)
                {
                    var props = new MaterialPropertyBlock();
                    props.SetFloat ("normal_mult", -1f);

                    // Shadow casting follows the material's no_shadow_cast tag for every batch.
                    var sCaster = sublist.Material.GetTag("no_shadow_cast", false) == "true" ? ShadowCastingMode.Off : ShadowCastingMode.On;

                    // Default settings
                    var renderParams = new UnityEngine.RenderParams(sublist.Material)
                    {
                        shadowCastingMode = sCaster,
                        receiveShadows = true,
                        matProps = props
                    };

                    // Render to scene
                    UnityEngine.Graphics.RenderMeshInstanced(in renderParams, sublist.Mesh, sublist.SubmeshIndex, sublist.PerInstanceData);
                }
            }

            RenderInfinitePlanes();
        }

        /// <summary>
        /// Inactive planes are skipped. The shared block is cleared per plane, so one plane's UV
        /// scale never carries over to the next.
        /// </summary>
        private void RenderInfinitePlanes()
        {
            // Use single prop bloc for the entire pass
            MaterialPropertyBlock perInstanceProps = new MaterialPropertyBlock();

            // Render infinite planes
            foreach (var p in planes.Values)
            {
                var plane = p;
                if (!plane.active)
                    continue;

                perInstanceProps.Clear();
                if(plane.uvScale.w > 0f)
                    perInstanceProps.SetVector("node_uv_scale", plane.uvScale);

                // A plane with passes draws once per pass; otherwise its single material draws
                // once.
                var layers = plane.material.GetPasses();
                if (layers != null && layers.Length > 0)
                {
                    renderLayeredPlane(perInstanceProps, plane, layers);
                }
                else
                {
                    var mtl = plane.material.GetSingleMaterial();
                    if (mtl == null)
                        mtl = fallbackMtl;
                    var castShadows = mtl.GetTag("no_shadow_cast", false) != "true";
                    UnityEngine.Graphics.DrawMesh(planeMesh, plane.objectToWorld, mtl, 0, null, 0, perInstanceProps, castShadows);
                }
            }
        }

        /// <summary>
        /// The first pass casts shadows unless its tag says otherwise. Further passes never cast
        /// shadows and get their index through the layer float, set on the shared material just
        /// before each draw.
        /// </summary>
        private void renderLayeredPlane(MaterialPropertyBlock matProps, InfinitePlane plane, Material[] layers)
        {
            if (layers[0] == null)
                layers[0] = fallbackMtl;

            var castShadows = layers[0].GetTag("no_shadow_cast", false) != "true";
            UnityEngine.Graphics.DrawMesh(planeMesh, plane.objectToWorld, layers[0], 0, null, 0, matProps, castShadows);

            if (layers.Length > 1)
            {
                for (int i = 1; i < layers.Length; ++i)
                {
                    if (layers[i] != null)
                    {
                        layers[i].SetFloat("layer", i);
                        UnityEngine.Graphics.DrawMesh(planeMesh, plane.objectToWorld, layers[i], 0, null, 0, matProps, false);
                    }
                }
            }
        }

        /// <summary>
        /// Maps all eight corner points of the plane mesh's local box into world space and spans
        /// a box around them. For example, local corners (-10,0,-10) and (10,0,10) moved up by 5
        /// give (-10,5,-10) to (10,5,10).
        /// </summary>
        private Bounds calculatePlaneMeshWorldBounds(Matrix4x4 objectToWorld)
        {
            var localBounds = planeMesh.bounds;
            Vector3 min = objectToWorld.MultiplyPoint(localBounds.min);
            Vector3 max = min;
            for (int i = 1; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) != 0 ? localBounds.max.x : localBounds.min.x,
                                             (i & 2) != 0 ? localBounds.max.y : localBounds.min.y,
                                             (i & 4) != 0 ? localBounds.max.z : localBounds.min.z);
                Vector3 p = objectToWorld.MultiplyPoint(corner);
                min = Vector3.Min(min, p);
                max = Vector3.Max(max, p);
            }

            var res = new Bounds();
            res.SetMinMax(min, max);

            return res;
        }

        private void EnableRenderingRecursive(GameObject go, bool enabled)
        {
            var rerenders = go.GetComponentsInChildren<MeshRenderer>();
            foreach (var mr in rerenders)
            {
                mr.enabled = enabled;
            }
        }

        /// <summary>
        /// Planes are queued until ExecuteChanges, while deletes remove the prepared plane at once.
        /// </summary>
        public void UpdateInfinitePlane(ColibriNode plane)
        {
            delayedPlanes.Add(plane);
        }

        public void DeleteInfinitePlane(ColibriNode plane)
        {
            planes.Remove(plane.name);
        }
    }
}
