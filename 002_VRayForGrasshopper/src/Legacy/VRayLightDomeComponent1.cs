/*
 * Upgrades VRayLightDomeComponent1 to VRayLightDomeComponent. The legacy class registers six
 * inputs and one output, and the upgrader maps them onto the replacement by index. Inputs after
 * index 3 shift up by one, leaving input 4 of the replacement without a wire.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;
using VRayForGrasshopper.Resources;

namespace VRayForGrasshopper.Legacy
{
    public class VRayLightDomeComponent1Upgrader : VRayComponentUpgrader
    {
        public VRayLightDomeComponent1Upgrader()
            : base(new(2023, 1, 23, 0, 0, 0, DateTimeKind.Utc), "B71D4705-54F6-44BA-8913-30F668DEB77B", "7B3B1918-A0BF-4879-81C6-EEB1C0EAFD1E") { }

        /// <summary>
        /// Actual code for component migration.
        /// </summary>
        /// <param name="target">Instance of the legacy component from the document.</param>
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var subject = target as VRayLightDomeComponent1;
            var modern = new VRayLightDomeComponent();

            // Legacy inputs 0 to 3 keep their index. Legacy 4, the option picker, goes to 5, and
            // legacy 5, the plane, goes to 6. For example, a wire on the legacy plane input ends
            // up on input 6. Input 4 of the replacement receives nothing.
            RewireIncomming(subject, modern, new[,] { { 0, 0 }, { 1, 1 }, { 2, 2 }, { 3, 3 }, { 4, 5 }, { 5, 6 } });
            RewireOutgoing(subject, modern, new[,] { { 0, 0 } });

            return Replace(document, subject, modern);
        }
    }

    public class VRayLightDomeComponent1 : VRayComponent
    {
        public VRayLightDomeComponent1()
            : base("LightDome", "Lighting", "B71D4705-54F6-44BA-8913-30F668DEB77B", Resource.Light_Dome)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            AddAColorTexParameter(pManager, "", "", "", GH_ParamAccess.item, null);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            // An option picker typed on GH_Integer, added as a custom parameter object rather than
            // a plain integer input.
            pManager.AddParameter(new VRayOptionPicker<GH_Integer>(), "", "", "", GH_ParamAccess.item);
            pManager.AddPlaneParameter("", "", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
        }
    }
}
