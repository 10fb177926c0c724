/*
 * Two retired proxy-scene component layouts that Grasshopper can still deserialize, plus an
 * upgrader that turns VRayProxySceneComponent2 into VRayProxySceneComponent. The legacy classes
 * only register their inputs and outputs. The upgrader's index maps count positions in that
 * registration order, so the order must not change. On upgrade, the replacement is built, the
 * legacy component's wires are moved onto it by index, and Replace swaps it into the document.
 */
using Grasshopper.Kernel;
using System;
using VRayForGrasshopper.Resources;

namespace VRayForGrasshopper.Legacy
{
    /// <summary>
    /// Has the same first four inputs as VRayProxySceneComponent2, which adds a fifth boolean input
    /// and a second output of box type.
    /// </summary>
    public class VRayProxySceneComponent1 : VRayComponent
    {
        public VRayProxySceneComponent1()
            : base("ProxyScene", "Geometry", "8942933C-8A71-45E5-8D81-3674C110BF36", Resource.VRScene)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new VRayDefaultFilePicker(), "", "", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddPlaneParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
        }
    }

    public class VRayProxySceneComponent2Upgrader : VRayComponentUpgrader
    {
        /// <summary>
        /// The first id equals the one VRayProxySceneComponent2 passes to its base constructor, and
        /// Upgrade casts to that same class, which ties the two together.
        /// </summary>
        public VRayProxySceneComponent2Upgrader()
            : base(new(2024, 1, 5, 0, 0, 0, DateTimeKind.Utc), "B9203C11-0603-4E0C-8561-1FE7E300EB2F", "9C7DE27F-1EFC-410E-8AAA-A1E7EC27CE2B") { }

        /// <summary>
        /// Actual code for component migration.
        /// </summary>
        /// <param name="target">Instance of the legacy component from the document.</param>
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var subject = target as VRayProxySceneComponent2;
            var modern = new VRayForGrasshopper.VRayProxySceneComponent();

            // Each row pairs a legacy input index (first column) with a replacement input index.
            // All five inputs, 0 to 4, keep their positions.
            RewireIncomming(subject, modern, new[,] { { 0, 0 }, { 1, 1 }, { 2, 2 }, { 3, 3 }, { 4, 4 } });
            // Only output 0 has a row, so wires leaving the box output at index 1 are not carried
            // across.
            RewireOutgoing(subject, modern, new[,] { { 0, 0 } });

            return Replace(document, subject, modern);
        }
    }

    public class VRayProxySceneComponent2 : VRayComponent
    {
        public VRayProxySceneComponent2()
            : base("ProxyScene", "Geometry", "B9203C11-0603-4E0C-8561-1FE7E300EB2F", Resource.VRScene)
        {
        }

        /// <summary>
        /// Index 4, the boolean added after the number input, is the fifth row of the upgrader's
        /// input map.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new VRayDefaultFilePicker(), "", "", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddPlaneParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
            pManager.AddBoxParameter("", "", "", GH_ParamAccess.item);
        }
    }
}
