/*
 * Builds an endless ground plane for the V-Ray scene from Grasshopper inputs and keeps the live
 * render in step with them. SolveInstance reads the five inputs into a VRayInfinitePlaneGoo and
 * falls back to a shared default material when none is given. The goo then creates a geomPlane and
 * a node plugin in AddToRenderer, and on later solves UpdateRenderer patches only the node's
 * offset or material, depending on which inputs changed. The plane's height is the lowest Z of the
 * reference geometry or the explicit position, and the viewport preview uses the same rule.
 */
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using VRay;
using VRay.Proxies;

namespace VRayForGrasshopper
{
    public class VRayInfinitePlaneGoo : VRayGeometryGoo
    {
        /// <summary>
        /// Used only to compute the plane's height through BoundingBox; these objects are never
        /// sent to the renderer.
        /// </summary>
        public List<IGH_Goo> geometries;
        public VRayMaterialGoo material;
        public bool shadowCatcher;
        public double position;
        /// <summary>
        /// When true, the height comes from the geometry's bounding box, and position is used only
        /// if that box is invalid.
        /// </summary>
        public bool zFromGeometry;

        public VRayInfinitePlaneGoo(VRayComponent component, int iteration = 0) : base(component, iteration)
        {
            geometries = new List<IGH_Goo>();
            material = null;
            shadowCatcher = false;
            position = 0;
            zFromGeometry = true;
        }

        /// <summary>
        /// Wraps the base material in the "mtlWrapper" plugin as a matte surface that still shows
        /// shadows. The same named plugin is fetched on every call, so repeated calls rebind one
        /// wrapper.
        /// </summary>
        public VRay.Plugins.MtlWrapper FetchWrapperMaterial(VRayRenderer renderer, PluginRegister register, VRay.Plugins.Plugin baseMaterial)
        {
            var plugin = FetchPlugin<VRay.Plugins.MtlWrapper>(renderer, register, "mtlWrapper", true);
            plugin.AlphaContribution = -1;
            plugin.MatteSurface = true;
            plugin.Shadows = true;
            plugin.AffectAlpha = true;
            plugin.BaseMaterial = baseMaterial;
            return plugin;
        }

        public override void AddToRenderer(VRayRenderer renderer, PluginRegister register)
        {
            // If the begin step declines, no plugins are created.
            if (!BeginAddToRenderer(renderer, register))
                return;

            // The material is added first so that its principal plugin exists to be read.
            // SolveInstance guarantees material is never null here.
            material.AddToRenderer(renderer, register);
            var principalMaterial = material.GetPrincipalPlugin(renderer);

            // With the matte option on, the node gets the wrapper instead of the base material.
            if (shadowCatcher)
            {
                principalMaterial = FetchWrapperMaterial(renderer, register, principalMaterial);
            }

            var geometry = FetchPlugin<VRay.Plugins.GeomPlane>(renderer, register, "geomPlane", true);
            var node = FetchPlugin<VRay.Plugins.Node>(renderer, register, "node", true);
            node.Material = principalMaterial;
            node.Geometry = geometry;
            // Identity rotation with a pure Z translation, so the plane sits at ZOffset.
            node.Transform = new VRay.Transform(new VRay.Matrix(1), new Vector(0, 0, ZOffset));

            EndAddToRenderer(renderer, register);
        }

        public override void UpdateRenderer(VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginUpdateRenderer(renderer, register))
                return;

            // Relies on the node plugin that AddToRenderer created under the same name.
            var node = GetPlugin<VRay.Plugins.Node>(renderer, register, "node", true);

            // ZOffset depends on all three of these inputs, so a change to any one of them
            // recomputes only the translation and keeps the rest of the transform.
            if (IsParamChanged(VRayInfinitePlaneComponent.Inputs.Geometries, 
                VRayInfinitePlaneComponent.Inputs.Position, VRayInfinitePlaneComponent.Inputs.ZFromGeo))
            {
                node.Transform = node.Transform.ReplaceOffset(new Vector(0, 0, ZOffset));
            }

