/*
 * Toon outline volumetric for the environment. SolveInstance reads nine inputs into a goo object.
 * AddToRenderer creates a VolumeVRayToon plugin, writes every value plus a few fixed settings, and
 * records the plugin's name as the principal plugin the environment collects. UpdateRenderer
 * fetches the existing plugin and writes only inputs that changed. Two option pickers turn the
 * width type and the exclude type into integer choices. The exclude list is resolved into the
 * plugins that the referenced geometry components own.
 */
using System;
using System.Drawing;
using Color = System.Drawing.Color;
using System.Collections.Generic;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using VRay;
using VRay.Plugins;


namespace VRayForGrasshopper
{
	public class VRayEnvVolToonGoo : VRayEnvVolGoo
	{
		public Color            lineColor;      // Line color
		public double           opacity      ;  // Line opacity
		/// <summary>
		/// 0 selects pixels and 1 world units, following the option order in widthTypePicker.
		/// </summary>
		public int              widthType;      // Line width in pixels/units
		public double           width;          // Line width
		public bool             innerLineOn;    // Enable inner linework
		public Color            innerLineColor; // Inner line color
		public double           innerWidth;     // Inner line width
		/// <summary>
		/// 0 means exclude and 1 means include, following the option order in excludeTypePicker.
		/// </summary>
		public int              excludeType;    // Exclude/include linework
		public List<VRayGeometryGoo>
		                        excludeList;    // Objects to exclude/include

		public VRayEnvVolToonGoo(VRayComponent component, int iteration = 0)
			: base(component, iteration)
		{
			lineColor = Color.Black;
			opacity = 1.0;
			widthType = 0;
			width = 1.5;
			innerLineOn = false;
			innerLineColor = Color.Black;
			innerWidth = 1.5;
			excludeType = 0;
			excludeList = new List<VRayGeometryGoo>();
		}

		public override void AddToRenderer(VRayRenderer renderer, PluginRegister register)
		{
			if (!BeginAddToRenderer(renderer, register))
				return;

			VolumeVRayToon volumeToon = FetchPlugin<VolumeVRayToon>(renderer, register, "volumeToon", true);

			volumeToon.LineColor = lineColor.ToVRay();
			volumeToon.Opacity = (float)opacity;
			volumeToon.WidthType = widthType;
			volumeToon.LineWidth = (float)width;
			// The renderer takes the inverse flag, so enabling inner lines clears HideInnerEdges.
			volumeToon.HideInnerEdges = !innerLineOn;
			volumeToon.LineColorInner = innerLineColor.ToVRay(); ;
			volumeToon.LineWidthInner = (float)innerWidth;
			// These three settings have no input and UpdateRenderer never rewrites them, so they
			// keep these values for the plugin's whole lifetime.
			volumeToon.CompensateExposure = true;
			volumeToon.ToonMaterialOnly = 0;
			volumeToon.InnerLineControl = true;
			// The integer choice becomes a bool through the ExcludeType property: 1 gives true
			// (include), while 0 or any other value gives false.
			volumeToon.ExcludeType = ExcludeType;
			volumeToon.ExcludeList = FetchExcludeList(renderer, register);

			// The environment reads this plugin through GetPrincipalPlugin after calling
			// AddToRenderer, so the name must be set before this method returns.
			PrincipalPluginName = volumeToon.GetName();

			EndAddToRenderer(renderer, register);
		}

		public override void UpdateRenderer(VRayRenderer renderer, PluginRegister register)
		{
			if (!BeginUpdateRenderer(renderer, register))
				return;

			VolumeVRayToon volumeToon = GetPlugin<VolumeVRayToon>(renderer, register, "volumeToon");

			// Each input is tested on its own, so a change to one setting writes only that
			// property.
			if (IsParamChanged(VRayEnvVolToonComponent.Inputs.LineColor))
			{
				volumeToon.LineColor = lineColor.ToVRay();
			}
			if (IsParamChanged(VRayEnvVolToonComponent.Inputs.Opacity))
			{
				volumeToon.Opacity = (float)opacity;
			}
			if (IsParamChanged(VRayEnvVolToonComponent.Inputs.WidthType))
			{
				volumeToon.WidthType = widthType;
			}
			if (IsParamChanged(VRayEnvVolToonComponent.Inputs.Width))
			{
				volumeToon.LineWidth = (float)width;
			}
			if (IsParamChanged(VRayEnvVolToonComponent.Inputs.InnerLineOn))
			{
				volumeToon.HideInnerEdges = !innerLineOn;
			}
			if (IsParamChanged(VRayEnvVolToonComponent.Inputs.InnerLineColor))
			{
				volumeToon.LineColorInner = innerLineColor.ToVRay(); ;
			}
			if (IsParamChanged(VRayEnvVolToonComponent.Inputs.InnerWidth))
			{
				volumeToon.LineWidthInner = (float)innerWidth;
			}
			if (IsParamChanged(VRayEnvVolToonComponent.Inputs.ExcludeType))
			{
				volumeToon.ExcludeType = ExcludeType;
			}
			if (IsParamChanged(VRayEnvVolToonComponent.Inputs.ExcludeList))
			{
				// The list is rebuilt from scratch, which updates each referenced geometry again.
				volumeToon.ExcludeList = FetchExcludeList(renderer, register);
			}
			EndUpdateRenderer(renderer, register);
		}

