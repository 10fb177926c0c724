/*
 * Replaces a VRayScatterComponent1 with a VRayScatterComponent2. Connections shift to make room
 * for the extra input the newer component has, both outputs keep their indices, and the
 * adaptive-count flag and preview multiplier are copied across.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace VRayForGrasshopper.Legacy
{
    public class VRayScatterComponent1Upgrader : VRayComponentUpgrader
    {
        public VRayScatterComponent1Upgrader() : base(
            new DateTime(2022, 2, 3, 0, 0, 0, DateTimeKind.Utc),
            "6E833B62-B250-4228-A43F-DCE06536F3EC",
            "CE29226E-70EB-4338-8617-B8B293A6DC9D")
        {
        }

        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var oldComponent = target as VRayScatterComponent1;
            var newComponent = new VRayScatterComponent2();
            // Each row pairs an old input index with a new one. Old 0 to 2 stay in place and old 3
            // to 10 move up by one to 4 to 11. That leaves new input 3, the colour texture input
            // that VRayScatterComponent2 adds, unconnected.
            RewireIncomming(oldComponent, newComponent, new int[,]{
                { 0, 0 },
                { 1, 1 },
                { 2, 2 },
                { 3, 4 },
                { 4, 5 },
                { 5, 6 },
                { 6, 7 },
                { 7, 8 },
                { 8, 9 },
                { 9, 10 },
                { 10, 11 },
            });
            RewireOutgoing(oldComponent, newComponent, new int[,]{
                { 0, 0 },
                { 1, 1 },
            });

            // Both values are available here because Read has already restored them on the old
            // component.
            newComponent.AdaptiveCount = oldComponent.AdaptiveCount;
            newComponent.PreviewMultiplier = oldComponent.PreviewMultiplier;
            
            return Replace(document, oldComponent, newComponent);
        }
    }
}
