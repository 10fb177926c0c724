/*
 * A two-step upgrade chain for proxy mesh components. VRayProxyMeshComponent1Upgrader turns
 * VRayProxyMeshComponent1 into VRayProxyMeshComponent2, and VRayProxyMeshComponent2Upgrader turns
 * that into VRayProxyMeshComponent. A document saved with the first layout can reach the current
 * one through the intermediate class. Each upgrader builds the replacement, moves wires by input
 * and output index, then calls Replace. The legacy classes exist only so their parameter lists, in
 * registration order, match what those index maps expect.
 */
using Grasshopper.Kernel;
using System;
using VRayForGrasshopper.Resources;
using VRaySDK;

namespace VRayForGrasshopper.Legacy
{
    public class VRayProxyMeshComponent1Upgrader : VRayComponentUpgrader
    {
        /// <summary>
        /// The first id matches the one VRayProxyMeshComponent1 registers, and the replacement
        /// built below is VRayProxyMeshComponent2, the next link in the chain.
        /// </summary>
        public VRayProxyMeshComponent1Upgrader()
            : base(new(2020, 3, 9, 0, 0, 0, DateTimeKind.Utc), "C7C7510C-AB70-4976-929B-CA02FE90E037", "CB811B2F-9B7E-471F-9208-21EBC4E192CC") { }

        /// <summary>
        /// Actual code for component migration.
        /// </summary>
        /// <param name="target">Instance of the legacy component from the document.</param>
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var subject = target as VRayProxyMeshComponent1;
            var modern = new VRayProxyMeshComponent2();

            // Inputs 0 to 3 keep their positions. The boolean that VRayProxyMeshComponent2 adds at
            // index 4 gets no incoming wire from this step.
            RewireIncomming(subject, modern, new[,] { { 0, 0 }, { 1, 1 }, { 2, 2 }, { 3, 3 } });
            // Only the single generic output exists on the legacy side, so one row is enough.
            RewireOutgoing(subject, modern, new[,] { { 0, 0 } });

            return Replace(document, subject, modern);
        }
    }

    /// <summary>
    /// Registers four inputs. The last is a list-access input, so it can hold several items coming
    /// from one or more wires.
    /// </summary>
    public class VRayProxyMeshComponent1 : VRayComponent
    {
        public VRayProxyMeshComponent1()
            : base("ProxyMesh", "Geometry", "C7C7510C-AB70-4976-929B-CA02FE90E037", Resource.VRMesh)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new VRayDefaultFilePicker(), "", "", "", GH_ParamAccess.item);
            pManager.AddPlaneParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            // Unlike the other inputs, this one keeps its names and description. Its list access
            // means wires moved onto index 3 of the replacement still arrive as a list.
            pManager.AddGenericParameter("anim_settings", "seq", "Parameters for mesh animation preview (for Rhino only). Connect 'VRayAnimSettings' component to this input", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
        }
    }

    public class VRayProxyMeshComponent2Upgrader : VRayComponentUpgrader
    {
        /// <summary>
        /// Starts where VRayProxyMeshComponent1Upgrader ends: the first id is the one
        /// VRayProxyMeshComponent2 passes to its base constructor.
        /// </summary>
        public VRayProxyMeshComponent2Upgrader()
            : base(new(2024, 1, 5, 0, 0, 0, DateTimeKind.Utc), "CB811B2F-9B7E-471F-9208-21EBC4E192CC", "72E6E7F2-F12D-465D-8E2B-16429695B64D") { }

        /// <summary>
        /// Actual code for component migration.
        /// </summary>
        /// <param name="target">Instance of the legacy component from the document.</param>
        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var subject = target as VRayProxyMeshComponent2;
            var modern = new VRayForGrasshopper.VRayProxyMeshComponent();

            // All five inputs map onto the same indices, 0 to 4, including the boolean at 4 that
            // the previous step left unwired.
            RewireIncomming(subject, modern, new[,] { { 0, 0 }, { 1, 1 }, { 2, 2 }, { 3, 3 }, { 4, 4 } });
            // The box output at index 1 has no row, so only wires from output 0 follow the
            // upgrade.
            RewireOutgoing(subject, modern, new[,] { { 0, 0 } });

            return Replace(document, subject, modern);
        }
    }

    public class VRayProxyMeshComponent2 : VRayComponent
    {
        public VRayProxyMeshComponent2()
            : base("ProxyMesh", "Geometry", "CB811B2F-9B7E-471F-9208-21EBC4E192CC", Resource.VRMesh)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new VRayDefaultFilePicker(), "", "", "", GH_ParamAccess.item);
            pManager.AddPlaneParameter("", "", "", GH_ParamAccess.item);
            pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
            pManager.AddGenericParameter("anim_settings", "seq", "Parameters for mesh animation preview (for Rhino only). Connect 'VRayAnimSettings' component to this input", GH_ParamAccess.list);
            // This boolean at index 4 is the only input added over VRayProxyMeshComponent1.
            pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
            pManager.AddBoxParameter("", "", "", GH_ParamAccess.item);
        }
    }
}
