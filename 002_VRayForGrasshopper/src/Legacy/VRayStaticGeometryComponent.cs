/*
 * Upgrades the legacy static geometry component by carrying both inputs and its single output
 * across at the same indices and then replacing it in the document. The legacy class only
 * re-declares those parameters so old files still load.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;

namespace VRayForGrasshopper.Legacy
{
    public class VRayStaticGeometryComponentUpgrader : VRayComponentUpgrader
    {
        public VRayStaticGeometryComponentUpgrader()
            : base(new DateTime(2020, 3, 4), "7C485DDF-89C1-4467-BB44-614242BD23DA", "CE60A7D7-6561-450F-9218-A266005D230B")
        {
        }

        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // A target of any other type makes component null.
            var component = target as VRayStaticGeometryComponent;
            var newComponent = new VRayForGrasshopper.VRayStaticGeometryComponent();


            RewireIncomming(component, newComponent, new int[,]{
                { 0, 0 },
                { 1, 1 },
            });
            // One row of zeros, so output 0 maps to output 0.
            RewireOutgoing(component, newComponent, new int[1, 2]);

            return Replace(document, component, newComponent);
        }
    }


    public class VRayStaticGeometryComponent : VRayComponent
    {
        /// <summary>
        /// The GUID matches the first GUID the upgrader passes to its base.
        /// </summary>
        public VRayStaticGeometryComponent() : base("VRayGeometry", "Geometry", "7C485DDF-89C1-4467-BB44-614242BD23DA", Resource.Geometry)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
        }
    }
}
