/*
 * Replaces a first sun system rig with a VRayLightRigSunSystemComponent. Wires on old input 6,
 * which is not among the inputs carried to the new component, first go to input 8 of each
 * downstream component with the matching ComponentGuid. Inputs 0 to 5 and output 0 then move
 * across unchanged, and Replace swaps the objects.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;

namespace VRayForGrasshopper.Legacy
{
    public class VRayLightRigSunSystemComponent1Upgrader : VRayComponentUpgrader
    {
        public VRayLightRigSunSystemComponent1Upgrader() : base(
            new DateTime(2019, 6, 21, 0, 0, 0, DateTimeKind.Utc),
            "F00F9228-9FE3-4EA4-855D-4D36916FC2D8",
            "3F6AC4AE-5BE1-4A27-8899-7641BED97677")
        {
        }

        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var old = target as VRayLightRigSunSystemComponent1;
            var upgraded = new VRayForGrasshopper.VRayLightRigSunSystemComponent();

            foreach (var att in old.Params.Output[0].Recipients.Select(rcp => rcp.Attributes.Parent))
            {
                // Attributes.Parent is null for a recipient with no owning component, and such
                // recipients are skipped.
                if (att != null && att.DocObject.ComponentGuid == new Guid("F8780273-89F7-4EFF-966B-F8F0A15A77D4"))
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
            RewireOutgoing(old, upgraded, new int[1, 2]);

            return Replace(document, old, upgraded);
        }
    }
}
