/*
 * Aerial perspective volumetric linked to an optional sun. The sun is added or updated before the
 * volume plugin so that its principal plugin can be linked. AddToRenderer writes every setting and
 * always enables the effect on the environment. UpdateRenderer writes only inputs that changed,
 * but refreshes the sun on every call.
 */
using System;
using System.Drawing;
using Color = System.Drawing.Color;
using System.Collections.Generic;

using Grasshopper.Kernel;

using VRay;
using VRay.Plugins;


namespace VRayForGrasshopper
{
	public class VRayEnvVolAeralPerspective : VRayEnvVolGoo
	{
		public VRayLightSunGoo sun;  // Sunlight source
		public double          visibility; // Distance from camera that reaches full opacity
		public double          height; // Aerial perspective height
		public double          multiplier; // Intensity multiplier
		public Color           color; // Filter color

		public VRayEnvVolAeralPerspective(VRayComponent component, int iteration = 0)
			: base(component, iteration)
		{
			sun = null;
			visibility = 6000.0;
			height = 6000.0;
			multiplier = 1.0;
			color = Color.White;
		}

		public override void AddToRenderer(VRayRenderer renderer, PluginRegister register)
		{
			if (!BeginAddToRenderer(renderer, register))
				return;

			// The sun is added before the volume plugin is fetched, so its principal plugin exists
			// when it is linked below.
			if (sun != null)
				sun.AddToRenderer(renderer, register);

			VolumeAerialPerspective volumeAeralPerspective = FetchPlugin<VolumeAerialPerspective>(renderer, register, "volumeAeralPerspective", true);

			// With no sun connected, the Sun property is left unset when the plugin is first
			// added.
			if (sun != null)
				volumeAeralPerspective.Sun = sun.GetPrincipalPlugin(renderer);
			volumeAeralPerspective.Distance = (float)visibility;
			volumeAeralPerspective.AtmHeight = (float)height;
			volumeAeralPerspective.InscatMult = (float)multiplier;
			volumeAeralPerspective.FilterColor = color.ToVRay();
			// This has no input and UpdateRenderer never changes it.
			volumeAeralPerspective.AffectEnv = true;

			PrincipalPluginName = volumeAeralPerspective.GetName();

			EndAddToRenderer(renderer, register);
		}

		public override void UpdateRenderer(VRayRenderer renderer, PluginRegister register)
		{
			if (!BeginUpdateRenderer(renderer, register))
				return;

			// The sun is updated on every call, so its own changes reach the renderer even when
			// this volume's Sun input hash is unchanged.
			if (sun != null)
				sun.UpdateRenderer(renderer, register);

			VolumeAerialPerspective volumeAeralPerspective = GetPlugin<VolumeAerialPerspective>(renderer, register, "volumeAeralPerspective");

			if (IsParamChanged(VRayEnvVolAeralPerspectiveComponent.Inputs.Sun))
			{
				// The null-conditional clears the link when the sun is disconnected, which
				// AddToRenderer never does.
				volumeAeralPerspective.Sun = sun?.GetPrincipalPlugin(renderer);
			}
			if (IsParamChanged(VRayEnvVolAeralPerspectiveComponent.Inputs.Visibility))
			{
				volumeAeralPerspective.Distance = (float)visibility;
			}
			if (IsParamChanged(VRayEnvVolAeralPerspectiveComponent.Inputs.Height))
			{
				volumeAeralPerspective.AtmHeight = (float)height;
			}
			if (IsParamChanged(VRayEnvVolAeralPerspectiveComponent.Inputs.Multiplier))
			{
				volumeAeralPerspective.InscatMult = (float)multiplier;
			}
			if (IsParamChanged(VRayEnvVolAeralPerspectiveComponent.Inputs.Color))
			{
				volumeAeralPerspective.FilterColor = color.ToVRay();
			}

			EndUpdateRenderer(renderer, register);
		}

		// This is complemmentary support component for selective shadow/light linking
		// are used by subclass ONLY
		public override void FillActiveComponents(Dictionary<Guid, HashSet<int>> componentIterations)
		{
			base.FillActiveComponents(componentIterations);

			// Only a connected sun adds its iterations to the active set.
			if (sun != null) sun.FillActiveComponents(componentIterations);
		}

		public override IEnumerable<object> EnumParamHashSources
		{
			get
			{
				yield return sun;
				yield return visibility;
				yield return height;
				yield return multiplier;
				yield return color;
			}
		}
	}
}
