/*
 * Upgrades the legacy proxy mesh component. Its four inputs, a file picker, a plane, a number and
 * a generic list, move to the same indices, output 0 is carried over, and the old object is
 * replaced in the document. The legacy class exists only to re-declare those parameters for
 * loading.
 */
using Grasshopper.Kernel;
using System;

namespace VRayForGrasshopper.Legacy
{
    public class VRayProxyMeshComponentUpgrader : VRayComponentUpgrader
    {
        public VRayProxyMeshComponentUpgrader()
            : base(new DateTime(2020, 3, 9), "C7C7510C-AB70-4976-929B-CA02FE90E037", "CB811B2F-9B7E-471F-9208-21EBC4E192CC")
        {
        }

        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var component = target as VRayProxyMeshComponent;
            var newComponent = new VRayForGrasshopper.VRayProxyMeshComponent();


            RewireIncomming(component, newComponent, new int[,]{
                { 0, 0 },
                { 1, 1 },
                { 2, 2 },
                { 3, 3 },
            });
            // A single zero-filled row, so output 0 maps to output 0.
            RewireOutgoing(component, newComponent, new int[1, 2]);

            return Replace(document, component, newComponent);
        }
    }


    public class VRayProxyMeshComponent : VRayComponent
    {
        /// <summary>
        /// The GUID matches the first GUID the upgrader passes to its base.
        /// </summary>
        public VRayProxyMeshComponent() : base("Render", "Render", "C7C7510C-AB70-4976-929B-CA02FE90E037", Resource.VRMesh)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new VRayDefaultFilePicker(), String.Empty, String.Empty, String.Empty, GH_ParamAccess.item);
            pManager.AddPlaneParameter(String.Empty, String.Empty, String.Empty, GH_ParamAccess.item);
            pManager.AddNumberParameter(String.Empty, String.Empty, String.Empty, GH_ParamAccess.item);
            pManager.AddGenericParameter(String.Empty, String.Empty, String.Empty, GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(String.Empty, String.Empty, String.Empty, GH_ParamAccess.item);
        }
    }
}
