/*
 * Holds a render camera as public fields and turns them into settings on three engine plugins: the
 * render view, the settings camera and the physical camera. The constructor seeds the fields from
 * the active viewport. AddToRenderer writes every setting. UpdateRenderer rewrites only what
 * depends on changed component inputs. The static UpdateRenderView syncs the engine to a given
 * viewport through a temporary instance. All three paths read derived values (transform, FOV,
 * focus distance, orthographic width, focal length) from the same private properties, so they stay
 * consistent. A box-and-cone preview is cached and drawn as wires.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using VRay;
using VRay.Plugins;
using Rhino;
using Rhino.Geometry;
using Rhino.Display;
using Rhino.DocObjects;

namespace VRayForGrasshopper
{
	public class VRayCameraGoo : VRayGoo
	{
		// Parameters
		public CameraTypes type;
		public Point3d position;
		public Point3d target;
		/// <summary>
		/// Roll in degrees about the viewing direction; Transform applies it negated.
		/// </summary>
		public double tilt = 0;
		/// <summary>
		/// Full horizontal view angle in degrees; FOV only reads it for perspective cameras.
		/// </summary>
		public double fov;
		/// <summary>
		/// Reciprocal of the parallel frustum width; zero or less makes IsOrtho false even when
		/// type is Orthographic.
		/// </summary>
		public double orthoZoom;
		public StereoModes stereoMode;

		// Physical camera properties
		public bool exposureOn = false;
		public System.Drawing.Color whiteBallance = System.Drawing.Color.White;
		public double fNumber = 8.0;
		public double shutterSpeed = 100.0;
		public double iso = 625.0;
		public int autoExposure = 0;
		public bool autoWhiteBallanceOn = false;
		/// <summary>
		/// Zero turns depth of field off and makes FocusDistance fall back to 200.
		/// </summary>
		public double focusDistance = 0.0;

		public VRayCameraGoo(VRayComponent component, int iteration = 0)
			: base(component, iteration)
		{
			// Runs before the three assignments, so a new camera is perspective with stereo off
			// even when the active viewport is parallel. With no active viewport, position,
			// target, fov and tilt keep their defaults.
			FromViewport();
			type = CameraTypes.Perspective;
			stereoMode = StereoModes.Off;
			orthoZoom = 0.0;
		}

		public override void AddToRenderer(VRayRenderer renderer, PluginRegister register)
		{
			if (!BeginAddToRenderer(renderer, register))
				return;

			bool ortho = IsOrtho;
			float fovRad = (float)FOV;
			float focusDist = (float)FocusDistance;
			RenderMode renderMode = renderer.RenderMode;

			// The render view is shared by name with UpdateRenderer, which looks it up the same
			// way.
			var renderView = renderer.GetInstanceOrCreate<RenderView>("renderView");
			var physicalCameraPlugin = FetchPlugin<CameraPhysical>(renderer, register);
			var settingsCameraPlugin = FetchPlugin<SettingsCamera>(renderer, register);

			settingsCameraPlugin.SettingsCameraType = SettingsCameraType;
			settingsCameraPlugin.Fov = fovRad;
			settingsCameraPlugin.Height = 180.0f;
			settingsCameraPlugin.AutoCorrectionsMode = 1;
			settingsCameraPlugin.AutoExposure = autoExposure;
			settingsCameraPlugin.AutoWhiteBalance = autoWhiteBallanceOn ? 1 : 0;

			renderView.Fov = fovRad;
			renderView.Transform = Transform;
			renderView.Orthographic = ortho;
			renderView.OrthographicWidth = (float)OrthographicWidth;
			// The scene offset is used only when the render mode casts to -1 or is a CUDA or OptiX
			// production mode.
			renderView.UseSceneOffset = ((int)renderMode == -1 || renderMode == RenderMode.PROD_GPU_CUDA || renderMode == RenderMode.PROD_GPU_OPTIX);
			// Eye distance 63/1000 = 0.063 scene units.
			renderView.StereoEyeDistance = 63.0f / 1000.0f;
			renderView.StereoOn = (int)stereoMode;

			physicalCameraPlugin.FilmWidth = 36.0f;
			physicalCameraPlugin.Exposure = exposureOn ? 1 : 0;
			// The field of view is given explicitly only for orthographic cameras.
			physicalCameraPlugin.SpecifyFov = ortho;
			physicalCameraPlugin.Fov = fovRad;
			physicalCameraPlugin.FNumber = (float)fNumber;
			physicalCameraPlugin.ShutterSpeed = (float)shutterSpeed;
			physicalCameraPlugin.ISO = (float)iso;
			physicalCameraPlugin.Vignetting = 0.0f;
			physicalCameraPlugin.SpecifyFocus = true;
			physicalCameraPlugin.FocusDistance = focusDist;
			physicalCameraPlugin.FocalLength = (float)FocalLength;
			physicalCameraPlugin.WhiteBalance = (VRay.Color)VRayGlobal.ToVRay(whiteBallance);
			physicalCameraPlugin.UseDof = UseDof;

			EndAddToRenderer(renderer, register);
		}

		public override void UpdateRenderer(VRayRenderer renderer, PluginRegister register)
		{
			if (!BeginUpdateRenderer(renderer, register))
				return;

			var renderView = renderer.GetInstanceOrCreate<RenderView>("renderView");
			var physCamera = GetPlugin<CameraPhysical>(renderer, register);
			var settingsCamera = GetPlugin<SettingsCamera>(renderer, register);

			// Type is checked together with the placement inputs because Transform branches on
			// IsOrtho and IsVR, which both depend on type.
			if (IsParamChanged((int)VRayCameraComponent.Inputs.Type, (int)VRayCameraComponent.Inputs.Position, (int)VRayCameraComponent.Inputs.Target, (int)VRayCameraComponent.Inputs.Tilt))
			{
				renderView.Transform = Transform;
			}
			if (IsParamChanged((int)VRayCameraComponent.Inputs.StereoMode))
			{
				renderView.StereoOn = (int)stereoMode;
			}
			// OrthoZoom is included because it decides IsOrtho, and IsOrtho changes both
			// FOV-derived values and FocalLength.
			if (IsParamChanged((int)VRayCameraComponent.Inputs.Type, (int)VRayCameraComponent.Inputs.FOV, (int)VRayCameraComponent.Inputs.OrthoZoom))
			{
				bool ortho = IsOrtho;
				float fovRad = (float)FOV;

				settingsCamera.Fov = fovRad;
				renderView.Fov = fovRad;
				physCamera.Fov = fovRad;

				physCamera.FocalLength = (float)FocalLength;

				// Only type and zoom can change the projection kind, so a change to the field of
				// view alone skips these writes.
				if (IsParamChanged((int)VRayCameraComponent.Inputs.Type, (int)VRayCameraComponent.Inputs.OrthoZoom))
				{
					settingsCamera.SettingsCameraType = SettingsCameraType;
					renderView.Orthographic = ortho;
					renderView.OrthographicWidth = (float)OrthographicWidth;
					physCamera.SpecifyFov = ortho;
					physCamera.SpecifyFocus = true;
				}
			}
			if (IsParamChanged((int)VRayCameraComponent.Inputs.Exposure))
			{
				physCamera.Exposure = exposureOn ? 1 : 0;
			}
			if (IsParamChanged((int)VRayCameraComponent.Inputs.WhiteBallance))
			{
				physCamera.WhiteBalance = (VRay.Color)VRayGlobal.ToVRay(whiteBallance);
			}
			if (IsParamChanged((int)VRayCameraComponent.Inputs.FNumber))
			{
				physCamera.FNumber = (float)fNumber;
			}
			if (IsParamChanged((int)VRayCameraComponent.Inputs.ShutterSpeed))
			{
				physCamera.ShutterSpeed = (float)shutterSpeed;
			}
			if (IsParamChanged((int)VRayCameraComponent.Inputs.ISO))
			{
				physCamera.ISO = (float)iso;
			}
			if (IsParamChanged((int)VRayCameraComponent.Inputs.AutoExposure))
			{
				settingsCamera.AutoExposure = autoExposure;
			}
			if (IsParamChanged((int)VRayCameraComponent.Inputs.AutoWhiteBallance))
			{
				settingsCamera.AutoWhiteBalance = autoWhiteBallanceOn ? 1 : 0;
			}
			// Type and zoom are included because FocusDistance returns a fixed 100 whenever
			// IsOrtho holds.
			if (IsParamChanged((int)VRayCameraComponent.Inputs.FocusDistance, (int)VRayCameraComponent.Inputs.Type, (int)VRayCameraComponent.Inputs.OrthoZoom))
			{
				physCamera.UseDof = UseDof;
				physCamera.FocusDistance = (float)FocusDistance;
				physCamera.FocalLength = (float)FocalLength;
			}

			EndUpdateRenderer(renderer, register);
		}

		/// <summary>
		/// Returns false when the renderer is null or any of the three plugins is missing.
		/// Otherwise it writes only the values that differ from the engine's current ones.
		/// </summary>
		public static bool UpdateRenderView(VRayRenderer renderer, RhinoViewport viewport)
		{
			if (renderer == null)
				return false;

			var settingsCamera = renderer.GetInstanceOf<SettingsCamera>();
			var physCamera = renderer.GetInstanceOf<CameraPhysical>();
			var renderView = renderer.GetInstanceOf<RenderView>();
			
			if (renderView == null || settingsCamera == null || physCamera == null)
				return false;

			// The constructor first reads the active viewport; the next call overwrites that with
			// the given viewport, including a Orthographic type for parallel views.
			var cameraGoo = new VRayCameraGoo(null);
			cameraGoo.FromViewport(viewport);

			int camType = cameraGoo.SettingsCameraType;
			bool ortho = cameraGoo.IsOrtho;
			float fovRad = (float)cameraGoo.FOV;
			float oZoom = (float)cameraGoo.OrthographicWidth;

			var transform = cameraGoo.Transform;

			if (settingsCamera.SettingsCameraType != camType)
				settingsCamera.SettingsCameraType = camType;

			if (settingsCamera.Fov != fovRad)
			{
				settingsCamera.Fov = fovRad;
				physCamera.Fov = fovRad;
				renderView.Fov = fovRad;
			}
			if (renderView.Orthographic != ortho)
			{
				renderView.Orthographic = ortho;
				physCamera.SpecifyFov = ortho;
				physCamera.SpecifyFocus = true;
			}
			if (renderView.OrthographicWidth != oZoom)
			{
				renderView.OrthographicWidth = oZoom;
				// Focus distance is refreshed only here, when the orthographic width changes.
				physCamera.FocusDistance = (float)cameraGoo.FocusDistance;
			}
			if (renderView.Transform != transform)
				renderView.Transform = transform;

			return true;
		}

		#region Properties
		/// <summary>
		/// Places a temporary viewport at position looking at target and rolls it by the negated
		/// tilt. VR types force world Z up and flatten the direction to horizontal, and ortho
		/// switches to parallel projection. The result is the camera-to-world transform converted
		/// for the engine.
		/// </summary>
		VRay.Transform Transform
		{
			get
			{
				using (RhinoViewport view = new RhinoViewport())
				{
					view.SetCameraLocations(target, position);
					view.Rotate(RhinoMath.ToRadians(-tilt), view.CameraDirection, view.CameraTarget);

					if (IsVR)
					{
						view.CameraUp = Vector3d.ZAxis;
						Vector3d dir = view.CameraDirection;
						dir.Z = 0.0;
						view.SetCameraDirection(dir, true);
					}
					else if (IsOrtho)
					{
						view.ChangeToParallelProjection(true);
					}

					return VRayGlobal.ToVRay(view.GetTransform(CoordinateSystem.Camera, CoordinateSystem.World));
				}
			}
		}
		bool IsOrtho
		{
			get
			{
				return (type == CameraTypes.Orthographic && orthoZoom > 0.0);
			}
		}
		bool IsVR
		{
			get
			{
				return (type == CameraTypes.SphericalPanorama || type == CameraTypes.CubeMap);
			}
		}
		/// <summary>
		/// Example: orthoZoom 0.01 with the fixed ortho focus distance 100 gives 1 / 0.01 / 100 =
		/// 1.0. Non-ortho cameras report 0.
		/// </summary>
		double OrthographicWidth
		{
			get
			{
				if (!IsOrtho)
					return 0.0;
				return (1.0 / orthoZoom / FocusDistance);
			}
		}
		/// <summary>
		/// Ortho cameras always use 100. Otherwise a zero field gives 200, and any other value,
		/// including a negative one, passes through.
		/// </summary>
		double FocusDistance
		{
			get
			{
				if (IsOrtho)
					return 100.0;
				return (focusDistance == 0.0 ? 200.0 : focusDistance);
			}
		}
		/// <summary>
		/// Reads the raw field, so the 200 default never turns depth of field on.
		/// </summary>
		bool UseDof
		{
			get
			{
				return (focusDistance > 0.0);
			}
		}
		/// <summary>
		/// Non-perspective types and ortho cameras return 35. Example: fov 90 and focusDistance 0
		/// give ft 200 and eps/filmSize 0.1, so focal = 18·200 / (18·0.1 + 200·tan 45°) = 3600 /
		/// 201.8 ≈ 17.84.
		/// </summary>
		double FocalLength
		{
			get
			{
				const double filmSize = 1.0 / 100.0;
				double focal = 35.0;
				if (type == CameraTypes.Perspective && !IsOrtho)
				{
					const double eps = 0.001;
					const double filmSize2 = 18.0;
					double ft = FocusDistance;
					focal = filmSize2 * ft / (filmSize2 * (eps / filmSize) + ft * Math.Tan(FOV * 0.5));
				}
				return focal;
			}
		}
		/// <summary>
		/// Types not listed, which means Perspective, map to 0.
		/// </summary>
		int SettingsCameraType
		{
			get
			{
				switch (type)
				{
					case CameraTypes.Orthographic: return 7;
					case CameraTypes.SphericalPanorama: return 9;
					case CameraTypes.CubeMap: return 10;
				}
				return 0;
			}
		}
		/// <summary>
		/// Returns radians. Only Perspective reads the fov field; the other types use fixed angles
		/// of π/2 or 2π.
		/// </summary>
		double FOV
		{
			get
			{
				switch (type)
				{
					case CameraTypes.Orthographic: return Math.PI * 0.5;
					case CameraTypes.SphericalPanorama: return Math.PI * 2.0;
					case CameraTypes.CubeMap: return Math.PI * 2.0;
				}
				return RhinoMath.ToRadians(fov);
			}
		}
		#endregion

		#region Preview
		private sealed class LocalPreviewCache : PreviewCache
		{
			public Box body;
			public Cone cone;
		}
		/// <summary>
		/// The body is a 20×10×10 box centred on position and facing target. Its up vector is world
		/// Z rotated by tilt about world Y. The cone runs 15 units backwards with radius
		/// 15·tan(fov/2), so fov 90 gives radius 15. Abs keeps the radius non-negative. The
		/// bounding box is the union of both shapes.
		/// </summary>
		public override PreviewCache UpdatePreviewCache()
		{
			Vector3d dir = VRayGlobal.UnitVector(ref this.position, ref this.target);
			Vector3d up = Vector3d.ZAxis;
			up.Rotate(RhinoMath.ToRadians(tilt), Vector3d.YAxis);

			double length = 15.0;
			double radius = length * Math.Tan(RhinoMath.ToRadians(fov * 0.5));

			LocalPreviewCache cache = new LocalPreviewCache()
			{
				body = new Box(new Plane(position, dir, up), new Interval(-10, 10), new Interval(-5, 5), new Interval(-5, 5)),
				cone = new Cone(new Plane(position, dir), -length, Math.Abs(radius)),
				boundingBox = BoundingBox.Empty
			};

			cache.boundingBox.Union(cache.body.BoundingBox);
			cache.boundingBox.Union(VRayGlobal.BoundingBox(cache.cone));

			return cache;
		}
		/// <summary>
		/// Draws nothing unless the cache was built by UpdatePreviewCache above.
		/// </summary>
		public override void DrawViewportWires(GH_PreviewWireArgs args)
		{
			var cache = PreviewCache as LocalPreviewCache;
			if (cache != null)
			{
				args.Pipeline.DrawBox(cache.body, args.Color);
				args.Pipeline.DrawCone(cache.cone, args.Color);
			}
		}
		#endregion

		#region Utility
		public enum CameraTypes
		{
			Perspective = 0,
			Orthographic = 1,
			SphericalPanorama = 2,
			CubeMap = 3
		}
		public enum StereoModes
		{
			Off = 0,
			LeftRight = 1,
			TopBottom = 2
		}
		/// <summary>
		/// A null argument means the active viewport is used; if there is none, the method returns
		/// without changing any field.
		/// </summary>
		public void FromViewport(RhinoViewport vp = null)
		{
			if (vp == null)
			{
				vp = VRayGlobal.ActiveRhinoViewport;
				if (vp == null)
					return;
			}

			this.position = vp.CameraLocation;
			this.target = vp.CameraTarget;

			double angle;
			// The third output is the half horizontal angle, so doubling it gives the full
			// horizontal angle in degrees.
			vp.GetCameraAngle(out _, out _, out angle);
			this.fov = (float)RhinoMath.ToDegrees(2.0 * angle);

			// Tilt is the angle between the camera's X axis and the horizontal direction
			// perpendicular to the view. When looking straight up or down that cross product
			// vanishes, so world X is used instead. VectorAngle gives 0 to 180 degrees, and the
			// sign comes from whether camera X points below the horizon.
			Vector3d tiltDir = Vector3d.CrossProduct(vp.CameraDirection, Vector3d.ZAxis);
            this.tilt = RhinoMath.ToDegrees(Vector3d.VectorAngle(vp.CameraX, (tiltDir.IsTiny() || tiltDir.IsZero) ? Vector3d.XAxis : tiltDir));
            if (vp.CameraX.Z < 0.0)
                this.tilt = -this.tilt;

			if (vp.IsParallelProjection)
			{
				vp.GetFrustum(out var left, out var right, out var bottom, out var top, out _, out _);
				// Example: a frustum 50 units wide gives orthoZoom 1/50 = 0.02.
				this.orthoZoom = 1.0 / Math.Abs(right - left);
			}
			else
			{
				this.orthoZoom = 0.0;
			}

			// Only Perspective or Orthographic can come from a viewport, and stereo is always
			// reset to off.
			this.type = vp.IsPerspectiveProjection ? CameraTypes.Perspective : CameraTypes.Orthographic;
			this.stereoMode = StereoModes.Off;
		}

		/// <summary>
		/// Example result: "From: …, To: …, FoV: 45° Stereo Perspective". Both panorama types print
		/// as "VR".
		/// </summary>
		public override string ToString()
		{
			string kind = "";
			string stereo = "";

			switch (stereoMode)
			{
				case StereoModes.LeftRight:
				case StereoModes.TopBottom:
					stereo = "Stereo ";
					break;
			}
			switch (type)
			{
				case CameraTypes.Perspective: kind = "Perspective"; break;
				case CameraTypes.Orthographic: kind = "Orthographic"; break;
				case CameraTypes.SphericalPanorama:
				case CameraTypes.CubeMap: kind = "VR"; break;
			}

			return (
				"From: " + new GH_Point(position) +
				", To: " + new GH_Point(target) +
				", FoV: " + (float)this.fov + "°" +
				" " + stereo + kind
			);
		}

		public override object ScriptVariable() => new Scripting.VRayCamera(OwnerGuid);

        /// <summary>
        /// Lists every stored field that affects rendering. Derived properties are left out because
        /// they are computed from these fields, and any field not listed here does not enter the
        /// hash.
        /// </summary>
        public override IEnumerable<object> EnumParamHashSources
        {
            get
            {
                yield return this.type;
                yield return this.stereoMode;
                yield return this.position;
                yield return this.target;
                yield return this.fov;
                yield return this.tilt;
                yield return this.orthoZoom;
                yield return this.exposureOn;
                yield return this.whiteBallance;
                yield return this.fNumber;
                yield return this.shutterSpeed;
                yield return this.iso;
                yield return this.autoExposure;
                yield return this.autoWhiteBallanceOn;
                yield return this.focusDistance;
            }
        }
        #endregion
    }
}
