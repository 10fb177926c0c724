/*
 * Retired first simple rig, loadable under its old GUID in Lighting. It declares one generic
 * output and nine inputs: booleans, two colours and two numbers, followed by a generic list. Its
 * upgrader maps these positions by index.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using VRayRhino;
using VRayForGrasshopper.Parameters;

namespace VRayForGrasshopper.Legacy
{
    public class VRayLightRigSimpleComponent1 : VRayLightRig
    {
        public VRayLightRigSimpleComponent1() : base(
            "RigSimple",
            "Lighting",
            "D3A53B4F-EDDF-41AB-B7B6-AD56D2DF3793",
            Resource.LightRig_Simple)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddColourParameter("", "", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddColourParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            // Index 8 has list access. On upgrade its wires go to input 8 of downstream exportFile
            // components instead of the newer rig, which only has inputs 0 to 7.
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
        }
    }
}
