/*
 * Builds an environment value from a Grasshopper component's inputs and pushes it into the
 * renderer's environment settings plugin. SolveInstance reads the background, GI, reflection and
 * refraction inputs plus a flattened list of volumetrics into a goo object, outputs it and updates
 * the hash matrix. AddToRenderer fills every texture slot and adds each volumetric before
 * collecting its principal plugin. UpdateRenderer rewrites only the slots whose inputs changed.
 * Any override left null falls back to the background texture, so a background change also
 * rewrites every slot that depends on it.
 */
using System;
using System.Drawing;
using Color = System.Drawing.Color;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Rhino.Geometry;

using VRay;
using VRay.Plugins;

using GH_IO.Serialization;


namespace VRayForGrasshopper
{
	public class VRayEnvironmentGoo : VRayGoo
	{
		public VRayAColorTexFileNameGoo      background; // Background
		public VRayAColorTexFileNameGoo      gi;         // Global illumination (GI) override
		public VRayAColorTexFileNameGoo      reflect;    // Reflection override
		public VRayAColorTexFileNameGoo      refract;    // Refraction override
		public List<VRayEnvVolGoo>           volumetrics;// Env volumetrics

		public VRayEnvironmentGoo(VRayComponent component, int iteration = 0)
			: base(component, iteration)
		{
			// Reflect and refract start null, so unless they are connected they follow the
			// background texture.
			background = new VRayAColorTexFileNameGoo(0f);  // no need for owner
			gi = new VRayAColorTexFileNameGoo(Color.FromArgb(204, 229, 255));
			reflect = null;
			refract = null;
			volumetrics = new List<VRayEnvVolGoo>();
		}

		public override void AddToRenderer(VRayRenderer renderer, PluginRegister register)
		{
			if (!BeginAddToRenderer(renderer, register))
				return;

			SettingsEnvironment settingsEnvironment = FetchPlugin<SettingsEnvironment>(renderer, register, nameof(settingsEnvironment), false);

			// Background is added first because its texture also fills the secondary matte slot
			// and every override slot left null.
			var bg_tex = background.AddToRenderer(renderer, register, this, "bg_tex", false);
			settingsEnvironment.BgTex = bg_tex;
			// A null override reuses bg_tex. For example, with only a background connected, GI,
			// reflection and refraction all get the background texture.
			settingsEnvironment.GiTex = gi != null ? gi.AddToRenderer(renderer, register, this, "gi_tex", false) : bg_tex;
			settingsEnvironment.ReflectTex = reflect != null ? reflect.AddToRenderer(renderer, register, this, "reflect_tex", false) : bg_tex;
			settingsEnvironment.RefractTex = refract != null ? refract.AddToRenderer(renderer, register, this, "refract_tex", false) : bg_tex;
			settingsEnvironment.SecondaryMatteTex = bg_tex;

			// This local list shadows the field. Each volumetric is added to the renderer before
			// its principal plugin is read, so the plugin exists when it is collected.
			var volumetrics = new List<object>();
			foreach (var vol in this.volumetrics)
			{
				vol.AddToRenderer(renderer, register);

				volumetrics.Add((vol.GetPrincipalPlugin(renderer)));

			}
			// The whole list is assigned at once, so the renderer's volume order follows the input
			// order.
			settingsEnvironment.EnvironmentVolume = volumetrics;

			EndAddToRenderer(renderer, register);
		}

		public override void UpdateRenderer(VRayRenderer renderer, PluginRegister register)
		{
			if (!BeginUpdateRenderer(renderer, register))
				return;

			var settingsEnvironment = FetchPlugin<SettingsEnvironment>(renderer, register, "settingsEnvironment", false);

			if (IsParamChanged(VRayEnvironmentComponent.Inputs.Background))
			{
				settingsEnvironment.BgTex = background.UpdateRenderer(renderer, register, this, "bg_tex", false);
				// The secondary matte always mirrors the background, so it is refreshed only in
				// this branch.
				settingsEnvironment.SecondaryMatteTex = settingsEnvironment.BgTex;
			}
			// Background is part of this test because a null GI falls back to BgTex. If only the
			// background changed and gi is null, GiTex is set to the new BgTex; if gi is set, it
			// is updated anyway.
			if (IsParamChanged(VRayEnvironmentComponent.Inputs.Background, VRayEnvironmentComponent.Inputs.GI))
				settingsEnvironment.GiTex = gi != null ? gi.UpdateRenderer(renderer, register, this, "gi_tex", false) : settingsEnvironment.BgTex;
			if (IsParamChanged(VRayEnvironmentComponent.Inputs.Background, VRayEnvironmentComponent.Inputs.Reflect))
				settingsEnvironment.ReflectTex = reflect != null ? reflect.UpdateRenderer(renderer, register, this, "reflect_tex", false) : settingsEnvironment.BgTex;
			if (IsParamChanged(VRayEnvironmentComponent.Inputs.Background, VRayEnvironmentComponent.Inputs.Refract))
				settingsEnvironment.RefractTex = refract != null ? refract.UpdateRenderer(renderer, register, this, "refract_tex", false) : settingsEnvironment.BgTex;

			// On any volumetric change the full list is rebuilt and reassigned. Each entry's own
			// UpdateRenderer decides what inside it needs rewriting.
			if (IsParamChanged(VRayEnvironmentComponent.Inputs.Volumetric))
			{
				var volumetrics = new List<object>();
				foreach (var vol in this.volumetrics)
				{
					vol.UpdateRenderer(renderer, register);

					volumetrics.Add(vol.GetPrincipalPlugin(renderer));

				}
				settingsEnvironment.EnvironmentVolume = volumetrics;
			}
	
			EndUpdateRenderer(renderer, register);
		}

