/*
 * Replaces the legacy simple rig with the current VRayLightRigSimpleComponent, rerouting inputs
 * the same way as the dome upgrader but with the additional list at index 8.
 */
using Grasshopper.Kernel;
using System;

namespace VRayForGrasshopper.Legacy
{
    public class VRayLightRigSimpleComponentUpgrader : VRayComponentUpgrader
    {
        public VRayLightRigSimpleComponentUpgrader() : base(new DateTime(2019, 6, 21), "D3A53B4F-EDDF-41AB-B7B6-AD56D2DF3793", "74300155-08E8-418E-B11F-DF963B66CFE0") { }

        override public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            VRayLightRigSimpleComponent source = target as VRayLightRigSimpleComponent;
            VRayForGrasshopper.VRayLightRigSimpleComponent upgraded = new VRayForGrasshopper.VRayLightRigSimpleComponent();

            // Visits each recipient of legacy output 0 and acts only on those whose owning
            // component has the fixed type id.
            foreach (IGH_Param recipient in source.Params.Output[0].Recipients)
            {
                if (recipient.Attributes.Parent != null && recipient.Attributes.Parent.DocObject.ComponentGuid == new Guid("D55BD53D-A509-4379-A684-B322E601DFE3"))
                {
                    // Sources of legacy input 8 are wired to input 8 of that downstream component.
                    RewireIncomming(source, document.FindComponent(recipient.Attributes.Parent.InstanceGuid) as VRayForGrasshopper.VRayComponent, new int[,] { { 8, 8 } });
                }
            }

            // Inputs 0 to 7 and output 0 move one to one; input 8 is left off the new rig.
            RewireIncomming(source, upgraded, new int[,] { { 0, 0 }, { 1, 1 }, { 2, 2 }, { 3, 3 }, { 4, 4 }, { 5, 5 }, { 6, 6 }, { 7, 7 } });
            RewireOutgoing(source, upgraded, new int[,] { { 0, 0 } });

            return Replace(document, source, upgraded);
        }
    }
}
