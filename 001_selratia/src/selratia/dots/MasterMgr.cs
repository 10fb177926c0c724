/*
 * Three registries turn host scene messages into engine-side objects, each keyed by name and
 * updated through a Handle(Action, item) call that either deletes or creates/replaces an entry.
 * LodMgr groups nodes into detail-level sets, queues removals and marks groups dirty, then
 * ExecuteChanges pushes the queued removals and rebuilt level arrays to an INodeMgr. MaterialMgr
 * picks a template material loaded from Resources by the material's type, flags and transparency
 * mode, and records which derived materials (layer copies, decals) depend on a source material.
 * MeshMgr copies native vertex, normal, UV and triangle buffers into a Mesh and swaps it in under
 * the geometry name.
 */
using System;
using System.Collections.Generic;
using Colibri;
using Colibri.Integration;
using selratia.dots;
using selratia.dots.components;
using Unity.Entities;
using Unity.Jobs;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Rendering;

using ColibriGeometry = Colibri_net.Colibri.Geometry;
using ColibriMaterial = Colibri_net.Colibri.Material;
using ColibriDecal = Colibri_net.Colibri.Decal;
using ColibriLight = Colibri_net.Colibri.Light;
using ColibriLightLinker = Colibri_net.Colibri.LightLinker;
using ColibriArea = Colibri_net.Colibri.Area;
using ColibriSpotlight = Colibri_net.Colibri.Spotlight;
using ColibriPointlight = Colibri_net.Colibri.Pointlight;
using ColibriDirectionalLight = Colibri_net.Colibri.DirectionalLight;
using Action = colibri.Action;

namespace selratia.dots {
    /// <summary>
    /// Manages LOD for OBJ scenes. Not related to ECS.
    /// </summary>
    internal class LodMgr {
        
        
        /// <summary>
        /// Groups keyed by lodName for LodGroup nodes and by node name for all other nodes; a name
        /// appears here at most once, so a later Create for a non-group node replaces the earlier
        /// group outright.
        /// </summary>
        private readonly Dictionary<string, LodGroup> nodes = new Dictionary<string, LodGroup>();
        /// <summary>
        /// Names whose engine objects must be removed on the next ExecuteChanges; it can hold the
        /// same name more than once, and each occurrence triggers its own RemoveByName call.
        /// </summary>
        private readonly List<string> toRemove = new List<string>();

        public bool previewNodeLodON = true;
        public bool proxyPreviewLodON = true;
        public bool loadCosmosLOD0;

        /// <summary>
        /// Assigning a new value marks every LodGroup-type group dirty and queues its removal, so
        /// the next ExecuteChanges deletes and rebuilds those nodes; assigning the current value
        /// does nothing.
        /// </summary>
        public bool UsePreviewNodeLOD {
            set {
                if (value != previewNodeLodON ) {
                    previewNodeLodON = value;
                    InvalidateByLodType(ColibriNode.LodType.LodGroup);
                }
            }
        }

        /// <summary>
        /// Same pattern as UsePreviewNodeLOD, for ProxyPreview groups; the stored flag is what
        /// ExecuteChanges passes to GetLodDataArray, deciding between a two-level and a one-level
        /// proxy.
        /// </summary>
        public bool UseProxyLOD {
            set {
                if (value != proxyPreviewLodON) {
                    proxyPreviewLodON = value;
                    InvalidateByLodType(ColibriNode.LodType.ProxyPreview);
                }
            }
        }

        /// <summary>
        /// A matching group stays in nodes but is both queued for removal and dirty, so
        /// ExecuteChanges first removes it by name and then recreates it with fresh level data.
        /// </summary>
        private void InvalidateByLodType(ColibriNode.LodType lodType) {
            foreach (var lodGroup in nodes) {
                if (lodGroup.Value.Node.lodType == lodType) {
                    lodGroup.Value.Dirty = true;
                    toRemove.Add(lodGroup.Key);
                }
            }
        }


        public void Clear() {
            nodes.Clear();
            toRemove.Clear();
        }
        
