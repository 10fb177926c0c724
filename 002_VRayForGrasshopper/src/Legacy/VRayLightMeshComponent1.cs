/*
 * Upgrades VRayLightMeshComponent1 to VRayLightMeshComponent by moving its five input wires and
 * its one output wire onto the replacement by index, then swapping it in with Replace. The legacy
 * class only declares the parameter layout that the index map reads.
 */
using Grasshopper.Kernel;
using System;
using VRayForGrasshopper.Resources;

namespace VRayForGrasshopper.Legacy
{
    public class VRayLightMeshComponent1Upgrader : VRayComponentUpgrader
    {
        public VRayLightMeshComponent1Upgrader()
            : base(new(2023, 1, 23, 0, 0, 0, DateTimeKind.Utc), "48596A5D-0C21-4639-89FD-761A6DE0727E", "9396E430-DE48-4AD8-82B0-8B8AE1FE4055") { }

        /// <summary>
        /// Actual code for component migration.
        /// </summary>
        /// <param name="target">Instance of the legacy component from the document.</param>
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var subject = target as VRayLightMeshComponent1;
            var modern = new VRayLightMeshComponent();

            // Legacy inputs 0 to 2 stay put, while 3 and 4 move to 4 and 5. The trailing boolean
            // and generic inputs therefore land one slot later, and replacement input 3 is left
            // unwired.
            RewireIncomming(subject, modern, new[,] { { 0, 0 }, { 1, 1 }, { 2, 2 }, { 3, 4 }, { 4, 5 } });
            RewireOutgoing(subject, modern, new[,] { { 0, 0 } });

            return Replace(document, subject, modern);
        }
    }

    public class VRayLightMeshComponent1 : VRayComponent
    {
        public VRayLightMeshComponent1()
            : base("LightMesh", "Lighting", "48596A5D-0C21-4639-89FD-761A6DE0727E", Resource.Light_Mesh)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            AddAColorTexParameter(pManager, "", "", "", GH_ParamAccess.item, null);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
        }
    }
}
