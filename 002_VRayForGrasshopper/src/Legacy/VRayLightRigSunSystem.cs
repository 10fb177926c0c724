/*
 * Keeps a legacy sun-and-sky light rig loadable. The legacy class only re-declares the old seven
 * inputs and one output so a saved design can be read, and the upgrader moves its connections onto
 * the current rig. Rewiring runs in a fixed order. First, any renderer fed by this rig gets the
 * rig's input 6 routed straight into the renderer's input 8. Then inputs 0 to 5 and output 0 move
 * across, and only after that is the old object replaced.
 */
using System;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace VRayForGrasshopper.Legacy
{
    public class VRayLightRigSunSystemComponentUpgrader : VRayComponentUpgrader
    {
        public VRayLightRigSunSystemComponentUpgrader()
            : base(new DateTime(2019, 6, 21), "{F00F9228-9FE3-4EA4-855D-4D36916FC2D8}", "{3F6AC4AE-5BE1-4A27-8899-7641BED97677}")
        {
        }

        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // Inside this namespace, unqualified names resolve to the legacy classes, so the cast
            // picks the old rig while the next line spells out the current one. A target of any
            // other type leaves component null.
            var component = target as VRayLightRigSunSystemComponent;
            var newComponent = new VRayForGrasshopper.VRayLightRigSunSystemComponent();

            foreach (IGH_Param item in component.Params.Output[0].Recipients)
            {
                // The GUID is the one the renderer upgrader names as its second argument. For each
                // recipient whose parent has that GUID, old input 6, the list input, is wired
                // directly into that component's input 8.
                if (item.Attributes.Parent != null && item.Attributes.Parent.DocObject.ComponentGuid == new System.Guid("D55BD53D-A509-4379-A684-B322E601DFE3"))
                {
                    RewireIncomming(component,
                        document.FindComponent(item.Attributes.Parent.InstanceGuid) as VRayComponent,
                        new int[,]
                        {
                            {6,8},
                        });
                }
            }

            // Input 6 has no row here. It is only carried to a matching renderer above, so a rig
            // with no such renderer downstream keeps none of that connection.
            RewireIncomming(component,
                newComponent,
                new int[,]
                {
                    {0,0},
                    {1,1},
                    {2,2},
                    {3,3},
                    {4,4},
                    {5,5},
                });

            RewireOutgoing(component,
                newComponent,
                new int[,]
                {
                    {0,0}
                });

            return Replace(document, component, newComponent);
        }
    }


    /// <summary>
    /// Parameters keep blank names, and the upgrader refers to them only by position, so this
    /// registration order must not change.
    /// </summary>
    public class VRayLightRigSunSystemComponent : VRayLightRig
    {
        public VRayLightRigSunSystemComponent() 
            : base("RigSun", "Lighting", "{F00F9228-9FE3-4EA4-855D-4D36916FC2D8}", Resource.LightRig_SunAndSky)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddPointParameter("", "", "", GH_ParamAccess.item);
            pManager.AddPointParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            pManager.AddColourParameter("", "", "", GH_ParamAccess.item);
            pManager.AddColourParameter("", "", "", GH_ParamAccess.item);
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
        }
    }
}