        /// <summary>
        /// For LodGroup nodes every node sharing a lodName is one level of the same group, and
        /// Delete removes the whole group, not only that level. Create builds the group on the
        /// first level seen and then adds each level; order of arrival does not matter because
        /// levels are sorted when the array is built.
        /// </summary>
        public void Handle(Action action, ColibriNode node) {
            if (node.lodType == ColibriNode.LodType.LodGroup) {
                if (action == Action.Delete && nodes.ContainsKey(node.lodName)) {
                    nodes.Remove(node.lodName);
                    toRemove.Add(node.lodName);
                }

                if (action == Action.Create) {
                    if (!nodes.ContainsKey(node.lodName)) {
                        var lodGroup = new LodGroup(node)
                            {Lods = new Dictionary<string, LodData>(2)};
                        nodes[node.lodName] = lodGroup;
                        
                    }

                    nodes[node.lodName].AddLod(node, loadCosmosLOD0);
                }
            } else {
                if (action == Action.Delete && nodes.ContainsKey(node.name)) {
                    nodes.Remove(node.name);
                    toRemove.Add(node.name);
                }
                if (action == Action.Create) {
                    nodes[node.name] = new LodGroup(node);
                }
            }
        }

        /// <summary>
        /// Must run after a batch of Handle calls. Removals are sent before updates, so a name that
        /// was invalidated (queued and dirty) is removed and then rebuilt in the same call. Dirty
        /// groups of any other LodType only have their flag cleared and send nothing.
        /// </summary>
        public void ExecuteChanges(INodeMgr lodHandler) {
            foreach (var name in toRemove) {
                lodHandler.RemoveByName(name);
            }
            toRemove.Clear();
            
            foreach (var pair in nodes) {
                var lodName = pair.Key;
                var lodGroup = pair.Value;
                if (!lodGroup.Dirty) {
                    continue;
                }

                lodGroup.Dirty = false;
                if (lodGroup.Node.lodType != ColibriNode.LodType.LodGroup && lodGroup.Node.lodType != ColibriNode.LodType.ProxyPreview)
                    continue;

                var data = lodGroup.GetLodDataArray(proxyPreviewLodON);
                if (data.Length > 0) {
                    lodHandler.UpdateLodNode(lodName, data);
                } else {
                    lodHandler.RemoveByName(lodName);
                }
            }
        }

        
        private class LodGroup {
            public bool Dirty;

            public ColibriNode Node;

            public Dictionary<string, LodData> Lods;

            public LodGroup(ColibriNode node) {
                Node = node;
                Dirty = true;
                Lods = new Dictionary<string, LodData>();
            }

            /// <summary>
            /// Builds a level from the group's representative Node, renaming it
            /// "&lt;nodeName&gt;_lod&lt;level&gt;" and pointing it at geometryName with the given
            /// active state.
            /// </summary>
            private LodData InitLOD(int level, float factor, string nodeName, string geometryName, int active) {
                LodData data = new LodData{Node = Node, ScreenFactor = factor, Level = level};
                data.Node.name = $"{nodeName}_lod{level}";
                data.Node.geometry = geometryName;
                data.Node.active = active;
                return data;
            }

