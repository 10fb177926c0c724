/*
 * Builds a surface-scatter configuration: each solve reads thirteen inputs into a fresh
 * VRayScatteringSurfaceGoo and sends that goo out as the only output. Three of the inputs are
 * option pickers for the integer choices (mode, slope-limit mode, grid pattern). They are built in
 * PostConstructor before registration uses them. Every default, both picker selections and
 * registered values, is read from a goo built with no component, so the goo constructor is the one
 * source of initial state. After the output is set, the goo is handed to UpdateHashMatrix from
 * VRayComponent.
 */
using Grasshopper.Kernel;
using VRay;
using VRayForGrasshopper.Controls;

namespace VRayForGrasshopper
{
    public class VRayScatteringSurfaceComponent : VRayComponent
    {
        /// <summary>
        /// The pickers are kept as fields because PostConstructor creates them and
        /// RegisterInputParams later passes these same instances to AddParameter.
        /// </summary>
        private VRayOptionPicker<Grasshopper.Kernel.Types.GH_Integer> modePicker;
        private VRayOptionPicker<Grasshopper.Kernel.Types.GH_Integer> slopeLimitModePicker;
        private VRayOptionPicker<Grasshopper.Kernel.Types.GH_Integer> gridPatternPicker;

        public VRayScatteringSurfaceComponent()
        :base
        (
            "ScatteringSurface",
            "Scatter",
            "30DD0397-AE5A-4C11-BEE4-10D9DF443F5D",
            Resource.Scattering_Surface,
            GH_Exposure.secondary
        )
        { }

