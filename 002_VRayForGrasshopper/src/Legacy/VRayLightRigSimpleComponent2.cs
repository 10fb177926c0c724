/*
 * Retired second simple rig, loadable under its old GUID in Lighting. It derives from
 * VRayComponent rather than VRayLightRig. It declares eight item inputs, with no list input, and
 * one generic output, in the order its upgrader maps.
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
    public class VRayLightRigSimpleComponent2 : VRayComponent
    {
        public VRayLightRigSimpleComponent2() : base(
            "RigSimple",
            "Lighting",
            "74300155-08E8-418E-B11F-DF963B66CFE0",
            Resource.LightRig_Simple)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            // The upgrade to VRayLightRigSimpleComponent3 drops this input at index 2, along with
            // its wires.
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            // From index 3 onward each input moves down one place on upgrade, so this colour lands
            // at input 2.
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
