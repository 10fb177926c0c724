/*
 * Grasshopper component that reads six inputs into a new VRayLightMeshGoo for each solve iteration
 * and outputs it as a single light item. The units input comes from an option picker as an integer
 * index and is cast to LightUnits. Input defaults are read from a goo built with no component, so
 * the two stay in step. The geometry input takes any Grasshopper geometry, which the goo meshes
 * when it is rendered.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;

namespace VRayForGrasshopper
{
    /// <summary>
    /// Implements the LightMesh component.
    /// </summary>
    public class VRayLightMeshComponent : VRayComponent
    {
        /// <summary>
        /// The values double as input indices. Their order has to match the registration order in
        /// RegisterInputParams and the GetData indices in SolveInstance; for example, Geometry is
        /// index 5 in all three.
        /// </summary>
        public enum Inputs
        {
            On,
            Texture,
            Intensity,
            Units,
            Invisible,
            Geometry
        }
        
        /// <summary>
        /// The picker is created in PostConstructor, before base.PostConstructor, because
        /// RegisterInputParams passes it to AddParameter.
        /// </summary>
        private VRayOptionPicker<Grasshopper.Kernel.Types.GH_Integer> unitsPicker;

        public VRayLightMeshComponent()
            : base("LightMesh", "Lighting", "9396E430-DE48-4AD8-82B0-8B8AE1FE4055", Resource.Light_Mesh, GH_Exposure.secondary)
        {
        }
        
        protected override void PostConstructor()
        {
            var defaults = new VRayLightMeshGoo(null);
            unitsPicker = new VRayOptionPicker<Grasshopper.Kernel.Types.GH_Integer>(VRayGlobal.LightUnitsList, (int)defaults.units);
            
            base.PostConstructor();
        }

        /// <seealso cref="GH_Component.RegisterInputParams"/>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            var defaults = new VRayLightMeshGoo(null);

            pManager.AddBooleanParameter(Resource.Light_On_Name, Resource.Light_On_Nickname, Resource.Light_On_Description, GH_ParamAccess.item, defaults.on);
            AddAColorTexParameter(pManager, Resource.Light_Texture_Name, Resource.Light_Texture_Nickname, Resource.Light_Texture_Description, GH_ParamAccess.item, defaults.texture);
            pManager.AddNumberParameter(Resource.Light_Intensity_Name, Resource.Light_Intensity_Nickname, Resource.Light_Intensity_Description, GH_ParamAccess.item, defaults.intensity);
            pManager.AddParameter      (unitsPicker, Resource.Light_Units_Name, Resource.Light_Units_Nickname, Resource.Light_Units_Description, GH_ParamAccess.item);
            pManager.AddBooleanParameter(Resource.Light_Invisible_Name, Resource.Light_Invisible_Nickname, Resource.Light_Invisible_Description, GH_ParamAccess.item, defaults.invisible);
            // The geometry input is a generic parameter with no default, unlike every other input.
            pManager.AddGenericParameter(Resource.LightMesh_Geo_Name, Resource.LightMesh_Geo_Nickname, Resource.LightMesh_Geo_Description, GH_ParamAccess.item);

            base.RegisterInputParams(pManager);
        }

        /// <seealso cref="GH_Component.RegisterOutputParams"/>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(Resource.Light_Light_Name, Resource.Light_Light_Nickname, Resource.Light_Light_Description, GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var light = new VRayLightMeshGoo(this, DA.Iteration);

            // The index starts at 0, so if the picker delivers nothing, the cast below gives units
            // value 0.
            int unt = 0;

            // GetData writes straight into the goo's fields, so an input that provides nothing
            // keeps the constructor default, such as intensity 30.
            DA.GetData(0, ref light.on);
            DA.GetData(1, ref light.texture);
            DA.GetData(2, ref light.intensity);
            DA.GetData(3, ref unt);
            DA.GetData(4, ref light.invisible);
            DA.GetData(5, ref light.geometry);
            
            // The integer is cast without a range check, so LightUnitsList has to stay in step
            // with the LightUnits enum.
            light.units = (VRayGlobal.LightUnits)unt;

            DA.SetData(0, light);
            UpdateHashMatrix(light);
        }
    }
}
