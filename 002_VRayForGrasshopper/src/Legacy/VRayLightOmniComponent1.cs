/*
 * Upgrades VRayLightOmniComponent1 to VRayLightOmniComponent. The legacy class declares five
 * inputs (a boolean, a point, a colour and two numbers) and one output. The upgrader moves their
 * wires onto the replacement by index before Replace swaps it into the document.
 */
using Grasshopper.Kernel;
using System;
using VRayForGrasshopper.Resources;

namespace VRayForGrasshopper.Legacy
{
    public class VRayLightOmniComponent1Upgrader : VRayComponentUpgrader
    {
        public VRayLightOmniComponent1Upgrader()
            : base(new(2023, 1, 23, 0, 0, 0, DateTimeKind.Utc), "38012330-05D3-43C8-BA99-62FECC0CBB84", "44627C7D-F1B0-457F-AA7D-FFAA2A85DA3B") { }

        /// <summary>
        /// Actual code for component migration.
        /// </summary>
        /// <param name="target">Instance of the legacy component from the document.</param>
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var subject = target as VRayLightOmniComponent1;
            var modern = new VRayLightOmniComponent();

            // The first four inputs keep their positions. The second number input, legacy 4, moves
            // to index 5, so replacement input 4 starts with no wire.
            RewireIncomming(subject, modern, new[,] { { 0, 0 }, { 1, 1 }, { 2, 2 }, { 3, 3 }, { 4, 5 } });
            RewireOutgoing(subject, modern, new[,] { { 0, 0 } });

            return Replace(document, subject, modern);
        }
    }

    public class VRayLightOmniComponent1 : VRayComponent
    {
        public VRayLightOmniComponent1()
            : base("LightOmni", "Lighting", "38012330-05D3-43C8-BA99-62FECC0CBB84", Resource.Light_Omni)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddPointParameter("", "", "", GH_ParamAccess.item);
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