		private bool ExcludeType
		{
			// Only the value 1 counts as true. An out-of-range index such as 2 behaves like
			// exclude.
			get { return excludeType == 1; }
		}

		/// <summary>
		/// Each geometry is updated first so that its plugins exist, then the plugins its owning
		/// component registered are gathered. Instancer and scatter values contribute Instancer
		/// plugins and all other geometry contributes Node plugins. An empty input gives an empty
		/// list.
		/// </summary>
		private IList<object> FetchExcludeList(VRayRenderer renderer, PluginRegister register)
		{
			// The capacity is only a starting size, because one geometry component can own several
			// plugins and the list grows to hold them.
			var excludeList = new List<object>(this.excludeList.Count);
			foreach (var geometry in this.excludeList)
			{
				geometry.UpdateRenderer(renderer, register);

				if (geometry is VRayInstancerGoo || geometry is VRayScatterGoo)
				{
					// NOTE: currently there is no Node plugin that actually makes
					// instances; we assume that such a plugin will exist at some
					// point in the future (e.g. as part of the VFB).
					//   In the meantime, instancing only works with particle emitters
					// and it creates instancers. To ensure the component works with
					// either kind of Node we look for a party that is compatible with
					// both and filter out WrappedGeometry plugins.
					excludeList.AddRange(register.EnumPluginsPerComponent<Instancer>(geometry.OwnerGuid, renderer));
				}
				else
				{
					// All Node plugins of the owning component are added, not only the one for
					// this geometry value.
					excludeList.AddRange(register.EnumPluginsPerComponent<Node>(geometry.OwnerGuid, renderer));
				}
			}

			return excludeList;
		}

		/// <summary>
		/// The yield order mirrors the Inputs enum, from LineColor at 0 to ExcludeList at 8.
		/// </summary>
		public override IEnumerable<object> EnumParamHashSources
		{
			get
			{
				yield return lineColor;
				yield return opacity;
				yield return widthType;
				yield return width;
				yield return innerLineOn;
				yield return innerLineColor;
				yield return innerWidth;
				yield return excludeType;
				yield return excludeList;
			}
		}
	}


