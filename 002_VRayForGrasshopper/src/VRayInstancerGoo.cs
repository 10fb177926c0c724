/*
 * Gathers source geometries and per-copy position, rotation and scale transforms, and turns them
 * into one renderer instancer whose entries each pair one transform with the render nodes of one
 * source. GetNodes picks a source for each copy in a repeating cycle, GetTransforms builds one
 * rotation-times-scale matrix plus a translation per position, and GetInstances joins the two into
 * the instancer's list. AddToRenderer and UpdateRenderer push the sources first, so their nodes
 * exist before they are enumerated. UpdatePreviewCache reuses GetTransforms to build a viewport
 * cache of full geometry, boxes or points, which the draw methods read back according to its
 * preview type. The positions list sets the number of copies.
 */
using Grasshopper.Kernel;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using VRay;
using VRay.Plugins;
using Transform = Rhino.Geometry.Transform;

namespace VRayForGrasshopper
{
    class VRayInstancerGoo : VRayGeometryGoo
    {
        /// <summary>
        /// The previews field holds a list of per-source preview-object lists, a list of per-source
        /// bounding-box lists, or a flat list of points, matching previewType; it is null for None;
        /// transforms holds one model transform per copy.
        /// </summary>
        sealed class LocalPreviewCache : PreviewCache
        {
            public VRayInstancerComponent.PreviewTypes previewType;
            public IList<Transform> transforms;
            public object previews;
        }

        /// <summary>
        /// In group mode GetNodes keeps only entries with iteration 0, while the preview merges
        /// entries by OwnerGuid.
        /// </summary>
        public List<VRayGeometryGoo> geometries;
        /// <summary>
        /// One entry per copy; only its translation column (M03, M13, M23) is read.
        /// </summary>
        public List<Transform> positions;
        /// <summary>
        /// Copies past the end of this list get no rotation; its columns are normalised, so any
        /// scale it carries is dropped.
        /// </summary>
        public List<Transform> rotations;
        /// <summary>
        /// Only the column lengths are read, so any rotation or shear in these transforms is
        /// ignored; copies past the end get unit scale.
        /// </summary>
        public List<Transform> scales;
        public bool group;

        public VRayInstancerGoo(VRayComponent component, int iteration = 0) : base(component, iteration)
        {
            geometries = new List<VRayGeometryGoo>();
            positions = new List<Transform>();
            rotations = new List<Transform>();
            scales = new List<Transform>();
            group = false;
        }

        /// <summary>
        /// Returns one node array per position, choosing sources cyclically: with 2 sources and 5
        /// positions, the copies use sources 0, 1, 0, 1, 0. Returns an empty array when there are
        /// no sources or no positions.
        /// </summary>
        private Node[][] GetNodes(VRayRenderer renderer, PluginRegister register)
        {
            if (geometries.Count == 0 || positions.Count == 0)
                return new Node[0][];

            List<VRayGeometryGoo> geoList;
            // In group mode each owner's iteration-0 entry stands in for that owner, and its nodes
            // are enumerated by owner alone, without an iteration.
            if (group)
            {
                geoList = new List<VRayGeometryGoo>();
                foreach (var geo in geometries)
                {
                    if (geo.m_iteration == 0)
                        geoList.Add(geo);
                }
            }
            else
                geoList = geometries;
            
            List<Node[]> geoNodes = new List<Node[]>();
            foreach (var geo in geoList)
            {
                var nodes = (group ? register.EnumPluginsPerComponent<Node>(geo.OwnerGuid, renderer) : register.EnumPluginsPerComponent<Node>(geo.OwnerGuid, geo.m_iteration, renderer));
                // Static meshes are flagged as dynamic geometry before being handed to the
                // instancer.
                foreach (var node in nodes)
                {
                    GeomStaticMesh geoMesh = node.Geometry as GeomStaticMesh;
                    if (!(geoMesh is null))
                        geoMesh.DynamicGeometry = 1;
                }

                // For Cosmos proxies, LOD nodes are filtered out before the node set is stored.
                var geoCosmos = geo as VRayProxyCosmosGoo;
                if (!(geoCosmos is null))
                    nodes = VRayGlobal.FilterOutLODNodes(nodes, geoCosmos);
                geoNodes.Add(nodes.ToArray());
            }
            int geoNodesCount = geoList.Count;
            if (geoNodesCount == 0)
                return new Node[0][];
            Node[][] teNodes = new Node[positions.Count][];
            for (int i = 0; i < positions.Count; i++)
                teNodes[i] = geoNodes[i % geoNodesCount];
            return teNodes;
        }

