/*
 * Replaces VRayScatterComponent3 with the current VRayScatterComponent, whose inputs line up one
 * to one. All seventeen input connections keep their indices and the single output keeps index 0.
 * No properties are copied, so only the wiring carries over.
 */
using System;
using Grasshopper.Kernel;

namespace VRayForGrasshopper.Legacy
{
    public class VRayScatterComponent3Upgrader : VRayComponentUpgrader
    {
        public VRayScatterComponent3Upgrader() : base(
            new DateTime(2024, 7, 22, 0, 0, 0, DateTimeKind.Utc),
            "BABD0084-EE6A-4188-93EC-DAE2CC0DA996",
            "498FC00B-D88E-4D2E-9E35-AF680D8434DA")
        {
        }

        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var oldComponent = target as VRayScatterComponent3;
            var newComponent = new VRayForGrasshopper.VRayScatterComponent();

            // Every row maps an index to itself. If the new component's input order changes, these
            // rows must change with it.
            RewireIncomming(oldComponent, newComponent, new int[,]{
                { 0, 0 },
                { 1, 1 },
                { 2, 2 },
                { 3, 3 },
                { 4, 4 },
                { 5, 5 },
                { 6, 6 },
                { 7, 7 },
                { 8, 8 },
                { 9, 9 },
                { 10, 10 },
                { 11, 11 },
                { 12, 12 },
                { 13, 13 },
                { 14, 14 },
                { 15, 15 },
                { 16, 16 },
            });
            RewireOutgoing(oldComponent, newComponent, new int[,]{
                { 0, 0 },
            });

            return Replace(document, oldComponent, newComponent);
        }
    }
}
