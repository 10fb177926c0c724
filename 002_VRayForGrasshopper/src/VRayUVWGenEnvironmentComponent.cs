/*
 * Turns Grasshopper inputs into a V-Ray UVWGenEnvironment plugin that controls how an environment
 * texture is projected. VRayUVWGenEnvironmentComponent reads nine inputs in SolveInstance, stores
 * them in a new VRayUVWGenEnvironmentGoo and outputs it. On the first pass the goo creates the
 * plugin in AddToRenderer; on later passes UpdateRenderer writes only the values whose inputs
 * changed. The Inputs enum ties change detection to input positions, so its order must follow the
 * registration order and the indices read in SolveInstance.
 */
namespace VRayForGrasshopper
{
	using System;
	using System.Collections.Generic;

	using Grasshopper.Kernel;
	using Grasshopper.Kernel.Types;
	using Rhino.Geometry;

	using V = VRay;

	public class VRayUVWGenEnvironmentGoo : VRayUVWGoo
	{
		/// <summary>
		/// Values 0–4 follow the order of the component's picker options, whose selected index is
		/// cast straight to this enum; values 5–10 have plugin strings but no picker option.
		/// </summary>
		public enum MappingTypes
		{
			Angular = 0,
			Cubic = 1,
			Spherical = 2,
			MirrorBall = 3,
			Screen = 4,
			MaxSpherical = 5,
			SphericalVRay = 6,
			MaxCylindrical = 7,
			MaxShrinkWrap = 8,
			MaxWorldXYZ = 9,
			MaxCameraXYZ = 10,
		}

		public MappingTypes mappingType;
		public double rotateH;
		public double rotateV;
		/// <summary>
		/// Filled from list inputs; Flip, Crop and Wrap read these lists as pairs through
		/// GetSafePair, with index 0 used for U and index 1 used for V, or for W in the case of
		/// flip.
		/// </summary>
		public List<bool> flip;
		/// <summary>
		/// Only X and Y of repeat and offset reach the plugin, as U and V; UVWTransform ignores
		/// their Z components.
		/// </summary>
		public Vector3d repeat;
		public Vector3d offset;
		public double rotate;
		public List<bool> tile;
		public List<bool> mirror;

		public VRayUVWGenEnvironmentGoo(VRayComponent component, int iteration = 0) : base(component, iteration)
		{
			mappingType = MappingTypes.Spherical;
			rotateH = 0;
			rotateV = 0;
			flip = new List<bool>();
			repeat = new Vector3d(1, 1, 0);
			offset = new Vector3d(0, 0, 0);
			rotate = 0;
			tile = new List<bool>();
			mirror = new List<bool>();
		}

		public override void AddToRenderer(V.VRayRenderer renderer, PluginRegister register)
		{
			// When the base setup returns false, nothing is created and EndAddToRenderer is not
			// called.
			if (!BeginAddToRenderer(renderer, register))
			{
				return;
			}

			var cropUV = Crop;
			var wrapUV = Wrap;

			V.Plugins.UVWGenEnvironment mapping = FetchPlugin<V.Plugins.UVWGenEnvironment>(renderer, register, "uvwGenEnvironment", true);
			mapping.MappingType = MappingType;
			mapping.UvwMatrix = UVWMatrix;
			mapping.UvwTransform = UVWTransform;
			mapping.CropU = cropUV[0];
			mapping.CropV = cropUV[1];
			mapping.WrapU = wrapUV[0];
			mapping.WrapV = wrapUV[1];

			PrincipalPluginName = mapping.GetName();

			EndAddToRenderer(renderer, register);
		}

		public override void UpdateRenderer(V.VRayRenderer renderer, PluginRegister register)
		{
			if (!BeginUpdateRenderer(renderer, register))
			{
				return;
			}

			// Each plugin property is written only when one of the inputs it depends on has
			// changed. Inputs that feed the same matrix are grouped, so a change to any one of
			// them rebuilds the whole value.
			V.Plugins.UVWGenEnvironment mapping = GetPlugin<V.Plugins.UVWGenEnvironment>(renderer, register, "uvwGenEnvironment", true);
			if (IsParamChanged(VRayUVWGenEnvironmentComponent.Inputs.MappintType))
			{
				mapping.MappingType = MappingType;
			}
			if (IsParamChanged(VRayUVWGenEnvironmentComponent.Inputs.RotateH,
				VRayUVWGenEnvironmentComponent.Inputs.RotateV,
				VRayUVWGenEnvironmentComponent.Inputs.Flip))
			{
				mapping.UvwMatrix = UVWMatrix;
			}
			if (IsParamChanged(VRayUVWGenEnvironmentComponent.Inputs.Repeat,
				VRayUVWGenEnvironmentComponent.Inputs.Offset,
				VRayUVWGenEnvironmentComponent.Inputs.Rotate))
			{
				mapping.UvwTransform = UVWTransform;
			}
			if (IsParamChanged(VRayUVWGenEnvironmentComponent.Inputs.Tile))
			{
				var cropUV = Crop;
				mapping.CropU = cropUV[0];
				mapping.CropV = cropUV[1];
			}
			if (IsParamChanged(VRayUVWGenEnvironmentComponent.Inputs.Mirror))
			{
				var wrapUV = Wrap;
				mapping.WrapU = wrapUV[0];
				mapping.WrapV = wrapUV[1];
			}
			EndUpdateRenderer(renderer, register);
		}

