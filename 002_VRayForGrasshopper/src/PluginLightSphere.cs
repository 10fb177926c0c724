/*
 * Turns a component's seven inputs into a sphere light and pushes it into a V-Ray scene. For each
 * iteration, SolveInstance reads the inputs into a new VRayLightSphereGoo and outputs it. The goo
 * creates and fills a LightSphere plugin in AddToRenderer. On later solutions, UpdateRenderer
 * writes only the settings whose inputs changed. The goo also caches a sphere of the given radius
 * at the position and draws it as viewport wires.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI.Canvas;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Commands;
using Rhino.Collections;
using GH_IO.Serialization;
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
	/// Holds one iteration's sphere light settings. SolveInstance fills the public fields straight
	/// from the inputs, and the constructor's values also serve as the input defaults.
	/// </summary>
	public class VRayLightSphereGoo : VRayLightGoo, IScatterModel
	{
		public bool on;
		public Point3d position;
		public System.Drawing.Color color;
		public double intensity;
		public VRayGlobal.LightUnits units;
		public bool invisible;
		public double radius;

		public VRayLightSphereGoo(VRayComponent component, int iteration = 0) : base(component, iteration)
		{
			this.on = true;
			this.position = new Point3d();
			this.color = VRayGlobal.FromFloatColor(1.0f);
			this.intensity = 30.0;
			this.units = VRayGlobal.LightUnits.Default;
			this.invisible = false;
			this.radius = 1.0;
		}

		public override void AddToRenderer(VRayRenderer renderer, PluginRegister register)
		{
			// When BeginAddToRenderer returns false, the method stops before touching any plugin,
			// so EndAddToRenderer is skipped too.
			if (!BeginAddToRenderer(renderer, register))
				return;

			LightSphere light = FetchPlugin<LightSphere>(renderer, register, "lightSphere");

			// Uses an identity matrix with the position as offset. The radius is not part of the
			// transform; it goes to the plugin's Radius setting.
			light.Transform = new VRay.Transform(new VRay.Matrix(1.0f), VRayGlobal.ToVRay(this.position));
			light.Enabled = this.on;
			light.Invisible = this.invisible;
			light.Color = VRayGlobal.ToVRay(this.color);
			light.Intensity = (float)this.intensity;
			light.Units = (int)this.units;
			light.Radius = (float)this.radius;

			this.PrincipalPluginName = light.GetName();

			EndAddToRenderer(renderer, register);
		}

		public override void UpdateRenderer(VRayRenderer renderer, PluginRegister register)
		{
			if (!BeginUpdateRenderer(renderer, register))
				return;

			// Looks the plugin up under the same "lightSphere" key that AddToRenderer used.
			LightSphere light = GetPlugin<LightSphere>(renderer, register, "lightSphere");

			if (this.IsParamChanged(VRayLightSphereComponent.Inputs.On))
				light.Enabled = this.on;
		
			// A change to either Position or Radius rewrites the transform. ReplaceOffset keeps
			// the matrix part already on the plugin and swaps only the translation.
			if (this.IsParamChanged(VRayLightSphereComponent.Inputs.Position, VRayLightSphereComponent.Inputs.Radius))
				light.Transform = light.Transform.ReplaceOffset(VRayGlobal.ToVRay(this.position));

			if (this.IsParamChanged(VRayLightSphereComponent.Inputs.Color))
				light.Color = VRayGlobal.ToVRay(this.color);

			if (this.IsParamChanged(VRayLightSphereComponent.Inputs.Intensity))
				light.Intensity = (float)this.intensity;

			if (this.IsParamChanged(VRayLightSphereComponent.Inputs.Units))
				light.Units = (int)this.units;

			if (this.IsParamChanged(VRayLightSphereComponent.Inputs.Invisible))
				light.Invisible = this.invisible;

			if (this.IsParamChanged(VRayLightSphereComponent.Inputs.Radius))
				light.Radius = (float)this.radius;

			EndUpdateRenderer(renderer, register);
		}

		public override PreviewCache UpdatePreviewCache()
		{
			// Sphere is a struct, so the cache keeps a snapshot of the current settings. For
			// example, position (0,0,0) with radius 1 gives a box from (-1,-1,-1) to (1,1,1).
			Sphere sphere = this.Shape;
			return new LocalPreviewCache
			{
				sphere = sphere,
				boundingBox = sphere.BoundingBox
			};
		}

		public override void DrawViewportWires(GH_PreviewWireArgs args)
		{
			LocalPreviewCache cache = this.PreviewCache as LocalPreviewCache;

			// Nothing is drawn until UpdatePreviewCache has stored a LocalPreviewCache.
			if (cache != null)
				args.Pipeline.DrawSphere(cache.sphere, args.Color);
		}

		public IEnumerable<Plugin> EnumScatterObjects(VRayRenderer renderer, PluginRegister register)
		{
			return register.EnumPluginsPerComponent<LightSphere>(this.OwnerGuid, this.m_iteration, renderer);
		}

		private Sphere Shape 
		{
			get { return new Sphere(this.position, this.radius); }
		}

		public override BoundingBox BoundingBox
		{
			get { return this.Shape.BoundingBox; }
		}

		private sealed class LocalPreviewCache : PreviewCache
		{
			public Sphere sphere;
		}

		public override IEnumerable<Object> EnumParamHashSources
		{
			get			{
				// Values come in the same order as the Inputs enum, On through Radius.
				yield return this.on;
				yield return this.position;
				yield return this.color;
				yield return this.intensity;
				yield return this.units;
				yield return this.invisible;
				yield return this.radius;
			}
		}
	}

	public class VRayLightSphereComponent : VRayComponent
	{
		public enum Inputs
		{
			On = 0,
			Position,
			Color,
			Intensity,
			Units,
			Invisible,
			Radius,
		}

		public VRayLightSphereComponent() : base(
			"LightSphere",
			"Lighting",
			"A681980D-5372-4628-BB8E-8919C2110942",
			Resource.Light_Sphere,
			GH_Exposure.secondary)
		{}

		/// <summary>
		/// Created in PostConstructor and handed to RegisterInputParams as the Units input,
		/// starting on the goo's default units.
		/// </summary>
		VRayOptionPicker<GH_Integer> unitsPicker;

		protected override void PostConstructor()
		{
			VRayLightSphereGoo lgSphere = new VRayLightSphereGoo(null, 0);
			this.unitsPicker = new VRayOptionPicker<GH_Integer>(VRayGlobal.LightUnitsList, (int)lgSphere.units);
			// Grasshopper's base PostConstructor registers the inputs, so the picker must already
			// exist or a null parameter would be added.
			base.PostConstructor();
		}

		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{			
			// A goo built with no component supplies the defaults, so they are defined only in the
			// goo constructor.
			VRayLightSphereGoo lgSphere = new VRayLightSphereGoo(null, 0);

			pManager.AddBooleanParameter(Resource.Light_On_Name, Resource.Light_On_Nickname, Resource.Light_On_Description, GH_ParamAccess.item, lgSphere.on);
			pManager.AddPointParameter(Resource.Light_Position_Name, Resource.Light_Position_Nickname, Resource.Light_Position_Description, GH_ParamAccess.item, lgSphere.position);
			pManager.AddColourParameter(Resource.Light_Color_Name, Resource.Light_Color_Nickname, Resource.Light_Color_Description, GH_ParamAccess.item, lgSphere.color);
			pManager.AddNumberParameter(Resource.Light_Intensity_Name, Resource.Light_Intensity_Nickname, Resource.Light_Intensity_Description, GH_ParamAccess.item, lgSphere.intensity);
			pManager.AddParameter(this.unitsPicker, Resource.Light_Units_Name, Resource.Light_Units_Nickname, Resource.Light_Units_Description, GH_ParamAccess.item);
			pManager.AddBooleanParameter(Resource.Light_Invisible_Name, Resource.Light_Invisible_Nickname, Resource.Light_Invisible_Description, GH_ParamAccess.item, lgSphere.invisible);
			pManager.AddNumberParameter(Resource.LightSphere_Radius_Name, Resource.LightSphere_Radius_Nickname, Resource.LightSphere_Radius_Description, GH_ParamAccess.item, lgSphere.radius);

			base.RegisterInputParams(pManager);
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddGenericParameter(Resource.Light_Light_Name, Resource.Light_Light_Nickname, Resource.Light_Light_Description, GH_ParamAccess.item);
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			VRayLightSphereGoo lgSphere = new VRayLightSphereGoo(this, DA.Iteration);
			int lgSphereUnits = 0;
			
			// GetData leaves the field unchanged when an input has no data, so the goo's default
			// remains.
			DA.GetData((int)Inputs.On, ref lgSphere.on);
			DA.GetData((int)Inputs.Position, ref lgSphere.position);
			DA.GetData((int)Inputs.Color, ref lgSphere.color);
			DA.GetData((int)Inputs.Intensity, ref lgSphere.intensity);
			// The picker delivers an integer, which is cast to LightUnits below. If no value
			// arrives, it stays 0 and is cast as is.
			DA.GetData((int)Inputs.Units, ref lgSphereUnits);
			DA.GetData((int)Inputs.Invisible, ref lgSphere.invisible);
			DA.GetData((int)Inputs.Radius, ref lgSphere.radius);

			lgSphere.units = (VRayGlobal.LightUnits)lgSphereUnits;

			DA.SetData(0, lgSphere);

			this.UpdateHashMatrix(lgSphere);
		}

		protected override bool ShallExpirePreview()
		{
			// Only On, Position and Radius changes rebuild the preview. Colour, intensity, units
			// and visibility changes keep the cached sphere.
			return this.ChangedInputs.HasAny(Inputs.On, Inputs.Position, Inputs.Radius);
		}
	}
}
