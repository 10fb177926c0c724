/*
 * Replaces a VRayLightRigSimpleComponent2 with a VRayLightRigSimpleComponent3, remapping input
 * wires by index and keeping output 0.
 */
using System;
using Grasshopper.Kernel;

namespace VRayForGrasshopper.Legacy
{
    public class VRayLightRigSimpleComponent2Upgrader : VRayComponentUpgrader
    {
        public VRayLightRigSimpleComponent2Upgrader() : base(
            new DateTime(2023, 3, 17, 0, 0, 0, DateTimeKind.Utc),
            "74300155-08E8-418E-B11F-DF963B66CFE0",
            "6441BFF4-0478-4D2A-8BC3-2907BF7118A3")
        {
        }

        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var old = target as VRayLightRigSimpleComponent2;
            var upgraded = new VRayLightRigSimpleComponent3();

            // Old input 2 (boolean) has no pair, so its wires are not carried over. Old inputs 3
            // to 7 each shift down by one; for example, colour 3 becomes colour 2.
            RewireIncomming(old, upgraded, new[,]
            {
                {0, 0}, {1, 1}, {3, 2}, {4, 3}, {5, 4}, {6, 5}, {7, 6}
            });
            RewireOutgoing(old, upgraded, new int[1, 2]);
            
            return Replace(document, old, upgraded);
        }
    }
}