		V.Transform UVWTransform
		{
			get
			{
				// Scales U by repeat.X and V by repeat.Y, multiplies by a Z rotation, and
				// translates by offset in U and V. For example, rotate 90 gives 90 * π / 180 ≈
				// 1.571 radians, and repeat (2, 3, z) gives the diagonal (2, 3, 1).
				return new V.Transform(
					V.Matrix.MakeDiagonal(new V.Vector((float)repeat.X, (float)repeat.Y, 1.0f)) *
					V.Matrix.MakeRotationMatrixZ((float)(rotate * Math.PI / 180.0f)),
					new V.Vector((float)offset.X, (float)offset.Y, 0));
			}
		}

		V.Matrix UVWMatrix
		{
			get
			{
				var flipUVW = Flip;
				// Both angles are negated before conversion, so a rotateH of 30 builds a Z
				// rotation of about -0.524 radians.
				V.Matrix rotZ = V.Matrix.MakeRotationMatrixZ((float)(-rotateH * Math.PI / 180.0f));
				V.Matrix rotX = V.Matrix.MakeRotationMatrixX((float)(-rotateV * Math.PI / 180.0f));
				// flipUVW[0] scales the U axis and flipUVW[1] scales the W axis; a factor of -1
				// mirrors that axis and a factor of 1 leaves it as it is.
				V.Matrix mirrorU = V.Matrix.MakeDiagonal(new V.Vector(flipUVW[0], 1.0f, 1.0f));
				V.Matrix mirrorW = V.Matrix.MakeDiagonal(new V.Vector(1.0f, 1.0f, flipUVW[1]));
				// Matrix products do not commute, so swapping these factors gives a different
				// mapping.
				V.Matrix uvw = rotX * mirrorW * rotZ * mirrorU;
				return uvw;
			}
		}

		string MappingType
		{
			get
			{
				switch (mappingType)
				{
					case MappingTypes.Angular: return "angular";
					case MappingTypes.Cubic: return "cubic";
					case MappingTypes.Spherical: return "spherical";
					case MappingTypes.MirrorBall: return "mirror_ball";
					case MappingTypes.Screen: return "screen";
					case MappingTypes.MaxSpherical: return "max_spherical";
					case MappingTypes.SphericalVRay: return "spherical_vray";
					case MappingTypes.MaxCylindrical: return "max_cylindrical";
					case MappingTypes.MaxShrinkWrap: return "max_shrink_wrap";
					case MappingTypes.MaxWorldXYZ: return "max_world_xyz";
					case MappingTypes.MaxCameraXYZ: return "max_camera_xyz";
				}
				// Any value outside the listed cases, such as an integer above 10 cast in
				// SolveInstance, yields an empty string.
				return "";
			}
		}

		/// <summary>
		/// Index 0 of the result is written to CropU and index 1 to CropV; Wrap does the same for
		/// WrapU and WrapV.
		/// </summary>
		int[] Crop
		{
			get
			{
				return GetSafePair(tile, 0, 1, 0);
			}
		}

		int[] Wrap
		{
			get
			{
				return GetSafePair(mirror, 2, 0, 0);
			}
		}

		int[] Flip
		{
			get
			{
				return GetSafePair(flip, -1, 1, 1);
			}
		}

		public override IEnumerable<object> EnumParamHashSources
		{
			get
			{
				// Every field that shapes the plugin is yielded here; a new field left out would
				// not change the hash.
				yield return mappingType;
				yield return rotateH;
				yield return rotateV;
				yield return flip;
				yield return repeat;
				yield return offset;
				yield return rotate;
				yield return tile;
				yield return mirror;
			}
		}
	}

	public class VRayUVWGenEnvironmentComponent : VRayComponent
	{
		public VRayOptionPicker<GH_Integer> mappingTypePicker;

		/// <summary>
		/// Each default has two entries, one per axis, matching the pairs that Flip, Crop and Wrap
		/// read.
		/// </summary>
		private static readonly bool[] defaultFlip = new bool[] { false, false };
		private static readonly bool[] defaultTile = new bool[] { true, true };
		private static readonly bool[] defaultMirror = new bool[] { false, false };

		public VRayUVWGenEnvironmentComponent() 
			: base("UVWGenEnvironment", "Textures", "39F2B397-F031-43D2-80AC-C11EF1E6B413", Resource.UVW_Environment, GH_Exposure.secondary)
		{
		}