            /// <summary>
            /// Returns the levels to send to the INodeMgr, ordered from most to least detailed,
            /// each with the screen factor at which that level applies.
            /// </summary>
            public LodData[] GetLodDataArray(bool proxyPreviewLodON) {
                LodData[] data;
                switch (Node.lodType) {
                    case ColibriNode.LodType.LodGroup: {
                        data = new LodData[Lods.Count];
                        Lods.Values.CopyTo(data, 0);
                        // Orders levels by the source lodLevel; the loops below then renumber them
                        // 0, 1, 2… so gaps in the source levels disappear.
                        Array.Sort(data, (a, b) => a.Node.lodLevel - b.Node.lodLevel);

                        var proxyLevel = 0;

                        // With three or more levels the first gets 0.4 and each next one is
                        // divided by 20: 0.4, 0.02, 0.001. With fewer levels the start is 0.015
                        // divided by 8: one level gets 0.015, two get 0.015 and 0.001875.
                        if (data.Length >= 3) {
                            var lrEcreenFactor = 0.4f;
                            foreach (var lodData in data) {
                                lodData.ScreenFactor = lrEcreenFactor;
                                lodData.Level = proxyLevel++;
                                // Every level takes the active state of the group's representative
                                // Node rather than its own.
                                lodData.Node.active = Node.active;
                                lrEcreenFactor /= 20f;
                            }
                        } else {
                            var lrEcreenFactor = 0.015f;
                            foreach (var lodData in data) {
                                lodData.ScreenFactor = lrEcreenFactor;
                                lodData.Level = proxyLevel++;
                                lodData.Node.active = Node.active;
                                lrEcreenFactor /= 8f;
                            }
                        }

                        return data;
                    }
                    // With proxy preview on, level 0 uses the node's own geometry down to factor
                    // 0.15 and level 1 uses the geometry named by lodName down to 0.01.
                    case ColibriNode.LodType.ProxyPreview when proxyPreviewLodON:
                        data = new[] {
                            InitLOD(0, 0.15f, Node.name, Node.geometry, Node.active),
                            InitLOD(1, 0.01f, Node.lodName, Node.lodName, Node.active),
                        };
                        return data;
                    // With proxy preview off only the full geometry is sent, with a screen factor
                    // of 0.
                    case ColibriNode.LodType.ProxyPreview:
                        data = new[] {
                            InitLOD(0, 0f, Node.name, Node.geometry, Node.active),
                        };
                        return data;
                }

                // Any other LodType gets a single level built from the node as is.
                return new []{ new LodData(Node) };
            }

            /// <summary>
            /// A level-0 node becomes the group's representative Node, whose name, geometry and
            /// active state drive the levels, and marks the group dirty; it is stored as a level
            /// only when loadCosmosLOD0 is set. Other levels are stored by node name, so resending
            /// a level replaces it, and they leave Dirty unchanged on an existing group.
            /// </summary>
            internal void AddLod(ColibriNode node, bool loadCosmosLOD0) {
                if (node.lodLevel == 0) {
                    Node = node;
                    Dirty = true;
                    if (loadCosmosLOD0) {
                        Lods[node.name] = new LodData(node);
                        
                    }
                } else {
                    Lods[node.name] = new LodData(node);
                }
            }
        }
    }

    /// <summary>
    /// Manages materials for OBJ scenes. Not related to ECS.
    /// </summary>
    internal class MaterialMgr {
        /// <summary>
        /// Template materials loaded once in the constructor; every engine material is created from
        /// one of these, and CreateMaterial compares a material's TemplateMaterial against the
        /// template's name to decide whether it can be reused.
        /// </summary>
        private readonly Material vrayMtl;
        private readonly Material refractMtl;
        private readonly Material clearCoatMtl;
        private readonly Material carPaintV2Mtl;
        private readonly Material emissionMtl;
        private readonly Material emissionMtlAlpha;
        private readonly Material fallbackMtl;
        private readonly Material translucentMtl;
        private readonly Material vrayDecalMtl;
        
        
        /// <summary>
        /// Every engine-side material by host material name, including generated entries such as
        /// per-layer copies and decal materials.
        /// </summary>
        private Dictionary<string, IVRayMaterial> loadedMaterials = new Dictionary<string, IVRayMaterial>();
        /// <summary>
        /// Maps a source material name to materials derived from it (layer copies, decals) so
        /// callers can find what to refresh when the source changes.
        /// </summary>
        private Dictionary<string, List<IVRayMaterial>> dependentMaterials = new Dictionary<string, List<IVRayMaterial>>();

