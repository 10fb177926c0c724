// The scene library's material and asset interop types, as the wrapper passes them.
using System;
using System.Runtime.InteropServices;

namespace VRayAEC.Enscape
{
	/// <summary>
	/// Has no named members, so a value of it is only its underlying int, with 0 as the default.
	/// </summary>
	internal enum AssetLoadResult { }

	[Flags]
	internal enum MaterialKeywordFamilies { }

	internal struct MaterialKeywords { }

	/// <summary>
	/// Sequential layout puts the six floats in declaration order with no reordering, so this order
	/// is what native code reads and must not change.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct TextureTransformation { public float M11, M12, M21, M22, Dx, Dy; }

	// Colours are packed 0xAARRGGBB.
	[StructLayout(LayoutKind.Sequential)]
	internal struct ApiMaterialParams
	{
		public int materialType, bumpMapType;
		public float opacity, imageFade, roughness, bumpAmount, metallic, specular, refraction;
		public int doubleSided, isSolidGlass;
		/// <summary>
		/// Packed as the comment above says, an opaque pure red is 0xFFFF0000 and a
		/// half-transparent black is 0x80000000.
		/// </summary>
		public uint albedoColor, emissiveColor, tintColor, waterColor;
		public float waveScale;
		/// <summary>
		/// Each texture slot takes five fields in the same order, and the four slot lines run
		/// diffuse, bump, roughness, mask, the same order as Material.Textures; the path is a raw
		/// address that must stay valid while native code reads the struct.
		/// </summary>
		public int diffuseTextureSlotSourceChannel; public TextureTransformation diffuseTransformation; public float diffuseBrightness; public int diffuseIsInverted; public IntPtr diffuseFilepath;
		public int bumpTextureSlotSourceChannel; public TextureTransformation bumpTransformation; public float bumpBrightness; public int bumpIsInverted; public IntPtr bumpFilepath;
		public int roughnessTextureSlotSourceChannel; public TextureTransformation roughnessTransformation; public float roughnessBrightness; public int roughnessIsInverted; public IntPtr roughnessFilepath;
		public int maskTextureSlotSourceChannel; public TextureTransformation maskTransformation; public float maskBrightness; public int maskIsInverted; public IntPtr maskFilepath;
	}

	internal class MaterialTexture
	{
		public byte[] FilePathUTF8;
		public int TextureSlotSourceChannel;
		public TextureTransformation Transformation;
		public float Brightness;
		public bool IsInverted;
	}

	/// <summary>
	/// Textures starts as four null entries, one per slot, so a slot with no texture is null rather
	/// than an empty MaterialTexture.
	/// </summary>
	internal class Material
	{
		public int MaterialType, BumpMapType;
		public float Opacity, ImageFade, Roughness, BumpAmount, Metallic, Specular, Refraction, WaveScale;
		public bool DoubleSided, IsSolidGlass;
		public uint AlbedoColor, EmissiveColor, TintColor, WaterColor;
		// Slots: diffuse, bump, roughness, mask.
		public MaterialTexture[] Textures = new MaterialTexture[4];
	}
}
