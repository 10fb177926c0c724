/*
 * A chain of upgraders for the rectangle light, where each step reads one legacy layout and
 * produces the next. VRayLightRectComponent1 becomes VRayLightRectComponent2, which becomes
 * VRayLightRectComponent3, which becomes VRayLightRectComponent4. The first two steps only move
 * wires by index. The third also inserts a cluster from CreateDirToPlaneMigrationCluster that
 * merges the two point inputs into the single input 1 of VRayLightRectComponent4. Each legacy
 * class declares its inputs in the exact order the next upgrader's map counts.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;
using VRayForGrasshopper.Resources;

namespace VRayForGrasshopper.Legacy
{
    public class VRayLightRectComponent1Upgrader : VRayComponentUpgrader
    {
        public VRayLightRectComponent1Upgrader()
            : base(new(2020, 8, 28, 0, 0, 0, DateTimeKind.Utc), "4178667F-AA85-4F95-89F6-4F7189338166", "8079DBDD-9A95-426F-A021-EDE85DEA8A4B") { }

        /// <summary>
        /// Actual code for component migration.
        /// </summary>
        /// <param name="target">Instance of the legacy component from the document.</param>
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var subject = target as VRayLightRectComponent1;
            var modern = new VRayLightRectComponent2();

            // The legacy number at index 6 appears in two rows, so its source is wired to both
            // replacement inputs 7 and 8. Replacement input 6, the option picker, gets no wire.
            // For example, one number slider on legacy input 6 ends up feeding both 7 and 8.
            RewireIncomming(subject, modern, new[,] { { 0, 0 }, { 1, 1 }, { 2, 2 }, { 3, 3 }, { 4, 4 }, { 5, 5 }, { 6, 7 }, { 6, 8 } });
            RewireOutgoing(subject, modern, new[,] { { 0, 0 } });

            return Replace(document, subject, modern);
        }
    }

    /// <summary>
    /// Seven inputs: a boolean, two points, a colour, a number, a boolean and a number.
    /// </summary>
    public class VRayLightRectComponent1 : VRayComponent
    {
        public VRayLightRectComponent1()
            : base("LightRect", "Lighting", "4178667F-AA85-4F95-89F6-4F7189338166", Resource.Light_Rect)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddPointParameter("", "", "", GH_ParamAccess.item);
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

    public class VRayLightRectComponent2Upgrader : VRayComponentUpgrader
    {
        public VRayLightRectComponent2Upgrader()
            : base(new(2020, 9, 23, 0, 0, 0, DateTimeKind.Utc), "8079DBDD-9A95-426F-A021-EDE85DEA8A4B", "E246E7D8-0EFA-416D-9D8C-C241828F1AEE") { }

        /// <summary>
        /// Actual code for component migration.
        /// </summary>
        /// <param name="target">Instance of the legacy component from the document.</param>
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var subject = target as VRayLightRectComponent2;
            var modern = new VRayLightRectComponent3();

            // All nine inputs keep their index. VRayLightRectComponent3 adds a tenth number input
            // at index 9, which this step leaves unwired.
            RewireIncomming(subject, modern, new[,] { { 0, 0 }, { 1, 1 }, { 2, 2 }, { 3, 3 }, { 4, 4 }, { 5, 5 }, { 6, 6 }, { 7, 7 }, { 8, 8 } });
            RewireOutgoing(subject, modern, new[,] { { 0, 0 } });

            return Replace(document, subject, modern);
        }
    }

    public class VRayLightRectComponent2 : VRayComponent
    {
        public VRayLightRectComponent2()
            : base("LightRect", "Lighting", "8079DBDD-9A95-426F-A021-EDE85DEA8A4B", Resource.Light_Rect)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddPointParameter("", "", "", GH_ParamAccess.item);
            pManager.AddPointParameter("", "", "", GH_ParamAccess.item);
            pManager.AddColourParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            // This option picker at index 6 is the slot VRayLightRectComponent1Upgrader leaves
            // without a source.
            pManager.AddParameter(new VRayOptionPicker<GH_Integer>(), "", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
        }
    }

    public class VRayLightRectComponent3Upgrader : VRayComponentUpgrader
    {
        public VRayLightRectComponent3Upgrader()
            : base(new(2022, 1, 13, 0, 0, 0, DateTimeKind.Utc), "E246E7D8-0EFA-416D-9D8C-C241828F1AEE", "7CE54E08-0016-4AE0-8852-2AF8FE97A3F4") { }

        /// <summary>
        /// Actual code for component migration.
        /// </summary>
        /// <param name="target">Instance of the legacy component from the document.</param>
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // The cast is to VRayLightRectComponent3, whose two point inputs at indices 1 and 2
            // are the ones routed through the cluster.
            var subject = target as VRayLightRectComponent3;

            // Perform any necessary conversion here
            var dirToPlane = CreateDirToPlaneMigrationCluster(document, target.Attributes);
            // If no cluster could be created, the legacy component is returned unchanged and none
            // of the rewiring below runs.
            if (dirToPlane == null)
            {
                return target;
            }

            // Create replacement
            var modern = new VRayLightRectComponent4();

            // Rewire input connections from old component to new one
            RewireIncomming(subject, dirToPlane, new[,] { { 1, 0 }, { 2, 1 } });
            // This runs before Replace, on a freshly constructed component. It works because a
            // Grasshopper component registers its parameters when it is constructed, so Input[1]
            // already exists. The cluster's output 0 becomes the source of replacement input 1.
            modern.Params.Input[1].AddSource(dirToPlane.Params.Output[0]);
            // The two points already went to the cluster, so every later legacy input shifts down
            // by one: legacy 3 goes to 2, and so on up to legacy 9 going to 8. Legacy 0 stays at
            // 0.
            RewireIncomming(subject, modern, new[,] { { 0, 0 }, { 3, 2 }, { 4, 3 }, { 5, 4 }, { 6, 5 }, { 7, 6 }, { 8, 7 }, { 9, 8 } });

            // Rewire output connections from old component to new one
            RewireOutgoing(subject, modern, new[,] { { 0, 0 } });

            // Replace old component with the new one
            return Replace(document, subject, modern);
        }
    }

    public class VRayLightRectComponent3 : VRayComponent
    {
        public VRayLightRectComponent3()
            : base("LightRect", "Lighting", "E246E7D8-0EFA-416D-9D8C-C241828F1AEE", Resource.Light_Rect)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddPointParameter("", "", "", GH_ParamAccess.item);
            pManager.AddPointParameter("", "", "", GH_ParamAccess.item);
            pManager.AddColourParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
            pManager.AddParameter(new VRayOptionPicker<GH_Integer>(), "", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            // This tenth input, at index 9, is what VRayLightRectComponent3Upgrader moves to
            // replacement index 8.
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
        }
    }
}
