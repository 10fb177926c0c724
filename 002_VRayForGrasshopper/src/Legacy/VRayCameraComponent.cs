/*
 * Declares only the parameter layout of the legacy camera component: seven inputs and two outputs,
 * whose indices are what VRayCameraComponentUpgrader's rewiring tables refer to.
 */
using Grasshopper.Kernel;

namespace VRayForGrasshopper.Legacy
{
    public class VRayCameraComponent : VRayComponent
 {
        /// <summary>
        /// This id string is the one VRayCameraComponentUpgrader lists first.
        /// </summary>
        public VRayCameraComponent() : base("Camera", "Render", "A260DF5E-98CD-45CD-B130-34A6F67D5585", Resource.Camera_A) { }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Output 0 carries the camera item and output 1 a number; the upgrader keeps both at
            // the same indices.
            pManager.AddGenericParameter(Resource.Camera_CameraOut_Name, Resource.Camera_CameraOut_Nickname, Resource.Camera_CameraOut_Description, GH_ParamAccess.item);
            pManager.AddNumberParameter(Resource.Camera_FovOut_Name, Resource.Camera_FovOut_Nickname, Resource.Camera_FovOut_Description, GH_ParamAccess.item);
        }

        // Register the input parameters
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The upgrader depends on this input order: Position 0, Aim 1, Fov 2, then
            // ClippingEnabled, Near, Far and Distance at 3 to 6, which it moves to 5 to 8.
            pManager.AddPointParameter("Camera Position", "Position", "The position of the camera", GH_ParamAccess.item);
            pManager.AddPointParameter("Camera Aim", "Aim", "The point that the camera is aiming at", GH_ParamAccess.item);
            pManager.AddNumberParameter("Fov", "Fov", "Camera Fov in degrees", GH_ParamAccess.item);
            pManager.AddBooleanParameter("ClippingEnabled", "ClipEnabled", "Clipping planes enabled", GH_ParamAccess.item);
            pManager.AddNumberParameter("NearClipPlane", "Near", "Near clipping plane in world units.", GH_ParamAccess.item);
            pManager.AddNumberParameter("FarClipPlane", "Far", "Far clipping place in world units.", GH_ParamAccess.item);
            pManager.AddNumberParameter("Distance", "Dist", "The distance of the camera from the target/aim point.", GH_ParamAccess.item);
        }
    }
}