        public MaterialMgr() {
            vrayMtl = Resources.Load<Material>("VRayMtl");
            MathUtils.NullCheck(vrayMtl, "VRayMtl");
            refractMtl = Resources.Load<Material>("RefractMtl");
            MathUtils.NullCheck(refractMtl, "RefractMtl");
            clearCoatMtl = Resources.Load<Material>("CoatMtl");
            MathUtils.NullCheck(clearCoatMtl, "CoatMtl");
            carPaintV2Mtl = Resources.Load<Material>("CarPaintV2Mtl");
            MathUtils.NullCheck(carPaintV2Mtl, "CarPaintV2Mtl");
            emissionMtl = Resources.Load<Material>("EmissionMtl");
            MathUtils.NullCheck(emissionMtl, "EmissionMtl");
            emissionMtlAlpha = Resources.Load<Material>("EmissionMtlAlpha");
            MathUtils.NullCheck(emissionMtlAlpha, "EmissionMtlAlpha");
            fallbackMtl = Resources.Load<Material>("FallbackMtl");
            MathUtils.NullCheck(fallbackMtl, "FallbackMtl");
            translucentMtl = Resources.Load<Material>("TranslucentMtl");
            MathUtils.NullCheck(translucentMtl, "TranslucentMtl");
            vrayDecalMtl = Resources.Load<Material>("VRayDecalMtl");
            MathUtils.NullCheck(vrayDecalMtl, "VRayDecalMtl");
        }