        /// <summary>
        /// Each copy gets rotation * scale with the position's translation. For example, a rotation
        /// whose first column is (0, 2, 0) normalises to (0, 1, 0), and a scale input of diag(2, 3,
        /// 1) yields diag(2, 3, 1). Rotations and scales do not cycle; copies past the end of
        /// either list get identity.
        /// </summary>
        private VRay.Transform[] GetTransforms()
        {
            VRay.Transform[] teTransforms = new VRay.Transform[positions.Count];
            for (int i = 0; i < positions.Count; i++)
            {
                VRay.Matrix rotation = VRay.Matrix.Identity;
                if (i < rotations.Count)
                {
                    double normX = Math.Sqrt(rotations[i].M00 * rotations[i].M00 + rotations[i].M10 * rotations[i].M10 + rotations[i].M20 * rotations[i].M20);
                    double normY = Math.Sqrt(rotations[i].M01 * rotations[i].M01 + rotations[i].M11 * rotations[i].M11 + rotations[i].M21 * rotations[i].M21);
                    double normZ = Math.Sqrt(rotations[i].M02 * rotations[i].M02 + rotations[i].M12 * rotations[i].M12 + rotations[i].M22 * rotations[i].M22);
                    rotation = new VRay.Matrix(new Vector(rotations[i].M00 / normX, rotations[i].M10 / normX, rotations[i].M20 / normX),
                                          new Vector(rotations[i].M01 / normY, rotations[i].M11 / normY, rotations[i].M21 / normY),
                                          new Vector(rotations[i].M02 / normZ, rotations[i].M12 / normZ, rotations[i].M22 / normZ));
                }

                VRay.Matrix scale = VRay.Matrix.Identity;
                if (i < scales.Count)
                    scale = new VRay.Matrix(new Vector(Math.Sqrt(scales[i].M00 * scales[i].M00 + scales[i].M10 * scales[i].M10 + scales[i].M20 * scales[i].M20), 0.0, 0.0),
                                       new Vector(0.0, Math.Sqrt(scales[i].M01 * scales[i].M01 + scales[i].M11 * scales[i].M11 + scales[i].M21 * scales[i].M21), 0.0),
                                       new Vector(0.0, 0.0, Math.Sqrt(scales[i].M02 * scales[i].M02 + scales[i].M12 * scales[i].M12 + scales[i].M22 * scales[i].M22)));
                teTransforms[i] = new VRay.Transform(rotation * scale, new Vector(positions[i].M03, positions[i].M13, positions[i].M23));
            }
            return teTransforms;
        }

        /// <summary>
        /// The list starts with the renderer's current frame, followed by one entry per copy: its
        /// index, its transform, a transform built from 0.0f, and then that copy's nodes. The
        /// copies line up one-to-one with GetNodes and GetTransforms, since both are sized by
        /// positions.
        /// </summary>
        private IList<object> GetInstances(VRayRenderer renderer, PluginRegister register)
        {
            Node[][] teNodes = GetNodes(renderer, register);
            VRay.Transform[] teTransforms = GetTransforms();
            var instances = new List<object>() { renderer.Frame };
            for (int i = 0; i < teNodes.Length; i++)
            {
                var instance = new List<object> { i, teTransforms[i], new VRay.Transform(0.0f) };
                instance.AddRange(teNodes[i]);
                instances.Add(instance);
            }
            return instances;
        }

        /// <summary>
        /// Sources are added before the instancer, so their nodes are registered when GetNodes
        /// enumerates them. With no sources or no positions, no instancer is fetched, but Begin and
        /// End still run.
        /// </summary>
        public override void AddToRenderer(VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginAddToRenderer(renderer, register))
                return;

