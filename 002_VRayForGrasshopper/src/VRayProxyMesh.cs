/*
 * Places a mesh stored in an external file into a V-Ray scene as a Node carrying a transform built
 * from a plane and scale, a GeomMeshFile geometry and a MtlMulti material. The owning component
 * supplies a MeshFileCache per file, with bounds, meshes and ids, which drives material
 * assignment, preview and scatter bounds. Plugin names derive from the file's hash and the owner
 * id, so repeated fetches reuse existing plugins. UpdateRenderer only rewrites node properties
 * whose inputs changed. Preview draws the cached mesh, its bounding box or a point under the same
 * transform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using GH_IO.Serialization;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Display;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Attributes;
using VRay;
using VRay.Plugins;
using Transform = Rhino.Geometry.Transform;

namespace VRayForGrasshopper
{
    /// <summary>
    /// Per-file data from the owning component: local bounds, the full mesh for shaded preview, a
    /// preview mesh, and the ids used as the MtlMulti id list, whose length also sets how many
    /// materials are generated.
    /// </summary>
    class MeshFileCache
    {
        public BoundingBox BoundingBox { get; private set; }
        public Mesh WholeMesh { get; private set; }
        public Mesh PreviewMesh { get; private set; }
        public int[] FaceIds { get; private set; }

        public MeshFileCache(Mesh wholeMesh, Mesh proxyMesh, BoundingBox bb, IEnumerable<int> fc)
        {
            WholeMesh = wholeMesh;
            PreviewMesh = proxyMesh;
            BoundingBox = bb;
            // Copies the ids into an array, so later changes to the source sequence do not reach
            // the cache.
            FaceIds = fc.ToArray();
        }
    }

    /// <summary>
    /// Goo value for one proxy instance; its public fields hold the component inputs and feed
    /// rendering, preview and scatter bounds alike.
    /// </summary>
    public class VRayProxyMeshGoo : VRayGeometryGoo, IScatterAreaModifier, IScatterModel
    {
        // Inputs
        public string file;
        public Plane plane;
        /// <summary>
        /// Uniform factor applied about the world origin before the result is mapped onto plane.
        /// </summary>
        public double scale;

        /// <summary>
        /// When empty, FetchMtlMulti generates one colored material per id instead.
        /// </summary>
        public List<VRayMaterialGoo> materials;

        public bool visible;

        // Class Member
        public VRayProxyMeshGoo(VRayComponent component, int iteration = 0)
            : base(component, iteration)
        {
            file = "";
            plane = Plane.WorldXY;
            scale = 1.0;
            materials = new List<VRayMaterialGoo>();
            visible = true;
        }

        public override void AddToRenderer(VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginAddToRenderer(renderer, register))
                return;

            // Creates or fetches the node, then fills in transform, geometry and material;
            // geometry or material stays null when there is no file or the owner has no cache
            // entry for it.
            Node node = FetchPlugin<Node>(renderer, register, "node", true);
            node.Transform = VRayGlobal.ToVRay(plane, scale);
            node.Geometry = FetchGeomMeshFile(renderer, register);
            node.Material = FetchMtlMulti(renderer, register);
            node.Visible = visible;

            EndAddToRenderer(renderer, register);
        }

        public override void UpdateRenderer(VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginUpdateRenderer(renderer, register))
                return;

            var node = GetPlugin<Node>(renderer, register, "node", true);

            // Check if either file or material is chagned
            if (IsParamChanged(VRayProxyMeshComponent.Inputs.File,
                            VRayProxyMeshComponent.Inputs.Material))
            {
                // Fetch the geometry for the new file
                if (IsParamChanged(VRayProxyMeshComponent.Inputs.File))
                {
                    // A new file needs its own GeomMeshFile, and the material is refetched as well
                    // because MtlMulti names and id lists depend on the file.
                    node.Geometry = FetchGeomMeshFile(renderer, register);
                }

                // Always update material
                node.Material = FetchMtlMulti(renderer, register);
            }

            // Check if either the plane is scale is changed
            if (IsParamChanged(VRayProxyMeshComponent.Inputs.Plane,
                            VRayProxyMeshComponent.Inputs.Scale))
            {
                // Plane and scale form a single transform, so a change to either rebuilds it.
                node.Transform = VRayGlobal.ToVRay(plane, scale);
            }

            if (IsParamChanged(VRayProxyMeshComponent.Inputs.Visible))
            {
                node.Visible = visible;
            }

            EndUpdateRenderer(renderer, register);
        }

        #region helper methods
        GeomMeshFile FetchGeomMeshFile(VRayRenderer renderer, PluginRegister register)
        {
            // An empty or null file yields no geometry, leaving the node without one.
            if (string.IsNullOrEmpty(file))
                return null;

            // Named only by file hash, so every instance using the same file shares one
            // GeomMeshFile plugin.
            var name = GeometryName;

            // Check Geom
            var geom = renderer.GetPlugin<GeomMeshFile>(name);
            // Only a newly created plugin gets its File set; an existing one is returned as it is.
            if (geom == null)
            {
                geom = FetchPlugin<GeomMeshFile>(renderer, register, name, false);
                geom.File = file;
            }
            return geom;
        }

        MtlMulti FetchMtlMulti(VRayRenderer renderer, PluginRegister register)
        {
            var name = MtlMultiName;

            // An existing MtlMulti for this file, owner and iteration is reused, and its list
            // below is rebuilt so material changes reach it.
            var result = renderer.GetPlugin<MtlMulti>(name);

            VRayProxyMeshComponent owner = Owner as VRayProxyMeshComponent;

            MeshFileCache info;
            // Without an owner component or a cache entry for the file there are no ids to map, so
            // no material is returned.
            if (owner != null)
            {
                info = owner.GetMeshFile(file);
                if (info == null)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }

            IList<object> materialRefs = new List<object>();
            int hash_for_file = file.GetHashCode();
            if (materials.Any())
            {
                // Given materials are listed in input order; each is pushed to the renderer first
                // so its principal plugin exists.
                foreach (var mtl in materials)
                {
                    mtl.UpdateRenderer(renderer, register);
                    materialRefs.Add(mtl.GetPrincipalPlugin(renderer));
                }
            }
            else
            {
                // Requests one color per id, passing the file hash and iteration + 1, so iteration
                // 0 passes 1.
                var color = owner.GetStableRandomColors(info.FaceIds.Length, hash_for_file, m_iteration + 1).ToArray();
                for (int i = 0; i < info.FaceIds.Length; ++i)
                {
                    // Names combine file hash, owner id and index, so each id gets its own
                    // material per owner and file, and later calls reuse it.
                    var nameSingle = string.Format("mtlSingle_autoGen_{0}_{1}_{2}", hash_for_file, OwnerGuid, i);
                    var single = renderer.GetPlugin<MtlSingleBRDF>(nameSingle);

                    if (single == null)
                    {
                        var nameRef = string.Format("brdf_autoGen_{0}_{1}_{2}", hash_for_file, OwnerGuid, i);
                        var refPlug = FetchPlugin<BRDFVRayMtl>(renderer, register, nameRef, false);

                        // Only Diffuse varies; every auto material gets the same gray reflection,
                        // 0.85 glossiness, a Fresnel IOR of 1.3 and reflection depth 2.
                        refPlug.Diffuse = color[i];
                        refPlug.Reflect = new VRay.Color(0.25, 0.25, 0.25);
                        refPlug.ReflectGlossiness = 0.85f;
                        refPlug.HilightGlossiness = 0.85f;

                        refPlug.Fresnel = true;
                        refPlug.FresnelIor = 1.3f;
                        refPlug.FresnelIorLock = false;

                        refPlug.ReflectDepth = 2;

                        single = FetchPlugin<MtlSingleBRDF>(renderer, register, nameSingle, false);
                        single.Brdf = refPlug;
                    }

                    materialRefs.Add(single);
                }
            }

            if (result == null)
                result = FetchPlugin<MtlMulti>(renderer, register, name, false);
            // Materials and ids are matched by list position.
            result.MtlsList = materialRefs;
            result.IdsList = info.FaceIds;
            result.WrapId = true;

            return result;
        }
        #endregion helper methods

        #region IGH_PreviewData interface

        public Transform Transform
        {
            get
            {
                // Scales about the origin first, then maps world XY onto plane; for example, scale
                // 2 with a world-aligned plane at (10,0,0) sends local point (1,0,0) to (12,0,0).
                return Transform.ChangeBasis(plane, Plane.WorldXY) * Transform.Scale(Point3d.Origin, scale);
            }
        }

        private String GeometryName
        {
            get
            {
                return string.Format(string.Format("mesh_{0}", file.GetHashCode()));
            }
        }

        private String MtlMultiName
        {
            get
            {
                // Includes the owner id and iteration, so different components or iterations using
                // one file get separate MtlMulti plugins.
                return string.Format("mtlMulti_{0}_{1}_{2}", file.GetHashCode(), OwnerGuid, m_iteration);
            }
        }

        // Object in PreviewCache
        sealed class LocalPreviewCache : PreviewCache
        {
            public MeshFileCache fileInfo;
            /// <summary>
            /// Bounding-box preview is the default when no type is given.
            /// </summary>
            public VRayProxyMeshComponent.PreviewTypes previewType = VRayProxyMeshComponent.PreviewTypes.BoundingBox;
        };

        public override PreviewCache UpdatePreviewCache()
        {
            VRayProxyMeshComponent owner = Owner as VRayProxyMeshComponent;

            MeshFileCache info;
            if (owner != null)
            {
                info = owner.GetMeshFile(file);
                if (info == null)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }

            // World-space bounds: the file's local box moved by the same transform used for
            // drawing.
            var boundingBox = VRayGlobal.Transformed(info.BoundingBox, Transform);
            // The preview type is read when the cache is built, so draws use that value until the
            // next rebuild.
            var type = owner.PreviewType;
            return new LocalPreviewCache()
            {
                boundingBox = boundingBox,
                fileInfo = info,
                previewType = type
            };
        }

        public override void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            var cache = this.PreviewCache as LocalPreviewCache;
            if (cache == null || cache.fileInfo.WholeMesh == null)
            {
                return;
            }

            // Multiplying onto the current model transform draws the local-space mesh in its
            // placed position; the matching pop restores the pipeline for other objects.
            args.Pipeline.PushModelTransform(args.Pipeline.ModelTransform * Transform);

            // A shaded mesh is drawn only for Mesh and Both; box and point modes are drawn in
            // DrawViewportWires.
            switch (cache.previewType)
            {
                case VRayProxyMeshComponent.PreviewTypes.ProxyPreview:
                case VRayProxyMeshComponent.PreviewTypes.WholeMesh:
                    args.Pipeline.DrawMeshShaded(cache.fileInfo.WholeMesh, args.Material);
                    break;
            }

            args.Pipeline.PopModelTransform();
        }

        public override void DrawViewportWires(GH_PreviewWireArgs args)
        {
            var cache = this.PreviewCache as LocalPreviewCache;
            if (cache == null)
            {
                return;
            }

            args.Pipeline.PushModelTransform(args.Pipeline.ModelTransform * Transform);
            switch (cache.previewType)
            {
                case VRayProxyMeshComponent.PreviewTypes.BoundingBox:
                    // The local box is drawn under the pushed transform, so it appears at the
                    // placed location.
                    args.Pipeline.DrawBox(cache.fileInfo.BoundingBox, args.Color);
                    break;
                case VRayProxyMeshComponent.PreviewTypes.Point:
                    // Draws the center of the box's bottom face in local space; for example, a box
                    // from (0,0,0) to (2,4,6) gives (1,2,0).
                    args.Pipeline.DrawPoint(cache.fileInfo.BoundingBox.PointAt(0.5, 0.5, 0.0), args.Color);
                    break;
            }
            args.Pipeline.PopModelTransform();
        }
        #endregion IGH_PreviewData interface

        public override void FillActiveComponents(Dictionary<Guid, HashSet<int>> componentIterations)
        {
            base.FillActiveComponents(componentIterations);

            // material
            foreach (var mat in materials)
            {
                // Adds each material's active components to the same map.
                mat.FillActiveComponents(componentIterations);
            }
        }

        #region GH_Goo overrides
        public override string ToString()
        {
            VRayProxyMeshComponent owner = Owner as VRayProxyMeshComponent;
            MeshFileCache info = null;
            if (owner != null)
            {
                info = owner.GetMeshFile(file);
            }

            // Shows the id count as the material count, 0 when there is no owner or cache entry.
            return string.Format("File: \"{0}\", Materials: {1}", file ?? "N/A", info != null ? info.FaceIds.Length : 0);
        }
        #endregion

        #region IScatterAreaModifier impl.
        public IEnumerable<Node> EnumScatterModifierObjects(VRayRenderer renderer, PluginRegister register)
        {
            // Both scatter interfaces return the Node plugins registered for this owner and
            // iteration.
            return register.EnumPluginsPerComponent<Node>(OwnerGuid, m_iteration, renderer);
        }
        #endregion IScatterAreaModifier impl.

        #region IScatterModel impl.
        public override BoundingBox BoundingBox
        {
            get
            {
                VRayProxyMeshComponent owner = Owner as VRayProxyMeshComponent;

                MeshFileCache info;
                if (owner != null)
                {
                    info = owner.GetMeshFile(file);
                    if (info == null)
                    {
                        // Returns an empty box rather than failing when there is no owner or cache
                        // entry.
                        return BoundingBox.Empty;
                    }
                }
                else
                {
                    return BoundingBox.Empty;
                }

                return VRayGlobal.Transformed(info.BoundingBox, Transform);
            }
        }

        public IEnumerable<Plugin> EnumScatterObjects(VRayRenderer renderer, PluginRegister register)
        {
            return register.EnumPluginsPerComponent<Node>(OwnerGuid, m_iteration, renderer);
        }

        public override IEnumerable<object> EnumParamHashSources
        {
            get
            {
                // Yields every input field in a fixed order, with the materials as a single list
                // object.
                yield return file;
                yield return plane;
                yield return scale;
                yield return materials;
                yield return visible;
            }
        }
        #endregion IScatterModel impl.
    }

}
