/*
 * Upgrades VRayLightSpotComponent1 to VRayLightSpotComponent. The legacy layout has eight inputs:
 * a boolean, two points, a colour and four numbers, plus one output. The upgrader moves wires onto
 * the replacement by index, shifting the tail of the input list by one. The legacy class must keep
 * this registration order for the map to line up.
 */
using Grasshopper.Kernel;
using System;
using VRayForGrasshopper.Resources;
using VRaySDK;

namespace VRayForGrasshopper.Legacy
{
    public class VRayLightSpotComponent1Upgrader : VRayComponentUpgrader
    {
        public VRayLightSpotComponent1Upgrader()
            : base(new(2023, 1, 23, 0, 0, 0, DateTimeKind.Utc), "5BE2E3CB-EC93-483C-83C0-5FDA45A19DF8", "8D67C434-4AE3-46EC-A228-E7D53881B06E") { }

        /// <summary>
        /// Actual code for component migration.
        /// </summary>
        /// <param name="target">Instance of the legacy component from the document.</param>
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var subject = target as VRayLightSpotComponent1;
            var modern = new VRayLightSpotComponent();

            // Inputs 0 to 4 keep their index. Legacy 5, 6 and 7, the last three number inputs,
            // move to 6, 7 and 8, which leaves replacement input 5 without a wire.
            RewireIncomming(subject, modern, new[,] { { 0, 0 }, { 1, 1 }, { 2, 2 }, { 3, 3 }, { 4, 4 }, { 5, 6 }, { 6, 7 }, { 7, 8 } });
            RewireOutgoing(subject, modern, new[,] { { 0, 0 } });

            return Replace(document, subject, modern);
        }
    }

    public class VRayLightSpotComponent1 : VRayComponent
    {
        public VRayLightSpotComponent1()
            : base("LightSpot", "Lighting", "5BE2E3CB-EC93-483C-83C0-5FDA45A19DF8", Resource.Light_Spot)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddPointParameter("", "", "", GH_ParamAccess.item);
            pManager.AddPointParameter("", "", "", GH_ParamAccess.item);
            pManager.AddColourParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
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
