/*
 * Lets users choose online 3D asset library packages for a node graph and places the chosen
 * package in a V-Ray scene. CosmosIDParam holds the chosen package IDs. It fills them from a
 * library menu that loads in the background, from one typed name, or from a multi-line name
 * editor, and each path rewrites persistent and volatile data and then re-solves.
 * VRayProxyCosmosGoo turns one ID plus its placement, visibility and light settings into renderer
 * plugins for each detail level: shared geometry and material plugins, plus a node and lights for
 * each item. It then patches only the changed values on later updates. It also draws shaded mesh,
 * box or point previews under the same transform it sends to the renderer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.DocObjects;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Grasshopper.GUI;
using Grasshopper.Kernel.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace VRayForGrasshopper
{
    /// <summary>
    /// Parameter whose values are package IDs; the prompt overrides below cancel, so values arrive
    /// only through the custom menu handlers.
    /// </summary>
    public class CosmosIDParam : GH_PersistentParam<CosmosIDGoo>
    {
        public CosmosIDParam()
            : base("V-Ray Cosmos Package Name", "Cosmos Package", "Cosmos Package Name", "V-Ray", "")
        {
        }

        protected override System.Drawing.Bitmap Internal_Icon_24x24 {
            get { return Resource.Cosmos; }
        }

        public override GH_Exposure Exposure {
            get { return GH_Exposure.hidden; }
        }

        public override Guid ComponentGuid {
            get { return new Guid("4aff710c-c0d3-4c7a-be8e-c4614e6fd5f7"); }
        }

        protected override void Menu_AppendExtractParameter (ToolStripDropDown menu)
        {
            // Extraction is offered only while nothing is wired in, since the new floating
            // parameter becomes this one's only source.
            GH_DocumentObject.Menu_AppendItem (menu, Resource.FloatingParam_Menu_ExtractParam, OnExtractParameter, SourceCount == 0);
        }

        private void OnExtractParameter(object sender, EventArgs ea)
        {
            var param = new CosmosIDParam();

            // Both persistent and volatile trees are copied so the extracted parameter shows the
            // current values before the next solution.
            param.PersistentData.MergeStructure(PersistentData);
            GH_Structure<CosmosIDGoo> structure = param.VolatileData as GH_Structure<CosmosIDGoo>;
            structure.MergeStructure(VolatileData as GH_Structure<CosmosIDGoo>);

            param.Attributes = new GH_FloatingParamAttributes(param);
            param.Attributes.PerformLayout();
            // Places the new parameter to the left, one parameter width plus 50 units away, level
            // with this one.
            param.Attributes.Pivot = new PointF(Attributes.Pivot.X - param.Attributes.Bounds.Width - 50, Attributes.Pivot.Y);
            // Wiring both sides before AddObject means the link exists as soon as the object
            // enters the document.
            param.Recipients.Add(this);
            Sources.Add(param);

            // The display is refreshed only if the document accepted the object.
            if (OnPingDocument().AddObject(param, true))
            {
                param.Attributes.ExpireLayout();
                param.OnDisplayExpired(true);
                OnDisplayExpired(true);
            }
        }

        protected override void Menu_AppendPromptOne(ToolStripDropDown menu)
        {
            // True when there are no sources, despite the name; every editing item is disabled
            // once the input is wired.
            bool isSourced = SourceCount == 0;
            var cosmosLibrary = GH_DocumentObject.Menu_AppendItem(menu, Resource.ProxyCosmos_Menu_SetFromLibrary,
                (EventHandler)null,
                Resource.Cosmos,
                isSourced && CosmosInterface.Models != null,
                false);
            var setOneName = GH_DocumentObject.Menu_AppendItem(
                menu, Resource.ProxyCosmos_Menu_SetOneAssetName, (EventHandler)null, isSourced, false);
            // Submenus are filled only when the input is editable; otherwise the items stay
            // disabled and empty.
            if (isSourced) {
                // Disabled placeholder shown until the package list has been fetched on first
                // open.
                var pending = cosmosLibrary.DropDownItems.Add(Resource.ProxyCosmos_Menu_Pending);
                pending.Enabled = false;
                cosmosLibrary.DropDownOpened += CosmosLib_DropDownOpening;
                // The text box starts with the readable name of the first current value, or empty
                // when there is none.
                var firstItem = (VolatileData as GH_Structure<CosmosIDGoo>).get_FirstItem(false);
                GH_DocumentObject.Menu_AppendTextItem(setOneName.DropDown,
                    firstItem != null ? CosmosInterface.GetReprName(firstItem.Value.Id, true) : null,
                    SetOneAssetName_KeyDown, null, true);
            }
        }

        protected override ToolStripMenuItem Menu_CustomMultiValueItem() {
            var item = new ToolStripMenuItem(Resource.ProxyCosmos_Menu_SetMultiAssetNames);
            if (SourceCount == 0)
            {
                // The editor shows one readable name per ID, in the same tree layout as the
                // volatile data.
                var editor = new GH_MultilineGooEditor();
                GH_Structure<CosmosIDGoo> structure = VolatileData as GH_Structure<CosmosIDGoo>;

                editor.SetDataTree(VRayGlobal.DuplicateCast2<CosmosIDGoo, GH_String>(structure, delegate(CosmosIDGoo src) {
                    return new GH_String(CosmosInterface.GetReprName(src.Value.Id, true));
                }));

                var control = new GH_MenuCustomControl(item.DropDown, editor, true, 0);
                control.KeyDown += SetMultipleAssetNames_KeyDown;
            }
            return item;
        }

        /// <summary>
        /// Prompting is cancelled because selection happens only through the menu items built
        /// above.
        /// </summary>
        protected override GH_GetterResult Prompt_Plural(ref List<CosmosIDGoo> values)
        {
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Singular(ref CosmosIDGoo value)
        {
            return GH_GetterResult.cancel;
        }

        /// <summary>
        /// Runs once, on the first open: the package grouping is computed on a worker thread, and
        /// the menu is filled back on the UI thread after the await.
        /// </summary>
        private async void CosmosLib_DropDownOpening(object sender, EventArgs e)
        {
            var item = sender as ToolStripMenuItem;
            var models = CosmosInterface.Models;
            var groups = await Task.Run(() => CosmosInterface.GetAvailablePackages(CosmosInterface.Models));
            CosmosInterface.BuildDropDown(models, groups, item.DropDown, OnSetSingleAsset);
            // Unsubscribing keeps later openings from adding the entries again.
            item.DropDownOpened -= CosmosLib_DropDownOpening;
            // The placeholder was the first item added, so index 0 removes it and leaves the new
            // entries.
            item.DropDown.Items.RemoveAt(0);
        }

        private void SetOneAssetName_KeyDown(GH_MenuTextBox sender, KeyEventArgs e)
        {
            // Only Return commits; other keys just edit the text.
            if (e.KeyCode != Keys.Return)
                return;

            var structure = new CosmosIDGoo();
            // If the text cannot be cast to an ID, the data is left unchanged and no solution
            // runs.
            if (structure.CastFrom(sender.Text))
            {
                // Volatile data is cleared, persistent data replaced, then the value is put at
                // path {0} index 0 so the parameter holds exactly one item before the solution
                // expires.
                VolatileData.Clear();
                this.ClearAndSetPersistentData(structure);
                AddVolatileData(new GH_Path(0), 0, structure);
                ExpireSolution(true);
            }
        }

        private void SetMultipleAssetNames_KeyDown(GH_MenuCustomControl sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return)
                return;

            var editor = sender.Control as GH_MultilineGooEditor;
            if (editor != null) {
                var data = editor.GetDataTree<GH_String>();
                // Every line becomes an ID through the GH_String constructor; unlike the
                // single-name path, there is no cast check here.
                var structure = VRayGlobal.DuplicateCast2<GH_String, CosmosIDGoo>(data, delegate(GH_String from) {
                    return new CosmosIDGoo(from);
                });
                VolatileData.Clear();
                this.ClearAndSetPersistentData(structure);
                AddVolatileDataTree(structure);
                ExpireSolution(true);
            }
        }

        private void OnSetSingleAsset(object sender, EventArgs e)
        {
            VolatileData.Clear();
            var item = sender as ToolStripMenuItem;
            // The clicked item's text is mapped back to an ID through GetId; the second field is
            // always 0 here.
            var mat = new CosmosIDGoo(new CosmosInterface.ID(CosmosInterface.GetId(item.Text, true), 0));
            this.ClearAndSetPersistentData(mat);
            AddVolatileData(new GH_Path(0), 0, mat);
            ExpireSolution(true);
        }
    }

    /// <summary>
    /// One placed package instance; the public fields are the solved inputs, and
    /// EnumParamHashSources lists them so changes can be detected.
    /// </summary>
    public class VRayProxyCosmosGoo : VRayGeometryGoo, IScatterAreaModifier, IScatterModel
    {
        /// <summary>
        /// Mask values for VRMat meta data: 32 marks a plugin rename, 1024 marks a parameter type
        /// override.
        /// </summary>
        private const int MetaMaskName = 32;
        private const int MetaMaskParamType = 1024;

        public CosmosInterface.ID packId;
        public Plane plane;
        public double scale;
        public bool visible;
        public bool lights;
        public double intensity;
        public Color color;

        public VRayProxyCosmosGoo(VRayComponent component, int iteration = 0)
            : base(component, iteration)
        {
            // Defaults place the package unscaled on world XY, visible, with lights on at their
            // authored intensity and colour, since white leaves the tint unchanged.
            packId = new CosmosInterface.ID();
            plane = Plane.WorldXY;
            scale = 1.0;
            visible = true;
            lights = true;
            intensity = 1.0;
            color = Color.White;
        }

        public override void AddToRenderer(VRay.VRayRenderer renderer, PluginRegister register)
        {
            // When the base setup declines, nothing is added and EndAddToRenderer is skipped too.
            if (!BeginAddToRenderer(renderer, register))
                return;

            var package = CosmosInterface.GetPackage(packId, true);
            // An unknown or invalid package adds no plugins, but EndAddToRenderer still runs.
            if (package != null && package.IsValid)
            {
                var nonLightColor = (VRay.Color)VRayGlobal.ToVRay(color);
                var transform = VRayGlobal.ToVRay(Transform);
                bool lightsAdded = false;

                // Extra detail levels are exported only when distributed rendering is active;
                // otherwise the loop below stops after the first level.
                bool lodsEnabled = VRay.Globals.IsDR2() ? renderer.IsDRClientEnabled() : renderer.GetDREnabled();
                string name = CosmosInterface.GetName(packId.Id, true);
                uint cosmosKey = 0;

                for (int i = 0; i < package.LODs.Count && (lodsEnabled || i == 0); ++i)
                {
                    int lod = package.LODs[i];
                    // Geometry and material names leave out the owner and iteration, so every item
                    // using the same package and level shares one plugin. Node and light names
                    // include them, so each item gets its own. Example: name N, ID 7, level 1
                    // gives "N_7_lod_1_geom" but "N_7_lod_1_{owner}_{iteration}_node".
                    string lodName = string.Format("{0}_{1}_lod_{2}", name, packId.Id, lod);
                    string pluginName        = string.Format("{0}_{1}_{2}", lodName, OwnerGuid, m_iteration);
                    string proxyNodeName     = pluginName + "_node";
                    string proxyGeomName     = lodName + "_geom";
                    string proxyMaterialName = lodName + "_material";
                    string proxyLightBase    = pluginName + "_light";

                    // The key comes from the first level's node name and is written on every
                    // level's node, which tags them as one asset.
                    if (i == 0)
                        cosmosKey = (uint)proxyNodeName.GetHashCode();

                    // A geometry plugin that already exists is reused, so the file is loaded only
                    // once per package and level.
                    var proxyGeom = renderer.GetPlugin(proxyGeomName);
                    if (proxyGeom == null)
                    {
                        var geom = FetchPlugin<VRay.Plugins.GeomMeshFile>(renderer, register, proxyGeomName);
                        // GeometryFiles and MaterialFiles hold one slot per level: indexed by the level, not the loop.
                        geom.File = package.GeometryFiles[lod];
                        proxyGeom = geom;
                    }

                    var proxyMaterial = renderer.GetPlugin(proxyMaterialName);
                    if (proxyMaterial == null)
                    {
                        try
                        {
                            using (var proxyMaterialStruct = new VRay.VRMat.StructuredVRMat(package.MaterialFiles[lod]))
                            {
                                // Only a material file with exactly one top-level plugin is used;
                                // otherwise, or if loading throws, proxyMaterial stays null.
                                if (proxyMaterialStruct.TopLevelPlugins.Count() == 1)
                                {
                                    string rootPluginName = proxyMaterialStruct.TopLevelPlugins.ElementAt(0);
                                    // The root plugin is renamed to proxyMaterialName so the
                                    // GetPlugin lookup below and later items find it.
                                    proxyMaterialStruct.SetMeta(proxyMaterialStruct.GetPluginId(rootPluginName), new VRay.VRMat.Meta { mask = MetaMaskName, pluginName = proxyMaterialName });
                                    foreach (var plugin in proxyMaterialStruct.Plugins)
                                    {
                                        foreach (var param in plugin.Params)
                                        {
                                            var str = param.Value as string;
                                            if (str != null)
                                            {
                                                string actual;
                                                // String parameters that the package resolves to a
                                                // local file are replaced with the resolved path, so
                                                // texture references point at the downloaded files.
                                                if (package.GetResolvedFile(str, out actual))
                                                    proxyMaterialStruct.SetValue(param.Id, actual);
                                            }
                                        }
                                    }
                                    proxyMaterialStruct.GenerateHierarchicalNames();
                                    // Every plugin created from the file is registered under this
                                    // item, so Unregister removes them along with the node.
                                    proxyMaterialStruct.AddToRenderer(renderer, 0, registeredName => register.Register(OwnerGuid, m_iteration, registeredName));
                                    proxyMaterial = renderer.GetPlugin(proxyMaterialName);
                                }                                
                            }
                        }
                        catch (Exception) { }
                    }

                    // Lights are added only once, during the first level's pass, so their names
                    // are built from the first level's pluginName; UpdateRenderer relies on this.
                    if (!lightsAdded)
                    {
                        int j = 0;
                        lightsAdded = true;
                        // Each light file is opened once, and all package lights from that file
                        // are edited in the same VRMat.
                        foreach (var lightFile in package.Lights.Select(l => l.File).Distinct())
                        {
                            try
                            {
                                using (var vrmat = new VRay.VRMat.StructuredVRMat(lightFile))
                                {
                                    foreach (var light in package.Lights.Where(l => l.File == lightFile))
                                    {
                                        int pluginId = vrmat.GetPluginId(light.Name);
                                        int colorParam = vrmat.GetParamId(pluginId, light.ColorParam);

                                        // The item transform is applied after the light's own
                                        // transform inside the package.
                                        vrmat.SetValue(vrmat.GetParamId(pluginId, "transform"), transform * light.Transform);
                                        // A light is on only if the item is visible, lights are
                                        // enabled, and the package marks the light enabled.
                                        vrmat.SetValue(vrmat.GetParamId(pluginId, "enabled"), visible && lights && light.Enabled);
                                        // Scales the authored intensity; for example, input 2 on a
                                        // light authored at 1.5 gives 3.
                                        if (light.IntensityParam != null)
                                            vrmat.SetValue(vrmat.GetParamId(pluginId, light.IntensityParam), intensity * light.Intensity);
                                        vrmat.SetValue(colorParam, (VRay.Color)(nonLightColor * light.Color));
                                        vrmat.SetMeta(colorParam, new VRay.VRMat.Meta { mask = MetaMaskParamType, paramType = "color" });
                                        // Lights are numbered _0, _1 and so on in visit order,
                                        // grouped by file, and this index is shared across files.
                                        vrmat.SetMeta(pluginId, new VRay.VRMat.Meta { mask = MetaMaskName, pluginName = string.Format("{0}_{1}", proxyLightBase, j++) });
                                    }

                                    foreach (var plugin in vrmat.Plugins)
                                    {
                                        foreach (var param in plugin.Params)
                                        {
                                            var str = param.Value as string;
                                            if (str != null)
                                            {
                                                string actual;
                                                if (package.GetResolvedFile(str, out actual))
                                                    vrmat.SetValue(param.Id, actual);
                                            }
                                        }
                                    }

                                    vrmat.GenerateHierarchicalNames();
                                    vrmat.AddToRenderer(renderer, 0, registeredName => register.Register(OwnerGuid, m_iteration, registeredName));
                                }
                            }
                            catch (Exception) { }
                        }
                    }

                    // Unlike geometry and material, the node is fetched on every pass so that its
                    // links and transform are always reset.
                    var proxyNode = FetchPlugin<VRay.Plugins.Node>(renderer, register, proxyNodeName);
                    proxyNode.Geometry = (VRay.Plugins.IPluginRef)proxyGeom;
                    proxyNode.Material = (VRay.Plugins.IPluginRef)proxyMaterial;
                    proxyNode.Transform = transform;
                    // The LOD tag is written only when several levels are exported; the package ID
                    // tag is always added.
                    if (lodsEnabled)
                        proxyNode.UserAttributes += string.Format("cosmosAsset={0};LOD={1};", cosmosKey, lod);
                    proxyNode.UserAttributes += string.Format("cosmos_pkg_id={0};", packId.Id);
                    // Only the first level's node is visible at creation; the other levels are
                    // exported hidden.
                    proxyNode.Visible = visible && i == 0;
                }
            }

            EndAddToRenderer(renderer, register);
        }

        public override void UpdateRenderer(VRay.VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginUpdateRenderer(renderer, register))
                return;

            // A new package changes every plugin name, so everything registered for this item is
            // removed and rebuilt from scratch.
            if (IsParamChanged(VRayProxyCosmosComponent.Inputs.Package))
            {
                register.Unregister(OwnerGuid, m_iteration, renderer);
                AddToRenderer(renderer, register);
                return;
            }

            var package = CosmosInterface.GetPackage(packId, true);
            if (package != null && package.IsValid)
            {
                // Without a package change, existing plugins are patched, and each value is
                // written only if its input changed.
                var transform = VRayGlobal.ToVRay(Transform);
                var nonLightColor = (VRay.Color)VRayGlobal.ToVRay(color);
                bool lodsEnabled = VRay.Globals.IsDR2() ? renderer.IsDRClientEnabled() : renderer.GetDREnabled();

                for (int i = 0; i < package.LODs.Count && (lodsEnabled || i == 0); ++i)
                {
                    int lod = package.LODs[i];
                    string lodName = string.Format("{0}_{1}_lod_{2}", CosmosInterface.GetName(packId.Id, true), packId.Id, lod);
                    string pluginName    = string.Format("{0}_{1}_{2}", lodName, OwnerGuid, m_iteration);
                    string proxyNodeName = pluginName + "_node";

                    // Lights exist only under the first level's name, so they are looked up once,
                    // at i == 0.
                    if (i == 0)
                    {
                        string proxyLightBase = pluginName + "_light";
                        var orderedLights = package.Lights.Select(l => l.File).Distinct().SelectMany(f => package.Lights.Where(l => l.File == f)).ToList();
                        for (int j = 0; j < package.Lights.Count; ++j)
                        {
                            // Light names are rebuilt by index in the same file-grouped order used
                            // when they were added; missing plugins are skipped.
                            var light = renderer.GetPlugin(string.Format("{0}_{1}", proxyLightBase, j));
                            if (light != null)
                            {
                                var packageLight = orderedLights[j];
                                if (IsParamChanged(VRayProxyCosmosComponent.Inputs.Plane, VRayProxyCosmosComponent.Inputs.Scale))
                                    light.SetValue("transform", transform * packageLight.Transform);
                                if (IsParamChanged(VRayProxyCosmosComponent.Inputs.Visible, VRayProxyCosmosComponent.Inputs.Lights))
                                    light.SetValue("enabled", visible && lights && packageLight.Enabled);
                                if (IsParamChanged(VRayProxyCosmosComponent.Inputs.Intensity) && packageLight.IntensityParam != null)
                                    light.SetValue(packageLight.IntensityParam, intensity * packageLight.Intensity);
                                if (IsParamChanged(VRayProxyCosmosComponent.Inputs.Color))
                                    light.SetValue(packageLight.ColorParam, (VRay.Color)(nonLightColor * packageLight.Color));
                            }
                        }
                    }

                    var proxyNode = renderer.GetPlugin<VRay.Plugins.Node>(proxyNodeName);
                    if (proxyNode != null)
                    {
                        // Plane and scale both feed the transform, so a change to either rewrites
                        // it.
                        if (IsParamChanged(VRayProxyCosmosComponent.Inputs.Plane, VRayProxyCosmosComponent.Inputs.Scale))
                            proxyNode.Transform = transform;
                        if (IsParamChanged(VRayProxyCosmosComponent.Inputs.Visible))
                            proxyNode.Visible   = visible && i == 0;
                    }
                }
            }

            EndUpdateRenderer(renderer, register);
        }

        public Transform Transform
        {
            // The rightmost factor is applied first, so scaling about the world origin happens
            // before the plane change.
            get { return Transform.ChangeBasis(plane, Plane.WorldXY) * Transform.Scale(Point3d.Origin, scale); }
        }

        /// <summary>
        /// Snapshot of what the preview draws, taken when the cache is rebuilt, so drawing does not
        /// query the component.
        /// </summary>
        private sealed class LocalPreviewCache : PreviewCache
        {
            public VRayProxyCosmosComponent.AssetCache             assetInfo;
            /// <summary>
            /// Bounding box is the default preview mode.
            /// </summary>
            public VRayProxyCosmosComponent.PreviewTypes           previewType = VRayProxyCosmosComponent.PreviewTypes.BoundingBox;
        }

        public override PreviewCache UpdatePreviewCache()
        {
            var comp = Owner as VRayProxyCosmosComponent;
            // Without the owning component there is no asset info, so no cache is made and both
            // draw methods return early.
            if (comp == null)
                return null;

            var info = comp.GetAsset(packId);
            return new LocalPreviewCache
            {
                boundingBox = VRayGlobal.Transformed(info.BoundingBox, Transform),
                previewType = comp.PreviewType,
                assetInfo   = info
            };            
        }

        public override void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            var data = PreviewCache as LocalPreviewCache;
            // Shaded drawing needs a preview mesh; wires are drawn even when it is absent.
            if (data == null || data.assetInfo.PreviewMesh == null)
                return;

            // Pushing the item transform lets the cached mesh and box be drawn in package space;
            // the matching pop restores the pipeline for the next object.
            args.Pipeline.PushModelTransform(args.Pipeline.ModelTransform * Transform);
            switch (data.previewType)
            {
                case VRayProxyCosmosComponent.PreviewTypes.High:
                case VRayProxyCosmosComponent.PreviewTypes.Medium:
                case VRayProxyCosmosComponent.PreviewTypes.Low:
                case VRayProxyCosmosComponent.PreviewTypes.BoundingBox: 
                case VRayProxyCosmosComponent.PreviewTypes.Point:
                    // All three preview modes shade the mesh; the modes differ only in the wire
                    // pass.
                    args.Pipeline.DrawMeshShaded(data.assetInfo.PreviewMesh, args.Material);
                    break;
            }
            args.Pipeline.PopModelTransform();
        }

        public override void DrawViewportWires(GH_PreviewWireArgs args)
        {
            var data = PreviewCache as LocalPreviewCache;
            if (data == null)
                return;

            args.Pipeline.PushModelTransform(args.Pipeline.ModelTransform * Transform);
            switch (data.previewType)
            {
                case VRayProxyCosmosComponent.PreviewTypes.BoundingBox: 
                    args.Pipeline.DrawBox(data.assetInfo.BoundingBox, args.Color);
                    break;
                case VRayProxyCosmosComponent.PreviewTypes.Point:
                    // Parameters (0.5, 0.5, 0) pick the centre of the box's bottom face, so the
                    // point marks where the package rests.
                    args.Pipeline.DrawPoint(data.assetInfo.BoundingBox.PointAt(0.5, 0.5, 0), args.Color);
                    break;
            }
            args.Pipeline.PopModelTransform();
        }

        public override int Hash { 
            // Package availability is mixed into the hash, so a change in it, such as a finished
            // download, counts as a change even when no input changed.
            get { return VRayGlobal.GetHashCodeFromObjects(base.Hash, CosmosInterface.GetPackage(packId, true)?.Availability); }
        }

        public override BoundingBox BoundingBox
        {
            get
            {
                var info = CosmosInterface.GetPackage(packId, true);
                // An unknown package falls back to the base box; otherwise the package box is
                // transformed like the render node.
                return info == null ? base.BoundingBox : VRayGlobal.Transformed(info.BoundingBox, Transform);
            }
        }

        /// <summary>
        /// The values checked for changes, in a fixed order, matching the fields UpdateRenderer
        /// compares.
        /// </summary>
        public override IEnumerable<object> EnumParamHashSources 
        {
            get {
                yield return packId;
                yield return plane;
                yield return scale;
                yield return visible;
                yield return lights;
                yield return intensity;
                yield return color;
            }
        }

        public IEnumerable<VRay.Plugins.Plugin> EnumScatterObjects(VRay.VRayRenderer renderer, PluginRegister register) {
            // Scatter sources are this item's non-LOD nodes plus every registered plugin whose
            // metadata puts it in the light category.
            return EnumScatterModifierObjects(renderer, register).Concat(register.EnumPluginsPerComponent(OwnerGuid, m_iteration, renderer).Where(p => p.GetMeta().GetCategories().IsLight));
        }

        public IEnumerable<VRay.Plugins.Node> EnumScatterModifierObjects(VRay.VRayRenderer renderer, PluginRegister register) {
            // Extra detail-level nodes are filtered out so that scattering copies each asset once
            // rather than once per level.
            return VRayGlobal.FilterOutLODNodes(register.EnumPluginsPerComponent<VRay.Plugins.Node>(OwnerGuid, m_iteration, renderer), this);
        }
    }
}
