/*
 * Builds a render camera from fifteen inputs and outputs it along with its plan angle and exposure
 * value. It also syncs the camera with a modelling viewport in both directions. FromViewport
 * writes a viewport's position, target, field of view, tilt, ortho zoom and projection type into
 * the persistent values of only the unwired inputs, then re-solves. ToViewport reads the solved
 * camera back from output 0 and drives a viewport with it. Context-menu handlers feed the active,
 * a standard or a named view into FromViewport, or push the camera to the active view inside one
 * undo record.
 */
using System;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino;
using System.Windows.Forms;
using Grasshopper.Kernel.Parameters;
using Rhino.Render;

namespace VRayForGrasshopper
{
    public class VRayCameraComponent : VRayComponent
    {
        /// <summary>
        /// Input indices in registration order. RegisterInputParams adds parameters in exactly this
        /// order, and every Params.Input lookup and DA.GetData call casts these values, so adding
        /// or reordering an input means changing both together. Exposure indexes the boolean on/off
        /// input.
        /// </summary>
        internal enum Inputs
        {
            Type = 0,
            StereoMode,
            Position,
            Target,
            FOV,
            Tilt,
            OrthoZoom,
            Exposure,
            WhiteBallance,
            FNumber,
            ShutterSpeed,
            ISO,
            AutoExposure,
            AutoWhiteBallance,
            FocusDistance,
        }

        public VRayCameraComponent()
          : base(
            name: "Camera",
            nickname: "Render",
            guid: "3EFBD040-7FDF-4B27-914F-58ABA4839B00",
            iconImage: Resource.Camera_A,
            exposure: GH_Exposure.tertiary) { }

        /// <summary>
        /// Option pickers that serve as the Type, StereoMode and AutoExposure inputs. Their option
        /// order fixes the integers they produce (Standard is 0, Orthographic is 1), and
        /// FromViewport and SolveInstance rely on that.
        /// </summary>
        VRayOptionPicker<GH_Integer> typePicker;
        VRayOptionPicker<GH_Integer> stereoModePicker;
        VRayOptionPicker<GH_Integer> exposureModePicker;

        protected override void PostConstructor()
        {
            // A camera with no owner and iteration 0 is used only for its default values, which
            // set each picker's starting option. The pickers are built before base.PostConstructor
            // because Grasshopper registers parameters there, and RegisterInputParams would
            // otherwise hand null pickers to the manager.
            var global = new VRayCameraGoo(null, 0);
            typePicker = new VRayOptionPicker<GH_Integer>(
              new string[]
              {
          Resource.Camera_Option_Type_Standard,
          Resource.Camera_Option_Type_Orthographic,
          Resource.Camera_Option_Type_VRSphericalPanorama,
          Resource.Camera_Option_Type_VRCube,
              }, (int)global.type);
            stereoModePicker = new VRayOptionPicker<GH_Integer>(
              new string[]
              {
          Resource.Camera_Option_Stereo_Off,
          Resource.Camera_Option_Stereo_SideBySide,
          Resource.Camera_Option_Stereo_TopBottom,
              }, (int)global.stereoMode);
            exposureModePicker = new VRayOptionPicker<GH_Integer>(
              new string[]
              {
          Resource.Camera_Option_Exposure_Disabled,
          Resource.Camera_Option_Exposure_Average,
          Resource.Camera_Option_Exposure_Histogram,
              }, global.autoExposure);

            base.PostConstructor();
        }