        /// <summary>
        /// The pickers must exist before base.PostConstructor runs, because the Grasshopper
        /// component base registers parameters from there. A constructor body runs only after the
        /// base constructor has finished, so pickers built there would reach AddParameter as null.
        /// </summary>
        protected override void PostConstructor()
        {
            // This goo has no owning component and is only read for default values, so each
            // picker's initial selection matches the goo's own starting state.
            VRayScatteringSurfaceGoo defaults = new VRayScatteringSurfaceGoo(null);
            modePicker = new VRayOptionPicker<Grasshopper.Kernel.Types.GH_Integer>
            (
                new string[]
                {
                    Resource.ScatteringSurface_Option_Mode_Random,
                    Resource.ScatteringSurface_Option_Mode_UVGrid
                },
                defaults.mode
            );
            slopeLimitModePicker = new VRayOptionPicker<Grasshopper.Kernel.Types.GH_Integer>
            (
                new string[]
                {
                    Resource.ScatteringSurface_Option_SlopeLimitMode_Local,
                    Resource.ScatteringSurface_Option_SlopeLimitMode_World
                },
                defaults.slopeLimitMode
            );
            // This picker has three entries, while the mode and slope-limit pickers have two; its
            // starting selection is defaults.gridPattern.
            gridPatternPicker = new VRayOptionPicker<Grasshopper.Kernel.Types.GH_Integer>
            (
                new string[]
                {
                    Resource.ScatteringSurface_Option_GridPattern_Grid, 
                    Resource.ScatteringSurface_Option_GridPattern_RunningGrid,
                    Resource.ScatteringSurface_Option_GridPattern_HexGrid
                },
                defaults.gridPattern
            );

            base.PostConstructor();
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // These values become the persistent defaults of the inputs, so an unconnected input
            // still yields the same value the goo would start with.
            VRayScatteringSurfaceGoo defaults = new VRayScatteringSurfaceGoo(null);
            // A picker is added as the parameter object itself, with no default argument, because
            // it already carries its default from PostConstructor.
            pManager.AddParameter(modePicker, Resource.ScatteringSurface_Mode_Name, Resource.ScatteringSurface_Mode_Nickname, Resource.ScatteringSurface_Mode_Description, GH_ParamAccess.item);
            pManager.AddIntegerParameter(Resource.Scattering_InstanceCount_Name, Resource.Scattering_InstanceCount_Nickname, Resource.Scattering_InstanceCount_Description, GH_ParamAccess.item, defaults.instancesCount);
            pManager.AddBooleanParameter(Resource.ScatteringSurface_UseDensity_Name, Resource.ScatteringSurface_UseDensity_Nickname, Resource.ScatteringSurface_UseDensity_Description, GH_ParamAccess.item, defaults.useDensity);
            pManager.AddNumberParameter(Resource.ScatteringSurface_EdgeSize_Name, Resource.ScatteringSurface_EdgeSize_Nickname, Resource.ScatteringSurface_EdgeSize_Description, GH_ParamAccess.item, defaults.edgeSize);
            AddAColorTexParameter(pManager, Resource.ScatteringSurface_DensityMap_Name, Resource.ScatteringSurface_DensityMap_Nickname, Resource.ScatteringSurface_DensityMap_Description, GH_ParamAccess.item, defaults.densityMap);
            pManager.AddIntegerParameter(Resource.ScatteringSurface_MapChannel_Name, Resource.ScatteringSurface_MapChannel_Nickname, Resource.ScatteringSurface_MapChannel_Description, GH_ParamAccess.item, defaults.mapChannel);
            pManager.AddParameter(slopeLimitModePicker, Resource.ScatteringSurface_SlopeLimit_Name, Resource.ScatteringSurface_SlopeLimit_Nickname, Resource.ScatteringSurface_SlopeLimit_Description, GH_ParamAccess.item);
            pManager.AddIntervalParameter(Resource.ScatteringSurface_SlopeAngles_Name, Resource.ScatteringSurface_SlopeAngles_Nickname, Resource.ScatteringSurface_SlopeAngles_Description, GH_ParamAccess.item, defaults.slopeAngles);
            pManager.AddBooleanParameter(Resource.ScatteringSurface_EdgeTrimming_Name, Resource.ScatteringSurface_EdgeTrimming_Nickname, Resource.ScatteringSurface_EdgeTrimming_Description, GH_ParamAccess.item, defaults.edgeTrimming);
            pManager.AddParameter(gridPatternPicker, Resource.ScatteringSurface_GridPattern_Name, Resource.ScatteringSurface_GridPattern_Nickname, Resource.ScatteringSurface_GridPattern_Description, GH_ParamAccess.item);
            pManager.AddVectorParameter(Resource.ScatteringSurface_GridSpacing_Name, Resource.ScatteringSurface_GridSpacing_Nickname, Resource.ScatteringSurface_GridSpacing_Description, GH_ParamAccess.item, defaults.gridSpacing);
            pManager.AddVectorParameter(Resource.ScatteringSurface_GridJitter_Name, Resource.ScatteringSurface_GridJitter_Nickname, Resource.ScatteringSurface_GridJitter_Description, GH_ParamAccess.item, defaults.gridJitter);
            pManager.AddVectorParameter(Resource.ScatteringSurface_Offset_Name, Resource.ScatteringSurface_Offset_Nickname, Resource.ScatteringSurface_Offset_Description, GH_ParamAccess.item, defaults.gridOffset);

            // Base inputs are added after these thirteen, so the Inputs values 0 to 12 still
            // address this component's own parameters.
            base.RegisterInputParams(pManager);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(Resource.Scattering_Config_Name, Resource.Scattering_Config_Nickname, Resource.Scattering_Config_Description, GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // A new goo is made for each iteration and tagged with DA.Iteration, so every data
            // item processed in one solution gets its own separately identified configuration.
            VRayScatteringSurfaceGoo goo = new VRayScatteringSurfaceGoo(this, iteration: DA.Iteration);
            // When nothing is read, GetData returns false and leaves the field as it was, so the
            // constructor default stands.
            DA.GetData((int)Inputs.Mode, ref goo.mode);
            DA.GetData((int)Inputs.InstanceCount, ref goo.instancesCount);
            DA.GetData((int)Inputs.UseDensity, ref goo.useDensity);
            DA.GetData((int)Inputs.EdgeSize, ref goo.edgeSize);
            DA.GetData((int)Inputs.Density, ref goo.densityMap);
            DA.GetData((int)Inputs.MapChannel, ref goo.mapChannel);
            DA.GetData((int)Inputs.SlopeLimitation, ref goo.slopeLimitMode);
            DA.GetData((int)Inputs.SlopeAngles, ref goo.slopeAngles);
            DA.GetData((int)Inputs.EdgeTrimming, ref goo.edgeTrimming);
            DA.GetData((int)Inputs.GridPattern, ref goo.gridPattern);
            DA.GetData((int)Inputs.GridSpacing, ref goo.gridSpacing);
            DA.GetData((int)Inputs.GridJitter, ref goo.gridJitter);
            DA.GetData((int)Inputs.GridOffset, ref goo.gridOffset);

            // Inputs.Mode is 0, which is the index of the single output registered in
            // RegisterOutputParams.
            DA.SetData((int)VRayScatteringSurfaceComponent.Inputs.Mode, goo);

            UpdateHashMatrix(goo);
        }

        /// <summary>
        /// These values are used as parameter indexes, so their order must match the order of
        /// registration in RegisterInputParams; for example, GridOffset is 12, the thirteenth input
        /// added.
        /// </summary>
        public enum Inputs
        {
            Mode,
            InstanceCount,
            UseDensity,
            EdgeSize,
            Density,
            MapChannel,
            SlopeLimitation,
            SlopeAngles,
            EdgeTrimming,
            GridPattern,
            GridSpacing,
            GridJitter,
            GridOffset
        }
    }
}