		// This is complemmentary support component for selective shadow/light linking
		// are used by subclass ONLY
		public override void FillActiveComponents(Dictionary<Guid, HashSet<int>> componentIterations)
		{
			// Adds this component's iteration, then those of every nested value, so components
			// upstream of the environment are also marked active.
			base.FillActiveComponents(componentIterations);

			if (background != null) background.FillActiveComponents(componentIterations);
			if (gi != null) gi.FillActiveComponents(componentIterations);
			if (reflect != null) reflect.FillActiveComponents(componentIterations);
			if (refract != null) refract.FillActiveComponents(componentIterations);

			foreach (var volumetric in volumetrics)
				volumetric.FillActiveComponents(componentIterations);
		}

		/// <summary>
		/// The yield order mirrors the Inputs enum, with source i at index i. Keep both in step
		/// when adding an input.
		/// </summary>
		public override IEnumerable<object> EnumParamHashSources
		{
			get
			{
				yield return background;
				yield return gi;
				yield return reflect;
				yield return refract;
				yield return volumetrics;
			}
		}
	}

	public class VRayEnvironmentComponent :
		VRayComponent
	{
		/// <summary>
		/// The values are the input parameter indices, so RegisterInputParams must add the
		/// parameters in this order.
		/// </summary>
		public enum Inputs
		{
			Background = 0,
			GI = 1,
			Reflect = 2, 
			Refract = 3,
			Volumetric = 4,
		}

		public VRayEnvironmentComponent()
			: base(
				"Environment",
				"Environment",
				"BC695C5D-EEDB-4CCD-8314-3B5326FAA696",
				Resource.Environment,
				GH_Exposure.primary
			)
		{
		}

		protected override void RegisterInputParams(
			GH_InputParamManager pManager
		)
		{
			// This instance has no owning component and exists only to supply the default values
			// for each parameter.
			VRayEnvironmentGoo defaults = new VRayEnvironmentGoo(component:null);

			AddAColorTexParameter(pManager,
				Resource.Environment_Background_Name,
				Resource.Environment_Background_Nickname,
				Resource.Environment_Background_Description,
				GH_ParamAccess.item,
				defaults.background);

			AddAColorTexParameter(pManager,
				Resource.Environment_GI_Name,
				Resource.Environment_GI_Nickname,
				Resource.Environment_GI_Description,
				GH_ParamAccess.item,
				defaults.gi);

			AddAColorTexParameter(pManager,
				Resource.Environment_Reflect_Name,
				Resource.Environment_Reflect_Nickname,
				Resource.Environment_Reflect_Description,
				GH_ParamAccess.item,
				defaults.reflect);

			AddAColorTexParameter(pManager,
				Resource.Environment_Refract_Name,
				Resource.Environment_Refract_Nickname,
				Resource.Environment_Refract_Description,
				GH_ParamAccess.item,
				defaults.refract);

			pManager.AddGenericParameter(
				Resource.Environment_Volumetric_Name,
				Resource.Environment_Volumetric_Nickname,
				Resource.Environment_Volumetric_Description,
				GH_ParamAccess.list
			);
			// Flattening turns a volumetric data tree into one list per solve, so a single
			// environment gets every volumetric.
			pManager[(int)Inputs.Volumetric].DataMapping = GH_DataMapping.Flatten;

			base.RegisterInputParams(pManager);
		}

		protected override void RegisterOutputParams(
			GH_OutputParamManager pManager
		)
		{
			pManager.AddGenericParameter(
				Resource.Environment_Environment_Name,
				Resource.Environment_Environment_Nickname,
				Resource.Environment_Environment_Description,
				GH_ParamAccess.item
			);
		}

		protected override void SolveInstance(
			IGH_DataAccess DA
		)
		{
			VRayEnvironmentGoo environment = new VRayEnvironmentGoo(this, DA.Iteration);

			// When an input has no data, GetData leaves the ref untouched, so the defaults set by
			// the constructor remain.
			DA.GetData<VRayAColorTexFileNameGoo>((int)Inputs.Background, ref environment.background);
			DA.GetData<VRayAColorTexFileNameGoo>((int)Inputs.GI, ref environment.gi);
			DA.GetData<VRayAColorTexFileNameGoo>((int)Inputs.Reflect, ref environment.reflect);
			DA.GetData<VRayAColorTexFileNameGoo>((int)Inputs.Refract, ref environment.refract);
			DA.GetDataList<VRayEnvVolGoo>((int)Inputs.Volumetric, environment.volumetrics);

			DA.SetData(0, environment);

			// Called after the output is set, once the goo holds all of this iteration's inputs.
			UpdateHashMatrix(environment);
		}
	}
}