        /// <summary>
        /// Removes or (re)builds one host material. Multi and Layered materials look up their
        /// submaterials in loadedMaterials, so submaterials must be handled before the material
        /// that uses them. The checks run in a fixed priority: Multi, Layered, car paint, light,
        /// then the transparency modes, self-illumination and finally the plain template.
        /// </summary>
        public void Handle(Action action, ColibriMaterial colibriMaterial) {
            // Deletion only drops the registry entries; DeleteMaterial is the path that also
            // destroys the engine material.
            if (action == Action.Delete) {
                if (loadedMaterials.ContainsKey(colibriMaterial.name)) {
                    loadedMaterials.Remove(colibriMaterial.name);
                }

                if (dependentMaterials.ContainsKey(colibriMaterial.name)) {
                    dependentMaterials.Remove(colibriMaterial.name);
                }
                
                return;
            }

            // A Multi material with no diffuse texture name becomes a list of submaterials indexed
            // like the host's slots; a submaterial not yet loaded leaves null in its slot so later
            // indices keep their position.
            if ((colibriMaterial.type == MaterialType.Multi) &&
                MathUtils.NullOrWhitespace(colibriMaterial.diffuse.Name)) {
                
                var subMats = new IVRayMaterial[colibriMaterial.numSubmats];
                for (var i = 0; i < colibriMaterial.numSubmats; i++) {
                    var submatName = colibriMaterial.GetSubmaterialName(i);
                    loadedMaterials.TryGetValue(submatName, out subMats[i]);
                }
                
                loadedMaterials[colibriMaterial.name] = new VRayMultiMaterial(subMats);
                return;
            }
            
            // A Layered material with no diffuse texture name is flattened into one list of blend
            // layers. Submaterials not yet loaded are skipped.
            if ((colibriMaterial.type == MaterialType.Layered) &&
                MathUtils.NullOrWhitespace(colibriMaterial.diffuse.Name)) {
                var layers = new List<VRayBlendMtl.Layer>();
                for (var i = 0; i < colibriMaterial.numSubmats; i++) {
                    
                    var submatInfo = colibriMaterial.GetSubmaterial(i);
                    if (loadedMaterials.TryGetValue(submatInfo.name, out var subMat)) {

                        var layer = new VRayBlendMtl.Layer();
                        layer.Mask = submatInfo.mask;
                        if (subMat is VRayMtl vrayMtl) {
                            // A convertible layer above the base gets its own copy named
                            // "<material>@LAYER<i>" carrying this layer's mask, so the shared
                            // submaterial is not changed; the copy is registered as dependent on
                            // the submaterial so it can be refreshed when that submaterial
                            // changes.
                            if (i > 0 && vrayMtl.ConvertableToLayer()) {
                                var material = CreateMaterial($"{colibriMaterial.name}@LAYER{i.ToString()}", this.vrayMtl);
                                material.SetCommonProperties(colibriMaterial);
                                TextureLoader.SetMaterialTexture(material, submatInfo.mask.slotName, submatInfo.mask, false, false);
                                material.enableInstancing = false;
                                material.CopyVRayPropertiesFrom(vrayMtl);
                                layer.Material = material;
                                layers.Add(layer);
                                AddMaterialDependency(submatInfo.name, material);
                            } else {
                                // The base layer, or one that cannot be converted, uses the
                                // submaterial itself, and the mask texture is written onto that
                                // shared submaterial.
                                TextureLoader.SetMaterialTexture(vrayMtl, submatInfo.mask.slotName, submatInfo.mask, false, false);
                                layer.Material = subMat;
                                layers.Add(layer);
                            }
                        }
                        else if (subMat is VRayBlendMtl blendMaterial) {
                            // A nested blend contributes its own layers as they are, without this
                            // slot's mask.
                            foreach (var layer1 in blendMaterial.layers) {
                                layers.Add(layer1);
                            }
                        }
                    }
                }

                loadedMaterials[colibriMaterial.name] = new VRayBlendMtl(layers);
                return;
            }
            
            // Car paint is built straight from the V2 or clear-coat template and stored under its
            // name, without going through CreateMaterial's reuse check, and skips
            // SetCommonProperties; only the listed texture slots are set.
            if (colibriMaterial.flags.HasFlag(MaterialFlags.CarPaint)) {
                var mat = new VRayMtl(colibriMaterial.flags.HasFlag(MaterialFlags.CarPaintV2) ? carPaintV2Mtl : clearCoatMtl) {
                    name = colibriMaterial.name,
                    enableInstancing = true
                };

                TextureLoader.SetMaterialTexture(mat, colibriMaterial.diffuse.slotName, colibriMaterial.diffuse, false, false);
                TextureLoader.SetMaterialTexture(mat, colibriMaterial.reflect.slotName, colibriMaterial.reflect, false, false);
                TextureLoader.SetMaterialTexture(mat, colibriMaterial.reflectGlossiness.slotName, colibriMaterial.reflectGlossiness, false, false);
                TextureLoader.SetMaterialTexture(mat, colibriMaterial.metalness.slotName, colibriMaterial.metalness, false, false);
                TextureLoader.SetMaterialTexture(mat, colibriMaterial.ior.slotName, colibriMaterial.ior, false, false);
                TextureLoader.SetMaterialTexture(mat, colibriMaterial.refract.slotName, colibriMaterial.refract, false, false);
                TextureLoader.SetMaterialTexture(mat, colibriMaterial.coat.slotName, colibriMaterial.coat, false, false);
                if (loadedMaterials.TryGetValue(colibriMaterial.name, out var oldMat) && oldMat is VRayMtl oldVRayMtl) {
                    UnityEngine.Object.Destroy(oldVRayMtl, 2.0f);
                }
                loadedMaterials[colibriMaterial.name] = mat;
                return;
            }

            VRayMtl material1;

            // Light materials use an emission template; with an opacity bitmap the alpha variant
            // is used, tagged not to cast shadows and given the opacity texture. Because this
            // check comes first, a light material never reaches the transparency or
            // self-illumination branches.
            if (colibriMaterial.type == MaterialType.BRDFLight) {
                if (colibriMaterial.transparencyType == ColibriMaterial.Transparency.OpacityBitmap) {
                    material1 = CreateMaterial(colibriMaterial.name, emissionMtlAlpha);
                    material1.SetOverrideTag("no_shadow_cast", "true");
                    material1.SetOverrideTag("vray_alpha", "1");
                    material1.enableInstancing = true;
                    TextureLoader.SetMaterialTexture(material1, colibriMaterial.opacity.slotName, colibriMaterial.opacity, true, true);
                }
                else {
                    material1 = CreateMaterial(colibriMaterial.name, emissionMtl);
                    material1.enableInstancing = true;
                }

                // HasFlag gives true or false, written to the shader as 1 or 0.
                material1.SetInt("compensate_exposure", colibriMaterial.flags.HasFlag(MaterialFlags.CompensateExposure) ? 1 : 0);
                TextureLoader.SetMaterialTexture(material1, colibriMaterial.ior.slotName, colibriMaterial.ior, false, false);
                TextureLoader.SetMaterialTexture(material1, colibriMaterial.diffuse.slotName, colibriMaterial.diffuse, false, false);
            }
            else if (colibriMaterial.transparencyType == ColibriMaterial.Transparency.Translucency) {
                material1 = CreateMaterial(colibriMaterial.name, translucentMtl);
                material1.enableInstancing = true;
                TextureLoader.SetMaterialTexture(material1, colibriMaterial.translucency.slotName, colibriMaterial.translucency, false, false);
                material1.SetCommonProperties(colibriMaterial);
            }
            else if (colibriMaterial.transparencyType == ColibriMaterial.Transparency.Refraction) {
                material1 = CreateMaterial(colibriMaterial.name, refractMtl);
                material1.SetOverrideTag("no_shadow_cast", "true");
                material1.enableInstancing = true;
                material1.SetFloat("fog_mult", colibriMaterial.fogMult);
                TextureLoader.SetMaterialTexture(material1, colibriMaterial.refract.slotName, colibriMaterial.refract, false, false);
                TextureLoader.SetMaterialTexture(material1, colibriMaterial.refractGlossiness.slotName, colibriMaterial.refractGlossiness, false, false);
                TextureLoader.SetMaterialTexture(material1, colibriMaterial.fog.slotName, colibriMaterial.fog, false, false);
                material1.SetCommonProperties(colibriMaterial);
            }
            else if (colibriMaterial.transparencyType == ColibriMaterial.Transparency.OpacityBitmap) {
                material1 = CreateMaterial(colibriMaterial.name, vrayMtl);
                material1.SetOverrideTag("vray_alpha", "1");
                material1.enableInstancing = true;
                material1.SetCommonProperties(colibriMaterial);
            }
            else if (colibriMaterial.transparencyType == ColibriMaterial.Transparency.OpacityBitmapClip) {
                material1 = CreateMaterial(colibriMaterial.name, vrayMtl);
                material1.SetOverrideTag("vray_alpha", "1");
                material1.SetFloat("alpha_clip", 1f);
                material1.enableInstancing = true;
                material1.SetCommonProperties(colibriMaterial);
            }
            else if (colibriMaterial.HasSelfIllumination()) {
                material1 = CreateMaterial(colibriMaterial.name, vrayMtl);
                var selfIllCom = Convert.ToInt32(colibriMaterial.flags.HasFlag(MaterialFlags.SelfIlluminationCompensateExposure));
                material1.SetInt("selfIllumination_compensate_exposure", selfIllCom);
                material1.enableInstancing = true;
                material1.SetCommonProperties(colibriMaterial);
            }
            else {
                material1 = CreateMaterial(colibriMaterial.name, vrayMtl);
                material1.enableInstancing = true;
                material1.SetCommonProperties(colibriMaterial);
            }

            // CreateMaterial has already stored the same object under this name, so this
            // assignment leaves the entry unchanged.
            loadedMaterials[colibriMaterial.name] = material1;
        }

