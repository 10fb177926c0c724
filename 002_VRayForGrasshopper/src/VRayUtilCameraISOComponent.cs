/*
 * Computes an ISO value from an exposure value, f-number and shutter speed through
 * VRayGlobal.GetISO. It takes the same f-number and shutter inputs, with the same defaults, as the
 * EV component. The inputs are registered in Inputs enum order and read back by those indices.
 */
using Grasshopper.Kernel;

namespace VRayForGrasshopper
{
    public class VRayUtilCameraISOComponent : VRayComponent
    {
        internal enum Inputs
        {
            /// <summary>
            /// Indices must match the registration order below, because SolveInstance reads the
            /// inputs by these values.
            /// </summary>
            EV = 0,
            FNumber,
            ShutterSpeed,
        }

        public VRayUtilCameraISOComponent()
          : base(
            name: "UtilCameraISO",
            nickname: "Render",
            guid: "717BBFDA-BBA8-4280-A09A-E1D7721DFBD7",
            iconImage: Resource.Utility,
            exposure: GH_Exposure.tertiary | GH_Exposure.obscure) { }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter
            (
              name: Resource.UtilCameraISO_ISO_Name,
              nickname: Resource.UtilCameraISO_ISO_Nickname,
              description: Resource.UtilCameraISO_ISO_Description,
              access: GH_ParamAccess.item
            );
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The EV input defaults to 625.0, while f-number defaults to 8 and shutter speed to
            // 100.
            pManager.AddNumberParameter(
              name: Resource.UtilCameraISO_EV_Name,
              nickname: Resource.UtilCameraISO_EV_Nickname,
              description: Resource.UtilCameraISO_EV_Description,
              access: GH_ParamAccess.item,
              defaultValue: 625.0
            );

            pManager.AddNumberParameter(
              name: Resource.UtilCameraISO_FNumber_Name,
              nickname: Resource.UtilCameraISO_FNumber_Nickname,
              description: Resource.UtilCameraISO_FNumber_Description,
              access: GH_ParamAccess.item,
              defaultValue: 8.0
            );

            pManager.AddNumberParameter(
              name: Resource.UtilCameraISO_ShutterSpeed_Name,
              nickname: Resource.UtilCameraISO_ShutterSpeed_Nickname,
              description: Resource.UtilCameraISO_ShutterSpeed_Description,
              access: GH_ParamAccess.item,
              defaultValue: 100.0
            );

            base.RegisterInputParams(pManager);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Each local starts at 0.0 and keeps that value only if its input supplies no data.
            // All three are passed straight to GetISO, and the result goes to the single output.
            double ev = 0.0;
            double fnum = 0.0;
            double shutter = 0.0;
            DA.GetData((int)Inputs.EV, ref ev);
            DA.GetData((int)Inputs.FNumber, ref fnum);
            DA.GetData((int)Inputs.ShutterSpeed, ref shutter);
            DA.SetData(0, VRayGlobal.GetISO(ev, fnum, shutter));
        }
    }
}
