/*
 * Keeps the second scatter component loadable. It registers twelve inputs, with a colour texture
 * input at index 3 added to VRayScatterComponent1's layout, and two outputs. It stores a preview
 * multiplier and an adaptive-count flag alongside the base state. VRayScatterComponent2Upgrader
 * reads these properties and relies on these input indices when it splits the component into
 * VRayScatterComponent3 and helpers.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using GH_IO.Serialization;

namespace VRayForGrasshopper.Legacy
{
    public class VRayScatterComponent2 : VRayComponent
    {
        /// <summary>
        /// Starts at 1; Read replaces it with the stored value.
        /// </summary>
        public float PreviewMultiplier
        {
            get;
            set;
        } = 1f;

        /// <summary>
        /// Defaults to 2. Write and Read do not store it, so after loading it stays 2 unless set
        /// elsewhere.
        /// </summary>
        public int PreviewType
        {
            get;
            set;
        } = 2;

        public VRayScatterComponent2() : base(
            "Scatter",
            "Geometry",
            "CE29226E-70EB-4338-8617-B8B293A6DC9D",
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
            pManager.AddIntegerParameter("", "", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            // This index-3 input is the one VRayScatterComponent1Upgrader leaves unconnected.
            // Later inputs sit one index higher than in VRayScatterComponent1.
            AddAColorTexParameter(pManager, "", "", "", GH_ParamAccess.item, null);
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
            // Keys keep the spaced spelling VRayScatterComponent1 uses and must match Read
            // exactly.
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
        /// False until Read restores it.
        /// </summary>
        public bool AdaptiveCount { get; set; }
    }
}
