/*
 * The dome-light rig's background switch that VRayLightRigDomeCluster emits by its id (ce46b74e-...):
 * from the rig's Visible and Background Intensity it gives the texture multiplier of the background,
 * the intensity while visible, else 0. Hidden: it lives only inside the cluster.
 */
using System;
using Grasshopper.Kernel;

namespace VRayForGrasshopper
{
    public class VRayExplicitDomeRig : GH_Component
    {
        public VRayExplicitDomeRig() : base(Resource.RigDome_Name, Resource.RigDome_Nickname, Resource.RigDome_Description, "V-Ray", "Lighting") { }
        public override Guid ComponentGuid => new Guid("ce46b74e-00c9-43c4-805a-193b69ea4a11");
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter(Resource.RigDome_Visible_Name, Resource.RigDome_Visible_Nickname, Resource.RigDome_Visible_Description, GH_ParamAccess.item, true);
            pManager.AddNumberParameter(Resource.RigDome_BgIntensity_Name, Resource.RigDome_BgIntensity_Nickname, Resource.RigDome_BgIntensity_Description, GH_ParamAccess.item, 1.0);
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager) => pManager.AddNumberParameter(Resource.RigDome_TexIntensity_Name, Resource.RigDome_TexIntensity_Nickname, Resource.RigDome_TexIntensity_Description, GH_ParamAccess.item);
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool visible = true; double intensity = 1.0;
            DA.GetData(0, ref visible); DA.GetData(1, ref intensity);
            DA.SetData(0, visible ? intensity : 0.0);
        }
    }
}
