/*
 * Upgrades VRayLightRectComponent4, the layout produced by the cluster-based rectangle light step,
 * to the current VRayLightRectComponent. Its nine input wires and its one output wire are moved
 * onto the replacement by index, and Replace swaps it in.
 */
using Grasshopper.Kernel;
using Rhino.DocObjects.Custom;
using System;
using VRayForGrasshopper.Resources;
using VRaySDK;

namespace VRayForGrasshopper.Legacy
{
    public class VRayLightRectComponent4Upgrader : VRayComponentUpgrader
    {
        public VRayLightRectComponent4Upgrader()
            : base(new(2023, 1, 23, 0, 0, 0, DateTimeKind.Utc), "7CE54E08-0016-4AE0-8852-2AF8FE97A3F4", "4AA42D25-0C45-47C0-A4C7-70B9E53B40B5") { }

        /// <summary>
        /// Actual code for component migration.
        /// </summary>
        /// <param name="target">Instance of the legacy component from the document.</param>
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var subject = target as VRayLightRectComponent4;
            var modern = new VRayForGrasshopper.VRayLightRectComponent();

            // Inputs 0 to 3 keep their index, and legacy 4 to 8 move up one slot, to 5 to 9.
            // Replacement input 4 therefore starts with no wire.
            RewireIncomming(subject, modern, new[,] { { 0, 0 }, { 1, 1 }, { 2, 2 }, { 3, 3 }, { 4, 5 }, { 5, 6 }, { 6, 7 }, { 7, 8 }, { 8, 9 } });
            RewireOutgoing(subject, modern, new[,] { { 0, 0 } });

            return Replace(document, subject, modern);
        }
    }
}
