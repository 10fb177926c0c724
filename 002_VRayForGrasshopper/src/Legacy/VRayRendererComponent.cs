/*
 * Upgrades the legacy renderer to the current one. Inputs are mapped by the table below, which
 * leaves new input 8 (environment) free. The loop then fills that slot directly from each
 * light rig wired into old input 7, taking the rig's own input at an index that depends on the rig
 * type. The legacy class only re-declares the old eleven inputs and one output so saved files can
 * be read.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;

namespace VRayForGrasshopper.Legacy
{
    public class VRayRendererComponentUpgrader : VRayComponentUpgrader
    {
        public VRayRendererComponentUpgrader()
            : base(new DateTime(2019, 6, 21), "7FA19F45-03EE-4A74-B9A6-55162C2C6001", "F8780273-89F7-4EFF-966B-F8F0A15A77D4")
        {
        }

        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // A target that is not the legacy renderer leaves component null.
            var component = target as VRayRendererComponent;
            var newComponent = new VRayForGrasshopper.VRayRendererComponent();

            // The current renderer has one option picker fewer: old 4..8 move down one, 9 and 10 stay.
            RewireIncomming(component, newComponent, new int[,]
            {
                { 0, 0 },
                { 1, 1 },
                { 2, 2 },
                { 4, 3 },
                { 5, 4 },
                { 6, 5 },
                { 7, 6 },
                { 8, 7 },
                { 9, 9 },
                { 10, 10 },
            });

            // new int[1, 2] is a single row of zeros, so this carries output 0 to output 0.
            RewireOutgoing(component, newComponent, new int[1, 2]);

            foreach (var source in component.Params.Input[7].Sources)
            {
                // A source whose parent is not a VRayLightRig yields null here, fails every type
                // test below and is skipped by keeping index at -1.
                var rig = document.FindComponent(source.Attributes.GetTopLevel.InstanceGuid) as VRayLightRig;

                var index = -1;
                // Example: a simple rig wired into old input 7 has its input 8 connected to new
                // input 8, while a sun or dome rig contributes its input 6. The unqualified
                // sun-system name here is the legacy class.
                if (rig is VRayLightRigSimpleComponent1)
                    index = 8;
                else if (rig is VRayLightRigSunSystemComponent1)
                    index = 6;
                else if (rig is VRayLightRigDomeComponent1)
                    index = 6;

                if (index != -1)
                {
                    RewireIncomming(rig,newComponent, new int[,]
                    {
                        { index, 8 },
                    });
                }
            }
            

            return Replace(document, component, newComponent);
        }
    }


    /// <summary>
    /// The upgrader maps inputs 0 to 10 by the positions registered below.
    /// </summary>
    public class VRayRendererComponent : VRayComponent
    {
        public VRayRendererComponent()
            : base("Render", "Render", "{7FA19F45-03EE-4A74-B9A6-55162C2C6001}", Resource.VRay)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new VRayOptionPicker<GH_Integer>(), "", "", "", GH_ParamAccess.item);
            pManager.AddParameter(new VRayOptionPicker<GH_Integer>(), "", "", "", GH_ParamAccess.item);
            pManager.AddParameter(new VRayOptionPicker<GH_Integer>(), "", "", "", GH_ParamAccess.item);
            pManager.AddParameter(new VRayOptionPicker<GH_Integer>(), "", "", "", GH_ParamAccess.item);
            pManager.AddParameter(new VRayDefaultFilePicker(), "", "", "", GH_ParamAccess.item);
            pManager.AddIntegerParameter(String.Empty, String.Empty, String.Empty, GH_ParamAccess.list);
            pManager.AddGenericParameter(String.Empty, String.Empty, String.Empty, GH_ParamAccess.item);
            pManager.AddGenericParameter(String.Empty, String.Empty, String.Empty, GH_ParamAccess.item);
            pManager.AddGenericParameter(String.Empty, String.Empty, String.Empty, GH_ParamAccess.list);
            pManager.AddGenericParameter(String.Empty, String.Empty, String.Empty, GH_ParamAccess.item);
            pManager.AddGenericParameter(String.Empty, String.Empty, String.Empty, GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
        }
    }
}
