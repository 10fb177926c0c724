/*
 * Defines an older scattering-surface node so that documents saved with it still load. It only
 * declares its pins: twelve inputs and one generic output, all with empty names. It has no solving
 * logic of its own, so any behaviour it has comes from VRayComponent.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace VRayForGrasshopper.Legacy
{
    /// <summary>
    /// Legacy component version for the VRayScatteringSurfaceComponent.
    /// </summary>
    public class VRayScatteringSurfaceComponent1 : VRayComponent
    {
        /// <summary>
        /// The GUID passed here identifies this node in saved documents, so it must stay unchanged
        /// for old files to keep resolving to this class.
        /// </summary>
        public VRayScatteringSurfaceComponent1() :
            base(
                    "ScatteringSurface",
                    "Scatter",
                    "E45F5E80-A243-4D74-B00D-B868C1DF1DA6",
                    Resource.Scattering_Surface
                )
        { }

        /// <summary>
        /// Registration order fixes each input's index, and stored wires attach by that index.
        /// Inserting, removing or reordering an entry would shift every later pin.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new VRayOptionPicker<GH_Integer>(), "", "", "", GH_ParamAccess.item);
            pManager.AddIntegerParameter("", "", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            // Unlike the other inputs, this colour-texture pin is added through a static helper on
            // VRayComponent rather than directly on pManager.
            VRayComponent.AddAColorTexParameter(pManager, "", "", "", GH_ParamAccess.item, null);
            pManager.AddIntegerParameter("", "", "", GH_ParamAccess.item);
            pManager.AddParameter(new VRayOptionPicker<GH_Integer>(), "", "", "", GH_ParamAccess.item);
            pManager.AddIntervalParameter("", "", "", GH_ParamAccess.item);
            pManager.AddParameter(new VRayOptionPicker<GH_Integer>(), "", "", "", GH_ParamAccess.item);
            pManager.AddVectorParameter("", "", "", GH_ParamAccess.item);
            pManager.AddVectorParameter("", "", "", GH_ParamAccess.item);
            pManager.AddVectorParameter("", "", "", GH_ParamAccess.item);
        }

        /// <summary>
        /// The single output is generic, so it accepts whatever value the base class produces
        /// without type checking.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
        }
    }
}