        /// <summary>
        /// Calls ForceUpdate on every registered material, generated layer and decal entries
        /// included.
        /// </summary>
        public void RefreshMaterialProperties() {
            foreach (var material in loadedMaterials.Values) {
                material.ForceUpdate();
            }
        }
        
        public IVRayMaterial GetMaterial(string material) {
            return loadedMaterials.ContainsKey(material) ? loadedMaterials[material] : null;
        }

        /// <summary>
        /// When nothing depends on the name, a new empty list is returned that is not stored, so
        /// adding to it registers nothing.
        /// </summary>
        public List<IVRayMaterial> GetDependentMaterials(string material) {
            return dependentMaterials.ContainsKey(material) ? dependentMaterials[material] : new List<IVRayMaterial>();
        }
        
        /// <summary>
        /// Returns the existing material for this name when it was built from the same template,
        /// keeping references already held elsewhere valid. If the template differs, the old
        /// material is destroyed after a 2-second delay and a new one from baseMaterial replaces it
        /// in the registry.
        /// </summary>
        public VRayMtl CreateMaterial(string name, Material baseMaterial) {
            if (loadedMaterials.TryGetValue(name, out var mat)) {
                if (mat is VRayMtl vrayMaterial) {
                    if (vrayMaterial.TemplateMaterial == baseMaterial.name) {
                        return vrayMaterial;
                    }
                    UnityEngine.Object.Destroy(vrayMaterial, 2.0f);
                }
            }

            var material = new VRayMtl(baseMaterial) {name = name};

            loadedMaterials[name] = material;
            return material;
        }

