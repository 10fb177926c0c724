/*
 * An upgrader that replaces VRayProxyCosmosComponent1 with VRayProxyCosmosComponent, plus the
 * legacy class whose seven inputs and two outputs it reads. Inputs are moved one to one by index,
 * outputs only from index 0, and then Replace swaps the new component in.
 */
using Grasshopper.Kernel;
using System;
using VRayForGrasshopper.Resources;

namespace VRayForGrasshopper.Legacy
{
    public class VRayProxyCosmosComponent1Upgrader : VRayComponentUpgrader
    {
        public VRayProxyCosmosComponent1Upgrader()
            : base(new(2024, 1, 5, 0, 0, 0, DateTimeKind.Utc), "6DFAF74E-23BE-4972-AAC5-01FD49612F26", "61E085E4-638B-4FFE-8181-7C5829887BD9") { }

        /// <summary>
        /// Actual code for component migration.
        /// </summary>
        /// <param name="target">Instance of the legacy component from the document.</param>
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var subject = target as VRayProxyCosmosComponent1;
            var modern = new VRayProxyCosmosComponent();

            // Each row pairs a legacy input index with the replacement's. All seven legacy inputs,
            // 0 to 6, keep their positions, so the replacement must have at least seven inputs in
            // the same order.
            RewireIncomming(subject, modern, new[,] { { 0, 0 }, { 1, 1 }, { 2, 2 }, { 3, 3 }, { 4, 4 }, { 5, 5 }, { 6, 6 } });
            // Output 1, the box output, has no row, so its outgoing wires are not carried across.
            RewireOutgoing(subject, modern, new[,] { { 0, 0 } });

            return Replace(document, subject, modern);
        }
    }

    public class VRayProxyCosmosComponent1 : VRayComponent
    {
        public VRayProxyCosmosComponent1()
            : base("ProxyCosmos", "Geometry", "6DFAF74E-23BE-4972-AAC5-01FD49612F26", Resource.Cosmos)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The first input is added through AddCosmosIDParameter with a default
            // CosmosInterface.ID rather than through pManager directly. Its position at index 0 is
            // still what the upgrader relies on.
            AddCosmosIDParameter(pManager, "", "", "", GH_ParamAccess.item, default(CosmosInterface.ID));
            pManager.AddPlaneParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            pManager.AddColourParameter("", "", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
            pManager.AddBoxParameter("", "", "", GH_ParamAccess.item);
        }
    }
}
