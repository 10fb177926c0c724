/*
 * Replaces a VRayLightRigSimpleCluster1 with a VRayLightRigSimpleCluster, carrying inputs and both
 * outputs across by index before Replace swaps them.
 */
using System;
using Grasshopper.Kernel;

namespace VRayForGrasshopper.Legacy
{
    public class VRayLightRigSimpleCluster1Upgrader : VRayComponentUpgrader
    {
        public VRayLightRigSimpleCluster1Upgrader() : base(
            new DateTime(2023, 6, 12, 0, 0, 0, DateTimeKind.Utc),
            "415ECC26-55F8-4E1C-AB35-35D17546D843",
            "75377EA6-1C61-4DDD-AED9-45B0EEF059BD")
        {
        }

        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var old = target as VRayLightRigSimpleCluster1;
            var upgraded = new VRayLightRigSimpleCluster();

            // Inputs 1 and 2 trade places, as do 4 and 5; for example, cluster input 1 (colour)
            // goes to new 2. Inputs 0, 3 and 6 keep their index.
            RewireIncomming(old, upgraded, new[,]
            {
                {0, 0}, {1, 2}, {2, 1}, {3, 3}, {4, 5}, {5, 4},  {6, 6}
            });

            RewireOutgoing(old, upgraded, new [,]
            {
                {0, 0}, {1, 1}
            });

            return Replace(document, old, upgraded);
        }
    }
}
