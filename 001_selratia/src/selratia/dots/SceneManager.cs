/*
 * Routes every change the host plugin sends (materials, meshes, nodes, decals, instancers,
 * textures) to the manager that owns that kind of object, and drives their per-frame work.
 * Initialize creates the managers and picks either the entity-based or the GameObject-based node
 * path. It must run before the first Update, because Update and LateUpdate use what it creates.
 * Node, instancer and plane updates mostly take effect when ApplyChanges runs, while LateUpdate
 * redraws instances and grass every frame.
 */
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using Action = colibri.Action;
using LodType = selratia.ColibriNode.LodType;

namespace selratia.dots
{
    public class SceneManager : MonoBehaviour
    {
        [SerializeField] public GameObject                    DecalPrefab;
        
        private         GameObjectConversionSettings            conversionSettings;
        private         EntityManager                           entityManager;
        private         TransformWrapper                        transformWrapper;
        private         MaterialMgr                             materialMgr;
        private         MeshMgr                                 meshMgr;
        private         INodeMgr                                nodeMgr;
        private         LodMgr                                  lodMgr;
        private         IGrassMgr                               grassMgr;
        
        public void Initialize(AppArgs appArgs)
        {
            conversionSettings = GameObjectConversionSettings.FromWorld(World.DefaultGameObjectInjectionWorld, null);
            entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
            transformWrapper = new TransformWrapper(transform);
            materialMgr = new MaterialMgr();
            meshMgr = new MeshMgr();
            lodMgr = new LodMgr();

            // With dots on, grass uses the compute path only when grassComputeShader is set. With
            // dots off, grass always uses the compute path and nodes become plain GameObjects.
            if (appArgs.dots)
            {
                if (appArgs.grassComputeShader)
                {
                    grassMgr = new GrassMgrCompute(materialMgr, transformWrapper);
                }
                else
                {
                    grassMgr = new GrassMgrDOTS(entityManager, materialMgr, transformWrapper);
                }
                nodeMgr = new NodeMgrDOTS(entityManager, materialMgr, meshMgr, transformWrapper);
            }
            else
            {
                grassMgr = new GrassMgrCompute(materialMgr, transformWrapper);
                nodeMgr = new NodeMgrGameObject(materialMgr, meshMgr, transformWrapper);
            }
        }

        /// <summary>
        /// The root transform is checked once per frame. ResetChanged runs only after both managers
        /// have been told, so each move is reported once and the previous matrix catches up.
        /// </summary>
        void Update()
        {
            if (transformWrapper.Changed())
            {
                grassMgr.UpdateRootTransform();
                nodeMgr.UpdateRootTransform();
                transformWrapper.ResetChanged();
            }
        }

        internal void Clear()
        {
            grassMgr.Clear();
            nodeMgr.Clear();
            lodMgr.Clear();
            materialMgr.Clear();
        }

        public void Handle(Action action, ColibriMaterial material)
        {
            materialMgr.Handle(action, material);
        }

        public void Handle(Action action, ColibriGeometry mesh)
        {
            meshMgr.Handle(action, mesh);
        }

        private void HandleInfinatePlane(Action action, ColibriNode node)
        {
            if (action == Action.Delete)
            {
                nodeMgr.DeleteInfinitePlane(node);
            }
            else
            {
                nodeMgr.UpdateInfinitePlane(node);
            }
        }

        /// <summary>
        /// The order of the checks decides the owner: infinite planes, then deletes, then grass,
        /// then scene nodes, then LOD nodes, and last plain renderable nodes. A node with a fur
        /// mesh name therefore goes to grass even if it also has a LOD type. Non-LOD deletes go to
        /// both the node and grass managers, since either may hold that name.
        /// </summary>
        public void Handle(Action action, ColibriNode node)
        {
            if (node.isInfinitePlane == 1)
            {
                HandleInfinatePlane(action, node);
                return;
            }

            if (action == Action.Delete)
            {
                if (node.lodType != LodType.None)
                {
                    lodMgr.Handle(action, node);
                }
                else
                {
                    nodeMgr.RemoveNode(node);
                    grassMgr.RemoveNode(node);
                }
            }
            else if (node.furData.mesh.name != null)
            {
                grassMgr.Handle(action, node);
            }
            else if (node.isScene == 1)
            {
                nodeMgr.UpdateSceneNode(node);
            }
            else if (node.lodType != LodType.None)
            {
                lodMgr.Handle(action, node);
            }
            else
            {
                nodeMgr.UpdateNode(node);
            }
        }

