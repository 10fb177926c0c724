/*
 * Wraps Unity materials so that imported rendering-software material data can drive a material and
 * be copied between materials. VRayMtl writes the textures, flags and bump settings onto itself.
 * It records each matrix set through its own SetMatrix so that ForceUpdate and CopyVRayProperties
 * can apply them again. A gamma value and a remap lookup texture are held statically and shared by
 * every instance, and ForceUpdate pushes them onto a material. VRayMultiMaterial groups several
 * IVRayMaterial instances and maps them onto mesh submeshes, falling back to the first one for
 * surplus submeshes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using selratia;
using UnityEngine;

public class VRayMtl : Material, IVRayMaterial
{
    /// <summary>
    /// Name of the material this one was copied from; stays null when built from a shader.
    /// </summary>
    public readonly string TemplateMaterial;
    public static float GlobalGamma = 1.0f;
    public static Texture2D GlobalRemapLUT = null;
    /// <summary>
    /// Only matrices set through this class's SetMatrix are stored here, because the method hides
    /// rather than overrides the base one: a call made through a Material-typed reference reaches
    /// only the base and is not recorded.
    /// </summary>
    private Dictionary<string, Matrix4x4> matrices = new Dictionary<string, Matrix4x4>();

    VRayMtl(Shader shader) : base(shader) { }

    public VRayMtl(Material mat) : base(mat) {
        TemplateMaterial = mat.name;
    }

    

    public new void SetMatrix(string name, Matrix4x4 value) {
        base.SetMatrix(name, value);
        matrices[name] = value;
    }

    Dictionary<string, Matrix4x4> GetMatrices() {
        return matrices;
    }

    /// <summary>
    /// Reuses the shared texture when the bitmap size is unchanged and reallocates it otherwise.
    /// The byte count assumes one 4-byte float per texel to match RFloat, so a 256x1 bitmap loads
    /// 1024 bytes. Point filtering and clamping keep lookups from blending neighbouring entries or
    /// wrapping.
    /// </summary>
    public static void LoadRemapLUT(ColibriTexture tex) {
        ColibriBitmap bitmap = tex.bitmap;

        if (GlobalRemapLUT == null || GlobalRemapLUT.width != bitmap.width || GlobalRemapLUT.height != bitmap.height) {
            GlobalRemapLUT = new Texture2D((int)bitmap.width, (int)bitmap.height, TextureFormat.RFloat, false, true);
        }
        GlobalRemapLUT.wrapMode = TextureWrapMode.Clamp;
        GlobalRemapLUT.filterMode = FilterMode.Point;
        GlobalRemapLUT.requestedMipmapLevel = 0;
        GlobalRemapLUT.LoadRawTextureData(bitmap.data, (int)(bitmap.width * bitmap.height) * 4);
        GlobalRemapLUT.Apply(false, false);
    }

    /// <summary>
    /// Pushes the current static gamma and remap texture onto this material and reapplies the
    /// recorded matrices, so edits to the statics reach a material only after this call.
    /// </summary>
    public void ForceUpdate() {
        SetFloat("GAMMA", GlobalGamma);
        SetTexture("REMAP_LUT", GlobalRemapLUT);
        CopyMatrices(this);
    }

    public void CopyMatrices(Material mat) {
        foreach (var kvp in matrices) {
            mat.SetMatrix(kvp.Key, kvp.Value);
        }
    }

    public Material GetSingleMaterial() { return this; }

    /// <summary>
    /// Puts this same instance in every slot, so three submeshes give [this, this, this].
    /// </summary>
    public Material[] GetMultiMaterial(int numSubmeshes) {
        Material[] materials = new Material[numSubmeshes];
        for (int i = 0; i < numSubmeshes; ++i) {
            materials[i] = this;
        }
        return materials;
    }

    public Material[] GetPasses(int submeshId) {
        return null;
    }



    public void SetCommonProperties(ColibriMaterial colibriMaterial) {
        TextureLoader.SetMaterialTexture(this, colibriMaterial.diffuse.slotName, colibriMaterial.diffuse);
        TextureLoader.SetMaterialTexture(this, colibriMaterial.selfIllumination.slotName, colibriMaterial.selfIllumination);
        TextureLoader.SetMaterialTexture(this, colibriMaterial.ior.slotName, colibriMaterial.ior);
        TextureLoader.SetMaterialTexture(this, colibriMaterial.reflect.slotName, colibriMaterial.reflect);
        TextureLoader.SetMaterialTexture(this, colibriMaterial.reflectGlossiness.slotName, colibriMaterial.reflectGlossiness);
        TextureLoader.SetMaterialTexture(this, colibriMaterial.metalness.slotName, colibriMaterial.metalness);
        TextureLoader.SetMaterialTexture(this, colibriMaterial.coat.slotName, colibriMaterial.coat);
        // The opacity slot is the only one bound with the two extra arguments.
        TextureLoader.SetMaterialTexture(this, colibriMaterial.opacity.slotName, colibriMaterial.opacity, true, true);

        SetInt("fresnel_on", colibriMaterial.flags.HasFlag(MaterialFlags.Fresnel) ? 1 : 0);
        SetInt("metal_rough_on", colibriMaterial.flags.HasFlag(MaterialFlags.MetalRough) ? 1 : 0);

        // Bump values are written only for a bitmap bump; otherwise bump_on is 0 and any earlier
        // bump texture on the material is left in place.
        if (colibriMaterial.bump.type == ColibriTexture.Type.Bitmap) {
            TextureLoader.SetMaterialTexture(this, colibriMaterial.bump.slotName, colibriMaterial.bump);
            // Scales the imported amount down tenfold, so 30 becomes 0.3.
            SetFloat("bump_amount", colibriMaterial.bumpAmount / 10.0f);
            SetInt("bump_on", 1);
            SetInt("bump_is_normalmap", colibriMaterial.bumpIsNormalmap);
        }
        else {
            SetInt("bump_on", 0);
        }
    }

    public static void CopyVRaySlotProps(Material src, Material dst, string slot) {
        dst.SetColor(slot + "_color", src.GetColor(slot + "_color"));
        dst.SetTexture(slot + "_tex", src.GetTexture(slot + "_tex"));
        dst.SetFloat(slot + "_post_gamma", src.GetFloat(slot + "_post_gamma"));
        dst.SetMatrix(slot + "_uv", src.GetMatrix(slot + "_uv"));
    }

    /// <summary>
    /// The self-illumination and opacity slots written by SetCommonProperties are not in this list
    /// and are not copied.
    /// </summary>
    public static void CopyVRayProperties(Material src, Material dst) {
        
        foreach (string slotName in new string[] { "diffuse", "ior", "reflect", "reflect_glossiness", "metalness", "coat" }) {
            CopyVRaySlotProps(src, dst, slotName);
        }

        // Recorded matrices are applied after the per-slot copies, so for any slot UV matrix that
        // was recorded, the recorded value is the one that ends up on dst.
        if (src is VRayMtl srcMat) {
            foreach (var kvp in srcMat.GetMatrices()) {
                dst.SetMatrix(kvp.Key, kvp.Value);
            }
        }

        dst.SetInt("fresnel_on", src.GetInt("fresnel_on"));
        dst.SetInt("metal_rough_on", src.GetInt("metal_rough_on"));

        // The bump properties are copied only when the source shader declares bump_tex.
        if (src.HasProperty("bump_tex")) {
            dst.SetTexture("bump_tex", src.GetTexture("bump_tex"));
            dst.SetFloat("bump_amount", src.GetFloat("bump_amount"));
            dst.SetFloat("bump_pre_gamma", src.GetFloat("bump_pre_gamma"));
            dst.SetFloat("bump_post_gamma", src.GetFloat("bump_post_gamma"));
            dst.SetInt("bump_on", src.GetInt("bump_on"));
            dst.SetInt("bump_is_normalmap", src.GetInt("bump_is_normalmap"));
        }

        // Gamma comes from the shared static value, not from the source material.
        dst.SetFloat("GAMMA", GlobalGamma);

    }

    public void CopyVRaySlotProps(Material src, string slot) {
        CopyVRaySlotProps(src, this, slot);
    }

    public void CopyVRayPropertiesFrom(Material src) {
        CopyVRayProperties(src, this);
    }

    public bool ConvertableToLayer() {
        return shader.name == "Shader Graphs/VRayBRDF";
    }

    public void BindAdditionalTexture(string name, ColibriTexture texture, bool destroyOld) {
        TextureLoader.SetMaterialTexture(this, name, texture, destroyOld);
    }

    public void DestroyUnityResources() {
        UnityEngine.Object.Destroy(this);
    }
}

class VRayMultiMaterial : IVRayMaterial
{
    public IVRayMaterial[] submaterials;
    public VRayMultiMaterial(IVRayMaterial[] submaterials) {
        this.submaterials = submaterials;
    }

    public void ForceUpdate() { }

    /// <summary>
    /// Returns the first submaterial's material, or null when there are none.
    /// </summary>
    public Material GetSingleMaterial()
    {
        if (submaterials.Length == 0) return null;
        return submaterials[0].GetSingleMaterial();
    }

    /// <summary>
    /// Surplus submeshes reuse submaterial 0, so two submaterials over four submeshes give [s0, s1,
    /// s0, s0].
    /// </summary>
    public Material[] GetMultiMaterial(int numSubmeshes)
    {
        if (submaterials.Length == 0) return null;
        Material[] materials = new Material[numSubmeshes];
        for (int i = 0; i < numSubmeshes; ++i) {
            if (i < submaterials.Length) {
                materials[i] = submaterials[i].GetSingleMaterial();
            }
            else {
                materials[i] = submaterials[0].GetSingleMaterial();
            }
        }
        return materials;
    }
    /// <summary>
    /// The same submesh index is passed on to the chosen submaterial.
    /// </summary>
    public Material[] GetPasses(int submeshId) {
        if (submaterials.Length > submeshId) {
            return submaterials[submeshId].GetPasses(submeshId);
        }

        return null;
    }

    public void DestroyUnityResources() {
        foreach(var submaterial in submaterials) {
            submaterial.DestroyUnityResources();
        }
    }

    public void BindAdditionalTexture(string name, ColibriTexture texture, bool destroyOld = true) {
        foreach (var submaterial in submaterials) {
            submaterial.BindAdditionalTexture(name, texture, destroyOld);
        }
    }
}