            if (IsParamChanged(VRayInfinitePlaneComponent.Inputs.Material, 
                VRayInfinitePlaneComponent.Inputs.ShadowCatcher))
            {
                // The material plugin is refreshed only when the material input itself changed. A
                // matte toggle alone only rebinds the node.
                if (IsParamChanged(VRayInfinitePlaneComponent.Inputs.Material))
                {
                    material.UpdateRenderer(renderer, register);
                }
                var principalMaterial = material.GetPrincipalPlugin(renderer);

                // The wrapper is fetched whenever the matte option is on. Otherwise the node is
                // bound directly to the base material.
                if (shadowCatcher)
                {
                    principalMaterial = FetchWrapperMaterial(renderer, register, principalMaterial);
                }

                node.Material = principalMaterial;
            }

            EndUpdateRenderer(renderer, register);
        }

        /// <summary>
        /// For example, geometry whose box has a minimum Z of -2.5 gives -2.5. An empty geometry
        /// list gives an invalid box, so position is used instead.
        /// </summary>
        private double ZOffset
        {
            get
            {
                if (!zFromGeometry)
                    return position;
                var box = BoundingBox;
                if (!box.IsValid)
                    return position;
                return box.Min.Z;
            }
        }

        /// <summary>
        /// Union of all input bounds. With no usable geometry it stays BoundingBox.Empty, which is
        /// invalid.
        /// </summary>
        public override Rhino.Geometry.BoundingBox BoundingBox
        {
            get
            {
                Rhino.Geometry.BoundingBox ret = Rhino.Geometry.BoundingBox.Empty;
                foreach (var geo in geometries)
                {
                    var geoGoo = geo as IGH_GeometricGoo;
                    if (geoGoo != null)
                    {
                        ret.Union(geoGoo.Boundingbox);
                        // Skips the VRayGeometryGoo check so a geometric goo is not united twice.
                        // Goo of any other kind adds nothing.
                        continue;
                    }
                    var geometry = geo as VRayGeometryGoo;
                    if (geometry != null)
                        ret.Union(geometry.BoundingBox);
                }
                return ret;
            }
        }

        sealed class LocalPreviewCache : PreviewCache
        {
            public Brep brep;
        }

        /// <summary>
        /// The height follows the same rule as ZOffset. The box is widened to include the points
        /// (±5, ±5) at that height, so the patch always reaches at least 5 units past the origin.
        /// For geometry spanning X 0..20 and Y 0..10, the patch spans X -5..20 and Y -5..10.
        /// </summary>
        public override PreviewCache UpdatePreviewCache()
        {
            var previewCache = new LocalPreviewCache();
            Rhino.Geometry.BoundingBox bbox = BoundingBox;

            var height = zFromGeometry && bbox.IsValid ? bbox.Min.Z : position;
            bbox.Union(new Rhino.Geometry.Point3d(-5, -5, height));
            bbox.Union(new Rhino.Geometry.Point3d(5, 5, height));

            // The plane's origin is (0,0,height) with world axes, so the box's X and Y ranges can
            // be used directly as surface intervals.
            previewCache.brep = new PlaneSurface(new Rhino.Geometry.Plane(new Rhino.Geometry.Point3d(0, 0, height),
                Rhino.Geometry.Vector3d.ZAxis), new Rhino.Geometry.Interval(bbox.Min.X, bbox.Max.X),
                new Rhino.Geometry.Interval(bbox.Min.Y, bbox.Max.Y)).ToBrep();

            // The cached bounds include the preview patch so that viewport extents account for it.
            previewCache.boundingBox.Union(bbox);

            return previewCache;
        }