            if (geometries.Count > 0 && positions.Count > 0)
            {
                foreach (var geo in geometries)
                    geo.AddToRenderer(renderer, register);

                Instancer teInstancer = this.FetchPlugin<Instancer>(renderer, register, "instancer", true);
                teInstancer.Instances = GetInstances(renderer, register);
                // This is set only when the instancer is first added; UpdateRenderer leaves it
                // unchanged.
                teInstancer.RenderIdsGenMode = 2;
                VRayGlobal.MakeInstancerRefsDynamic(teInstancer);
            }

            EndAddToRenderer(renderer, register);
        }

        /// <summary>
        /// The instance list is rebuilt only when one of the five inputs changed; sources are
        /// updated first, for the same reason as in AddToRenderer.
        /// </summary>
        public override void UpdateRenderer(VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginUpdateRenderer(renderer, register))
                return;

            if (IsParamChanged((int)VRayInstancerComponent.Inputs.Geometries, (int)VRayInstancerComponent.Inputs.Positions, (int)VRayInstancerComponent.Inputs.Rotations, (int)VRayInstancerComponent.Inputs.Scales, (int)VRayInstancerComponent.Inputs.Group))
            {
                foreach (var geo in geometries)
                    geo.UpdateRenderer(renderer, register);

                Instancer teInstancer = this.FetchPlugin<Instancer>(renderer, register, "instancer", true);
                teInstancer.Instances = GetInstances(renderer, register);
                VRayGlobal.MakeInstancerRefsDynamic(teInstancer);
            }

