/*
 * Upgrades the legacy instancer. Its four inputs and one output are carried over at the same
 * indices. Input 4 on the new component has no old counterpart, so the upgrader gives it a
 * persistent value of true. The legacy class still solves: each iteration packs geometry and three
 * transform lists into one grouped instancer value and records a hash per input.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System;
using System.Linq;

namespace VRayForGrasshopper.Legacy
{
        public class VRayInstancerComponentUpgrader : VRayComponentUpgrader
    {
        public VRayInstancerComponentUpgrader()
            : base(new DateTime(2021, 5, 12), "DFA57CDD-38EA-4A73-97EF-3E2CA992999C", "5A7187DC-B8DE-49F3-8E11-8269B23F4F86")
        {
        }

        public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            var component = target as VRayInstancerComponent;
            var newComponent = new VRayForGrasshopper.VRayInstancerComponent();


            RewireIncomming(component, newComponent, new int[,]
            {
                { 0, 0 },
                { 1, 1 },
                { 2, 2 },
                { 3, 3 },
            });
            // new int[1, 2] is one zero row, mapping output 0 to output 0.
            RewireOutgoing(component, newComponent, new int[1, 2]);

            //set default input field value
            GH_PersistentParam<GH_Boolean> CreateInit = (newComponent.Params.Input[4] as GH_PersistentParam<GH_Boolean>);
            // Clearing first leaves exactly one stored value, true, instead of adding it next to
            // any default already present.
            CreateInit.PersistentData.Clear();
            CreateInit.SetPersistentData(true);

            return Replace(document, component, newComponent);
        }
    }

    public class VRayInstancerComponent : VRayComponent
    {
        public VRayInstancerComponent()
            : base("Instancer", "Geometry", "DFA57CDD-38EA-4A73-97EF-3E2CA992999C", Resource.Instancer)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(String.Empty, String.Empty, String.Empty, GH_ParamAccess.item);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter(String.Empty, String.Empty, String.Empty, GH_ParamAccess.list);
            pManager.AddTransformParameter(String.Empty, String.Empty, String.Empty, GH_ParamAccess.list);
            pManager.AddTransformParameter(String.Empty, String.Empty, String.Empty, GH_ParamAccess.list);
            pManager.AddTransformParameter(String.Empty, String.Empty, String.Empty, GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Each solve iteration builds its own goo, tagged with this component and the
            // iteration index.
            var data = new VRayInstancerGoo(this, DA.Iteration);

            DA.GetDataList(0, data.geometries);
            DA.GetDataList(1, data.positions);
            DA.GetDataList(2, data.rotations);
            DA.GetDataList(3, data.scales);

            data.group = true;

            DA.SetData(0, data);

            // Row i of hashMatrix follows input i and gains one hash per iteration. Transforms are
            // flattened to float arrays in row-major order before hashing, so equal matrices feed
            // equal values.
            hashMatrix[0].Add(VRayGlobal.GetHashCodeFromObjects(data.geometries));
            hashMatrix[1].Add(VRayGlobal.GetHashCodeFromObjects(data.positions.Select(tr => tr.ToFloatArray(true)).ToArray()));
            hashMatrix[2].Add(VRayGlobal.GetHashCodeFromObjects(data.rotations.Select(tr => tr.ToFloatArray(true)).ToArray()));
            hashMatrix[3].Add(VRayGlobal.GetHashCodeFromObjects(data.scales.Select(tr => tr.ToFloatArray(true)).ToArray()));
        }
    }
}
