/*
 * Retired simple rig cluster, loadable under its old GUID in Lighting through VRayCluster. It
 * declares seven inputs and two generic outputs. It puts a colour at 1 and a number at 4, where
 * VRayLightRigSimpleComponent3 had a boolean and a colour.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using VRayRhino;

namespace VRayForGrasshopper.Legacy
{
    public class VRayLightRigSimpleCluster1 : VRayCluster
    {
        public VRayLightRigSimpleCluster1() : base(
            "RigSimple",
            "Lighting",
            "415ECC26-55F8-4E1C-AB35-35D17546D843",
            Resource.LightRig_Simple)
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddColourParameter("", "", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            pManager.AddColourParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
        }

        /// <summary>
        /// After the component upgrade, output 0 and output 1 feed inputs 6 and 8 of exportFile
        /// components.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
        }
    }
}
