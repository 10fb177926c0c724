/*
 * Turns the component's inputs into a spot light for the renderer and into a wireframe preview.
 * SolveInstance reads each input into a new VRayLightSpotGoo, which keeps its angles in degrees,
 * and outputs it. AddToRenderer later writes every field to a LightSpot plugin, while
 * UpdateRenderer writes only the fields whose inputs changed, converting the angles to radians on
 * the way. The same pair of cones, built from position, target and the two angles, feeds both the
 * preview cache and the bounding box. The Inputs enum links the input indexes, the change checks
 * and the order of the hash values.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using GH_IO.Serialization;

namespace VRayForGrasshopper
{
    /// <summary>
    /// Holds the settings of one spot light for one solve iteration and writes them to a LightSpot
    /// plugin.
    /// </summary>
    public class VRayLightSpotGoo : VRayLightGoo, IScatterModel
    {
        public bool on;
        public Point3d position;
        public Point3d target;
        public Color color;
        public double intensity;
        public VRayGlobal.LightUnits units;
        /// <summary>
        /// Both angles are stored in degrees and converted back to radians only when written to the
        /// plugin.
        /// </summary>
        public double coneAngle;
        public double penumbraAngle;
        public double shadowSoftness;
        
        public VRayLightSpotGoo(VRayComponent component, int iteration = 0) : base(component, iteration)
        {
            on = true;
            position = new Point3d(0, 0, 15);
            target = new Point3d(0, 0, 0);
            color = VRayGlobal.FromFloatColor(1.0f);
            intensity = 1000.0;
            units = VRayGlobal.LightUnits.Default;
            // The defaults are given in radians and stored as degrees: 0.8 rad becomes about
            // 45.84° and 0.5 rad about 28.65°, which is also what the inputs show as defaults.
            coneAngle = RhinoMath.ToDegrees(0.8);
            penumbraAngle = RhinoMath.ToDegrees(0.5);
            shadowSoftness = 0.0;
        }

        /// <summary>
        /// Creates or fetches the plugin and sets every field, unlike UpdateRenderer, which sets
        /// only the changed ones.
        /// </summary>
        public override void AddToRenderer(VRay.VRayRenderer renderer, PluginRegister register)
        {
            // Nothing is written when BeginAddToRenderer declines.
            if (BeginAddToRenderer(renderer, register) == false)
                return;

            VRay.Plugins.LightSpot pluginLightSpot = FetchPlugin<VRay.Plugins.LightSpot>(renderer, register, "lightSpot", true);

            pluginLightSpot.Transform = Transform;
            pluginLightSpot.Enabled = on;
            pluginLightSpot.Color = VRayGlobal.ToVRay(color);
            pluginLightSpot.Intensity = (float)intensity;
            pluginLightSpot.Units = (int)units;
            pluginLightSpot.ConeAngle = (float)RhinoMath.ToRadians(coneAngle);
            pluginLightSpot.PenumbraAngle = (float)RhinoMath.ToRadians(penumbraAngle);
            pluginLightSpot.ShadowRadius = (float)shadowSoftness;
            // The plugin's name is kept as PrincipalPluginName after all its fields are set.
            PrincipalPluginName = pluginLightSpot.GetName();

            EndAddToRenderer(renderer, register);
        }

        /// <summary>
        /// Writes only the fields whose inputs IsParamChanged reports as changed, so unchanged
        /// settings are not sent again.
        /// </summary>
        public override void UpdateRenderer(VRay.VRayRenderer renderer, PluginRegister register)
        {
            if (BeginUpdateRenderer(renderer, register) == false)
                return;

            VRay.Plugins.LightSpot pluginLightSpot = GetPlugin<VRay.Plugins.LightSpot>(renderer, register, "lightSpot", true);

            if (IsParamChanged(VRayLightSpotComponent.Inputs.On))
                pluginLightSpot.Enabled = on;
            // The transform depends on both points, so a change to either one rebuilds it.
            if (IsParamChanged(VRayLightSpotComponent.Inputs.Position, VRayLightSpotComponent.Inputs.Target))
                pluginLightSpot.Transform = Transform;
            if (IsParamChanged(VRayLightSpotComponent.Inputs.Color))
                pluginLightSpot.Color = VRayGlobal.ToVRay(color);
            if (IsParamChanged(VRayLightSpotComponent.Inputs.Intensity))
                pluginLightSpot.Intensity = (float)intensity;
            if (IsParamChanged(VRayLightSpotComponent.Inputs.Units))
                pluginLightSpot.Units = (int)units;
            if (IsParamChanged(VRayLightSpotComponent.Inputs.ConeAngle))
                pluginLightSpot.ConeAngle = (float)RhinoMath.ToRadians(coneAngle);
            if (IsParamChanged(VRayLightSpotComponent.Inputs.PenumbraAngle))
                pluginLightSpot.PenumbraAngle = (float)RhinoMath.ToRadians(penumbraAngle);
            if (IsParamChanged(VRayLightSpotComponent.Inputs.ShadowSoftness))
                pluginLightSpot.ShadowRadius = (float)shadowSoftness;

            EndUpdateRenderer(renderer, register);
        }

        /// <summary>
        /// Builds the light's transform from position and target, and is recomputed on every read.
        /// </summary>
        private VRay.Transform Transform => VRayGlobal.ToVRayTransform(position, target);

        /// <summary>
        /// Caches the two cones so that drawing the viewport does not rebuild them.
        /// </summary>
        sealed class LocalPreviewCache : PreviewCache
        {
            public Cone hotspot;
            public Cone penumbra;
        };

        public override PreviewCache UpdatePreviewCache()
        {
            // Both cones come from Shapes, so the preview matches BoundingBox.
            var cones = Shapes;
            var cache = new LocalPreviewCache
            {
                hotspot = cones[0],
                penumbra = cones[1],
            };

            cache.boundingBox.Union(VRayGlobal.BoundingBox(cones[0]));
            cache.boundingBox.Union(VRayGlobal.BoundingBox(cones[1]));

            return cache;
        }

        public override void DrawViewportWires(GH_PreviewWireArgs args)
        {
            if (PreviewCache is LocalPreviewCache localCache)
            {
                args.Pipeline.DrawCone(localCache.hotspot, args.Color, args.Thickness);
                // The penumbra cone is drawn more faintly, at 40% of the wire alpha; for example,
                // alpha 255 gives 102.
                args.Pipeline.DrawCone(localCache.penumbra, Color.FromArgb((int)(args.Color.A * 0.4), args.Color), args.Thickness);
            }
        }

        /// <summary>
        /// Returns the LightSpot plugins registered for this owner and iteration.
        /// </summary>
        public IEnumerable<VRay.Plugins.Plugin> EnumScatterObjects(VRay.VRayRenderer renderer, PluginRegister register)
        {
            return register.EnumPluginsPerComponent<VRay.Plugins.LightSpot>(OwnerGuid, m_iteration, renderer);
        }

        /// <summary>
        /// Both cones share the plane at position whose normal points toward target, and both have
        /// height |target − position|. If the two points coincide, the height and radii are zero.
        /// </summary>
        private Cone[] Shapes
        {
            get
            {
                var v = target - position;
                var plane = new Plane(position, v);
                var hotLength = v.Length;
                // The hotspot radius uses half the cone angle. With the defaults (height 15, 0.4
                // rad) this gives 15·tan 0.4 ≈ 6.34.
                var hotRadius = hotLength * Math.Tan(RhinoMath.ToRadians(coneAngle * 0.5));
                var penLength = hotLength;
                // The penumbra widens the hotspot by the full penumbra angle. With the defaults:
                // 6.34 + 15·tan 0.5 ≈ 6.34 + 8.19 ≈ 14.54.
                var penRadius = hotRadius + hotLength * Math.Tan(RhinoMath.ToRadians(penumbraAngle));

                var hotspot = new Cone(plane, hotLength, hotRadius);
                var penumbra = new Cone(plane, penLength, penRadius);
                return new Cone[] { hotspot, penumbra };
            }
        }

        /// <summary>
        /// Unites the boxes of both cones, as UpdatePreviewCache does.
        /// </summary>
        public override BoundingBox BoundingBox
        {
            get
            {
                var cones = Shapes;
                return BoundingBox.Union(VRayGlobal.BoundingBox(cones[0]), VRayGlobal.BoundingBox(cones[1]));
            }
        }
        
        /// <summary>
        /// Yields the fields in the same order as the Inputs enum and the registered inputs.
        /// </summary>
        public override IEnumerable<object> EnumParamHashSources
        {
            get
            {
                yield return on;
                yield return position;
                yield return target;
                yield return color;
                yield return intensity;
                yield return units;
                yield return coneAngle;
                yield return penumbraAngle;
                yield return shadowSoftness;
            }
        }
    }

    /// <summary>
    /// Grasshopper component that reads the spot light inputs and outputs one VRayLightSpotGoo per
    /// iteration.
    /// </summary>
    public class VRayLightSpotComponent : VRayComponent
    {
        VRayOptionPicker<GH_Integer> unitsPicker;

        public VRayLightSpotComponent()
            : base("LightSpot", "Lighting", "8D67C434-4AE3-46EC-A228-E7D53881B06E", Resource.Light_Spot, GH_Exposure.secondary)
        {
        }

        /// <summary>
        /// The units picker is created before base.PostConstructor, which in Grasshopper registers
        /// the parameters, because RegisterInputParams passes unitsPicker to pManager.
        /// </summary>
        protected override void PostConstructor()
        {
            // A goo with no component is made here only to read its default values.
            var l = new VRayLightSpotGoo(null);

            unitsPicker = new VRayOptionPicker<GH_Integer>(VRayGlobal.LightUnitsList, (int)l.units);
            base.PostConstructor();
        }

        /// <summary>
        /// The inputs are registered in the same order as the Inputs enum, because SolveInstance
        /// and the change checks index them by that enum.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            var l = new VRayLightSpotGoo(null);
            pManager.AddBooleanParameter(Resource.Light_On_Name, Resource.Light_On_Nickname, Resource.Light_On_Description, GH_ParamAccess.item, l.on);
            pManager.AddPointParameter(Resource.Light_Position_Name, Resource.Light_Position_Nickname, Resource.Light_Position_Description, GH_ParamAccess.item, l.position);
            pManager.AddPointParameter(Resource.Light_Target_Name, Resource.Light_Target_Nickname, Resource.Light_Target_Description, GH_ParamAccess.item, l.target);
            pManager.AddColourParameter(Resource.Light_Color_Name, Resource.Light_Color_Nickname, Resource.Light_Color_Description, GH_ParamAccess.item, l.color);
            pManager.AddNumberParameter(Resource.Light_Intensity_Name, Resource.Light_Intensity_Nickname, Resource.Light_Intensity_Description, GH_ParamAccess.item, l.intensity);
            pManager.AddParameter(unitsPicker, Resource.Light_Units_Name, Resource.Light_Units_Nickname, Resource.Light_Units_Description, GH_ParamAccess.item);
            pManager.AddNumberParameter(Resource.LightSpot_ConeAngle_Name, Resource.LightSpot_ConeAngle_Nickname, Resource.LightSpot_ConeAngle_Description, GH_ParamAccess.item, l.coneAngle);
            pManager.AddNumberParameter(Resource.LightSpot_PenumbraAngle_Name, Resource.LightSpot_PenumbraAngle_Nickname, Resource.LightSpot_PenumbraAngle_Description, GH_ParamAccess.item, l.penumbraAngle);
            pManager.AddNumberParameter(Resource.Light_ShadowSoftness_Name, Resource.Light_ShadowSoftness_Nickname, Resource.Light_ShadowSoftness_Description, GH_ParamAccess.item, l.shadowSoftness);

            base.RegisterInputParams(pManager);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(Resource.Light_Light_Name, Resource.Light_Light_Nickname, Resource.Light_Light_Description, GH_ParamAccess.item);
        }

        /// <summary>
        /// Each value is the index of an input and must follow the order of registration.
        /// </summary>
        public enum Inputs
        {
            On,
            Position,
            Target,
            Color,
            Intensity,
            Units,
            ConeAngle,
            PenumbraAngle,
            ShadowSoftness,
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var l = new VRayLightSpotGoo(this, DA.Iteration);
            // The units picker delivers an integer, so it is read into type and cast to LightUnits
            // afterwards.
            int type = 0;

            DA.GetData((int)Inputs.On, ref l.on);
            DA.GetData((int)Inputs.Position, ref l.position);
            DA.GetData((int)Inputs.Target, ref l.target);
            DA.GetData((int)Inputs.Color, ref l.color);
            DA.GetData((int)Inputs.Intensity, ref l.intensity);
            DA.GetData((int)Inputs.Units, ref type);
            DA.GetData((int)Inputs.ConeAngle, ref l.coneAngle);
            DA.GetData((int)Inputs.PenumbraAngle, ref l.penumbraAngle);
            DA.GetData((int)Inputs.ShadowSoftness, ref l.shadowSoftness);

            l.units = (VRayGlobal.LightUnits)type;

            DA.SetData(0, l);

            // The goo is passed to UpdateHashMatrix after it is output.
            UpdateHashMatrix(l);
        }

        /// <summary>
        /// Only the inputs that change the drawn cones expire the preview; color, intensity, units
        /// and shadow softness do not.
        /// </summary>
        protected override bool ShallExpirePreview()
        {
            return ChangedInputs.HasAny((int)Inputs.On,
                (int)Inputs.Position,
                (int)Inputs.Target,
                (int)Inputs.ConeAngle,
                (int)Inputs.PenumbraAngle);
        }
    }
}
