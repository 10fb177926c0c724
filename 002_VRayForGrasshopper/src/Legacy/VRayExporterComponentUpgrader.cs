/*
 * Replaces the legacy exporter with the current VRayExporterComponent, named with its full
 * namespace to tell it apart from the legacy class of the same name. Inputs 0 and 1 keep their
 * indices, and no outputs are rewired.
 */
using Grasshopper.Kernel;
using System;

namespace VRayForGrasshopper.Legacy
{
    public class VRayExporterComponentUpgrader : VRayComponentUpgrader
    {
        public VRayExporterComponentUpgrader() : base(new DateTime(2019, 6, 27), "A3B476D0-4371-49DF-A6AA-2BD469883A87", "203846F0-2859-44DC-BBEF-4D16620A485E") { }

        override public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            VRayExporterComponent source = target as VRayExporterComponent;
            VRayForGrasshopper.VRayExporterComponent upgraded = new VRayForGrasshopper.VRayExporterComponent();

            RewireIncomming(source, upgraded, new int[,] { { 0, 0 }, { 1, 1 } });

            return Replace(document, source, upgraded);
        }
    }
}
