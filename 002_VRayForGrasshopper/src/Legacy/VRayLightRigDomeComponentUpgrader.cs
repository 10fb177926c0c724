/*
 * Replaces the legacy dome rig with the current VRayLightRigDomeComponent, first sending its
 * additional-lights input elsewhere.
 */
using Grasshopper.Kernel;
using System;

namespace VRayForGrasshopper.Legacy
{
    public class VRayLightRigDomeComponentUpgrader : VRayComponentUpgrader
    {
        public VRayLightRigDomeComponentUpgrader() : base(new DateTime(2019, 6, 21), "{55480B86-C433-4C17-BA89-8AAE318B7FE3}", "{F73F219B-7DC6-4939-AE72-093A7E09CB7C}") { }

        override public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            VRayLightRigDomeComponent source = target as VRayLightRigDomeComponent;
            VRayForGrasshopper.VRayLightRigDomeComponent upgraded = new VRayForGrasshopper.VRayLightRigDomeComponent();

            // For each parameter fed by the legacy output, checks the type of the component that
            // owns it.
            foreach (IGH_Param recipient in source.Params.Output[0].Recipients)
            {
                if (recipient.Attributes.Parent != null && recipient.Attributes.Parent.DocObject.ComponentGuid == new Guid("D55BD53D-A509-4379-A684-B322E601DFE3"))
                {
                    // Wires whatever fed legacy input 6 (the additional list) straight into input
                    // 8 of each such downstream component, found by its instance id.
                    RewireIncomming(source, document.FindComponent(recipient.Attributes.Parent.InstanceGuid) as VRayForGrasshopper.VRayComponent, new int[,] { { 6, 8 } });
                }
            }

            // Inputs 0 to 5 and output 0 keep their indices; input 6 is not carried over to the
            // new rig.
            RewireIncomming(source, upgraded, new int[,] { { 0, 0 }, { 1, 1 }, { 2, 2 }, { 3, 3 }, { 4, 4 }, { 5, 5 } });
            RewireOutgoing(source, upgraded, new int[,] { { 0, 0 } });

            return Replace(document, source, upgraded);
        }
    }
}
