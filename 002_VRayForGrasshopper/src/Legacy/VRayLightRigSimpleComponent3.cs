/*
 * Retired third simple rig, loadable under its old GUID in Lighting. It declares seven item inputs
 * and one generic output, in the order its upgrader maps: booleans at 0, 1 and 3, colours at 2 and
 * 4, and numbers at 5 and 6.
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
    public class VRayLightRigSimpleComponent3 : VRayComponent
    {
        public VRayLightRigSimpleComponent3() : base(
            "RigSimple",
            "Lighting",
            "6441BFF4-0478-4D2A-8BC3-2907BF7118A3",
            Resource.LightRig_Simple)
        {
        }

        /// <summary>
        /// The cluster upgrade swaps 1 with 2 and 4 with 5, so this order must match those pairs.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddColourParameter("", "", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddColourParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
        }
    }
}
