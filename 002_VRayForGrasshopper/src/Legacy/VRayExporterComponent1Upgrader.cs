/*
 * Upgrades a VRayExporterComponent1 to a VRayExporterComponent. It builds the new component,
 * carries the wires of both inputs across by index, and then calls Replace to swap it in for the
 * old one in the document.
 */
using System;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Display;

namespace VRayForGrasshopper.Legacy
{
    public class VRayExporterComponent1Upgrader : VRayComponentUpgrader
    {
        /// <summary>
        /// The first GUID matches the one VRayExporterComponent1 registers.
        /// </summary>
        public VRayExporterComponent1Upgrader() : base(
            new DateTime(2019, 6, 27, 0, 0, 0, DateTimeKind.Utc),
            "A3B476D0-4371-49DF-A6AA-2BD469883A87",
            "203846F0-2859-44DC-BBEF-4D16620A485E")
        {
        }

        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var old = target as VRayExporterComponent1;
            if (old == null)
                return null;
            var upgraded = new VRayForGrasshopper.VRayExporterComponent();

            RewireIncomming(old, upgraded, new[,]
            {
                {0, 0}, {1, 1}
            });

            return Replace(document, old, upgraded);
        }
    }
}
