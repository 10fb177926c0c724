/*
 * Grasshopper component that reads seven inputs into a new VRayLightDomeGoo for each solve
 * iteration and outputs it as a single light item. Shape and units come from option pickers as
 * integer indices and are cast to their enums. All input defaults are read from a goo built with
 * no component, so the component and the goo cannot drift apart. The viewport preview is expired
 * only for inputs that change the outlines.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;

namespace VRayForGrasshopper
{
    /// <summary>
    /// Implement the light dome GH component.
    /// </summary>
    public class VRayLightDomeComponent : VRayComponent
    {
        /// <summary>
        /// Parameter indices for inputs.
        /// </summary>
        public enum Inputs
        {
            /// <summary>
            /// The order has to match the registration order in RegisterInputParams and the indices
            /// used in SolveInstance; for example, Plane is index 6 in all three.
            /// </summary>
            On,
            Invisible,
            Texture,
            Intensity,
            Units,
            Shape,
            Plane
        }
        
        /// <summary>
        /// The pickers are created in PostConstructor, before base.PostConstructor runs, because
        /// RegisterInputParams passes them to AddParameter.
        /// </summary>
        private VRayOptionPicker<Grasshopper.Kernel.Types.GH_Integer> shapePicker;
        private VRayOptionPicker<Grasshopper.Kernel.Types.GH_Integer> unitsPicker;

        public VRayLightDomeComponent()
            : base("LightDome", "Lighting", "7B3B1918-A0BF-4879-81C6-EEB1C0EAFD1E", Resource.Light_Dome, GH_Exposure.secondary)
        {
        }

        protected override void PostConstructor()
        {
            var defaults = new VRayLightDomeGoo(null);
            
            // The options are listed in Shapes enum order, so picker index 0 means Hemisphere and
            // 1 means Sphere. The default index is taken from the goo's default shape.
            shapePicker = new VRayOptionPicker<Grasshopper.Kernel.Types.GH_Integer>(
                new [] { Resource.LightDome_Shape_Option_Hemisphere, Resource.LightDome_Shape_Option_Sphere }, (int)defaults.shape);
            
            unitsPicker = new VRayOptionPicker<Grasshopper.Kernel.Types.GH_Integer>(VRayGlobal.LightUnitsList, (int)defaults.units);
            
            base.PostConstructor();
        }

        /// <seealso cref="GH_Component.RegisterInputParams"/>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            var defaults = new VRayLightDomeGoo(null);

            pManager.AddBooleanParameter (Resource.Light_On_Name, Resource.Light_On_Nickname, Resource.Light_On_Description, GH_ParamAccess.item, defaults.on);
            pManager.AddBooleanParameter (Resource.Light_Invisible_Name, Resource.Light_Invisible_Nickname, Resource.Light_Invisible_Description, GH_ParamAccess.item, defaults.invisible);
            AddAColorTexParameter(pManager,Resource.Light_Texture_Name, Resource.Light_Texture_Nickname, Resource.Light_Texture_Description, GH_ParamAccess.item, defaults.texture);
            pManager.AddNumberParameter(Resource.Light_Intensity_Name, Resource.Light_Intensity_Nickname, Resource.Light_Intensity_Description, GH_ParamAccess.item, defaults.intensity);
            pManager.AddParameter      (unitsPicker, Resource.Light_Units_Name, Resource.Light_Units_Nickname, Resource.Light_Units_Description, GH_ParamAccess.item);
            pManager.AddParameter      (shapePicker, Resource.LightDome_Shape_Name, Resource.LightDome_Shape_Nickname, Resource.LightDome_Shape_Description, GH_ParamAccess.item);
            pManager.AddPlaneParameter (Resource.LightDome_Plane_Name, Resource.LightDome_Plane_Nickname, Resource.LightDome_Plane_Description, GH_ParamAccess.item, defaults.plane);

            base.RegisterInputParams(pManager);
        }

        /// <seealso cref="GH_Component.RegisterOutputParams"/>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(Resource.Light_Light_Name, Resource.Light_Light_Nickname, Resource.Light_Light_Description, GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var light = new VRayLightDomeGoo(this, DA.Iteration);

            // Both indices start at 0, so if a picker delivers no value, the casts below give
            // Hemisphere and units value 0.
            int shp = 0, unt = 0;

            // GetData writes straight into the goo's fields. An input that provides nothing leaves
            // the constructor default in place.
            DA.GetData(0, ref light.on);
            DA.GetData(1, ref light.invisible);
            DA.GetData(2, ref light.texture);
            DA.GetData(3, ref light.intensity);
            DA.GetData(4, ref unt);
            DA.GetData(5, ref shp);
            DA.GetData(6, ref light.plane);

            // The integer picker values are cast without any range check, so each picker's option
            // list must stay in step with its enum.
            light.shape = (VRayLightDomeGoo.Shapes)shp;
            light.units = (VRayGlobal.LightUnits)unt;

            DA.SetData(0, light);
            UpdateHashMatrix(light);
        }

        /// <seealso cref="VRayComponent.ShallExpirePreview"/>
        protected override bool ShallExpirePreview()
        {
            // Texture, intensity, units and invisible do not affect the outlines, so changing them
            // leaves the preview as it is.
            return ChangedInputs.HasAny(Inputs.On, Inputs.Shape, Inputs.Plane);
        }
    }
}
