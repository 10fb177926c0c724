/*
 * Replaces an old instancer component with the current VRayInstancerComponent. Its four input
 * connections and its output link move to the same indices, the new component's input 4 is given a
 * fixed true value, and then the old component is swapped out.
 */
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

namespace VRayForGrasshopper.Legacy
{
    public class VRayInstancerComponent1Upgrader : VRayComponentUpgrader
    {
        public VRayInstancerComponent1Upgrader() : base(
            new DateTime(2021, 5, 12, 0, 0, 0, DateTimeKind.Utc),
            "DFA57CDD-38EA-4A73-97EF-3E2CA992999C",
            "5A7187DC-B8DE-49F3-8E11-8269B23F4F86")
        {
        }

        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var oldComponent = target as VRayInstancerComponent1;
            var newComponent = new global::VRayForGrasshopper.VRayInstancerComponent();
            RewireIncomming(oldComponent, newComponent, new int[,] { { 0, 0 }, { 1, 1 }, { 2, 2 }, { 3, 3 } });
            // new int[1, 2] is a single row of zeros, so it maps old output 0 to new output 0.
            RewireOutgoing(oldComponent, newComponent, new int[1, 2]);
            
            // Input 4 has no counterpart on the old component, so it is set explicitly rather than
            // rewired.
            var negativePatternsParam = newComponent.Params.Input[4] as GH_PersistentParam<GH_Boolean>;
            VRayGlobal.ClearAndSetPersistentData(negativePatternsParam, true);
            
            return Replace(document, oldComponent, newComponent);
        }
    }
}
