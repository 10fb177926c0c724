/*
 * Upgrades the legacy rectangle light. Inputs 0 to 5 keep their positions. The old last input is
 * fanned out to two inputs on the new component. The single output is carried over before the old
 * object is replaced. The legacy class only re-declares the old seven inputs and one output so
 * saved designs load.
 */
using Grasshopper.Kernel;
using System;

namespace VRayForGrasshopper.Legacy
{
    public class VRayLightRectComponentUpgrader : VRayComponentUpgrader
    {
        public VRayLightRectComponentUpgrader()
            : base(new DateTime(2020, 8, 28), "4178667F-AA85-4F95-89F6-4F7189338166", "8079DBDD-9A95-426F-A021-EDE85DEA8A4B")
        {
        }

        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var component = target as VRayLightRectComponent;
            var newComponent = new VRayLightRectComponent2();


            // Old input 6, the trailing number, appears twice. Its connection is copied into both
            // new inputs 7 and 8, and new input 6 receives nothing from the old component.
            RewireIncomming(component, newComponent, new int[,]{
                { 0, 0 },
                { 1, 1 },
                { 2, 2 },
                { 3, 3 },
                { 4, 4 },
                { 5, 5 },
                { 6, 7 },
                { 6, 8 },
            });
            // One zero row: output 0 to output 0.
            RewireOutgoing(component, newComponent, new int[1, 2]);

            return Replace(document, component, newComponent);
        }
    }


    public class VRayLightRectComponent : VRayComponent
    {
        public VRayLightRectComponent() : base("LightRect", "Lighting", "4178667F-AA85-4F95-89F6-4F7189338166", Resource.Light_Rect)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter(String.Empty, String.Empty, String.Empty, GH_ParamAccess.item);
            pManager.AddPointParameter(String.Empty, String.Empty, String.Empty, GH_ParamAccess.item);
            pManager.AddPointParameter(String.Empty, String.Empty, String.Empty, GH_ParamAccess.item);
            pManager.AddColourParameter(String.Empty, String.Empty, String.Empty, GH_ParamAccess.item);
            pManager.AddNumberParameter(String.Empty, String.Empty, String.Empty, GH_ParamAccess.item);
            pManager.AddBooleanParameter(String.Empty, String.Empty, String.Empty, GH_ParamAccess.item);
            // Index 6, the number input duplicated by the upgrader.
            pManager.AddNumberParameter(String.Empty, String.Empty, String.Empty, GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(String.Empty, String.Empty, String.Empty, GH_ParamAccess.item);
        }
    }
}
