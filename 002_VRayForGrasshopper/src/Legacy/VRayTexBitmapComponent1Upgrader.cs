/*
 * Replaces VRayTexBitmapComponent1 with the current VRayTexBitmapComponent. Its last four inputs
 * are routed through filePathRelayComponent, emitted by id, whose output then feeds new input 3.
 * The first three inputs and the output move across unchanged.
 */
using System;
using Grasshopper;
using Grasshopper.Kernel;

namespace VRayForGrasshopper.Legacy
{
    public class VRayTexBitmapComponent1Upgrader : VRayComponentUpgrader
    {
        public VRayTexBitmapComponent1Upgrader() : base(
            new DateTime(2023, 3, 16, 0, 0, 0, DateTimeKind.Utc),
            "2D1FE940-309B-494C-AC5B-891B4ABA2168",
            "DBC75A88-97C4-404D-A199-7EF55620B1C8")
        {
        }

        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var filePathRelayComponent = Instances.ComponentServer.EmitObject(new Guid("40985EF1-F6DE-4AE2-8D3F-BB0AB4FAC6EE")) as IGH_Component;
            // If that component cannot be emitted, the target is returned as it is and the
            // document is left unchanged.
            if (filePathRelayComponent == null)
            {
                return target;
            }

            var oldComponent = target as VRayTexBitmapComponent1;
            var newComponent = new VRayTexBitmapComponent();

            // The component is added before positioning, and its own width is used so its right
            // edge ends 90 units left of the old pivot and 60 units above it.
            document.AddObject(filePathRelayComponent, false);
            filePathRelayComponent.Attributes.Pivot = new System.Drawing.PointF(
                oldComponent.Attributes.Pivot.X - filePathRelayComponent.Attributes.Bounds.Width - 90,
                oldComponent.Attributes.Pivot.Y - 60);
            // The old integer, two vectors and angle at inputs 3 to 6 become the relay's inputs 0
            // to 3.
            RewireIncomming(oldComponent, filePathRelayComponent, new int[,] {
                { 3, 0 },
                { 4, 1 },
                { 5, 2 },
                { 6, 3 },
            });
            newComponent.Params.Input[3].AddSource(filePathRelayComponent.Params.Output[0]);

            RewireIncomming(oldComponent, newComponent, new int[,]{
                { 0, 0 },
                { 1, 1 },
                { 2, 2 },
            });
            RewireOutgoing(oldComponent, newComponent, new int[,] { { 0, 0 } });
            return Replace(document, oldComponent, newComponent);
        }
    }
}
