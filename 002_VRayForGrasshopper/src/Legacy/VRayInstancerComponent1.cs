/*
 * Keeps the old instancer component loadable and solvable. Each solve reads a geometry list and
 * three transform lists into one VRayInstancerGoo, marks it grouped and outputs it. It then
 * appends one hash per input to the inherited hashMatrix. Hash slot i always matches input i, so
 * the input order and the hash order must stay aligned.
 */
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using VRayForGrasshopper;
using System.Linq;

namespace VRayForGrasshopper.Legacy
{
    public class VRayInstancerComponent1 : VRayComponent
    {
        public VRayInstancerComponent1() : base(
            "Instancer",
            "Geometry",
            "DFA57CDD-38EA-4A73-97EF-3E2CA992999C",
            Resource.Instancer)
        {
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.list);
            pManager.AddTransformParameter("", "", "", GH_ParamAccess.list);
            pManager.AddTransformParameter("", "", "", GH_ParamAccess.list);
            pManager.AddTransformParameter("", "", "", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // One goo is built per solve iteration and is tagged with this component and
            // DA.Iteration.
            VRayInstancerGoo mc = new VRayInstancerGoo(this, DA.Iteration);
            DA.GetDataList(0, mc.geometries);
            DA.GetDataList(1, mc.positions);
            DA.GetDataList(2, mc.rotations);
            DA.GetDataList(3, mc.scales);
            // Every instancer goo produced here has group set to true; no input controls it.
            mc.group = true;

            DA.SetData(0, mc);

            //calculating hash codes for each part of the component state
            hashMatrix[0].Add(VRayGlobal.GetHashCodeFromObjects(mc.geometries));
            
            // Each transform is flattened with ToFloatArray(true), a row-ordered float array, so
            // the hash is built from the matrix values. Rotations and scales repeat the same
            // conversion for their own slots.
            var objects = mc.positions.Select(tr => tr.ToFloatArray(true)).ToArray();
            hashMatrix[1].Add(VRayGlobal.GetHashCodeFromObjects(objects));

            objects = mc.rotations.Select(tr => tr.ToFloatArray(true)).ToArray();
            hashMatrix[2].Add(VRayGlobal.GetHashCodeFromObjects(objects));

            objects = mc.scales.Select(tr => tr.ToFloatArray(true)).ToArray();
            hashMatrix[3].Add(VRayGlobal.GetHashCodeFromObjects(objects));
        }
    }
}
