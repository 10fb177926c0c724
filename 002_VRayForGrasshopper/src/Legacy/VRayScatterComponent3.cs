/*
 * Keeps the third scatter component loadable. It registers seventeen inputs, three of them 3D
 * intervals defaulting to a new UVWInterval, and one generic output. It stores a preview
 * multiplier, an adaptive-count flag and a preview type. VRayScatterComponent2Upgrader wires into
 * this input order, and VRayScatterComponent3Upgrader maps it one to one onto the current
 * component.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using GH_IO.Serialization;

namespace VRayForGrasshopper.Legacy
{
    public class VRayScatterComponent3 : VRayComponent
    {
        public float PreviewMultiplier
        {
            get;
            set;
        } = 1f;

        /// <summary>
        /// Defaults to 2 and, unlike in VRayScatterComponent2, is written and read along with the
        /// other settings.
        /// </summary>
        public int PreviewType
        {
            get;
            set;
        } = 2;

        public VRayScatterComponent3() : base(
            "Scatter",
            "Geometry",
            "BABD0084-EE6A-4188-93EC-DAE2CC0DA996",
            Resource.Scatter)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // When this component is built by VRayScatterComponent2Upgrader, inputs 0 and 4 come
            // from the static geometry and scattering surface helpers. Inputs 11 and 14 come from
            // the interval helpers, and input 13 from the cast old option passed through 1-x.
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.list);
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.list);
            pManager.AddParameter(new VRayOptionPicker<GH_Integer>(), "", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.list);
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
            pManager.AddIntegerParameter("", "", "", GH_ParamAccess.item);
            pManager.AddIntegerParameter("", "", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            AddInterval3DParameter(pManager, "", "", "", GH_ParamAccess.item, new UVWInterval());
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            AddInterval3DParameter(pManager, "", "", "", GH_ParamAccess.item, new UVWInterval());
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            AddInterval3DParameter(pManager, "", "", "", GH_ParamAccess.item, new UVWInterval());
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.list);
        }

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            // These keys have no spaces, unlike VRayScatterComponent2's, and must stay exactly as
            // written to read files saved with this component.
            writer.SetSingle("PreviewMult", PreviewMultiplier);
            writer.SetBoolean("AdaptiveCount", AdaptiveCount);
            writer.SetInt32("PreviewType", PreviewType);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);

            PreviewMultiplier = reader.GetSingle("PreviewMult");
            AdaptiveCount = reader.GetBoolean("AdaptiveCount");
            PreviewType = reader.GetInt32("PreviewType");

            return true;
        }

        /// <summary>
        /// False until Read restores it.
        /// </summary>
        public bool AdaptiveCount { get; set; }
    }
}