        public override void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            // If the cache is not a LocalPreviewCache, for example before it has been built,
            // nothing is drawn.
            var previewCache = this.PreviewCache as LocalPreviewCache;
            if (previewCache != null)
            {
                args.Pipeline.DrawBrepShaded(previewCache.brep, args.Material);
            }
        }

        public override void FillActiveComponents(Dictionary<Guid, HashSet<int>> componentIterations)
        {
            base.FillActiveComponents(componentIterations);
            // Marks the material's own component iterations as active as well.
            material.FillActiveComponents(componentIterations);
        }

        /// <summary>
        /// These values feed the parameter hash that IsParamChanged compares, so a field left out
        /// here would never trigger an update.
        /// </summary>
        public override IEnumerable<object> EnumParamHashSources
        {
            get
            {
                yield return geometries;
                yield return material;
                yield return shadowCatcher;
                yield return position;
                yield return zFromGeometry;
            }
        }
    }

    public class VRayInfinitePlaneComponent : VRayComponent
    {
        public VRayInfinitePlaneComponent()
            : base("InfPlane", "Geometry",
                  "{54FA8C67-BD39-4A5D-8C46-0B391756C842}", Resource.Infinite_Plane,
                  GH_Exposure.secondary)
        {
            // A static material shared by every instance. It is created once, by the first
            // constructor call, with a black reflection colour.
            if (m_defaultMaterial == null)
            {
                m_defaultMaterial = new VRayMaterialSimpleGoo(this);
                m_defaultMaterial.UseAsDefault(true);
                m_defaultMaterial.reflection.Color = Rhino.Display.Color4f.Black;
            }
        }

        /// <summary>
        /// The values double as input indices for DA reads and change checks, so their order must
        /// match the registration order in RegisterInputParams.
        /// </summary>
        public enum Inputs
        {
            Geometries = 0,
            Material,
            ShadowCatcher,
            Position,
            ZFromGeo
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // A throwaway goo with a null component, used only so the parameter defaults come from
            // the goo constructor's defaults.
            var defaultParameter = new VRayInfinitePlaneGoo(null);
            pManager.AddGenericParameter(
                Resource.InfPlane_GeoIn_Name,
                Resource.InfPlane_GeoIn_Nickname,
                Resource.InfPlane_GeoIn_Description,
                GH_ParamAccess.tree);
            pManager.AddGenericParameter(
                Resource.InfPlane_MtlIn_Name,
                Resource.InfPlane_MtlIn_Nickname,
                Resource.InfPlane_MtlIn_Description,
                GH_ParamAccess.item);
            pManager.AddBooleanParameter(
                Resource.InfPlane_Matte_Name,
                Resource.InfPlane_Matte_Nickname,
                Resource.InfPlane_Matte_Description,
                GH_ParamAccess.item,
                defaultParameter.shadowCatcher);
            pManager.AddNumberParameter(
                Resource.InfPlane_ZOffset_Name,
                Resource.InfPlane_ZOffset_Nickname,
                Resource.InfPlane_ZOffset_Description,
                GH_ParamAccess.item,
                defaultParameter.position);
            pManager.AddBooleanParameter(
                Resource.InfPlane_ZFromGeom_Name,
                Resource.InfPlane_ZFromGeom_Nickname,
                Resource.InfPlane_ZFromGeom_Description,
                GH_ParamAccess.item,
                defaultParameter.zFromGeometry);

            // The base parameters are appended after these five, so indices 0–4 stay aligned with
            // Inputs.
            base.RegisterInputParams(pManager);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(
                Resource.InfPlane_VGeometry_Name,
                Resource.InfPlane_VGeometry_Nickname,
                Resource.InfPlane_VGeometry_Description, GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var output       = new VRayInfinitePlaneGoo(this, DA.Iteration);
            GH_Structure<IGH_Goo> geometry;
            var matConverter = new MaterialConverter();

            // Read as a tree and later flattened, so branch structure plays no part in the height.
            DA.GetDataTree((int)Inputs.Geometries, out geometry);
            DA.GetData    ((int)Inputs.Material, ref matConverter);
            DA.GetData    ((int)Inputs.ShadowCatcher, ref output.shadowCatcher);
            DA.GetData    ((int)Inputs.Position, ref output.position);
            DA.GetData    ((int)Inputs.ZFromGeo, ref output.zFromGeometry);

            // A failed or empty material conversion yields null, which selects the shared default
            // material.
            output.material = matConverter.Convert(this, DA.Iteration) ?? m_defaultMaterial;
            output.geometries = geometry.FlattenData();

            DA.SetData(0, output);
            UpdateHashMatrix(output);
        }

        protected override bool ShallExpirePreview()
        {
            // Only inputs that move or resize the preview expire it. Changes to the material or
            // matte option leave it as it is.
            return ChangedInputs.HasAny(Inputs.Geometries, Inputs.Position, Inputs.ZFromGeo);
        }

        private static VRayMaterialSimpleGoo m_defaultMaterial;
    }
}
