/*
 * Retired dome rig cluster, loadable under its old GUID in Lighting through VRayCluster. It
 * declares seven inputs and two generic outputs. The inputs put a number at 1 and a boolean at 5,
 * the reverse of VRayLightRigDomeComponent3, which is why both upgraders on either side swap those
 * indices.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using VRayRhino;
using VRayForGrasshopper.Parameters;

namespace VRayForGrasshopper.Legacy
{
    public class VRayLightRigDomeCluster1 : VRayCluster
    {
        public VRayLightRigDomeCluster1() : base(
            "RigDome",
            "Lighting",
            "D6A261A4-661C-4B80-B46C-5FB2BBA37717",
            Resource.LightRig_Dome)
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            pManager.AddParameter(new VRayDefaultFilePicker(), "", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            var param = new VRayOptionPicker<GH_Integer>();
            pManager.AddParameter(param, "", "", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
        }

        /// <summary>
        /// The component upgrader wires these two outputs to inputs 6 and 8 of exportFile
        /// components.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
        }
    }
}
