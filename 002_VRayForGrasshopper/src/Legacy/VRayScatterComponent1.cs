/*
 * Keeps the first scatter component loadable. It registers eleven inputs and two outputs, and
 * stores a preview multiplier and an adaptive-count flag alongside the base state. Write and Read
 * use the same two keys. VRayScatterComponent1Upgrader copies both restored properties to the
 * newer component.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using GH_IO.Serialization;

namespace VRayForGrasshopper.Legacy
{
    public class VRayScatterComponent1 : VRayComponent
    {
        /// <summary>
        /// Starts at 1 for a new component; Read replaces it with the stored value.
        /// </summary>
        public float PreviewMultiplier {
            get;
            set;
        } = 1f;

        public VRayScatterComponent1() : base(
            "Scatter",
            "Geometry",
            "6E833B62-B250-4228-A43F-DCE06536F3EC",
            Resource.Scatter)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
            pManager.AddTransformParameter("", "", "", GH_ParamAccess.tree);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Index order matters: VRayScatterComponent1Upgrader moves inputs 3 to 10 up by one.
            pManager.AddIntegerParameter("", "", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            pManager.AddParameter(new VRayOptionPicker<GH_Integer>(), "", "", "", GH_ParamAccess.item);
            pManager.AddParameter(new VRayOptionPicker<GH_Integer>(), "", "", "", GH_ParamAccess.item);
            pManager.AddIntervalParameter("", "", "", GH_ParamAccess.item);
            pManager.AddIntervalParameter("", "", "", GH_ParamAccess.item);
            pManager.AddParameter(new VRayOptionPicker<GH_Integer>(), "", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.list);
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.list);
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.list);
        }

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            // The key strings, spaces included, must match those Read uses and those already
            // stored in saved files.
            writer.SetSingle("Preview Mult", PreviewMultiplier);
            writer.SetBoolean("Adaptive Count", AdaptiveCount);

            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);

            PreviewMultiplier = reader.GetSingle("Preview Mult");
            AdaptiveCount = reader.GetBoolean("Adaptive Count");

            return true;
        }

        /// <summary>
        /// Has no initializer, so it is false until Read restores it.
        /// </summary>
        public bool AdaptiveCount { get; set; }
    }
}