        /// <summary>
        /// Returns null unless the decal's base material is loaded and resolves to a VRayMtl. The
        /// decal material is created once per decal name from the decal template, registered as
        /// dependent on the base material, then on every call gets the mask texture and the base
        /// material's V-Ray properties copied again.
        /// </summary>
        public Material CreateDecalMaterial(ColibriDecal decal) {
            if (decal.baseMaterial != null && loadedMaterials.ContainsKey(decal.baseMaterial)) {
                if (loadedMaterials[decal.baseMaterial].GetSingleMaterial() is VRayMtl baseMaterial) {
                    Material decalMaterial;
                    if (loadedMaterials.ContainsKey(decal.decalMaterialName)) {
                        decalMaterial = loadedMaterials[decal.decalMaterialName].GetSingleMaterial();
                    } else {
                        var mtlWrapper = new MtlWrapper(decal.decalMaterialName, vrayDecalMtl);
                        loadedMaterials[decal.decalMaterialName] = mtlWrapper;
                        AddMaterialDependency(baseMaterial.name, mtlWrapper);
                        decalMaterial = mtlWrapper.GetSingleMaterial();
                        decalMaterial.enableInstancing = true;
                    }

                    TextureLoader.SetMaterialTexture(decalMaterial, decal.mask.slotName, decal.mask, false, false);

                    // Only sets the alpha tag when the base has vray_alpha "1"; nothing here
                    // clears a tag that an earlier call set.
                    if (baseMaterial.GetTag("vray_alpha", false, "0") == "1") {
                        decalMaterial.SetOverrideTag("vray_alpha", "1");
                    }

                    VRayMtl.CopyVRayProperties( baseMaterial, decalMaterial);
                    return decalMaterial;
                }
            }
            
            return null;
        }

        /// <summary>
        /// Removes one dependent from a source's list; the dependent's own registry entry is left
        /// in place.
        /// </summary>
        public void DeleteDependent(string mainMaterialName, IVRayMaterial dependentMat) {
            if (dependentMaterials.ContainsKey(mainMaterialName)) {
                dependentMaterials[mainMaterialName].Remove(dependentMat);
            }
        }

        /// <summary>
        /// Drops the dependency list and the registry entry; entries that are engine materials are
        /// destroyed after a 2-second delay.
        /// </summary>
        public void DeleteMaterial(string name) {
            if (dependentMaterials.ContainsKey(name)) {
                dependentMaterials.Remove(name);
            }
            
            if (loadedMaterials.ContainsKey(name)) {
                if (loadedMaterials[name] is Material) {
                    UnityEngine.Object.Destroy(loadedMaterials[name] as Material, 2.0f);
                }
                
                loadedMaterials.Remove(name);
            }
        }

        /// <summary>
        /// Creates the list on first use and ignores a dependent already present, so repeated layer
        /// or decal rebuilds do not add duplicates.
        /// </summary>
        public void AddMaterialDependency(string name, IVRayMaterial to) {
            if (!dependentMaterials.ContainsKey(name)) {
                dependentMaterials[name] = new List<IVRayMaterial>();
            }

            if (dependentMaterials[name].Contains(to)) {
                return;
            }
            
            dependentMaterials[name].Add(to);
        }

        /// <summary>
        /// Frees the engine resources of every registered material before emptying both maps.
        /// </summary>
        internal void Clear() {
            dependentMaterials.Clear();
            foreach (var loadedMaterial in loadedMaterials.Values) {
                loadedMaterial.DestroyUnityResources();
            }
            loadedMaterials.Clear();
        }
    }

    /// <summary>
    /// Manages meshes for OBJ scenes. Not related to ECS.
    /// </summary>
    internal class MeshMgr {
        /// <summary>
        /// Meshes by geometry name; Handle replaces an entry with a new Mesh on every create.
        /// </summary>
        private Dictionary<string, Mesh> loadedMeshes = new Dictionary<string, Mesh>();

