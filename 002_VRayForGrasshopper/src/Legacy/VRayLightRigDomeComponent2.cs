/*
 * Retired second dome rig, loadable under its old GUID in Lighting. Unlike the first version it
 * has no generic list input. It declares six item inputs (two booleans, a file picker and three
 * numbers) and one generic output.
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
    public class VRayLightRigDomeComponent2 : VRayLightRig
    {
        public VRayLightRigDomeComponent2() : base(
            "RigDome",
            "Lighting",
            "F73F219B-7DC6-4939-AE72-093A7E09CB7C",
            Resource.LightRig_Dome)
        {
        }

        /// <summary>
        /// The upgrader to VRayLightRigDomeComponent3 reads these positions by index and sends
        /// inputs 4 and 5 to 5 and 6, so the order must not change.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddParameter(new VRayDefaultFilePicker(), "", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
        }
    }
}
