/*
 * Retired third dome rig, loadable under its old GUID in Lighting. It declares seven item inputs,
 * with an integer option picker added at index 4 ahead of the last two numbers, and one generic
 * output, in the order its upgrader maps.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.FileIO;
using Rhino;
using Rhino.Geometry;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using VRayRhino;
using VRayForGrasshopper.Parameters;

namespace VRayForGrasshopper.Legacy
{
    public class VRayLightRigDomeComponent3 : VRayLightRig
    {
        public VRayLightRigDomeComponent3() : base(
            "RigDome",
            "Lighting",
            "EAF0D75B-F5BE-4733-A057-EBB754658286",
            Resource.LightRig_Dome)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddParameter(new VRayDefaultFilePicker(), "", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            // Index 4 gets no wires from a VRayLightRigDomeComponent2 upgrade, and the next
            // upgrade keeps it at cluster input 4.
            var param = new VRayOptionPicker<GH_Integer>();
            pManager.AddParameter(param, "", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
        }
    }
}
