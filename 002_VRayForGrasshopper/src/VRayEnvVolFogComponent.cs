/*
 * Builds the Grasshopper node for volumetric fog. It registers colour, emission, distance, height,
 * GI scattering, a light-mode picker and a list of lights, and on each solve copies them into a
 * new VRayEnvVolFog that becomes the single output. Defaults come from a fresh VRayEnvVolFog, so
 * both sides share them. The Inputs enum serves both as the index of each input here and as the
 * key that VRayEnvVolFog passes to IsParamChanged.
 */
using System;
using System.Windows.Forms;
using Rhino;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using static VRayForGrasshopper.VRayForGrasshopperPlugin;
using RhinoInside.Resources;

namespace VRayForGrasshopper
{
    public class VRayEnvVolFogComponent : VRayComponent
    {



        /// <summary>
        /// Members are cast to input indices, so their order must match the registration order in
        /// RegisterInputParams.
        /// </summary>
        public enum Inputs
        {
            Color,
            Emission,
            Distance,
            Height,
            ScatterGI,
            LightMode,
            Lights
        }

        private VRayOptionPicker<GH_Integer> lightModePicker;

        public VRayEnvVolFogComponent ()
            : base ("EnvVolFog", "Environment", "18752483-8FD3-4C1D-BFA1-A624C69497BC", Resource.EnvVol_Fog,
                  GH_Exposure.quarternary)
        {

        }

        /// <summary>
        /// Grasshopper's component constructor calls PostConstructor, which registers the
        /// parameters, so the picker is built here before calling the base. If it were created in
        /// this class's constructor body, it would still be null when RegisterInputParams passes it
        /// to AddParameter.
        /// </summary>
        protected override void PostConstructor ()
        {
            var tmp = new VRayEnvVolFog (null, 0);
            // The three options are given in this order, with the fog's default lightMode as the
            // initial choice.
            lightModePicker = new VRayOptionPicker<GH_Integer> (
                new [] {
                    Resource.EnvVolFog_Option_LightMode_NoLight,
                    Resource.EnvVolFog_Option_LightMode_AllLights,
                    Resource.EnvVolFog_Option_LightMode_SpecifiedLights
                },tmp.lightMode);

            base.PostConstructor ();
        }

        protected override void RegisterInputParams (GH_InputParamManager pManager)
        {
            var tmp = new VRayEnvVolFog (null, 0);

            pManager.AddColourParameter (
                Resource.EnvVolFog_Color_Name, Resource.EnvVolFog_Color_Nickname,
                Resource.EnvVolFog_Color_Description, GH_ParamAccess.item, tmp.color);
            pManager.AddColourParameter (
                Resource.EnvVolFog_Emission_Name, Resource.EnvVolFog_Emission_Nickname,
                Resource.EnvVolFog_Emission_Description, GH_ParamAccess.item, tmp.emission);
            pManager.AddNumberParameter (
                Resource.EnvVolFog_Distance_Name, Resource.EnvVolFog_Distance_Nickname,
                Resource.EnvVolFog_Distance_Description, GH_ParamAccess.item, tmp.distance);
            pManager.AddNumberParameter (Resource.EnvVolFog_Height_Name, Resource.EnvVolFog_Height_Nickname,
            Resource.EnvVolFog_Height_Description, GH_ParamAccess.item, tmp.height);
            pManager.AddBooleanParameter (
                Resource.EnvVolFog_ScatterGI_Name, Resource.EnvVolFog_ScatterGI_Nickname,
                Resource.EnvVolFog_ScatterGI_Description, GH_ParamAccess.item, tmp.scatterGi);
            // The picker instance itself is the parameter, so the chosen option arrives as an
            // integer at the LightMode index.
            pManager.AddParameter (lightModePicker,
                Resource.EnvVolFog_LightMode_Name, Resource.EnvVolFog_LightMode_Nickname,
                Resource.EnvVolFog_LightMode_Description, GH_ParamAccess.item);
            pManager.AddGenericParameter (
                Resource.EnvVolFog_Lights_Name, Resource.EnvVolFog_Lights_Nickname,
                Resource.EnvVolFog_Lights_Description, GH_ParamAccess.list);

            base.RegisterInputParams (pManager);
        }

        protected override void RegisterOutputParams (GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter (
                Resource.EnvVol_Volumetric_Name, Resource.EnvVol_Volumetric_Nickname,
                Resource.EnvVol_Volumetric_Description, GH_ParamAccess.item);
        }

        protected override void SolveInstance (IGH_DataAccess DA)
        {
            // A new fog is made for each iteration and tagged with DA.Iteration, so each iteration
            // yields its own object.
            var fog = new VRayEnvVolFog (this, DA.Iteration);

			DA.GetData ((int)Inputs.Color, ref fog.color); 
			DA.GetData ((int)Inputs.Emission, ref fog.emission);
			DA.GetData ((int)Inputs.Distance, ref fog.distance);
			DA.GetData ((int)Inputs.Height, ref fog.height);
			DA.GetData ((int)Inputs.ScatterGI, ref fog.scatterGi);
			DA.GetData ((int)Inputs.LightMode, ref fog.lightMode);
			// GetDataList appends into the list the constructor left empty, so each solve starts
			// from no lights.
			DA.GetDataList ((int)Inputs.Lights, fog.lights);


            DA.SetData (0, fog);
            UpdateHashMatrix (fog);
        }
    }
}
