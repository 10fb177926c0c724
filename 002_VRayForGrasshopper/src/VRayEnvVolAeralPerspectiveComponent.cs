/*
 * Builds a Grasshopper node that collects a sun, visibility, height, multiplier and colour into a
 * VRayEnvVolAeralPerspective object and emits that object as its single output. Input defaults are
 * read from a freshly constructed object, so the node and the object start from the same values.
 * Each solve makes a new object tied to this component and the current iteration. It fills the
 * object from the inputs by index, sets the output, and then passes the object to
 * UpdateHashMatrix.
 */
using Grasshopper.Kernel;
using RhinoInside.Resources;
using System;
using System.Drawing;
using System.Windows.Forms;
using VRay;
using VRay.Fields;
using VRay.Plugins;
using static VRayForGrasshopper.VRayForGrasshopperPlugin;

namespace VRayForGrasshopper
{
    public class VRayEnvVolAeralPerspectiveComponent : VRayComponent
    {

        /// <summary>
        /// Members are cast to int and used as input indices, so their order must match the
        /// registration order in RegisterInputParams; inserting a member without a matching input
        /// shifts every later read.
        /// </summary>
        public enum Inputs
        {
            Sun,
            Visibility,
            Height,
            Multiplier,
            Color
        }

        public VRayEnvVolAeralPerspectiveComponent()
          : base("EnvVolAeralPerspective", "Environment", "8E83945F-865F-4F53-AB50-C3EA35F1C266",
            Resource.EnvVol_AeralPerspective, GH_Exposure.quarternary)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // This instance has no component and is used only to read default field values for the
            // inputs below.
            var tmp = new VRayEnvVolAeralPerspective(null, 0);

            pManager.AddGenericParameter(
                Resource.EnvVolAeralPerspective_Sun_Name, Resource.EnvVolAeralPerspective_Sun_Nickname,
                Resource.EnvVolAeralPerspective_Sun_Description, GH_ParamAccess.item);
            pManager.AddNumberParameter(
                Resource.EnvVolAeralPerspective_Visibility_Name, Resource.EnvVolAeralPerspective_Visibility_Nickname,
                Resource.EnvVolAeralPerspective_Visibility_Description, GH_ParamAccess.item, tmp.visibility);
            pManager.AddNumberParameter(
                Resource.EnvVolAeralPerspective_Height_Name, Resource.EnvVolAeralPerspective_Height_Nickname,
                Resource.EnvVolAeralPerspective_Height_Description, GH_ParamAccess.item, tmp.height);
            pManager.AddNumberParameter(Resource.EnvVolAeralPerspective_Multiplier_Name,
                Resource.EnvVolAeralPerspective_Multiplier_Nickname, Resource.EnvVolAeralPerspective_Multiplier_Description,
                GH_ParamAccess.item, tmp.multiplier);
            pManager.AddColourParameter(Resource.EnvVolAeralPerspective_Color_Name, Resource.EnvVolAeralPerspective_Color_Nickname,
                Resource.EnvVolAeralPerspective_Color_Description, GH_ParamAccess.item, tmp.color);


            // The node's own inputs are registered before the base call, so they take positions 0
            // to 4 as Inputs expects.
            base.RegisterInputParams(pManager);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(
                Resource.EnvVol_Volumetric_Name, Resource.EnvVol_Volumetric_Nickname,
                Resource.EnvVol_Volumetric_Description, GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var volumetric = new VRayEnvVolAeralPerspective(this, DA.Iteration);

            DA.GetData (
                (int) Inputs.Sun, ref volumetric.sun);
            DA.GetData (
                (int) Inputs.Visibility, ref volumetric.visibility);
            DA.GetData (
                (int) Inputs.Height, ref volumetric.height);
            DA.GetData (
                (int) Inputs.Multiplier, ref volumetric.multiplier);
            DA.GetData (
                (int) Inputs.Color, ref volumetric.color);

            DA.SetData (0, volumetric);
            UpdateHashMatrix (volumetric);
        }


    }
}
