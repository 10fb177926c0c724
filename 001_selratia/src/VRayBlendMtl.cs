/*
 * Holds an ordered list of material layers, each with a mask, and serves them to rendering. Single
 * and multi-material queries return the first layer's material, GetPasses returns one material per
 * layer, and texture binding reaches only the first layer. DestroyUnityResources cascades to every
 * layer. Masks are stored but not read here.
 */
using System.Collections.Generic;
using UnityEngine;
using selratia;
using Unity.Collections;
using Unity.Rendering;
using Unity.Transforms;
using Unity.Entities;
using static selratia.Operations;

/// <summary>
/// Wrapper for VRayBlendMtl
/// </summary>
class VRayBlendMtl : IVRayMaterial {
    public struct Layer {
        public IVRayMaterial Material;
        public ColibriTexture Mask;
    }

    internal List<Layer> layers;

    public VRayBlendMtl(List<Layer> layers) {
        this.layers = layers;
    }

    /// <summary>
    /// With no layers the result is an array of numSubmeshes nulls. Otherwise every submesh shares
    /// layer 0's material.
    /// </summary>
    public Material[] GetMultiMaterial(int numSubmeshes) {
        var single = new Material[numSubmeshes];
        if (layers.Count > 0) {
            Material singleMaterial = layers[0].Material?.GetSingleMaterial();
            for (int i = 0; i < numSubmeshes; ++i) {
                single[i] = singleMaterial;
            }
            return single;
        }
        else {
            return single;
        }
    }

    public Material GetSingleMaterial() {
        return layers.Count > 0 ? layers[0].Material?.GetSingleMaterial() : null;
    }

    /// <summary>
    /// Unlike GetMultiMaterial, returns null when there are no layers, and submeshID is ignored. A
    /// layer with a null material yields a null entry.
    /// </summary>
    public Material[] GetPasses(int submeshID) {
        if (layers.Count > 0) {
            var passes = new Material[layers.Count];
            for (int i = 0; i < layers.Count; ++i) {
                passes[i] = layers[i].Material?.GetSingleMaterial();
            }
            return passes;
        }
        return null;
    }

    public void ForceUpdate() {
        // do nothing
    }

    public void DestroyUnityResources() {
        foreach (Layer l in layers) {
            l.Material?.DestroyUnityResources();
        }
    }

    public void BindAdditionalTexture(string name, ColibriTexture texture, bool destroyOld = true) {
        if (layers.Count > 0) {
            layers[0].Material?.BindAdditionalTexture(name, texture, destroyOld);
        }
    }
}
