/*
 * Replaces a VRayLightRigSimpleComponent3 with a VRayLightRigSimpleCluster1. Inputs are remapped
 * by index. Each downstream renderer (exportFile) then gets both cluster outputs on its inputs 6
 * and 8 instead of old output 0, and Replace swaps the objects.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;

namespace VRayForGrasshopper.Legacy
{
    public class VRayLightRigSimpleComponent3Upgrader : VRayComponentUpgrader
    {
        public VRayLightRigSimpleComponent3Upgrader() : base(
            new DateTime(2023, 3, 20, 0, 0, 0, DateTimeKind.Utc),
            "6441BFF4-0478-4D2A-8BC3-2907BF7118A3",
            "415ECC26-55F8-4E1C-AB35-35D17546D843")
        {
        }

        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var old = target as VRayLightRigSimpleComponent3;
            var upgraded = new VRayLightRigSimpleCluster1();

            // Neighbouring pairs swap so that types line up: old 1 (boolean) goes to new 2, and
            // old 2 (colour) goes to new 1. Inputs 4 and 5 swap in the same way.
            RewireIncomming(old, upgraded, new[,]
            {
                {0, 0}, {1, 2}, {2, 1}, {3, 3}, {4, 5}, {5, 4}, {6, 6}
            });

            var exportFile = new Guid("F8780273-89F7-4EFF-966B-F8F0A15A77D4"); // the current renderer: lights 6, environment 8
            var lats = new List<IGH_Param>();

            foreach (var rcp in old.Params.Output[0].Recipients)
            {
                var att = rcp.Attributes.Parent;
                if (att == null || att.DocObject.ComponentGuid != exportFile) continue;
                var comp = att.DocObject as IGH_Component;
                comp.Params.Input[6].AddSource(upgraded.Params.Output[0]);
                comp.Params.Input[8].AddSource(upgraded.Params.Output[1]);
                lats.Add(rcp);
            }

            // This is a separate pass, because removing sources inside the loop above would change
            // the list that loop walks.
            foreach (var lat in lats)
            {
                lat.RemoveSource(old.Params.Output[0]);
            }


            return Replace(document, old, upgraded);
        }
    }
}
