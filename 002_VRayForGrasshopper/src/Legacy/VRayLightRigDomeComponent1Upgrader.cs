/*
 * Replaces a first dome rig with a VRayLightRigDomeComponent2. Old input 6 has no slot on the new
 * component, so its wires first go to input 8 of each downstream component whose ComponentGuid
 * equals exportFile. Inputs 0 to 5 and output 0 then move across unchanged, and Replace swaps the
 * objects.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;

namespace VRayForGrasshopper.Legacy
{
    public class VRayLightRigDomeComponent1Upgrader : VRayComponentUpgrader
    {
        public VRayLightRigDomeComponent1Upgrader() : base(
            new DateTime(2019, 6, 21, 0, 0, 0, DateTimeKind.Utc),
            "{55480B86-C433-4C17-BA89-8AAE318B7FE3}",
            "{F73F219B-7DC6-4939-AE72-093A7E09CB7C}")
        {
        }

        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var old = target as VRayLightRigDomeComponent1;
            var upgraded = new VRayLightRigDomeComponent2();

            var exportFile = new Guid("F8780273-89F7-4EFF-966B-F8F0A15A77D4");

            // Attributes.Parent is null for a recipient that has no owning component, and the
            // check below skips such recipients.
            foreach (var att in old.Params.Output[0].Recipients.Select(rcp => rcp.Attributes.Parent))
            {
                if (att != null && att.DocObject.ComponentGuid == exportFile)
                {
                    RewireIncomming(old, document.FindComponent(att.InstanceGuid), new[,]
                    {
                        {6, 8}
                    });
                }
            }


            RewireIncomming(old, upgraded, new[,]
            {
                {0, 0}, {1, 1}, {2, 2}, {3, 3}, {4, 4}, {5, 5}
            });
            // new int[1, 2] holds a single default pair {0, 0}, so output 0 maps to output 0.
            RewireOutgoing(old, upgraded, new int[1, 2]);

            return Replace(document, old, upgraded);
        }
    }
}