        protected override void RegisterOutputParams( GH_OutputParamManager pManager)
        {
            // Outputs are addressed by index: SolveInstance sets 0 to the camera, 1 to the plan
            // angle and 2 to the exposure value, and ToViewport reads the camera from output 0, so
            // this order must stay.
            pManager.AddGenericParameter
            (
              name: Resource.Camera_Camera_Name,
              nickname: Resource.Camera_Camera_Nickname,
              description: Resource.Camera_Camera_Description,
              access: GH_ParamAccess.item
            );

            pManager.AddNumberParameter
            (
              name: Resource.Camera_Angle_Name,
              nickname: Resource.Camera_Angle_Nickname,
              description: Resource.Camera_Angle_Description,
              access: GH_ParamAccess.item
            );

            pManager.AddNumberParameter
            (
              name: Resource.Camera_EV_Name,
              nickname: Resource.Camera_EV_Nickname,
              description: Resource.Camera_EV_Description,
              access: GH_ParamAccess.item
            );
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Defaults come from a fresh camera, so each input starts at the same value the camera
            // type itself starts with.
            var global = new VRayCameraGoo(null, 0);

            /*Integer types*/

            pManager.AddParameter(
              param: typePicker,
              name: Resource.Camera_Type_Name,
              nickname: Resource.Camera_Type_Nickname,
              description: Resource.Camera_Type_Description,
              access: GH_ParamAccess.item
            );

            pManager.AddParameter(
              param: stereoModePicker,
              name: Resource.Camera_StereoMode_Name,
              nickname: Resource.Camera_StereoMode_Nickname,
              description: Resource.Camera_StereoMode_Description,
              access: GH_ParamAccess.item
            );

            /*Point types*/

            pManager.AddPointParameter(
              name: Resource.Camera_Position_Name,
              nickname: Resource.Camera_Position_Nickname,
              description: Resource.Camera_Position_Description,
              access: GH_ParamAccess.item,
              defaultValue: global.position
            );

            pManager.AddPointParameter(
              name: Resource.Camera_Target_Name,
              nickname: Resource.Camera_Target_Nickname,
              description: Resource.Camera_Target_Description,
              access: GH_ParamAccess.item,
              defaultValue: global.target
            );

            /*Number types*/

            pManager.AddNumberParameter(
              name: Resource.Camera_FOV_Name,
              nickname: Resource.Camera_FOV_Nickname,
              description: Resource.Camera_FOV_Description,
              access: GH_ParamAccess.item,
              defaultValue: global.fov
            );

            pManager.AddNumberParameter(
              name: Resource.Camera_Tilt_Name,
              nickname: Resource.Camera_Tilt_Nickname,
              description: Resource.Camera_Tilt_Description,
              access: GH_ParamAccess.item,
              defaultValue: global.tilt
            );

            pManager.AddNumberParameter(
              name: Resource.Camera_OrthoZoom_Name,
              nickname: Resource.Camera_OrthoZoom_Nickname,
              description: Resource.Camera_OrthoZoom_Description,
              access: GH_ParamAccess.item,
              defaultValue: global.orthoZoom
            );

            /*exposure types*/

            pManager.AddBooleanParameter(
              name: Resource.Camera_ExposureOn_Name,
              nickname: Resource.Camera_ExposureOn_Nickname,
              description: Resource.Camera_ExposureOn_Description,
              access: GH_ParamAccess.item,
              defaultValue: global.exposureOn
            );

            pManager.AddColourParameter(
              name: Resource.Camera_WhiteBallance_Name,
              nickname: Resource.Camera_WhiteBallance_Nickname,
              description: Resource.Camera_WhiteBallance_Description,
              access: GH_ParamAccess.item,
              defaultValue: global.whiteBallance
            );
 
            pManager.AddNumberParameter(
              name: Resource.Camera_FNumber_Name,
              nickname: Resource.Camera_FNumber_Nickname,
              description: Resource.Camera_FNumber_Description,
              access: GH_ParamAccess.item,
              defaultValue: global.fNumber
            );

            pManager.AddNumberParameter(
              name: Resource.Camera_ShutterSpeed_Name,
              nickname: Resource.Camera_ShutterSpeed_Nickname,
              description: Resource.Camera_ShutterSpeed_Description,
              access: GH_ParamAccess.item,
              defaultValue: global.shutterSpeed
            );

            pManager.AddNumberParameter(
              name: Resource.Camera_ISO_Name,
              nickname: Resource.Camera_ISO_Nickname,
              description: Resource.Camera_ISO_Description,
              access: GH_ParamAccess.item,
              defaultValue: global.iso
            );

            pManager.AddParameter(
              param: exposureModePicker,
              name: Resource.Camera_AutoExposure_Name,
              nickname: Resource.Camera_AutoExposure_Nickname,
              description: Resource.Camera_AutoExposure_Description,
              access: GH_ParamAccess.item
            );

            pManager.AddBooleanParameter(
              name: Resource.Camera_AutoWhiteBallance_Name,
              nickname: Resource.Camera_AutoWhiteBallance_Nickname,
              description: Resource.Camera_AutoWhiteBallance_Description,
              access: GH_ParamAccess.item,
              defaultValue: global.autoWhiteBallanceOn
            );

            pManager.AddNumberParameter(
              name: Resource.Camera_DoFFocus_Name,
              nickname: Resource.Camera_DoFFocus_Nickname,
              description: Resource.Camera_DoFFocus_Description,
              access: GH_ParamAccess.item,
              defaultValue: global.focusDistance
            );

            base.RegisterInputParams(pManager);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            // Viewport capture only writes into unwired inputs, so the capture items are enabled
            // when at least one of Position or Target has no wire. The item that pushes the camera
            // to the viewport is always enabled.
            bool hasLocks = Params.Input[(int)Inputs.Position].SourceCount == 0 || Params.Input[(int)Inputs.Target].SourceCount == 0;

            GH_DocumentObject.Menu_AppendItem(menu, Resource.Camera_Menu_FromRhino, OnActiveView, hasLocks);

            if (RhinoDoc.ActiveDoc is RhinoDoc doc)
            {
                var views = doc.Views.GetStandardRhinoViews();

                // The submenus are shown but disabled when there are no views to offer.
                var viewsMenu = GH_DocumentObject.Menu_AppendItem(menu, Resource.Camera_Menu_StandardViews, null, hasLocks && views.Length > 0);
                foreach (var view in views)
                {
                    // Each item's text is the viewport name, which OnStandardView later passes to
                    // Views.Find to get the view back; named views are matched by name the same
                    // way through NamedViews.FindByName.
                    viewsMenu.DropDownItems.Add(view.ActiveViewport.Name, null, OnStandardView);
                }
                var namedViewsMenu = GH_DocumentObject.Menu_AppendItem(menu, Resource.Camera_Menu_NamedViews, null, hasLocks && doc.NamedViews.Count > 0);
                foreach (var view in doc.NamedViews)
                {
                    namedViewsMenu.DropDownItems.Add(view.Name, null, OnNamedView);
                }
            }

            GH_DocumentObject.Menu_AppendItem(menu, Resource.Camera_Menu_SetRhinoView, OnSetView);

        }

