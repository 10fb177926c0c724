/*
 * Upgrades VRayLightSphereComponent1 to VRayLightSphereComponent. The legacy class fixes the order
 * of six inputs and one output, and the upgrader rewires each legacy input to a replacement index
 * before calling Replace.
 */
using Grasshopper.Kernel;
using System;
using VRayForGrasshopper.Resources;

namespace VRayForGrasshopper.Legacy
{
    public class VRayLightSphereComponent1Upgrader : VRayComponentUpgrader
    {
        public VRayLightSphereComponent1Upgrader()
            : base(new(2023, 1, 23, 0, 0, 0, DateTimeKind.Utc), "FDCC22DB-83C2-4CD7-933C-8A6793C8AA49", "A681980D-5372-4628-BB8E-8919C2110942") { }

        /// <summary>
        /// Actual code for component migration.
        /// </summary>
        /// <param name="target">Instance of the legacy component from the document.</param>
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var subject = target as VRayLightSphereComponent1;
            var modern = new VRayLightSphereComponent();

            // Inputs 0 to 3 map to themselves. The boolean at legacy 4 goes to 5 and the number at
            // legacy 5 goes to 6. For example, a slider wired to legacy input 5 feeds input 6
            // after the upgrade, and replacement input 4 is left empty.
            RewireIncomming(subject, modern, new[,] { { 0, 0 }, { 1, 1 }, { 2, 2 }, { 3, 3 }, { 4, 5 }, { 5, 6 } });
            RewireOutgoing(subject, modern, new[,] { { 0, 0 } });

            return Replace(document, subject, modern);
        }
    }

    public class VRayLightSphereComponent1 : VRayComponent
    {
        public VRayLightSphereComponent1()
            : base("LightSphere", "Lighting", "FDCC22DB-83C2-4CD7-933C-8A6793C8AA49", Resource.Light_Sphere)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddPointParameter("", "", "", GH_ParamAccess.item);
            pManager.AddColourParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
        }
    }
}
