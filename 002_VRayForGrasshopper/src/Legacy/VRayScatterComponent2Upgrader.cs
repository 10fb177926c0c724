/*
 * Splits an old VRayScatterComponent2 into the current VRayScatterComponent3 plus helper
 * components that now produce values the old component took directly. A static geometry component,
 * two VRayUtilInterval3DComponent instances, a VRayScatteringSurfaceComponent and, if it can be
 * emitted, seedRngComponent are placed to the left of the old component. Each helper takes over
 * some old connections, gets defaults or expressions, and feeds new inputs of the replacement. The
 * helpers are added to the document before Replace swaps the scatter components.
 */
using System;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace VRayForGrasshopper.Legacy
{
    public class VRayScatterComponent2Upgrader : VRayComponentUpgrader
    {
        public VRayScatterComponent2Upgrader() : base(
            new DateTime(2023, 11, 14, 0, 0, 0, DateTimeKind.Utc),
            "CE29226E-70EB-4338-8617-B8B293A6DC9D",
            "BABD0084-EE6A-4188-93EC-DAE2CC0DA996")
        {
        }

        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var oldComponent = target as VRayScatterComponent2;
            var newComponent = new VRayScatterComponent3();

            var staticGeometryProxy = new VRayForGrasshopper.VRayStaticGeometryComponent();
            staticGeometryProxy.Attributes.Pivot = new System.Drawing.PointF(
                oldComponent.Attributes.Pivot.X - 200,
                oldComponent.Attributes.Pivot.Y - 200);
            // Old input 11, a generic list, now passes through the static geometry component,
            // whose output later feeds new input 0.
            RewireIncomming(oldComponent, staticGeometryProxy, new int[,] {
                { 11, 0 },
            });

            var objectIntervalProxy = new VRayUtilInterval3DComponent();
            objectIntervalProxy.Attributes.Pivot = new System.Drawing.PointF(
                oldComponent.Attributes.Pivot.X - 200,
                oldComponent.Attributes.Pivot.Y + 100);
            // Axes 0 and 1 are fixed to the zero interval [0,0], and only input 2 takes the old
            // input 6 interval. One old range therefore becomes a range on a single axis of a 3D
            // interval.
            var objectIntervalUParam = objectIntervalProxy.Params.Input[0] as GH_PersistentParam<GH_Interval>;
            VRayGlobal.ClearAndSetPersistentData(objectIntervalUParam, new Interval(0, 0));
            var objectIntervalVParam = objectIntervalProxy.Params.Input[1] as GH_PersistentParam<GH_Interval>;
            VRayGlobal.ClearAndSetPersistentData(objectIntervalVParam, new Interval(0, 0));
            RewireIncomming(oldComponent, objectIntervalProxy, new int[,] {
                { 6, 2 },
            });

            var surfaceIntervalProxy = new VRayUtilInterval3DComponent();
            surfaceIntervalProxy.Attributes.Pivot = new System.Drawing.PointF(
                oldComponent.Attributes.Pivot.X - 200,
                oldComponent.Attributes.Pivot.Y + 200);
            // The single old interval at input 7 feeds all three axis inputs, giving the same
            // range on each axis. Its output later feeds new input 14.
            RewireIncomming(oldComponent, surfaceIntervalProxy, new int[,] {
                { 7, 0 },
                { 7, 1 },
                { 7, 2 },
            });

            var surfaceSamplerProxy = new VRayScatteringSurfaceComponent();
            surfaceSamplerProxy.Attributes.Pivot = new System.Drawing.PointF(
                oldComponent.Attributes.Pivot.X - 400,
                oldComponent.Attributes.Pivot.Y + 300);
            var ssChannelCountParam = surfaceSamplerProxy.Params.Input[1] as GH_PersistentParam<GH_Integer>;
            VRayGlobal.ClearAndSetPersistentData(ssChannelCountParam, 1);
            var ssAuxParam = surfaceSamplerProxy.Params.Input[2] as GH_PersistentParam<GH_Boolean>;
            VRayGlobal.ClearAndSetPersistentData(ssAuxParam, true);
            var ssAuxMultiplierParam = surfaceSamplerProxy.Params.Input[3] as IGH_ExpressionParameter;
            // The expression rescales the old number from input 2 as it arrives on sampler input
            // 3. For example, 4 becomes 1/sqrt(4) = 0.5.
            ssAuxMultiplierParam.Expression = "1/sqrt(x)";
            var ssTypeParam = surfaceSamplerProxy.Params.Input[5] as GH_PersistentParam<GH_Integer>;
            VRayGlobal.ClearAndSetPersistentData(ssTypeParam, 1);
            var ssUvCoordsParam = surfaceSamplerProxy.Params.Input[6] as GH_PersistentParam<GH_Integer>;
            VRayGlobal.ClearAndSetPersistentData(ssUvCoordsParam, 1);
            RewireIncomming(oldComponent, surfaceSamplerProxy, new int[,] {
                { 2, 3 },
                { 3, 4 },
            });
            // The component is looked up by id and may be absent. In that case it is skipped,
            // sampler input 7 stays unconnected, and the old input 4 wiring is not carried over.
            IGH_Component seedRngComponent = Instances.ComponentServer.EmitObject(new Guid("d1a28e95-cf96-4936-bf34-8bf142d731bf")) as IGH_Component;
            if (seedRngComponent != null)
            {
                seedRngComponent.Attributes.Pivot = new System.Drawing.PointF(
                    surfaceSamplerProxy.Attributes.Pivot.X - 200,
                    oldComponent.Attributes.Pivot.Y + 100);
                var seedRngMinParam = seedRngComponent.Params.Input[0] as GH_PersistentParam<GH_Number>;
                VRayGlobal.ClearAndSetPersistentData(seedRngMinParam, 0.0);
                var seedRngMaxParam = seedRngComponent.Params.Input[1] as IGH_ExpressionParameter;
                // With the minimum fixed at 0, this turns the old integer option into an upper
                // bound. For example, x = 1 gives (2-1)*90-0.01 = 89.99, and x = 0 gives 179.99.
                seedRngMaxParam.Expression = "(2-x)*90-0.01";
                // Old input 4 is an integer option picker while this input takes numbers, so the
                // casting rewire converts GH_Integer to GH_Number.
                this.RewireIncommingCasted<GH_Integer, int, GH_Number, double>(oldComponent, seedRngComponent, 4, 1);
                surfaceSamplerProxy.Params.Input[7].AddSource(seedRngComponent.Params.Output[0]);
            }
            // Direct moves: integer 0 to 6, boolean 1 to 7, option picker 8 to 2, number list 9 to
            // 3, and generic list 10 to 1.
            RewireIncomming(oldComponent, newComponent, new int[,]{
                { 0, 6 },
                { 1, 7 },
                { 8, 2 },
                { 9, 3 },
                { 10, 1 },
            });
            // Old option picker 5 is cast to a number for input 13. The expression set below maps
            // x to 1-x, so 0 becomes 1 and 1 becomes 0.
            this.RewireIncommingCasted<GH_Integer, int, GH_Number, double>(oldComponent, newComponent, 5, 13);
            RewireOutgoing(oldComponent, newComponent, new int[1, 2]);

            var randomnessMinParam = newComponent.Params.Input[13] as IGH_ExpressionParameter;
            randomnessMinParam.Expression = "1-x";
            newComponent.Params.Input[0].AddSource(staticGeometryProxy.Params.Output[0]);
            newComponent.Params.Input[4].AddSource(surfaceSamplerProxy.Params.Output[0]);
            newComponent.Params.Input[11].AddSource(objectIntervalProxy.Params.Output[0]);
            newComponent.Params.Input[14].AddSource(surfaceIntervalProxy.Params.Output[0]);

            newComponent.AdaptiveCount = oldComponent.AdaptiveCount;
            newComponent.PreviewMultiplier = oldComponent.PreviewMultiplier;
            // VRayScatterComponent2's Read restores only the multiplier and the adaptive flag.
            // PreviewType therefore copies whatever the instance holds, 2 by default.
            newComponent.PreviewType = oldComponent.PreviewType;

            document.AddObject(staticGeometryProxy, false);
            document.AddObject(objectIntervalProxy, false);
            document.AddObject(surfaceIntervalProxy, false);
            document.AddObject(surfaceSamplerProxy, false);
            if (seedRngComponent != null)
            {
                document.AddObject(seedRngComponent, false);
            }
            return Replace(document, oldComponent, newComponent);
        }
    }
}