		protected override void PostConstructor()
		{
			// A throwaway goo supplies the default, so the picker starts on the goo's own default,
			// Spherical, at index 2.
			VRayUVWGenEnvironmentGoo sampleGoo = new VRayUVWGenEnvironmentGoo(null);

			// Option labels must stay in MappingTypes order, because SolveInstance casts the
			// chosen index directly to that enum.
			mappingTypePicker = new VRayOptionPicker<GH_Integer>(
				new string[] {
					Resource.UVWGenEnvironment_Option_MappingType_Angular,
					Resource.UVWGenEnvironment_Option_MappingType_Cubic,
					Resource.UVWGenEnvironment_Option_MappingType_Spherical,
					Resource.UVWGenEnvironment_Option_MappingType_MirrorBall,
					Resource.UVWGenEnvironment_Option_MappingType_Screen,
				}, (int)sampleGoo.mappingType);

			base.PostConstructor();
		}

		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			VRayUVWGenEnvironmentGoo sampleGoo = new VRayUVWGenEnvironmentGoo(null);

			pManager.AddParameter(mappingTypePicker,
				Resource.UVWGenEnvironment_MappingType_Name,
				Resource.UVWGenEnvironment_MappingType_Nickname,
				Resource.UVWGenEnvironment_MappingType_Description,
				GH_ParamAccess.item);

			pManager.AddNumberParameter(
				Resource.UVWGenEnvironment_RotateH_Name,
				Resource.UVWGenEnvironment_RotateH_Nickname,
				Resource.UVWGenEnvironment_RotateH_Description,
				GH_ParamAccess.item,
				sampleGoo.rotateH);

			pManager.AddNumberParameter(
				Resource.UVWGenEnvironment_RotateV_Name,
				Resource.UVWGenEnvironment_RotateV_Nickname,
				Resource.UVWGenEnvironment_RotateV_Description,
				GH_ParamAccess.item,
				sampleGoo.rotateV);

			pManager.AddBooleanParameter(
				Resource.UVWGenEnvironment_Flip_Name,
				Resource.UVWGenEnvironment_Flip_Nickname,
				Resource.UVWGenEnvironment_Flip_Description,
				GH_ParamAccess.list,
				defaultFlip);

			pManager.AddVectorParameter(
				Resource.UVW_Repeat_Name,
				Resource.UVW_Repeat_Nickname,
				Resource.UVW_Repeat_Description,
				GH_ParamAccess.item,
				sampleGoo.repeat);

			pManager.AddVectorParameter(
				Resource.UVW_Offset_Name,
				Resource.UVW_Offset_Nickname,
				Resource.UVW_Offset_Description,
				GH_ParamAccess.item,
				sampleGoo.offset);

			pManager.AddAngleParameter(
				Resource.UVW_Rotation_Name,
				Resource.UVW_Rotation_Nickname,
				Resource.UVW_Rotation_Description,
				GH_ParamAccess.item,
				sampleGoo.rotate);

			pManager.AddBooleanParameter(
				Resource.UVW_Tile_Name,
				Resource.UVW_Tile_Nickname,
				Resource.UVW_Tile_Description,
				GH_ParamAccess.list,
				defaultTile);

			pManager.AddBooleanParameter(
				Resource.UVW_Mirror_Name,
				Resource.UVW_Mirror_Nickname,
				Resource.UVW_Mirror_Description,
				GH_ParamAccess.list,
				defaultMirror);

			base.RegisterInputParams(pManager);
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddGenericParameter(
				Resource.UVW_UVW_Name,
				Resource.UVW_UVW_Nickname,
				Resource.UVW_UVW_Description,
				GH_ParamAccess.item);
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			// Goo fields are passed by ref so GetData writes each input straight into the goo;
			// indices 0–8 match the Inputs enum.
			VRayUVWGenEnvironmentGoo goo = new VRayUVWGenEnvironmentGoo(this, DA.Iteration);

			int mappingTypeInt = 0;
			DA.GetData(0, ref mappingTypeInt);
			goo.mappingType = (VRayUVWGenEnvironmentGoo.MappingTypes)mappingTypeInt;

			DA.GetData(1, ref goo.rotateH);

			DA.GetData(2, ref goo.rotateV);

			DA.GetDataList(3, goo.flip);

			DA.GetData(4, ref goo.repeat);

			DA.GetData(5, ref goo.offset);

			DA.GetData(6, ref goo.rotate);

			DA.GetDataList(7, goo.tile);

			DA.GetDataList(8, goo.mirror);

			DA.SetData(0, goo);

			// Receives the finished goo, whose EnumParamHashSources covers every value read above.
			UpdateHashMatrix(goo);
		}

		/// <summary>
		/// Positions must match the input registration order, since UpdateRenderer checks changes
		/// by these values.
		/// </summary>
		public enum Inputs
		{
			MappintType,
			RotateH,
			RotateV,
			Flip,
			Repeat,
			Offset,
			Rotate,
			Tile,
			Mirror,
		}
	}
}
