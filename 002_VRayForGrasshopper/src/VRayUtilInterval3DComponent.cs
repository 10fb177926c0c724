/*
 * Grasshopper component that joins three one-dimensional domains into one UVWInterval and sends it
 * out through a VRayUtilInterval3DParam, producing one result per solution.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace VRayForGrasshopper
{
    /// <summary>
    /// Create UVW Interval from 3 intervals
    /// </summary>
    public class VRayUtilInterval3DComponent : GH_Component
    {
        public VRayUtilInterval3DComponent()
            : base("Construct Domain³", "Dom³",
                "Create a three-dimensional domain from three simple domains.",
                "V-Ray", "Scatter")
        {
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.tertiary | GH_Exposure.obscure; }
        }
        protected override Bitmap Icon
        {
            get { return Resource.Interval3D; }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("{C8485A2C-3901-4E9E-974E-A4C71C6B7EE0}"); }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Each axis input defaults to 0 to 1, so an unwired component outputs the unit domain
            // on all three axes.
            pManager.AddIntervalParameter(Resource.Interval3D_U_Name, Resource.Interval3D_U_Nickname, Resource.Interval3D_U_Description, GH_ParamAccess.item, new Interval(0.0, 1.0));
            pManager.AddIntervalParameter(Resource.Interval3D_V_Name, Resource.Interval3D_V_Nickname, Resource.Interval3D_V_Description, GH_ParamAccess.item, new Interval(0.0, 1.0));
            pManager.AddIntervalParameter(Resource.Interval3D_W_Name, Resource.Interval3D_W_Nickname, Resource.Interval3D_W_Description, GH_ParamAccess.item, new Interval(0.0, 1.0));
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // The raw UVWInterval set in SolveInstance reaches this custom parameter and is
            // wrapped through its PreferredCast.
            pManager.AddParameter(new VRayUtilInterval3DParam(), Resource.Interval3D_Domain_Name, Resource.Interval3D_Domain_Nickname, Resource.Interval3D_Domain_Description, GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Interval goo_U = null;
            GH_Interval goo_V = null;
            GH_Interval goo_W = null;
            // All three reads must succeed and all three intervals must be valid; otherwise no
            // output is set for this iteration and no message is raised.
            if (DA.GetData(0, ref goo_U) && DA.GetData(1, ref goo_V) && DA.GetData(2, ref goo_W) && goo_U.IsValid && goo_V.IsValid && goo_W.IsValid)
            {
                // Axes are passed on as given, without reordering; U 0 to 2, V 5 to 1 and W 0 to 0
                // come out as exactly those three intervals.
                DA.SetData(0, new UVWInterval(goo_U.Value, goo_V.Value, goo_W.Value));
            }
        }
    }
}
