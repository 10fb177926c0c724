/*
 * Turns a component's six inputs into an omnidirectional point light and pushes it into a V-Ray
 * scene. For each iteration, SolveInstance fills a new VRayLightOmniGoo. The goo creates a
 * LightOmni plugin in AddToRenderer, and on later solutions UpdateRenderer writes only the
 * settings whose inputs changed. The shadow softness input is sent to the plugin as ShadowRadius.
 * The viewport preview is a glyph of three circles and eighteen rays, resized on every draw so its
 * radius stays about ten pixels on screen.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI.Canvas;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Commands;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using VRay;
using VRay.Proto;
using VRay.Plugins;
using RemoteClient;

namespace VRayForGrasshopper
{
	/// <summary>
	/// Holds one iteration's omni light settings. Its constructor values double as the input
	/// defaults shown on the component.
	/// </summary>
	public class VRayLightOmniGoo : VRayLightGoo, IScatterModel
	{
		public bool on;
		public Point3d position;
		public System.Drawing.Color color;
		public double intensity;
		public VRayGlobal.LightUnits units;
		public double shadowSoftness;

		public VRayLightOmniGoo(VRayComponent component, int iteration = 0) : base(component, iteration)
		{
			this.on = true;
			this.position = new Point3d();
			this.color = VRayGlobal.FromFloatColor(1.0f);
			this.intensity = 1000.0;
			this.units = VRayGlobal.LightUnits.Default;
			this.shadowSoftness = 0.0;
		}

		public override void AddToRenderer(VRayRenderer renderer, PluginRegister register)
		{
			// When BeginAddToRenderer returns false, no plugin is created or changed and
			// EndAddToRenderer is skipped.
			if (!BeginAddToRenderer(renderer, register))
				return;

			LightOmni light = FetchPlugin<LightOmni>(renderer, register, "lightOmni");
			
			// Uses an identity matrix with the position as offset, so only the translation carries
			// data.
			light.Transform = new VRay.Transform(new VRay.Matrix(1.0f), VRayGlobal.ToVRay(this.position));
			light.Enabled = this.on;
			light.Color = VRayGlobal.ToVRay(this.color);
			light.Intensity = (float)this.intensity;
			light.Units = (int)this.units;
			// The shadow softness value goes to ShadowRadius. With the default of 0, it is sent as
			// 0.
			light.ShadowRadius = (float)this.shadowSoftness;

			this.PrincipalPluginName = light.GetName();

			EndAddToRenderer(renderer, register);
		}

		public override void UpdateRenderer(VRayRenderer renderer, PluginRegister register)
		{
			if (!BeginUpdateRenderer(renderer, register))
				return;

			// Looks the plugin up under the same "lightOmni" key that AddToRenderer used.
			LightOmni light = GetPlugin<LightOmni>(renderer, register, "lightOmni");

			if (this.IsParamChanged(VRayLightOmniComponent.Inputs.On))
				light.Enabled = this.on;
		
			// Only a Position change rewrites the transform. ReplaceOffset keeps the matrix part
			// and swaps just the translation.
			if (this.IsParamChanged(VRayLightOmniComponent.Inputs.Position))
				light.Transform = light.Transform.ReplaceOffset(VRayGlobal.ToVRay(this.position));

			if (this.IsParamChanged(VRayLightOmniComponent.Inputs.Color))
				light.Color = VRayGlobal.ToVRay(this.color);

			if (this.IsParamChanged(VRayLightOmniComponent.Inputs.Intensity))
				light.Intensity = (float)this.intensity;

			if (this.IsParamChanged(VRayLightOmniComponent.Inputs.Units))
				light.Units = (int)this.units;

			if (this.IsParamChanged(VRayLightOmniComponent.Inputs.ShadowSoftness))
				light.ShadowRadius = (float)this.shadowSoftness;

			EndUpdateRenderer(renderer, register);
		}

		public override PreviewCache UpdatePreviewCache()
		{
			// The cache keeps only the point, and its bounding box is degenerate with both corners
			// at the position. The glyph's size is worked out at draw time instead.
			return new LocalPreviewCache
			{
				location = this.position,
				boundingBox = new BoundingBox(this.position, this.position)
			};
		}

		private sealed class LocalPreviewCache : PreviewCache
		{
			public Point3d location;
		}

		/// <summary>
		/// Unit directions for the preview rays. The first six are the axis directions, followed by
		/// four diagonals in each of the XY, XZ and YZ planes, making 18 in all. The value 0.707106
		/// is about 1/√2, so each diagonal has length 1.
		/// </summary>
		static readonly Vector3d[] RayDirs = new[]
		{
			new Vector3d(1.0, 0.0, 0.0), new Vector3d(-1.0, 0.0, 0.0),
			new Vector3d(0.0, 0.0, -1.0), new Vector3d(0.0, 0.0, 1.0),
			new Vector3d(0.0, -1.0, 0.0), new Vector3d(0.0, 1.0, 0.0),

			new Vector3d(0.707106, -0.707106, 0.0), new Vector3d(-0.707106, -0.707106, 0.0),
			new Vector3d(-0.707106, 0.707106, 0.0), new Vector3d(0.707106, 0.707106, 0.0),

			new Vector3d(0.707106, 0.0, -0.707106), new Vector3d(-0.707106, 0.0, -0.707106),
			new Vector3d(-0.707106, 0.0, 0.707106), new Vector3d(0.707106, 0.0, 0.707106),

			new Vector3d(0.0, 0.707106, -0.707106), new Vector3d(0.0, -0.707106, -0.707106),
			new Vector3d(0.0, -0.707106, 0.707106), new Vector3d(0.0, 0.707106, 0.707106),
		};

		public override void DrawViewportWires(GH_PreviewWireArgs args)
		{
			LocalPreviewCache cache = this.PreviewCache as LocalPreviewCache;
			
			if (cache == null)
				return;

			// Projects the light into screen pixels and steps 10 pixels along the screen Y axis.
			Point2d p2 = args.Viewport.WorldToClient(cache.location);
			p2.Y += 10.0;

			// ClientToWorld returns the world line through that pixel, and its distance to the
			// light, with the line treated as infinite, is the world length covering 10 pixels.
			// Zooming out so that each pixel spans twice the world distance doubles the radius,
			// which keeps the glyph the same size on screen.
			double radius = args.Viewport.ClientToWorld(p2).DistanceTo(cache.location, false);

			// Three circles in the world XY, YZ and ZX planes outline a sphere of that radius.
			args.Pipeline.DrawCircle(new Circle(Plane.WorldXY, cache.location, radius), args.Color);
			args.Pipeline.DrawCircle(new Circle(Plane.WorldYZ, cache.location, radius), args.Color);
			args.Pipeline.DrawCircle(new Circle(Plane.WorldZX, cache.location, radius), args.Color);

			for (int x = 0; x < RayDirs.Length; x++)
			{
				// Each direction is scaled by the screen-based radius, so the ray's first point,
				// cache.location + v, lies on the circles' sphere.
				Vector3d v = RayDirs[x] * radius;
				args.Pipeline.DrawLine(new Line(cache.location + v, v), args.Color, args.Thickness);
			}
		}

		public IEnumerable<Plugin> EnumScatterObjects(VRayRenderer renderer, PluginRegister register)
		{
			return register.EnumPluginsPerComponent<LightOmni>(this.OwnerGuid, this.m_iteration, renderer);
		}

		public override BoundingBox BoundingBox
		{
			// Combining the empty box with one point yields a box whose two corners are both the
			// position.
			get { return BoundingBox.Union(BoundingBox.Empty, this.position); }
		}

		public override IEnumerable<Object> EnumParamHashSources
		{
			get			{
				// Values come in the same order as the Inputs enum, On through ShadowSoftness.
				yield return this.on;
				yield return this.position;
				yield return this.color;
				yield return this.intensity;
				yield return this.units;
				yield return this.shadowSoftness;
			}
		}
	}

	public class VRayLightOmniComponent : VRayComponent
	{
		public enum Inputs
		{
			On = 0,
			Position,
			Color,
			Intensity,
			Units,
			ShadowSoftness,
		}

		public VRayLightOmniComponent() : base(
			"LightOmni",
			"Lighting",
			"44627C7D-F1B0-457F-AA7D-FFAA2A85DA3B",
			Resource.Light_Omni,
			GH_Exposure.secondary)
		{}

		/// <summary>
		/// Created in PostConstructor and handed to RegisterInputParams as the Units input,
		/// starting on the goo's default units.
		/// </summary>
		VRayOptionPicker<GH_Integer> unitsPicker;

		protected override void PostConstructor()
		{
			VRayLightOmniGoo lgomni = new VRayLightOmniGoo(null, 0);
			this.unitsPicker = new VRayOptionPicker<GH_Integer>(VRayGlobal.LightUnitsList, (int)lgomni.units);
			// Grasshopper's base PostConstructor registers the inputs, so the picker has to exist
			// before this call.
			base.PostConstructor();
		}

		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{			
			// A goo with no component supplies the defaults, so they live only in the goo
			// constructor.
			VRayLightOmniGoo lgomni = new VRayLightOmniGoo(null, 0);

			pManager.AddBooleanParameter(Resource.Light_On_Name, Resource.Light_On_Nickname, Resource.Light_On_Description, GH_ParamAccess.item, lgomni.on);
			pManager.AddPointParameter(Resource.Light_Position_Name, Resource.Light_Position_Nickname, Resource.Light_Position_Description, GH_ParamAccess.item, lgomni.position);
			pManager.AddColourParameter(Resource.Light_Color_Name, Resource.Light_Color_Nickname, Resource.Light_Color_Description, GH_ParamAccess.item, lgomni.color);
			pManager.AddNumberParameter(Resource.Light_Intensity_Name, Resource.Light_Intensity_Nickname, Resource.Light_Intensity_Description, GH_ParamAccess.item, lgomni.intensity);
			pManager.AddParameter(this.unitsPicker, Resource.Light_Units_Name, Resource.Light_Units_Nickname, Resource.Light_Units_Description, GH_ParamAccess.item);
			pManager.AddNumberParameter(Resource.Light_ShadowSoftness_Name, Resource.Light_ShadowSoftness_Nickname, Resource.Light_ShadowSoftness_Description, GH_ParamAccess.item, lgomni.shadowSoftness);

			base.RegisterInputParams(pManager);
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddGenericParameter(Resource.Light_Light_Name, Resource.Light_Light_Nickname, Resource.Light_Light_Description, GH_ParamAccess.item);
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			VRayLightOmniGoo lgomni = new VRayLightOmniGoo(this, DA.Iteration);
			int lgomniUnits = 0;
			
			// GetData leaves each field unchanged when its input has no data, so the goo defaults
			// remain.
			DA.GetData((int)Inputs.On, ref lgomni.on);
			DA.GetData((int)Inputs.Position, ref lgomni.position);
			DA.GetData((int)Inputs.Color, ref lgomni.color);
			DA.GetData((int)Inputs.Intensity, ref lgomni.intensity);
			// The units are read as an integer and cast below. If no value arrives, the integer
			// stays 0 and is cast as is.
			DA.GetData((int)Inputs.Units, ref lgomniUnits);
			DA.GetData((int)Inputs.ShadowSoftness, ref lgomni.shadowSoftness);

			lgomni.units = (VRayGlobal.LightUnits)lgomniUnits;

			DA.SetData(0, lgomni);

			this.UpdateHashMatrix(lgomni);
		}

		protected override bool ShallExpirePreview()
		{
			// Only On and Position changes rebuild the preview. Zoom changes need no rebuild,
			// because DrawViewportWires recomputes the glyph size on every draw.
			return this.ChangedInputs.HasAny(Inputs.On, Inputs.Position);
		}
	}
}
