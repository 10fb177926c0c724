/*
 * Turns three inputs (instance count, density flag, edge size) into a VRayScatteringVolumeGoo for
 * each iteration and outputs it. The registered defaults are read from a goo built with no
 * component, so they always match the goo's constructor values (1000, false, 1000.0).
 */
using Grasshopper.Kernel;

namespace VRayForGrasshopper
{
    public class VRayScatteringVolumeComponent : VRayComponent
    {
        public VRayScatteringVolumeComponent()
        :base
        (
            "ScatteringVolume",
            "Scatter",
            "FCCE8888-F902-43C0-810B-E1D25398EB10",
            Resource.Scattering_Volume,
            GH_Exposure.secondary
        )
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            VRayScatteringVolumeGoo defaultScattering = new VRayScatteringVolumeGoo(null);
            pManager.AddIntegerParameter(Resource.Scattering_InstanceCount_Name, Resource.Scattering_InstanceCount_Nickname, Resource.Scattering_InstanceCount_Description, GH_ParamAccess.item, defaultScattering.instanceCount);
            pManager.AddBooleanParameter(Resource.ScatteringVolume_UseDensity_Name, Resource.ScatteringVolume_UseDensity_Nickname, Resource.ScatteringVolume_UseDensity_Description, GH_ParamAccess.item, defaultScattering.useDensity);
            pManager.AddNumberParameter(Resource.ScatteringVolume_EdgeSize_Name, Resource.ScatteringVolume_EdgeSize_Nickname, Resource.ScatteringVolume_EdgeSize_Description, GH_ParamAccess.item, defaultScattering.edgeSize);

            // Base inputs are added after these three, so the Inputs values 0 to 2 keep addressing
            // this component's parameters.
            base.RegisterInputParams(pManager);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(Resource.Scattering_Config_Name, Resource.Scattering_Config_Nickname, Resource.Scattering_Config_Description, GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            VRayScatteringVolumeGoo goo = new VRayScatteringVolumeGoo(this, iteration: DA.Iteration);
            // An empty input makes GetData return false and leaves the constructor default in
            // place.
            DA.GetData((int)Inputs.InstanceCount, ref goo.instanceCount);
            DA.GetData((int)Inputs.UseDensity, ref goo.useDensity);
            DA.GetData((int)Inputs.EdgeSize, ref goo.edgeSize);

            // InstanceCount is 0, which is the index of the single output.
            DA.SetData((int)Inputs.InstanceCount, goo);

            UpdateHashMatrix(goo);
        }

        /// <summary>
        /// These values are used as input indexes in SolveInstance, so their order must match the
        /// order of registration.
        /// </summary>
        public enum Inputs
        {
            InstanceCount,
            UseDensity,
            EdgeSize
        }
    }
}
