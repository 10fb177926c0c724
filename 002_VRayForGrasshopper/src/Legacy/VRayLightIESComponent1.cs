/*
 * Declares the first version of the IES light node, kept so saved documents still open and can
 * then be upgraded. It only registers its pins, and their index order is exactly what
 * VRayLightIESComponent1Upgrader relies on when it remaps wires.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace VRayForGrasshopper.Legacy
{
    /// <summary>
    /// The first version of VRLightIES light component.
    /// </summary>
    public class VRayLightIESComponent1 : VRayComponent
    {
        /// <summary>
        /// This GUID is the source GUID listed in VRayLightIESComponent1Upgrader, so the two must
        /// match.
        /// </summary>
        public VRayLightIESComponent1() :
            base(
                    "LightIES",
                    "Lighting",
                    "1ED8ADE2-FAB0-4826-BA29-FD4C07EB5147",
                    Resource.Light_IES
                )
        { }

        /// <summary>
        /// The upgrader maps these inputs by position, indices 0 through 7, so the order here must
        /// not change.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            // This input and the next are the two point pins (indices 1 and 2). During an upgrade
            // they are routed into the converter cluster instead of the new node.
            pManager.AddPointParameter("", "", "", GH_ParamAccess.item);
            pManager.AddPointParameter("", "", "", GH_ParamAccess.item);
            pManager.AddParameter(new VRayDefaultFilePicker(), "", "", "", GH_ParamAccess.item);
            pManager.AddColourParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            pManager.AddParameter(new VRayOptionPicker<GH_Integer>(), "", "", "", GH_ParamAccess.item);
            // This is index 7, the last input, which the upgrader moves to index 6 on the new
            // node.
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
        }
    }
}
