/*
 * Replaces an old IES light node with the current VRayLightIESComponent. The old node's two point
 * inputs are routed through a converter cluster whose single output feeds input 1 of the new node.
 * All other inputs and the output are reconnected by index remapping, and the old node is swapped
 * for the new one in the document.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using System;

namespace VRayForGrasshopper.Legacy
{
    /// <summary>
    /// Upgrader for version 1 of VRayLightIESComponent.
    /// </summary>
    public class VRayLightIESComponent1Upgrader : VRayComponentUpgrader
    {
        /// <summary>
        /// The first GUID is the one VRayLightIESComponent1 registers, marking it as the node this
        /// upgrader handles.
        /// </summary>
        public VRayLightIESComponent1Upgrader() :
            base(
                    new DateTime(2024, 10, 8, 0, 0, 0, DateTimeKind.Utc),
                    "1ED8ADE2-FAB0-4826-BA29-FD4C07EB5147",
                    "8FCC5F8D-41D4-4011-B685-8DF10A808641"
                )
        { }

        /// <summary>
        /// Each row of a rewire table reads {old index, new index}. For example, old input 5 ends
        /// up on new input 4, because the two point inputs (1 and 2) collapse into the single
        /// converter-fed input 1.
        /// </summary>
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var oldComponent = target as VRayLightIESComponent1;
            var newComponent = new VRayLightIESComponent();

            var converter = VRayComponentUpgrader.CreateDirToPlaneMigrationCluster(document, target.Attributes);
            // If the cluster cannot be built, the old node is handed back unchanged and no
            // rewiring happens.
            if (converter == null)
                return target;
            // Old inputs 1 and 2 are the two point pins and become converter inputs 0 and 1.
            RewireIncomming(oldComponent, converter, new int[,]
            {
                    { 1, 0 },
                    { 2, 1 }
            });

            // This links the converter to the new node directly, before the remaining wires are
            // moved.
            newComponent.Params.Input[1].AddSource(converter.Params.Output[0]);

            // Old input 0 keeps index 0, and old inputs 3 to 7 shift down by one to new inputs 2
            // to 6.
            RewireIncomming(oldComponent, newComponent, new int[,]
            {
                    { 0, 0 },
                    { 3, 2 },
                    { 4, 3 },
                    { 5, 4 },
                    { 6, 5 },
                    { 7, 6 },
            });
            RewireOutgoing(oldComponent, newComponent, new int[,]
            {
                    { 0, 0 }
            });

            return Replace(document, oldComponent, newComponent);
        }
    }
}
