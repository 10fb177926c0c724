/*
 * Replaces VRayScatteringSurfaceComponent1 with the current VRayScatteringSurfaceComponent,
 * carrying over twelve input connections and the single output link.
 */
using System;
using Grasshopper.Kernel;

namespace VRayForGrasshopper.Legacy
{
    public class VRayScatteringSurfaceComponent1Upgrader : VRayComponentUpgrader
    {
        public VRayScatteringSurfaceComponent1Upgrader() : base(
            new DateTime(2024, 7, 2, 0, 0, 0, DateTimeKind.Utc),
            "E45F5E80-A243-4D74-B00D-B868C1DF1DA6",
            "30DD0397-AE5A-4C11-BEE4-10D9DF443F5D")
        {
        }

        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var oldComponent = target as VRayScatteringSurfaceComponent1;
            var newComponent = new VRayScatteringSurfaceComponent();

            // Old inputs 0 to 7 keep their indices and 8 to 11 move up by one to 9 to 12. New
            // input 8 therefore receives no connection from the old component.
            RewireIncomming(oldComponent, newComponent, new int[,]{
                { 0, 0 },
                { 1, 1 },
                { 2, 2 },
                { 3, 3 },
                { 4, 4 },
                { 5, 5 },
                { 6, 6 },
                { 7, 7 },
                { 8, 9 },
                { 9, 10 },
                { 10, 11 },
                { 11, 12 },
            });
            // The component has one output, so a single row moves its outgoing links.
            RewireOutgoing(oldComponent, newComponent, new int[,]{
                { 0, 0 },
            });

            return Replace(document, oldComponent, newComponent);
        }
    }
}
