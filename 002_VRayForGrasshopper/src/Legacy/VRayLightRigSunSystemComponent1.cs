/*
 * Retired first sun system rig, loadable under its old GUID in Lighting. It declares one generic
 * output and seven inputs, in the positions its upgrader maps by index: a boolean, two points, a
 * number, two colours and a generic list.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI.Canvas;
using System.Windows.Forms;
using VRayRhino;

namespace VRayForGrasshopper.Legacy
{
    public class VRayLightRigSunSystemComponent1 : VRayLightRig
    {
        public VRayLightRigSunSystemComponent1() : base(
            "RigSun",
            "Lighting",
            "F00F9228-9FE3-4EA4-855D-4D36916FC2D8",
            Resource.LightRig_SunAndSky)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddPointParameter("", "", "", GH_ParamAccess.item);
            pManager.AddPointParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            pManager.AddColourParameter("", "", "", GH_ParamAccess.item);
            pManager.AddColourParameter("", "", "", GH_ParamAccess.item);
            // Index 6 has list access. On upgrade its wires go to input 8 of downstream components
            // with the matched ComponentGuid.
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
        }
    }
}
