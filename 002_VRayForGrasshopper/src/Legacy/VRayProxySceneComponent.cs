/*
 * Upgrades the legacy proxy scene component. Its four inputs, a file picker, a boolean, a plane
 * and a number, keep their positions, output 0 is carried over, and the old object is then
 * replaced. The legacy class only re-declares those parameters so saved designs can be read.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;

namespace VRayForGrasshopper.Legacy
{
    public class VRayProxySceneComponentUpgrader : VRayComponentUpgrader
    {
        public VRayProxySceneComponentUpgrader()
            : base(new DateTime(2020, 3, 9), "8942933C-8A71-45E5-8D81-3674C110BF36", "B9203C11-0603-4E0C-8561-1FE7E300EB2F")
        {
        }

        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var component = target as VRayProxySceneComponent;
            var newComponent = new VRayForGrasshopper.VRayProxySceneComponent();


            RewireIncomming(component, newComponent, new int[,]{
                { 0, 0 },
                { 1, 1 },
                { 2, 2 },
                { 3, 3 },
            });
            // new int[1, 2] is one row of zeros, which maps output 0 to output 0.
            RewireOutgoing(component, newComponent, new int[1, 2]);

            return Replace(document, component, newComponent);
        }
    }


    public class VRayProxySceneComponent : VRayComponent
    {
        /// <summary>
        /// Name, category and icon are the same as the legacy renderer's. Only the GUID, which
        /// matches the upgrader's first argument, tells them apart.
        /// </summary>
        public VRayProxySceneComponent() : base("Render", "Render", "8942933C-8A71-45E5-8D81-3674C110BF36", Resource.VRay)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new VRayDefaultFilePicker(), String.Empty, String.Empty, String.Empty, GH_ParamAccess.item);
            pManager.AddBooleanParameter(String.Empty, String.Empty, String.Empty, GH_ParamAccess.item);
            pManager.AddPlaneParameter(String.Empty, String.Empty, String.Empty, GH_ParamAccess.item);
            pManager.AddNumberParameter(String.Empty, String.Empty, String.Empty, GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(String.Empty, String.Empty, String.Empty, GH_ParamAccess.item);
        }
    }
}