        public void FromViewport(RhinoViewport vp, bool resolve = true)
        {
            // Each block below runs only when its input has no wires, so wired inputs keep their
            // upstream data. Volatile data is dropped along with the persistent value being
            // replaced, and the new value takes effect on the next solve.
            if (Params.Input[(int)Inputs.Position] is Param_Point locP && locP.SourceCount == 0)
            {
                // Set position parameter value to viewport location
                locP.VolatileData.Clear();
                VRayGlobal.ClearAndSetPersistentData(locP, vp.CameraLocation);
            }
            if (Params.Input[(int)Inputs.Target] is Param_Point tarP && tarP.SourceCount == 0)
            {
                // Set target parameter value to viewport target
                tarP.VolatileData.Clear();
                VRayGlobal.ClearAndSetPersistentData(tarP, vp.CameraTarget);
            }
            double aspect, near, far;
            if (Params.Input[(int)Inputs.FOV] is Param_Number fovP && fovP.SourceCount == 0)
            {
                // Set angle parameter value to viewport angle
                vp.GetCameraAngle(out aspect, out far, out near);
                fovP.VolatileData.Clear();
                VRayGlobal.ClearAndSetPersistentData(fovP, Rhino.RhinoMath.ToDegrees(2.0 * near));
            }
            if (Params.Input[(int)Inputs.Tilt] is Param_Number tiltP && tiltP.SourceCount == 0)
            {
                // Crossing the view direction with world Z gives a level horizontal axis. When
                // looking straight up or down that product is near zero, so world X is used
                // instead. Tilt is the unsigned angle between the viewport's own X axis and that
                // level axis: a camera looking along +Y with CameraX (1,0,0) gets 0 degrees.
                var cameraX = Vector3d.CrossProduct(vp.CameraDirection, Vector3d.ZAxis);
                var tiltVector = (cameraX.IsTiny() || cameraX.IsZero) ? Vector3d.XAxis : cameraX;
                tiltP.VolatileData.Clear();
                VRayGlobal.ClearAndSetPersistentData(tiltP, Rhino.RhinoMath.ToDegrees(Vector3d.VectorAngle(vp.CameraX, tiltVector)));
            }
            if (Params.Input[(int)Inputs.OrthoZoom] is Param_Number ozoomP && ozoomP.SourceCount == 0)
            {
                ozoomP.VolatileData.Clear();

                // Ortho zoom is stored as the reciprocal of the frustum width, so a parallel view
                // 20 units wide gives 0.05. Perspective views store 0, which ToViewport treats as
                // perspective because it switches to parallel only for values above 0.
                if (vp.IsParallelProjection)
                {
                    vp.GetFrustum(out var left, out var right, out var bottom, out var top, out var _near, out var _far);
                    var width = Math.Abs(right - left);
                    VRayGlobal.ClearAndSetPersistentData(ozoomP, 1.0 / width);
                }
                else
                {
                    VRayGlobal.ClearAndSetPersistentData(ozoomP, 0);
                }
            }
            if (Params.Input[(int)Inputs.Type] is GH_PersistentParam<GH_Integer> typeP && typeP.SourceCount == 0)
            {
                typeP.VolatileData.Clear();
                // 0 and 1 are the Standard and Orthographic positions in the type picker. Stereo
                // mode is reset to 0, the picker's first option.
                VRayGlobal.ClearAndSetPersistentData(typeP, vp.IsPerspectiveProjection ? 0 : 1);
            }
            if (Params.Input[(int)Inputs.StereoMode] is GH_PersistentParam<GH_Integer> stereoModeP && stereoModeP.SourceCount == 0)
            {
                stereoModeP.VolatileData.Clear();
                VRayGlobal.ClearAndSetPersistentData(stereoModeP, 0);
            }
            // ExpireSolution(true) re-solves so the outputs reflect the new persistent values.
            // With resolve set to false, the values sit in the inputs until something else
            // triggers a solution.
            if (resolve)
                ExpireSolution(true);
        }