        public void Handle(Action action, ColibriDecal decal)
        {
            // Decals are keyed by object name: an object with this name is updated in place, and a
            // missing one is created from DecalPrefab.
            var go = GameObject.Find(decal.name);

            if (action == Action.Delete)
            {
                if (go != null)
                    Destroy(go);
                return;
            }

            if (go == null)
            {
                go = Instantiate(DecalPrefab);
                go.name = decal.name;
            }

            go.transform.SetParent(GameObject.Find("RootNode").transform);
            NodeMgrGameObject.UpdateGameObjectTransform(go, Convert.Matrix(decal.worldMatrix));
            // The 180-degree turn about Y comes after the host matrix, so it flips the projector
            // around its own up axis.
            go.transform.Rotate(new Vector3(0, 180, 0));

            var decalProjector = go.GetComponent<DecalProjector>();
            var mtl = materialMgr.CreateDecalMaterial(decal);

            decalProjector.material = mtl;
            // Sizes are the decal's dimensions times the meters scale times the object's local
            // scale, with Y and Z crossed over. Width uses X scale, height uses Z scale and length
            // uses Y scale, and size is (width, length, height). For example, width 100,
            // metersScale 0.01 and localScale.x 2 give 2 units.
            float metersScale = FindObjectOfType<SceneLoader>().vrayMetersScale;
            float width = decal.width * metersScale * go.transform.localScale.x;
            float height = decal.height * metersScale * go.transform.localScale.z;
            float length = decal.length * metersScale * go.transform.localScale.y;
            var size = new Vector3(width, length, height);
            decalProjector.size = size;
            // The pivot centres the box half its depth behind the origin, so it spans from 0 to
            // -size.z along local Z; a depth of 2 spans 0 to -2.
            decalProjector.pivot = new Vector3(0, 0, -size.z / 2);
            decalProjector.enabled = decal.isEnabled != 0;
        }

        public void Handle(Action action, Instancer instancer)
        {
            if (action == Action.Delete)
            {
                nodeMgr.DeleteInstancer(instancer);
            }
            else
            {
                nodeMgr.UpdateInstancer(instancer);
            }
        }

        public Bounds CalculateWorldBounds()
        {
            return nodeMgr.CalculateWorldBounds();
        }

        public bool SceneEmpty()
        {
            return grassMgr.Empty() && nodeMgr.SceneEmpty();
        }

        public void SetUseProxyLOD(bool on)
        {
            lodMgr.UseProxyLOD = on;
        }

        public void SetUseNodePreviewLOD(bool on)
        {
            lodMgr.UsePreviewNodeLOD = on;
        }

        public void SetCosmosLoadLOD0(bool loadLOD0)
        {
            lodMgr.loadCosmosLOD0 = loadLOD0;
        }

        /// <summary>
        /// lodMgr runs first and is handed nodeMgr, so the LOD objects exist before nodeMgr turns
        /// queued instancers and planes into draw data. Those steps look nodes up by name and size
        /// planes from the scene. Material properties are refreshed last.
        /// </summary>
        public void ApplyChanges()
        {
            lodMgr.ExecuteChanges(nodeMgr);
            nodeMgr.ExecuteChanges();
            RefreshMaterialProperties();
        }

        public void RefreshMaterialProperties()
        {
            materialMgr.RefreshMaterialProperties();
        }

        public void RenderInstances()
        {
            nodeMgr.RenderInstances();
            grassMgr.Render();
        }

        /// <summary>
        /// Instanced and plane draws issued in RenderInstances last one frame only, so they are
        /// reissued every frame here.
        /// </summary>
        private void LateUpdate()
        {
            RenderInstances();
        }

        /// <summary>
        /// Retry means the texture or its target material is not available yet and the action
        /// should be offered again. A failed load is logged and reported as Success, so it is
        /// dropped.
        /// </summary>
        internal PluginChangeResult Handle(Action action, CbTextureAction texAction)
        {
            if (texAction.result != CbTexResult.Success)
            {
                Debug.LogError(System.Runtime.InteropServices.Marshal.PtrToStringAnsi(texAction.errorString));
                return PluginChangeResult.Success;
            }

            // Sometimes we receive an empty disk-based texture being kept in momery for later use
            if (texAction.tex.baked == 0 && texAction.tex.bitmap.data == System.IntPtr.Zero && texAction.tex.type == ColibriTexture.Type.Bitmap && !TextureLoader.TextureExists(texAction.tex.bitmap.fileName))
            {
                // A bitmap that is neither baked nor in memory, and whose file is not on disk yet,
                // is retried until the file exists.
                return PluginChangeResult.Retry;
            }

            // The texture can land on the named material and on materials that depend on it. If
            // neither is known yet, the action is retried.
            var upstreamMaterials = materialMgr.GetDependentMaterials(texAction.matName);
            var toBeBoundMtl = materialMgr.GetMaterial(texAction.matName);

            if (toBeBoundMtl == null && upstreamMaterials.Count == 0)
            {
                return PluginChangeResult.Retry;
            }

            // The named material always gets the final flag true. In the loop below, the flag is
            // true only for the first dependent and only when the named material was not found.
            if(toBeBoundMtl != null)
                toBeBoundMtl.BindAdditionalTexture(texAction.matSlot, texAction.tex, true);

            for (int i = 0; i < upstreamMaterials.Count; ++i)
            {
                // Only apply bump and other unstraight texture to the first material. 
                // That is because outupt matrial slot is correct for the first material only,
                // otherwise for a node with more than one material the slot will be either null or bound to incorrect texture 
                upstreamMaterials[i].BindAdditionalTexture(texAction.matSlot, texAction.tex, (i == 0 && toBeBoundMtl == null));
            }

            return PluginChangeResult.Success;
        }
    }
}
