/*
 * Wraps a material file path as canvas data and, when rendering, loads that file, resolves its
 * texture paths and adds its plugins to the renderer under names unique to the owner and
 * iteration. Texture paths resolve through the asset library package when the file lies under the
 * library's working directory, and otherwise relative to the file's own folder. The goo stores
 * only the path. The plugin names it produced are kept in the owning floating parameter's Cache,
 * keyed by path, and the plugin-name properties read them back from there. Host materials are
 * wrapped by MaterialConverter into a goo that exports them through a stored conversion delegate.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Rhino;
using Rhino.Geometry;
using Rhino.Display;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace VRayForGrasshopper
{
    /// <summary>
    /// Holds one material file path, which is the only state this goo copies, serializes, prints
    /// and yields as a hash source.
    /// </summary>
    public class VRayMaterialVRMatGoo : VRayDispMaterialGoo
    {
        /// <summary>
        /// Instantiate a default instance of the VRayMaterialVRMatGoo class.
        /// </summary>
        public VRayMaterialVRMatGoo() : this(null, 0) { }
        /// <summary>
        /// SourceFile starts null until CastFrom, Read or Duplicate's initializer sets it; the
        /// owner is expected to be a VRayMaterialVRMatFloatingParam, since the plugin-name
        /// properties cast Owner to it to reach its Cache.
        /// </summary>
        public VRayMaterialVRMatGoo(GH_ActiveObject owner, int iteration = 0) : base(owner, iteration)
        {
            SourceFile = null;
        }

        public override string TypeName
        {
            get { return "VRMat"; }
        }

        /// <summary>
        /// Maps a path string stored in the material file to a usable file path; a false result
        /// leaves the stored value unchanged.
        /// </summary>
        private interface IPathResolver
        {
            bool Resolve(string input, out string output);
        }

        /// <summary>
        /// Picks the first top-level MtlSingleBRDF plugin as the principal material, takes its
        /// displacement plugin when enabled, rewrites every resolvable file-path parameter, then
        /// adds all plugins under renamed names and records both names in the owner's Cache. An
        /// invalid file returns before EndAddToRenderer runs; a caught exception still reaches
        /// EndAddToRenderer.
        /// </summary>
        public override void AddToRenderer(VRay.VRayRenderer renderer, PluginRegister register)
        {
            if (BeginAddToRenderer(renderer, register))
            {
                try
                {
                    IPathResolver pathResolver = null;

                    // Files under the asset library's working directory belong to a downloaded
                    // package, so their relative paths are resolved through that package; any
                    // other file searches only its own folder.
                    if (SourceFile.StartsWith(CosmosInterface.CurrentWorkingDirectory))
                    {
                        var cosmosPackage = CosmosInterface.GetPackageFromReprFileName(SourceFile, CosmosInterface.Materials);

                        pathResolver = new CosmosPathResolver(cosmosPackage);
                    }
                    else
                    {
                        // For example, a file at C:\mats\wood.vrmat gives C:\mats as the single
                        // search folder.
                        var directoryName = System.IO.Path.GetDirectoryName(SourceFile);

                        pathResolver = new FilePathResolver(new string[] {
                            directoryName,
                        });
                    }

                    using (VRay.VRMat.StructuredVRMat vrmat = new VRay.VRMat.StructuredVRMat(SourceFile))
                    {
                        if (vrmat.Valid)
                        {
                            string principalPluginName = null;
                            string displacementPluginName = null;

                            // The loop stops at the first MtlSingleBRDF, so any later top-level
                            // material plugins never become the principal one.
                            foreach (string plugin in vrmat.TopLevelPlugins)
                            {
                                int pluginID = vrmat.GetPluginId(plugin);

                                if (vrmat.GetMeta(pluginID).pluginType == "MtlSingleBRDF")
                                {
                                    principalPluginName = plugin;

                                    // The displacement parameter holds a plugin name; that plugin
                                    // is kept only when its enabled value is exactly true, so a
                                    // missing or non-bool value leaves displacementPluginName
                                    // null.
                                    string displacementPlugin = vrmat.GetValue(vrmat.GetParamId(pluginID, "displacement")) as string;
                                    bool? displacementEnabled = vrmat.GetValue(vrmat.GetParamId(vrmat.GetPluginId(displacementPlugin), "enabled")) as bool?;
                                    if (displacementEnabled == true)
                                    {
                                        displacementPluginName = displacementPlugin;
                                    }
                                    break;
                                }
                            }

                            // Replacements are collected by parameter id during the walk over all
                            // plugins and written back only after the walk has finished.
                            var paramSet = new Dictionary<int, string>();

                            foreach (var pluginNode in vrmat.Plugins)
                            {
                                string[] paramsToSet;

                                // Besides parameters flagged as file paths, the per-type table
                                // inputFileParams names extra string parameters that hold file
                                // names; types absent from the table get an empty list.
                                if (!inputFileParams.TryGetValue(vrmat.GetMeta(pluginNode.Id).pluginType, out paramsToSet))
                                    paramsToSet = new string[] { };

                                foreach (var paramNode in pluginNode.Params)
                                {
                                    // Only string values are considered, and a failed resolution
                                    // keeps the parameter's original value.
                                    if ((paramNode.Value as string) is string input)
                                    {
                                        var meta = vrmat.GetMeta(paramNode.Id);

                                        if (meta.paramFilePath || System.Linq.Enumerable.Contains(paramsToSet, meta.paramName))
                                        {
                                            if (pathResolver.Resolve(input, out string output))
                                            {
                                                paramSet[paramNode.Id] = output;
                                            }
                                        }
                                    }
                                }
                            }

                            foreach (KeyValuePair<int, string> kvp in paramSet)
                            {
                                vrmat.SetValue(kvp.Key, kvp.Value);
                            }

                            // Without a principal MtlSingleBRDF nothing is added to the renderer,
                            // but the Cache entry is still written with null names.
                            if (!string.IsNullOrEmpty(principalPluginName))
                            {
                                string originalPlugin = principalPluginName;

                                // Example: principal plugin Mtl with owner guid G and iteration 2
                                // becomes Mtl_G_2, and a displacement plugin named Mtl_disp
                                // becomes Mtl_G_2_disp, keeping the suffix after the original
                                // principal name.
                                principalPluginName = $"{principalPluginName}_{OwnerGuid}_{m_iteration}";

                                // ReSharper disable once PossibleNullReferenceException
                                if (!string.IsNullOrEmpty(displacementPluginName) && displacementPluginName.StartsWith(originalPlugin))
                                {
                                    displacementPluginName = principalPluginName + displacementPluginName.Substring(originalPlugin.Length);
                                }

                                // Every plugin whose name begins with the original principal name
                                // gets the same prefix swap, so child plugins stay grouped under
                                // the renamed material. The final name is returned by
                                // register.Register for this owner and iteration, which
                                // UpdateRenderer unregisters before adding again.
                                vrmat.AddToRenderer(renderer, (string oldName) =>
                                {
                                    string name = oldName;

                                    if (oldName.StartsWith(originalPlugin))
                                    {
                                        name = $"{principalPluginName}{oldName.Substring(originalPlugin.Length)}";
                                    }

                                    return register.Register(OwnerGuid, m_iteration, name, false);
                                });
                            }

                            // We don't have time to create a custom component class, hence the magic here
                            ((Owner as VRayMaterialVRMatFloatingParam).Cache)[SourceFile] = new Tuple<string, string>(principalPluginName, displacementPluginName);
                        }
                        else
                        {
                            return;
                        }
                    }
                }
                catch (Exception e)
                {
                    (Owner as GH_ActiveObject)?.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Cannot load material file \"{SourceFile}\": {e.Message}");
                }

                EndAddToRenderer(renderer, register);
            }
        }

        // A map associating material type names with a list of parameter names that make up filenames
        private static readonly System.Collections.Generic.IDictionary<string, string[]> inputFileParams = VRayAEC.Scene.InputFileParams;

        /// <summary>
        /// Drops every plugin registered for this owner and iteration, then rebuilds the material
        /// from its file, so the file is read again on each update.
        /// </summary>
        public override void UpdateRenderer(VRay.VRayRenderer renderer, PluginRegister register)
        {
            if (BeginUpdateRenderer(renderer, register))
            {
                register.Unregister(OwnerGuid, m_iteration);

                AddToRenderer(renderer, register);

                EndUpdateRenderer(renderer, register);
            }
        }

        /// <summary>
        /// Accepts a plain string or a GH_String as the path without checking that the file exists;
        /// any other source fails the cast and leaves SourceFile unchanged.
        /// </summary>
        public override bool CastFrom(object source)
        {
            if (source is string)
            {
                SourceFile = source as string;
                return true;
            }
            else if (source is GH_String)
            {
                SourceFile = (source as GH_String).Value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Casting to string yields the stored path, which may be null; every other target type is
        /// handled by the base class.
        /// </summary>
        public override bool CastTo<T>(out T target)
        {
            if (typeof(T) == typeof(string))
            {
                target = (T)(object)SourceFile;
                return true;
            }
            else return base.CastTo<T>(out target);
        }

        /// <summary>
        /// The copy keeps the same owner and iteration, so it reads the same Cache entry and
        /// registers under the same names.
        /// </summary>
        public override IGH_Goo Duplicate()
        {
            return new VRayMaterialVRMatGoo(Owner, m_iteration) { SourceFile = SourceFile };
        }

        public override IGH_GooProxy EmitProxy()
        {
            return new VRayVRMatPathProxy(this);
        }

        /// <summary>
        /// Source File is the only value this goo adds to the stored state; Owner is not restored
        /// here, which is why the parameter's Read calls SetOwner afterwards.
        /// </summary>
        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            SourceFile = reader.GetString("Source File");
            return true;
        }

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetString("Source File", SourceFile);
            return true;
        }

        public override string ToString()
        {
            return SourceFile;
        }

        /// <summary>
        /// Rebinds the goo to a parameter and refreshes OwnerGuid, which is used in every renamed
        /// plugin and in the register key; a null owner gives Guid.Empty.
        /// </summary>
        internal void SetOwner(GH_ActiveObject component)
        {
            Owner = component;
            OwnerGuid = Owner?.InstanceGuid ?? Guid.Empty;
        }

        private sealed class CosmosPathResolver : IPathResolver
        {
            private readonly CosmosInterface.Package package;

            public CosmosPathResolver(CosmosInterface.Package pack)
            {
                package = pack;
            }

            public bool Resolve(string input, out string output)
            {
                output = null;
                // With no package, the null-conditional yields null, which does not equal true, so
                // resolution fails and output stays null.
                return package?.GetResolvedFile(input, out output) == true;
            }
        }

        private sealed class FilePathResolver : IPathResolver
        {
            private readonly string[] vrmatDirs;

            public FilePathResolver(string[] dirs)
            {
                vrmatDirs = dirs;
            }

            public bool Resolve(string input, out string output)
            {
                // Succeeds only when the located file exists and the returned path is non-empty.
                output = VRayGlobal.LocateFile(input, out var exists, vrmatDirs);
                return exists && !string.IsNullOrEmpty(output);
            }
        }

        public string SourceFile { get; set; }
        /// <summary>
        /// Both names come from the owner's Cache for the current path, so they reflect what the
        /// last AddToRenderer stored for that path; the empty setter ignores assignments.
        /// </summary>
        public override string PrincipalPluginName { get => (Owner as VRayMaterialVRMatFloatingParam).Cache[SourceFile]?.Item1; protected set {} }
        public override string DisplacementPluginName { get => (Owner as VRayMaterialVRMatFloatingParam).Cache[SourceFile]?.Item2; }

        public override IEnumerable<object> EnumParamHashSources
        {
            get
            {
                yield return SourceFile;
            }
        }
    }

    /// <summary>
    /// Floating parameter that supplies material file paths and owns the name Cache that all of its
    /// goos share, keyed by file path.
    /// </summary>
    public class VRayMaterialVRMatFloatingParam : VRayFilePicker<VRayMaterialVRMatGoo>
    {
        /// <summary>
        /// Maps each source path to the principal and displacement plugin names that AddToRenderer
        /// produced; entries for paths that are no longer in the volatile data are purged after
        /// collection.
        /// </summary>
        internal DictionaryEx<Tuple<string, string>> Cache;

        /// <inheritdoc />
        public VRayMaterialVRMatFloatingParam() : base(FilePickerType.Open, Resource.FileTypeFilter_VRMat, true)
        {
            Name = Resource.MtlVRMat_Name;
            NickName = Resource.MtlVRMat_Nickname;
            Description = Resource.MtlVRMat_Description;
            SubCategory = @"Materials";

            Cache = new DictionaryEx<Tuple<string, string>>();
        }

        public override Guid ComponentGuid
        {
            get { return new Guid(@"{907A8130-F5BB-439A-9DE3-4DD0A76A3F4C}"); }
        }

        protected override System.Drawing.Bitmap Internal_Icon_24x24
        {
            get { return Resource.Material_VRMat; }
        }

        public override GH_Exposure Exposure => GH_Exposure.secondary;

        /// <summary>
        /// Adds an asset library submenu, enabled only when the material catalogue is available,
        /// which holds a disabled placeholder until it is first opened.
        /// </summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            var material = GH_DocumentObject.Menu_AppendItem(menu, Resource.MtlVRMat_Menu_Cosmos, null,
                Resource.Cosmos, CosmosInterface.Materials != null, false);

            material.DropDownOpened += this.OnBuildCosmosMaterials;
            material.DropDownItems.Add(Resource.ProxyCosmos_Menu_Pending).Enabled = false;
        }

        /// <summary>
        /// On first opening, fetches the available packages on a worker thread and builds the
        /// submenu items with OnCosmosMaterial as the click handler. It then removes the
        /// placeholder at index 0 and unhooks itself, so the list is built only once.
        /// </summary>
        protected async void OnBuildCosmosMaterials(object sender, EventArgs ea)
        {
            var item = sender as ToolStripMenuItem;

            var materials = CosmosInterface.Materials;
            var container = await System.Threading.Tasks.Task.Run(() => CosmosInterface.GetAvailablePackages(CosmosInterface.Materials));

            CosmosInterface.BuildDropDown(materials, container, item.DropDown, this.OnCosmosMaterial);

            item.DropDown.Items.RemoveAt(0);
            item.DropDownOpened -= this.OnBuildCosmosMaterials;
        }

        private void OnCosmosMaterial(object sender, EventArgs e)
        {
            string filename = null;

            var item    = sender as ToolStripMenuItem;
            // The package is looked up by an id derived from the clicked item's text, and the
            // first non-empty material file in it becomes the new path; when the package or file
            // is missing, FilePath is set to null after a warning.
            var package = CosmosInterface.GetPackage(new CosmosInterface.ID(CosmosInterface.GetId(item.Text, true), 0), true);

            if (package == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Cannot find material \"{item.Text}\" in the Cosmos library");
            }
            else
            {
                filename = System.Linq.Enumerable.FirstOrDefault(package.MaterialFiles, file => !string.IsNullOrEmpty(file));
                if (filename == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"The Cosmos package \"{item.Text}\" does not contain any materials");
                }
            }

            FilePath = filename;
        }

        /// <summary>
        /// Goos created by the picker are owned by this parameter, which their plugin-name
        /// properties rely on to reach the Cache.
        /// </summary>
        protected override VRayMaterialVRMatGoo InstantiateT()
        {
            return new VRayMaterialVRMatGoo(this /* owner */);
        }

        /// <summary>
        /// Deserialized goos are rebound to this parameter so that their Cache lookups and
        /// OwnerGuid refer to it.
        /// </summary>
        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);

            // Set the Owner property for all geometry goos after serialization
            foreach (IGH_Goo goo in PersistentData.AllData(true) as System.Collections.Generic.IEnumerable<IGH_Goo>)
            {
                var geomGoo = goo as VRayMaterialVRMatGoo;
                if (geomGoo != null)
                    geomGoo.SetOwner(this);
            }

            return true;
        }

        /// <summary>
        /// Runs only for Open pickers. Each path is resolved in place through
        /// VRayGlobal.ResolveInputFileName and written back on success. The resolved or original
        /// paths then decide which Cache entries survive the purge.
        /// </summary>
        protected override void OnVolatileDataCollected()
        {
            if (PickerType == FilePickerType.Open)
            {
                var currentFiles = new List<string>();

                foreach (IGH_Goo goo in VolatileData.AllData(false) as System.Collections.Generic.IEnumerable<IGH_Goo>)
                {
                    var geomGoo = goo as VRayMaterialVRMatGoo;
                    if (geomGoo != null)
                    {
                        if (geomGoo.CastTo(out string current))
                        {
                            if (VRayGlobal.ResolveInputFileName(ref current, this))
                            {
                                geomGoo.CastFrom(current);
                            }
                        }

                        currentFiles.Add(current);
                    }
                }

                Cache.PurgeUnused(currentFiles);
            }
        }
    }

    /// <summary>
    /// Property proxy that shows the path under a File Name category and edits it with
    /// VRMatFileNameEditor.
    /// </summary>
    class VRayVRMatPathProxy : VRayGraphicsPathProxy
    {
        public VRayVRMatPathProxy(IGH_Goo owner) : base(owner) { }

        [System.ComponentModel.Category(@"File Name")]
        [System.ComponentModel.Description(@"The file path")]
        [System.ComponentModel.Editor(typeof(VRMatFileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
        public override string FileName { get { return base.FileName; } set { base.FileName = value; } }
    }

    /// <summary>
    /// Adapter goo that turns incoming data into a material goo. Material goos pass through
    /// unchanged, while GH_Material and ModelRenderMaterial values are wrapped in
    /// VRayMaterialNativeGoo together with the matching conversion function. It adds nothing to the
    /// renderer itself.
    /// </summary>
    class MaterialConverter : VRayGoo
    {
        private VRayMaterialGoo prototype;

        public MaterialConverter() : base(null, 0) { }
        public MaterialConverter(VRayMaterialGoo goo) : this()
        {
            prototype = goo;
        }

        private static Rhino.Render.RenderMaterial FromGHMaterial(object material)
        {
            return (material as Grasshopper.Kernel.Types.GH_Material)?.MaterialBestGuess();
        }

        private static Rhino.Render.RenderMaterial FromModelRenderMaterial(object material)
        {
            return (material as Grasshopper.Rhinoceros.Render.ModelRenderMaterial)?.ToAttributes()?.RenderMaterial;
        }

        /// <summary>
        /// Native prototypes are copied so the copy carries the given owner and iteration while
        /// sharing the delegate and host value; any other prototype is returned as is, which may be
        /// null after a failed cast.
        /// </summary>
        public VRayMaterialGoo Convert(GH_ActiveObject owner, int iter)
        {
            var native = prototype as VRayMaterialNativeGoo;
            return native != null ? new VRayMaterialNativeGoo(owner, iter, native) : prototype;
        }

        public override void AddToRenderer(VRay.VRayRenderer renderer, PluginRegister register)
        {
        }

        public override void UpdateRenderer(VRay.VRayRenderer renderer, PluginRegister register)
        {
        }

        public override bool CastFrom(object source)
        {
            // The prototype is cleared first, so a failed cast leaves no earlier material behind.
            prototype = null;

            if (source is VRayMaterialGoo goo)
            {
                prototype = goo;
            }
            else
            {
                if (source is Grasshopper.Kernel.Types.GH_Material rc)
                    prototype = new VRayMaterialNativeGoo(FromGHMaterial, rc);
                else
                {
                    if (source is Grasshopper.Rhinoceros.Render.ModelRenderMaterial modelMat)
                        prototype = new VRayMaterialNativeGoo(FromModelRenderMaterial, modelMat);
                    else
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Exports a host material at render time by invoking the stored converter on the stored host
    /// value.
    /// </summary>
    public class VRayMaterialNativeGoo : VRayMaterialGoo
    {
        internal VRayMaterialNativeGoo(Converter<object, Rhino.Render.RenderMaterial> c, object h) : base(null, 0)
        {
            converter = c;
            host = h;
        }

        public VRayMaterialNativeGoo(GH_ActiveObject owner, int iter, VRayMaterialNativeGoo proto) : base(owner, iter)
        {
            converter = proto.converter;
            host = proto.host;
        }

        public override void AddToRenderer(VRay.VRayRenderer renderer, PluginRegister register)
        {
            if (BeginAddToRenderer(renderer, register))
            {
                // The callback receives a plugin name and type and returns the name of the plugin
                // fetched through this register; the name ExportMaterial returns becomes the
                // principal plugin.
                PrincipalPluginName = VRayInterface.ExportMaterial(renderer, converter?.Invoke(host), (name, type) => FetchPlugin(renderer, register, type, name, false).GetName());
                EndAddToRenderer(renderer, register);
            }
        }

        /// <summary>
        /// Re-exports through AddToRenderer without unregistering first.
        /// </summary>
        public override void UpdateRenderer(VRay.VRayRenderer renderer, PluginRegister register)
        {
            if (BeginUpdateRenderer(renderer, register))
            {
                AddToRenderer(renderer, register);
                EndUpdateRenderer(renderer, register);
            }
        }

        private readonly Converter<object, Rhino.Render.RenderMaterial> converter;
        private readonly object host;

        /// <summary>
        /// The wrapped host value is the only hash source.
        /// </summary>
        public override IEnumerable<object> EnumParamHashSources
        {
            get
            {
                yield return this.host;
            }
        }
    }
}