        public void ToViewport(RhinoViewport vp, bool redraw = true)
        {
            // Only the first camera found in output 0, across all branches, is applied. If the
            // component has produced no camera, the viewport is left unchanged.
            if (Params.Output.Any() && Params.Output[0].VolatileData.AllData(true).FirstOrDefault() is VRayCameraGoo cameraGoo)
            {
                if (cameraGoo.orthoZoom > 0.0)
                {
                    vp.ChangeToParallelProjection(true);
                    vp.GetFrustum(out var left, out var right, out var bottom, out var top, out var near, out var far);
                    // The frustum is scaled so its width becomes 1 / orthoZoom, the inverse of
                    // FromViewport. For orthoZoom 0.05 and a current width of 10, num is 2 and the
                    // new width is 20; near and far are kept.
                    double num = Math.Abs(1.0 / (cameraGoo.orthoZoom * (right - left)));

                    using var info = new Rhino.DocObjects.ViewportInfo(vp);
                    info.SetFrustum(left * num, right * num, bottom * num, top * num, near, far);
                    vp.SetViewProjection(info, false);
                }
                else
                {
                    // Lens length is derived from the stored field of view: for aspect 1.5 and fov
                    // 90, 1.5 * 12 = 18, and 18 / tan(45°) gives a lens length of 18.
                    var p35Lenght = vp.FrustumAspect * 12.0; // frustum aspect * frame height
                    vp.ChangeToPerspectiveProjection(true, p35Lenght / Math.Tan(Rhino.RhinoMath.ToRadians(cameraGoo.fov) * 0.5));
                }

                // Up is reset to world Z before the camera is placed, so the tilt roll below
                // starts from a level camera. SetCameraLocations takes the target first, then the
                // location. Rotate then rolls the view about its own axis by the tilt angle,
                // pivoting at the camera location.
                vp.CameraUp = Vector3d.ZAxis;
                vp.SetCameraLocations(cameraGoo.target, cameraGoo.position);
                vp.Rotate(Rhino.RhinoMath.ToRadians(cameraGoo.tilt), -vp.CameraDirection, vp.CameraLocation);
                if (redraw)
                    vp.ParentView?.Redraw();
            }
        }

        void OnActiveView(object sender, EventArgs ea)
        {
            FromViewport(VRayGlobal.ActiveRhinoViewport, true);
        }

