/*
 * Grasshopper component that builds a UVWInterval from six numbers, two per axis, and outputs it
 * through a VRayUtilInterval3DParam. Inputs come in pairs in the order U, V, W. Within each pair,
 * the first number becomes the start of the axis and the second its end.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace VRayForGrasshopper
{
    /// <summary>
    /// Create an Interval from six Number types
    /// </summary>
    public class VRayUtilInterval3DNumericComponent : GH_Component
    {
        public VRayUtilInterval3DNumericComponent()
            : base("Construct Domain³", "Dom³Num",
                "Create a three-dimensinal domain from six numbers.",
                "V-Ray", "Scatter")
        {
        }

        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.tertiary | GH_Exposure.obscure; }
        }
        protected override Bitmap Icon
        {
            get { return Resource.Interval3DNumeric; }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("{2FE50EF2-7E22-4D30-B328-B6BD00EE570F}"); }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Input 0 (default 0.0) is used as the start of U and input 1 (default 1.0) as its
            // end; V uses inputs 2 and 3 and W uses 4 and 5 in the same way, so an unwired
            // component gives 0 to 1 on every axis.
            pManager.AddNumberParameter(Resource.Interval3D_UMin_Name, Resource.Interval3D_UMin_Nickname, Resource.Interval3D_UMin_Description, GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter(Resource.Interval3D_UMax_Name, Resource.Interval3D_UMax_Nickname, Resource.Interval3D_UMax_Description, GH_ParamAccess.item, 1.0);

            pManager.AddNumberParameter(Resource.Interval3D_VMin_Name, Resource.Interval3D_VMin_Nickname, Resource.Interval3D_VMin_Description, GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter(Resource.Interval3D_VMax_Name, Resource.Interval3D_VMax_Nickname, Resource.Interval3D_VMax_Description, GH_ParamAccess.item, 1.0);
            pManager.AddNumberParameter(Resource.Interval3D_WMin_Name, Resource.Interval3D_WMin_Nickname, Resource.Interval3D_WMin_Description, GH_ParamAccess.item, 0.0);
            pManager.AddNumberParameter(Resource.Interval3D_WMax_Name, Resource.Interval3D_WMax_Nickname, Resource.Interval3D_WMax_Description, GH_ParamAccess.item, 1.0);
        }
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new VRayUtilInterval3DParam(), Resource.Interval3D_Domain_Name, Resource.Interval3D_Domain_Nickname, Resource.Interval3D_Domain_Description, GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            GH_Number goo_UMax = null;
            GH_Number goo_UMin = null;

            GH_Number goo_VMax = null;
            GH_Number goo_VMin = null;

            GH_Number goo_WMax = null;
            GH_Number goo_WMin = null;


            // Every one of the six values must be read and be valid; if any one fails, the output
            // stays unset for this iteration and no message is raised.
            if (DA.GetData(0, ref goo_UMax) && DA.GetData(1, ref goo_UMin) && DA.GetData(2, ref goo_VMax) && DA.GetData(3, ref goo_VMin) && DA.GetData(4, ref goo_WMax) && DA.GetData(5, ref goo_WMin) &&
                goo_UMax.IsValid && goo_UMin.IsValid && goo_VMax.IsValid && goo_VMin.IsValid && goo_WMax.IsValid && goo_WMin.IsValid)
            {
                // Pairs are used in input order with no sorting: giving 3 and 1 for the U pair
                // produces a decreasing U from 3 to 1, and a pair of equal numbers such as 2 and 2
                // gives a zero-length axis.
                DA.SetData(0, new UVWInterval(new Interval(goo_UMax.Value, goo_UMin.Value), new Interval(goo_VMax.Value, goo_VMin.Value), new Interval(goo_WMax.Value, goo_WMin.Value)));
            }
        }
    }
}
