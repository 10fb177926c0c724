/*
 * Provides an HDRP sky that draws an HDR image as a dome around the scene. LightDome holds the
 * volume settings (image, gamma, UV matrix), and through GetSkyRendererType HDRP creates a
 * LightDomeRenderer for it. The renderer builds one material in Build, fills a property block from
 * the settings on every RenderSky call and draws a fullscreen pass, then frees the material in
 * Cleanup. MatrixParameter exists so a Matrix4x4 can be stored and overridden as a volume
 * parameter.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

[VolumeComponentMenu("Sky/LightDome")]
[SkyUniqueID(UNIQUE_ID)]
public class LightDome : SkySettings
{
	/// <summary>
	/// HDRP picks this sky by this ID, so it must differ from every other sky type's ID.
	/// </summary>
	public const int UNIQUE_ID = 59001;

	/// <summary>
	/// Specify the cubemap HDRP uses to render the sky.
	/// </summary>
	[Tooltip("Specify the cubemap HDRP uses to render the sky.")]
	public TextureParameter hdriMap = new TextureParameter(null);

	/// <summary>
	/// Gamma to be applied to the HDRi image
	/// </summary>
	[Tooltip("Gamma to be applied to the HDRi image")]
	public FloatParameter gamma = new FloatParameter(1.0f);

	/// <summary>
	/// HDR image rotation
	/// </summary>
	[Tooltip("HDR image rotation")]
	public MatrixParameter matrix = new MatrixParameter(Matrix4x4.identity);

	/// <summary> Returns the sky renderer type used for the parent sky setting class.</summary>
	public override Type GetSkyRendererType() { return typeof(LightDomeRenderer); }

	/// <summary> Returns the actual hash number for the current object.</summary>
	public override int GetHashCode()
	{
		int hash = base.GetHashCode();
		unchecked
		{
			// A missing image leaves the hash unchanged; gamma and matrix are always folded in, so
			// changing either gives a different hash.
			hash = (hdriMap.value != null) ? hash * 23 + hdriMap.GetHashCode() : hash;
			hash = hash * 23 + matrix.GetHashCode();
			hash = hash * 23 + gamma.GetHashCode();
		}
		return hash;
	}
}

class LightDomeRenderer : SkyRenderer
{
	Material m_LightDomeMaterial;
	// Cache
	MaterialPropertyBlock m_PropertyBlock = new MaterialPropertyBlock();
	static public readonly int _hdrMap = Shader.PropertyToID("_hdrMap");
	static public readonly int _gamma = Shader.PropertyToID("_gamma");
	static public readonly int _SkyParam = Shader.PropertyToID("_SkyParam"); // x exposure, y multiplier, z rotation, w unused
	static public readonly int _PixelCoordToViewDirWS = Shader.PropertyToID("_PixelCoordToViewDirWS");
	static public readonly int _UvMatrix = Shader.PropertyToID("_UvMatrix");
	// Statics
	static private int m_RenderCubemapID = 0;
	static private int m_RenderFullscreenSkyID = 1;

	public override void Build()
	{
		// The material is created once here and reused for every draw until Cleanup destroys it.
		m_LightDomeMaterial = CoreUtils.CreateEngineMaterial(GetLightDomeShader());
	}

	private Shader GetLightDomeShader()
	{
		Shader shader = Resources.Load<Shader>("Sky/LightDome");
		if (shader == null)
		{
			// A missing shader fails here in Build, so no draw runs with a null material.
			throw new Exception("LightDome shader not found");
		}

		return shader;
	}

	// Cleanup
	public override void Cleanup()
	{
		CoreUtils.Destroy(m_LightDomeMaterial);
	}

	/// <summary>
	/// Returning false reports nothing to update, since every input is pushed in RenderSky.
	/// </summary>
	protected override bool Update(BuiltinSkyParameters builtinParams) { return false; }

	public override void RenderSky(BuiltinSkyParameters builtinParams, bool renderForCubemap, bool renderSunDisk)
	{
		using (new ProfilingScope(builtinParams.commandBuffer, new ProfilingSampler("Draw sky")))
		{
			LightDome customSky = builtinParams.skySettings as LightDome;
			// Pass 0 draws into the cubemap and pass 1 draws the visible sky, so this order must
			// match the shader's passes.
			int pass = renderForCubemap ? m_RenderCubemapID : m_RenderFullscreenSkyID;
			float intensity = GetSkyIntensity(customSky, builtinParams.debugSettings);
			float phi = -Mathf.Deg2Rad * customSky.rotation.value;

			m_PropertyBlock.SetTexture(_hdrMap, customSky.hdriMap.value);
			// x carries intensity, y stays 0, and z/w carry cos and sin of the negated rotation;
			// e.g. rotation 90 gives phi = -π/2, so z = 0 and w = -1.
			m_PropertyBlock.SetVector(_SkyParam, new Vector4(intensity, 0, Mathf.Cos(phi), Mathf.Sin(phi)));
			m_PropertyBlock.SetMatrix(_PixelCoordToViewDirWS, builtinParams.pixelCoordToViewDirMatrix);
			m_PropertyBlock.SetFloat(_gamma, customSky.gamma.value);

			m_PropertyBlock.SetMatrix(_UvMatrix, customSky.matrix.value);

			CoreUtils.DrawFullScreen(builtinParams.commandBuffer, m_LightDomeMaterial, m_PropertyBlock, pass);
		}
	}

}

[Serializable]
public sealed class MatrixParameter : VolumeParameter<Matrix4x4>
{
	/// <summary>
	/// Creates a new <seealso cref="MatrixParameter"/> instance.
	/// </summary>
	/// <param name="value">The initial value to store in the parameter.</param>
	/// <param name="overrideState">The initial override state for the parameter.</param>
	public MatrixParameter(Matrix4x4 value, bool overrideState = false) : base(value, overrideState) { }
}
