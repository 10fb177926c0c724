/*
 * Wraps a named copy of a base material as an IVRayMaterial that serves only the single-material
 * path. Multi-material and pass queries return empty arrays, and DestroyUnityResources destroys
 * just the copy.
 */
using UnityEngine;
using selratia;

internal class MtlWrapper : IVRayMaterial {
    Material material;

    public MtlWrapper(string name, Material baseMaterial) {
        // new Material(baseMaterial) copies the base, so texture changes here leave it untouched.
        this.material = new Material(baseMaterial) {
            name = name
        };
    }

    public void BindAdditionalTexture(string name, ColibriTexture texture, bool destroyOld = true) {
        TextureLoader.SetMaterialTexture(material, name, texture, destroyOld, false);
    }

    public void DestroyUnityResources() {
        GameObject.Destroy(material);
    }

    public void ForceUpdate() {}

    public Material[] GetMultiMaterial(int numSubmeshes) {
        return new Material[0];
    }

    public Material[] GetPasses(int submeshId) {
        return new Material[0];
    }

    public Material GetSingleMaterial() {
        return material;
    }
}
