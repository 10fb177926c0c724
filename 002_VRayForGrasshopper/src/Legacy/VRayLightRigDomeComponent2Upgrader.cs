/*
 * Replaces a VRayLightRigDomeComponent2 with a VRayLightRigDomeComponent3, carrying input wires
 * across by index and keeping output 0.
 */
using System;
using Grasshopper.Kernel;

namespace VRayForGrasshopper.Legacy
{
    public class VRayLightRigDomeComponent2Upgrader : VRayComponentUpgrader
    {
        public VRayLightRigDomeComponent2Upgrader() : base(
            new DateTime(2023, 1, 23, 0, 0, 0, DateTimeKind.Utc),
            "F73F219B-7DC6-4939-AE72-093A7E09CB7C",
            "EAF0D75B-F5BE-4733-A057-EBB754658286")
        {
        }

        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var old = target as VRayLightRigDomeComponent2;
            var upgraded = new VRayLightRigDomeComponent3();

            // Each pair is {old, new}. Old 4 and 5 shift to 5 and 6, so new input 4, the option
            // picker, starts with no wires, and inputs 0 to 3 keep their index.
            RewireIncomming(old, upgraded, new[,]
            {
                {0, 0}, {1, 1}, {2, 2}, {3, 3}, {4, 5}, {5, 6}
            });
            RewireOutgoing(old, upgraded, new int[1, 2]);
            
            return Replace(document, old, upgraded);
        }
    }
}
