/*
 * Replaces a VRayLightRigDomeCluster1 with a VRayLightRigDomeCluster, carrying inputs and both
 * outputs across by index before Replace swaps them.
 */
using System;
using Grasshopper.Kernel;

namespace VRayForGrasshopper.Legacy
{
    public class VRayLightRigDomeCluster1Upgrader : VRayComponentUpgrader
    {
        public VRayLightRigDomeCluster1Upgrader() : base(
            new DateTime(2023, 6, 12, 0, 0, 0, DateTimeKind.Utc),
            "D6A261A4-661C-4B80-B46C-5FB2BBA37717",
            "58F3CFB5-3BCF-4902-A321-7B82AFE4D4CB")
        {
        }

        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var old = target as VRayLightRigDomeCluster1;
            var upgraded = new VRayLightRigDomeCluster();

            // Cluster input 1 (number) goes to new input 5 and input 5 (boolean) goes to new input
            // 1. Inputs 0, 2, 3, 4 and 6 keep their index.
            RewireIncomming(old, upgraded, new[,]
            {
                {0, 0}, {1, 5}, {2, 2}, {3, 3}, {4, 4}, {5, 1}, {6, 6}
            });

            RewireOutgoing(old, upgraded, new [,]
            {
                {0, 0}, {1, 1}
            });

            return Replace(document, old, upgraded);
        }
    }
}
