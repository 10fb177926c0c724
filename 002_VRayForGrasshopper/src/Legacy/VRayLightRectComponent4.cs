/*
 * A rectangle-light component that only registers its inputs and output, so saved definitions
 * containing it still load with every connection at the same index. The nine inputs are, in order,
 * a boolean, a plane, a colour, a number, a boolean, an option picker holding integers, and three
 * numbers. The single output is generic.
 */
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;

namespace VRayForGrasshopper.Legacy
{
    public class VRayLightRectComponent4 : VRayComponent
    {
        /// <summary>
        /// The id string is how saved definitions find this component, so it must not change.
        /// </summary>
        public VRayLightRectComponent4() : base(
            "LightRect",
            "Lighting",
            "7CE54E08-0016-4AE0-8852-2AF8FE97A3F4",
            Resource.Light_Rect)
        {
        }
        
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Inputs have empty names, so only their order identifies them. Inserting or
            // reordering one shifts every later index.
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddPlaneParameter("", "", "", GH_ParamAccess.item);
            pManager.AddColourParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddParameter(new VRayOptionPicker<GH_Integer>(), "", "", "", GH_ParamAccess.item);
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
