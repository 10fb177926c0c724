/*
 * Computes an exposure value from ISO, f-number and shutter speed through VRayGlobal.GetEV, the
 * same helper the camera component uses for its EV output. The three inputs are registered in the
 * order of the Inputs enum, and SolveInstance reads them by those indices.
 */
using Grasshopper.Kernel;

namespace VRayForGrasshopper
{
    public class VRayUtilCameraEVComponent : VRayComponent
    {
        /// <summary>
        /// Indices must match the registration order below, because SolveInstance reads the inputs
        /// by these values.
        /// </summary>
        internal enum Inputs
        {
            ISO = 0,
            FNumber,
            ShutterSpeed,
        }

        public VRayUtilCameraEVComponent()
          : base(
            name: "UtilCameraEV",
            nickname: "Render",
            guid: "5E006914-CCFA-4FB2-AF79-20CBFEB57CA9",
            iconImage: Resource.Utility,
            exposure: GH_Exposure.tertiary | GH_Exposure.obscure) { }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter
            (
              name: Resource.UtilCameraEV_EV_Name,
              nickname: Resource.UtilCameraEV_EV_Nickname,
              description: Resource.UtilCameraEV_EV_Description,
              access: GH_ParamAccess.item
            );
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Defaults are ISO 625, f-number 8 and shutter speed 100, so an unwired component
            // still yields an exposure value.
            pManager.AddNumberParameter(
              name: Resource.UtilCameraEV_ISO_Name,
              nickname: Resource.UtilCameraEV_ISO_Nickname,
              description: Resource.UtilCameraEV_ISO_Description,
              access: GH_ParamAccess.item,
              defaultValue: 625.0
            );

            pManager.AddNumberParameter(
              name: Resource.UtilCameraEV_FNumber_Name,
              nickname: Resource.UtilCameraEV_FNumber_Nickname,
              description: Resource.UtilCameraEV_FNumber_Description,
              access: GH_ParamAccess.item,
              defaultValue: 8.0
            );

            pManager.AddNumberParameter(
              name: Resource.UtilCameraEV_ShutterSpeed_Name,
              nickname: Resource.UtilCameraEV_ShutterSpeed_Nickname,
              description: Resource.UtilCameraEV_ShutterSpeed_Description,
              access: GH_ParamAccess.item,
              defaultValue: 100.0
            );

            base.RegisterInputParams(pManager);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Each local starts at 0.0 and keeps that value only if its input supplies no data.
            // All three are passed straight to GetEV, and the result goes to the single output.
            double iso = 0.0;
            double fnum = 0.0;
            double shutter = 0.0;
            DA.GetData((int)Inputs.ISO, ref iso);
            DA.GetData((int)Inputs.FNumber, ref fnum);
            DA.GetData((int)Inputs.ShutterSpeed, ref shutter);
            DA.SetData(0, VRayGlobal.GetEV(iso, fnum, shutter));
        }
    }
}