        void OnStandardView(object sender, EventArgs ea)
        {
            if (sender is ToolStripMenuItem mi)
            {
                // Nothing happens when there is no active document or when the item text no longer
                // matches a view.
                if (RhinoDoc.ActiveDoc is not RhinoDoc doc)
                    return;

                var view = doc.Views.Find(mi.Text, true);
                if (view is not null)
                    FromViewport(view.ActiveViewport, true);
            }
        }

        void OnNamedView(object sender, EventArgs ea)
        {
            if (sender is ToolStripMenuItem mi)
            {
                if (RhinoDoc.ActiveDoc is not RhinoDoc doc)
                    return;

                int viewIndex = doc.NamedViews.FindByName(mi.Text);
                if (viewIndex >= 0)
                {
                    // The named view is loaded into a new standalone viewport rather than any open
                    // view, so capturing its values changes nothing on screen.
                    using RhinoViewport vp = new RhinoViewport();
                    vp.SetViewProjection(doc.NamedViews[viewIndex].Viewport, true);
                    FromViewport(vp, true);
                }
            }
        }

        void OnSetView(object sender, EventArgs ea)
        {
            if (RhinoDoc.ActiveDoc is not RhinoDoc doc)
                return;

            // Wrapping the change in an undo record lets a single undo restore the viewport.
            uint undo = doc.BeginUndoRecord("Set camera");
            ToViewport(VRayGlobal.ActiveRhinoViewport, true);
            doc.EndUndoRecord(undo);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Each GetData below overwrites its field only when that input supplies data;
            // otherwise the field keeps the value this new camera starts with.
            var global = new VRayCameraGoo(this, DA.Iteration);

            // Picker values arrive as integers and are cast to the camera's enums. A C# enum cast
            // does not check range, so the picker option order has to line up with the enum
            // values.
            int typeInt = 0;
            int stereoModeInt = 0;

            DA.GetData((int)Inputs.Type, ref typeInt);
            global.type = (VRayCameraGoo.CameraTypes)typeInt;
            DA.GetData((int)Inputs.StereoMode, ref stereoModeInt);
            global.stereoMode = (VRayCameraGoo.StereoModes)stereoModeInt;

            DA.GetData((int)Inputs.Position, ref global.position);
            DA.GetData((int)Inputs.Target, ref global.target);

            DA.GetData((int)Inputs.FOV, ref global.fov);
            DA.GetData((int)Inputs.Tilt, ref global.tilt);

            DA.GetData((int)Inputs.OrthoZoom, ref global.orthoZoom);

            DA.GetData((int)Inputs.Exposure, ref global.exposureOn);
            DA.GetData((int)Inputs.WhiteBallance, ref global.whiteBallance);
            DA.GetData((int)Inputs.FNumber, ref global.fNumber);
            DA.GetData((int)Inputs.ShutterSpeed, ref global.shutterSpeed);
            DA.GetData((int)Inputs.ISO, ref global.iso);
            DA.GetData((int)Inputs.AutoExposure, ref global.autoExposure);
            DA.GetData((int)Inputs.AutoWhiteBallance, ref global.autoWhiteBallanceOn);
            DA.GetData((int)Inputs.FocusDistance, ref global.focusDistance);

            // The plan angle uses only the X and Y differences of position minus target, so height
            // is ignored. The helper's result is in radians and is converted to degrees here.
            double angle = VRayGlobal.Atan2(global.position.Y - global.target.Y, global.position.X - global.target.X);
            angle = Rhino.RhinoMath.ToDegrees(angle);

            DA.SetData(0, global);
            DA.SetData(1, angle);
            // The exposure value comes from the same VRayGlobal.GetEV the EV utility component
            // uses, so both agree for equal ISO, f-number and shutter inputs.
            DA.SetData(2, VRayGlobal.GetEV(global.iso, global.fNumber, global.shutterSpeed));
            UpdateHashMatrix(global);
        }

        protected override bool ShallExpirePreview()
        {
            // Only changes to position, target, tilt or field of view expire the preview; changes
            // to the other inputs do not trigger a preview refresh.
            return ChangedInputs.HasAny(
              Inputs.Position,
              Inputs.Target,
              Inputs.Tilt,
              Inputs.FOV
            );
        }
    }
}
