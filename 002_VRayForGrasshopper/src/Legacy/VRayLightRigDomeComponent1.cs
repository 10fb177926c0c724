/*
 * Retired first dome rig, kept so that old definitions open. It registers under its old GUID in
 * Lighting and declares one generic output and seven inputs whose positions the upgrader relies
 * on: two booleans, a file picker, three numbers and a generic list.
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
    public class VRayLightRigDomeComponent1 : VRayLightRig
    {
        public VRayLightRigDomeComponent1() : base(
            "RigDome",
            "Lighting",
            "{55480B86-C433-4C17-BA89-8AAE318B7FE3}",
            Resource.LightRig_Dome)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddParameter(new VRayDefaultFilePicker(), "", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            // Index 6 has list access. On upgrade its wires move onto input 8 of downstream
            // exportFile components, not onto the newer rig.
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
        }
    }
}
