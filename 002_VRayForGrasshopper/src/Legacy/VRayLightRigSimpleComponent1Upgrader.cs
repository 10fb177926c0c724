/*
 * Replaces a first simple rig with a VRayLightRigSimpleComponent2. Old input 8 has no slot on the
 * new component, so its wires first go to input 8 of each downstream component whose ComponentGuid
 * equals exportFile. Inputs 0 to 7 and output 0 then move across unchanged, and Replace swaps the
 * objects.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;

namespace VRayForGrasshopper.Legacy
{
    public class VRayLightRigSimpleComponent1Upgrader : VRayComponentUpgrader
    {
        public VRayLightRigSimpleComponent1Upgrader() : base(
            new DateTime(2019, 6, 21, 0, 0, 0, DateTimeKind.Utc),
            "D3A53B4F-EDDF-41AB-B7B6-AD56D2DF3793",
            "74300155-08E8-418E-B11F-DF963B66CFE0")
        {
        }

        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var old = target as VRayLightRigSimpleComponent1;
            var upgraded = new VRayLightRigSimpleComponent2();

            var exportFile = new Guid("F8780273-89F7-4EFF-966B-F8F0A15A77D4");

            // A recipient whose Attributes.Parent is null has no owning component, and the check
            // below skips it.
            foreach (var att in old.Params.Output[0].Recipients.Select(rcp => rcp.Attributes.Parent))
            {
                if (att != null && att.DocObject.ComponentGuid == exportFile)
                {
                    RewireIncomming(old, document.FindComponent(att.InstanceGuid), new[,]
                    {
                        {8, 8}
                    });
                }
            }


            RewireIncomming(old, upgraded, new[,]
            {
                {0, 0}, {1, 1}, {2, 2}, {3, 3}, {4, 4}, {5, 5}, {6, 6}, {7, 7}
            });
            RewireOutgoing(old, upgraded, new int[1, 2]);

            return Replace(document, old, upgraded);
        }
    }
}