        /// <summary>
        /// Builds a new Mesh from native buffers on each create and swaps it in under the geometry
        /// name. The old mesh is destroyed after a 2-second delay, once the new one is fully built
        /// and uploaded.
        /// </summary>
        public unsafe void Handle(Action action, ColibriGeometry geometry) {
            if (action == Action.Delete) {
                if (loadedMeshes.ContainsKey(geometry.name)) {
                    UnityEngine.Object.Destroy(loadedMeshes[geometry.name], 2.0f);
                    loadedMeshes.Remove(geometry.name);
                }
                return;
            }
            
            var mesh = new Mesh {name = geometry.name};

            var vertices = new Vector3[geometry.numVertices];
            // Vector3 is three contiguous floats, so the array is filled by copying numVertices *
            // 3 floats from the native buffer through a pinned pointer to its first component.
            if (geometry.numVertices > 0) {
                fixed (float* ptr = &vertices[0].x) {
                    NativeAPI.CbCopyArrayFloat(ptr, geometry.vertices, (geometry.numVertices * 3));
                    mesh.vertices = vertices;
                }
            }

            // A 16-bit index buffer addresses at most 65536 vertices; above 65535 vertices the
            // mesh switches to 32-bit indices. This must happen before triangles are assigned
            // below.
            if (geometry.numVertices > UInt16.MaxValue) {
                mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            }
                    
            // Normals and UVs are optional and copied only when the native pointer is set.
            if (geometry.normals != IntPtr.Zero && geometry.numVertices > 0) {
                var normals = new Vector3[geometry.numVertices];
                fixed (float* ptr = &normals[0].x) {
                    NativeAPI.CbCopyArrayFloat(ptr, geometry.normals, (geometry.numVertices * 3));
                }
                mesh.normals = normals;
            }
            
            if (geometry.uvs != IntPtr.Zero && geometry.numVertices > 0) {
                var uvs = new Vector2[geometry.numVertices];
                fixed (float* ptr = &uvs[0].x) {
                    // The native UVs are stored as three floats per vertex; the copy keeps two per
                    // vertex to fill the Vector2 array.
                    NativeAPI.CbCopyVec3toVec2(ptr, geometry.uvs, (geometry.numVertices * 3));
                }
                mesh.uv = uvs;
            }
            

            if (geometry.numSubmeshes > 0) {
                // Keyed by submesh index so each triangle list lands at the same index in the
                // Mesh; a submesh with no triangles keeps its slot as an empty list so later
                // indices do not shift.
                var triangles = new Dictionary<int, int[]>();
                for (var i = 0; i < geometry.numSubmeshes; i++) {
                    var submesh = geometry.GetSubmeshTriangles(i);
                    if (submesh.numTriangles > 0) {
                        var array = new int[submesh.numTriangles * 3];
                        fixed (int* ptr = &(array[0])) {
                            NativeAPI.CbCopyArrayInt(ptr, submesh.triangles, (submesh.numTriangles * 3));
                        }

                        triangles[i] = array;
                    } else {
                        triangles[i] = new int[] { };
                    }
                }

                // Several submeshes set subMeshCount before filling each one; a single submesh is
                // assigned as the whole triangle list. With no submeshes the mesh has vertices but
                // no triangles.
                if (triangles.Count > 1) {
                    mesh.subMeshCount = triangles.Count;
                    for (int i = 0; i < triangles.Count; i++) {
                        mesh.SetTriangles(triangles[i], i);
                    }
                } else if (triangles.Count == 1) {
                    mesh.triangles = triangles[0];
                }
            }
            
            // Tangents are derived from the positions, normals, UVs and triangles set above, so
            // this must follow them.
            mesh.RecalculateTangents();
            // Passing true releases the CPU-side copy after upload, leaving the mesh no longer
            // readable from script.
            mesh.UploadMeshData(true);

            if (loadedMeshes.ContainsKey(mesh.name)) {
                UnityEngine.Object.Destroy(loadedMeshes[mesh.name], 2.0f);
            }

            loadedMeshes[mesh.name] = mesh;
        }
        
        public Mesh GetMesh(string mesh) {
            return loadedMeshes.ContainsKey(mesh) ? loadedMeshes[mesh] : null;
        }
    }
}