            EndUpdateRenderer(renderer, register);
        }

        override public PreviewCache UpdatePreviewCache()
        {
            List<Point3d> previewPoints = new List<Point3d>();
            List<List<IGH_PreviewData>> previews = new List<List<IGH_PreviewData>>();
            List<List<BoundingBox>> previewBoundingBoxes = new List<List<BoundingBox>>();

            // Grouping merges every source that shares an owner into one list, so each copy draws
            // all of them together; otherwise each source forms its own list.
            if (group)
            {
                var groupedPreview = new Dictionary<Guid, List<VRayGeometryGoo>>();
                foreach (var geo in geometries)
                {
                    List<VRayGeometryGoo> geoList;
                    if (!groupedPreview.TryGetValue(geo.OwnerGuid, out geoList))
                    {
                        geoList = new List<VRayGeometryGoo>();
                        groupedPreview.Add(geo.OwnerGuid, geoList);
                    }

                    geoList.Add(geo);
                }

                previews.AddRange(groupedPreview.Values.Select(geoList => geoList.Cast<IGH_PreviewData>().ToList()));
                previewBoundingBoxes.AddRange(groupedPreview.Values.Select(geoList => geoList.Select(geo => geo.BoundingBox).ToList()));
            }
            else
            {
                foreach (var geo in geometries)
                {
                    previews.Add(new List<IGH_PreviewData>() { geo });
                    previewBoundingBoxes.Add(new List<BoundingBox>() { geo.BoundingBox });
                }
            }

            // With no sources, a plain PreviewCache is returned; the draw methods then find no
            // LocalPreviewCache and draw nothing.
            if (!previews.Any())
                return new PreviewCache();

            int previewsCount = previews.Count;
            BoundingBox previewBBox = BoundingBox.Empty;
            
            // The preview uses the same decomposed transforms as the render, converted back to
            // Rhino transforms.
            Transform[] transforms = GetTransforms().Select(vtr => VRayGlobal.ToRhino(vtr)).ToArray();
            for (int i = 0; i < transforms.Length; i++)
            {
                var transform = transforms[i];
                // Each source box is transformed into world space and merged into the overall box.
                // Its point is taken at the centre of the box's minimum-Z face: a box from (0,0,0)
                // to (2,2,2) gives (1,1,0).
                foreach (var bbox in previewBoundingBoxes[i % previewsCount])
                {
                    var newBBox = VRayGlobal.Transformed(bbox, transform);
                    previewBBox.Union(newBBox);
                    previewPoints.Add(newBBox.PointAt(0.5, 0.5, 0.0));
                }
            }

            object geoPreviews = null;
            // For None, no case matches and previews stays null.
            VRayInstancerComponent.PreviewTypes previewType = (Owner as VRayInstancerComponent).PreviewType;
            switch (previewType)
            {
                case VRayInstancerComponent.PreviewTypes.Full:
                    geoPreviews = previews;
                    break;
                case VRayInstancerComponent.PreviewTypes.BoundingBoxes:
                    geoPreviews = previewBoundingBoxes;
                    break;
                case VRayInstancerComponent.PreviewTypes.Points:
                    geoPreviews = previewPoints;
                    break;
            }
            
            return new LocalPreviewCache() { previewType = previewType,boundingBox = previewBBox, previews = geoPreviews, transforms = transforms };
        }

        /// <summary>
        /// Draws only in Full mode. Each copy's transform is pushed on top of the current model
        /// transform and popped afterwards, so transforms do not build up across copies; the
        /// preview lists cycle exactly as GetNodes does.
        /// </summary>
        override public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            if (!(PreviewCache is LocalPreviewCache cache) || cache.previewType != VRayInstancerComponent.PreviewTypes.Full)
                return;
            var geoPreviews = cache.previews as IList<List<IGH_PreviewData>>;
            if (geoPreviews is null)
                return;

            for (int i = 0; i < cache.transforms.Count; i++)
            {
                args.Pipeline.PushModelTransform(args.Pipeline.ModelTransform * cache.transforms[i]);
                foreach (var geoPreview in geoPreviews[i % geoPreviews.Count])
                {
                    geoPreview.DrawViewportMeshes(args);
                }
                args.Pipeline.PopModelTransform();
            }
        }

        /// <summary>
        /// Full and BoundingBoxes draw the untransformed source data under each copy's pushed
        /// transform. The points are already in world space, so none is pushed for them.
        /// </summary>
        override public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            if (!(PreviewCache is LocalPreviewCache cache))
                return;
            switch (cache.previewType)
            {
                case VRayInstancerComponent.PreviewTypes.Full:
                    var geoPreviews = cache.previews as IList<List<IGH_PreviewData>>;
                    if (geoPreviews is null)
                        return;

                    for (int i = 0; i < cache.transforms.Count; i++)
                    {
                        args.Pipeline.PushModelTransform(args.Pipeline.ModelTransform * cache.transforms[i]);
                        foreach (var geoPreview in geoPreviews[i % geoPreviews.Count])
                        {
                            geoPreview.DrawViewportWires(args);
                        }
                        args.Pipeline.PopModelTransform();
                    }
                    break;
                case VRayInstancerComponent.PreviewTypes.BoundingBoxes:
                    var bboxPreviews = cache.previews as IList<List<BoundingBox>>;
                    if (bboxPreviews is null)
                        return;

                    for (int i = 0; i < cache.transforms.Count; i++)
                    {
                        args.Pipeline.PushModelTransform(args.Pipeline.ModelTransform * cache.transforms[i]);
                        foreach (var bboxPreview in bboxPreviews[i % bboxPreviews.Count])
                        {
                            args.Pipeline.DrawBox(bboxPreview, args.Color);
                        }
                        args.Pipeline.PopModelTransform();
                    }
                    break;
                case VRayInstancerComponent.PreviewTypes.Points:
                    var pointPreviews = cache.previews as IList<Point3d>;
                    if (pointPreviews is null)
                        return;
                    args.Pipeline.DrawPoints(pointPreviews, args.Pipeline.DisplayPipelineAttributes.PointStyle, args.Pipeline.DisplayPipelineAttributes.PointRadius, args.Color);
                    break;
            }
        }

        /// <summary>
        /// Registers this component and every source, so every component feeding the instancer
        /// counts as active.
        /// </summary>
        override public void FillActiveComponents(Dictionary<Guid, HashSet<int>> componentIterations)
        {
            base.FillActiveComponents(componentIterations);
            foreach (VRayGeometryGoo geo in geometries)
                geo.FillActiveComponents(componentIterations);
        }

        /// <summary>
        /// Returns Empty until a preview cache has been built.
        /// </summary>
        public override BoundingBox BoundingBox => PreviewCache is null ? BoundingBox.Empty : PreviewCache.boundingBox;
        /// <summary>
        /// These five inputs are what the parameter hash is computed from.
        /// </summary>
        public override IEnumerable<object> EnumParamHashSources
        {
            get
            {
                yield return geometries;
                yield return positions;
                yield return rotations;
                yield return scales;
                yield return group;
            }
        }
    }
}
