/*
 * Replaces a legacy camera component with VRayCameraComponent2, carrying its wires across by
 * index.
 */
using Grasshopper.Kernel;
using System;

namespace VRayForGrasshopper.Legacy
{
    public class VRayCameraComponentUpgrader : VRayComponentUpgrader
    {
        /// <summary>
        /// The first id is the legacy camera component's own id.
        /// </summary>
        public VRayCameraComponentUpgrader() : base(new DateTime(2019, 6, 21), "A260DF5E-98CD-45CD-B130-34A6F67D5585", "A6A00284-C18A-4067-801B-2ABD98170DE2") { }

        override public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            VRayCameraComponent source = target as VRayCameraComponent;
            VRayCameraComponent2 upgraded = new VRayCameraComponent2();

            // Legacy inputs 0 to 2 keep their indices and 3 to 6 shift to 5 to 8, leaving new
            // inputs 3 and 4 unwired.
            RewireIncomming(source, upgraded, new int[,] { { 0, 0 }, { 1, 1 }, { 2, 2 }, { 3, 5 }, { 4, 6 }, { 5, 7 }, { 6, 8 } });
            RewireOutgoing(source, upgraded, new int[,] { { 0, 0 }, { 1, 1 } });

            return Replace(document, source, upgraded);
        }
    }
}
