/*
 * Turns one input number into an f-number through VRayGlobal.GetFNumber. It has a single input and
 * a single output, both read and written at index 0.
 */
using Grasshopper.Kernel;

namespace VRayForGrasshopper
{
    public class VRayUtilCameraDefocusComponent : VRayComponent
    {
        internal enum Inputs
        {
            /// <summary>
            /// The only input index; SolveInstance reads the Defocus input through it.
            /// </summary>
            Defocus = 0,
        }

        public VRayUtilCameraDefocusComponent()
          : base(
            name: "UtilCameraFNumber",
            nickname: "Render",
            guid: "777036A4-ED6F-4A45-AC6F-D79DBAF92A9E",
            iconImage: Resource.Utility,
            exposure: GH_Exposure.tertiary | GH_Exposure.obscure) { }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter
            (
              name: Resource.UtilCameraFNumber_FNumber_Name,
              nickname: Resource.UtilCameraFNumber_FNumber_Nickname,
              description: Resource.UtilCameraFNumber_FNumber_Description,
              access: GH_ParamAccess.item
            );
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The input defaults to 625.0, so an unwired component still yields an f-number.
            pManager.AddNumberParameter(
              name: Resource.UtilCameraFNumber_Defocus_Name,
              nickname: Resource.UtilCameraFNumber_Defocus_Nickname,
              description: Resource.UtilCameraFNumber_Defocus_Description,
              access: GH_ParamAccess.item,
              defaultValue: 625.0
            );

            base.RegisterInputParams(pManager);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The local starts at 0.0 and keeps that value only if the input supplies no data. It
            // is passed unchanged to GetFNumber, and the result goes to the single output.
            double focusMeters = 0.0;
            DA.GetData((int)Inputs.Defocus, ref focusMeters);
            DA.SetData(0, VRayGlobal.GetFNumber(focusMeters));
        }
    }
}
