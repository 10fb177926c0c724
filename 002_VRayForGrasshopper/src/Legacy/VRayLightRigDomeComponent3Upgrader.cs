/*
 * Replaces a VRayLightRigDomeComponent3 with a VRayLightRigDomeCluster1. Inputs are remapped by
 * index. Each downstream renderer (exportFile) then gets both cluster outputs on its inputs 6 and
 * 8 instead of old output 0, and Replace swaps the objects.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;

namespace VRayForGrasshopper.Legacy
{
    public class VRayLightRigDomeComponent3Upgrader : VRayComponentUpgrader
    {
        public VRayLightRigDomeComponent3Upgrader() : base(
            new DateTime(2023, 3, 20, 0, 0, 0, DateTimeKind.Utc),
            "EAF0D75B-F5BE-4733-A057-EBB754658286",
            "D6A261A4-661C-4B80-B46C-5FB2BBA37717")
        {
        }

        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var old = target as VRayLightRigDomeComponent3;
            var upgraded = new VRayLightRigDomeCluster1();

            // Inputs 1 and 5 trade places so that types line up: old 1 (boolean) goes to new 5
            // (boolean), and old 5 (number) goes to new 1 (number).
            RewireIncomming(old, upgraded, new[,]
            {
                {0, 0}, {1, 5}, {2, 2}, {3, 3}, {4, 4}, {5, 1}, {6, 6}
            });

            var exportFile = new Guid("F8780273-89F7-4EFF-966B-F8F0A15A77D4"); // the current renderer: lights 6, environment 8
            var lats = new List<IGH_Param>();

            foreach(var rcp in old.Params.Output[0].Recipients)
            {
                var att = rcp.Attributes.Parent;
                if (att == null || att.DocObject.ComponentGuid != exportFile) continue;
                var comp = att.DocObject as IGH_Component;
                comp.Params.Input[6].AddSource(upgraded.Params.Output[0]);
                comp.Params.Input[8].AddSource(upgraded.Params.Output[1]);
                lats.Add(rcp);
            }
            // This is a second pass so that old output 0's Recipients list is not changed while
            // the loop above walks it.
            foreach (var lat in lats)
            {
                lat.RemoveSource(old.Params.Output[0]);
            }
            

            return Replace(document, old, upgraded);
        }
    }
}