	public class VRayEnvVolToonComponent :
		VRayComponent
	{
		/// <summary>
		/// The values are parameter indices, so registration in RegisterInputParams must follow
		/// this order.
		/// </summary>
		public enum Inputs
		{
			LineColor = 0, // Line color
			Opacity = 1, // Line opacity
			WidthType = 2, // Line width in pixels/units
			Width = 3, // Line width
			InnerLineOn = 4, // Enable inner linework
			InnerLineColor = 5, // Inner line color
			InnerWidth = 6, // Inner line width
			ExcludeType = 7, // Exclude/include linework
			ExcludeList = 8, // Objects to exclude/include
		}

		/// <summary>
		/// Both pickers are created in PostConstructor, because RegisterInputParams adds them as
		/// parameters and they must exist by then.
		/// </summary>
		private VRayOptionPicker<GH_Integer> widthTypePicker;
		private VRayOptionPicker<GH_Integer> excludeTypePicker;

		public VRayEnvVolToonComponent()
			: base(
				"EnvVolToon",
				"Environment",
				"29BF0FAD-F92F-4CBA-BBEE-4DC3B458EBF8",
				Resource.EnvVol_Toon,
				GH_Exposure.secondary
			)
		{
		}

		protected override void PostConstructor()
		{
			VRayEnvVolToonGoo defaults = new VRayEnvVolToonGoo(component: null);

			widthTypePicker = new VRayOptionPicker<GH_Integer>(
				new string[]{
					Resource.EnvVolToon_Option_WidthType_Pixels,
					Resource.EnvVolToon_Option_WidthType_WorldUnits
				},
				defaults.widthType
			);

			excludeTypePicker = new VRayOptionPicker<GH_Integer>(
				new string[] {
					Resource.EnvVolToon_Option_ExcludeType_Exclude,
					Resource.EnvVolToon_Option_ExcludeType_Include
				},
				defaults.excludeType
			);

			// Called last, since the base call registers the parameters, and that uses the pickers
			// built above.
			base.PostConstructor();
		}

		protected override void RegisterInputParams(
			GH_InputParamManager pManager
		)
		{
			VRayEnvVolToonGoo defaults = new VRayEnvVolToonGoo(component: null);

			pManager.AddColourParameter(
				Resource.EnvVolToon_LineColor_Name,
				Resource.EnvVolToon_LineColor_Nickname,
				Resource.EnvVolToon_LineColor_Description,
				GH_ParamAccess.item,
				defaults.lineColor
			);
			pManager.AddNumberParameter(
				Resource.EnvVolToon_Opacity_Name,
				Resource.EnvVolToon_Opacity_Nickname,
				Resource.EnvVolToon_Opacity_Description,
				GH_ParamAccess.item,
				defaults.opacity
			);
			pManager.AddParameter(widthTypePicker,
				Resource.EnvVolToon_WidthType_Name,
				Resource.EnvVolToon_WidthType_Nickname,
				Resource.EnvVolToon_WidthType_Description,
				GH_ParamAccess.item
			);
			pManager.AddNumberParameter(
				Resource.EnvVolToon_Width_Name,
				Resource.EnvVolToon_Width_Nickname,
				Resource.EnvVolToon_Width_Description,
				GH_ParamAccess.item,
				defaults.width
			);
			pManager.AddBooleanParameter(
				Resource.EnvVolToon_InnerLineOn_Name,
				Resource.EnvVolToon_InnerLineOn_Nickname,
				Resource.EnvVolToon_InnerLineOn_Description,
				GH_ParamAccess.item,
				defaults.innerLineOn
			);
			pManager.AddColourParameter(
				Resource.EnvVolToon_InnerLineColor_Name,
				Resource.EnvVolToon_InnerLineColor_Nickname,
				Resource.EnvVolToon_InnerLineColor_Description,
				GH_ParamAccess.item,
				defaults.innerLineColor
			);
			pManager.AddNumberParameter(
				Resource.EnvVolToon_InnerWidth_Name,
				Resource.EnvVolToon_InnerWidth_Nickname,
				Resource.EnvVolToon_InnerWidth_Description,
				GH_ParamAccess.item,
				defaults.width
			);
			pManager.AddParameter(excludeTypePicker,
				Resource.EnvVolToon_ExcludeType_Name,
				Resource.EnvVolToon_ExcludeType_Nickname,
				Resource.EnvVolToon_ExcludeType_Description,
				GH_ParamAccess.item
			);
			pManager.AddGenericParameter(
				Resource.EnvVolToon_ExcludeList_Name,
				Resource.EnvVolToon_ExcludeList_Nickname,
				Resource.EnvVolToon_ExcludeList_Description,
				GH_ParamAccess.list
			);

			base.RegisterInputParams(pManager);
		}

		protected override void RegisterOutputParams(
			GH_OutputParamManager pManager
		)
		{
			pManager.AddGenericParameter(
				Resource.EnvVol_Volumetric_Name,
				Resource.EnvVol_Volumetric_Nickname,
				Resource.EnvVol_Volumetric_Description,
				GH_ParamAccess.item
			);
		}

		protected override void SolveInstance(
			IGH_DataAccess DA
		)
		{
			VRayEnvVolToonGoo volumetric = new VRayEnvVolToonGoo(this, DA.Iteration);

			DA.GetData<Color>((int)Inputs.LineColor, ref volumetric.lineColor);
			DA.GetData<double>((int)Inputs.Opacity, ref volumetric.opacity);
			// The width type picker supplies the selected option index, which is read here as an
			// int.
			DA.GetData<int>((int)Inputs.WidthType, ref volumetric.widthType);
			DA.GetData<double>((int)Inputs.Width, ref volumetric.width);
			DA.GetData<bool>((int)Inputs.InnerLineOn, ref volumetric.innerLineOn);
			DA.GetData<Color>((int)Inputs.InnerLineColor, ref volumetric.innerLineColor);
			DA.GetData<double>((int)Inputs.InnerWidth, ref volumetric.innerWidth);
			DA.GetData<int>((int)Inputs.ExcludeType, ref volumetric.excludeType);
			// Exclude geometry arrives as a list, and each item is resolved later by
			// FetchExcludeList.
			DA.GetDataList<VRayGeometryGoo>((int)Inputs.ExcludeList, volumetric.excludeList);

			DA.SetData(0, volumetric);

			UpdateHashMatrix(volumetric);
		}
	}
}
