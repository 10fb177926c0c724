/*
 * Wraps one native scene handle and forwards almost every call to a native function, passing
 * plugin ids back and forth as plain ints that are wrapped in Plugin objects on the way out.
 * Variable-length results come back through allocator callbacks: the native side asks an Allocator
 * or StringAllocator for bytes, fills them, and the wrapper reads Data or Utf8 afterwards. Scene
 * events travel the other way, from a single native callback object into OnNotify, which looks up
 * the managed handlers kept per event in the subscriptions table. The event mask sent to native is
 * recomputed from that table on every add and remove, so native reports only events that have a
 * handler. Static helpers apply presets to a live renderer, enumerate file parameters and write
 * zip archives without needing a scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using VRayAEC.Enscape;
using VRay;

namespace VRayAEC
{
    /// <summary>
    /// Owns a native scene unless built from a borrowed pointer; Alloc and Release are the base
    /// class hooks that create and destroy the handle, and Release also tears down the callback
    /// object made in the constructor.
    /// </summary>
    class Scene: Disposable
    {
        /// <summary>
        /// The numeric values are passed to VRayAEC_Meta_EnumFileParams as an int and select which
        /// file parameters it reports; FileParams uses All and InputFileParams uses Input.
        /// </summary>
        enum EnumFileParamsMode
        {
            All = 2,
            Input = 6,
        }

        /// <summary>
        /// Every event key is present from the start with a null handler, so Subscribe, Unsubscribe
        /// and OnNotify can index the dictionary directly; an event value that is not one of these
        /// keys, such as a combination of flags, would make the indexer throw KeyNotFoundException.
        /// </summary>
        readonly Dictionary<SceneEvents, Delegate> subscriptions = new Dictionary<SceneEvents, Delegate> {
            { SceneEvents.Cleared, null },
            { SceneEvents.Changed, null },
            { SceneEvents.Removing, null },
            { SceneEvents.PluginAdded, null },
            { SceneEvents.PluginChanged, null },
            { SceneEvents.PluginRemoving, null },
            { SceneEvents.ParamAdded, null },
            { SceneEvents.ParamChanged, null },
            { SceneEvents.ParamRemoving, null },
            { SceneEvents.PluginRenamed, null },
            { SceneEvents.TransactionStarted, null },
            { SceneEvents.TransactionFinishing, null },
            { SceneEvents.TransactionFinished, null },
        };

        /// <summary>
        /// Native callback object created in the owning constructor and bound to OnNotify; it is
        /// shared by all events, and Release unsubscribes it from the scene before destroying it.
        /// </summary>
        IntPtr callbacks;
        /// <summary>
        /// The delegate behind callbacks, held for as long as native code may invoke it.
        /// </summary>
        NativeMethods.OnNotifyDelegate onNotify;

        /// <summary>
        /// Creates and owns a new native scene, then attaches one callback object that routes every
        /// native notification to OnNotify.
        /// </summary>
        public Scene()
        {
            Instance = Alloc();
            callbacks = NativeMethods.VRayAEC_Callbacks_Create(onNotify = OnNotify, IntPtr.Zero);
            NativeMethods.VRayAEC_Scene_Subscribe(Instance, callbacks);
            // Starts with no events enabled so native sends nothing until a handler is added;
            // Subscribe later widens the mask to the events that actually have handlers.
            NativeMethods.VRayAEC_Callbacks_SetEvents(callbacks, SceneEvents.None);
        }

        /// <summary>
        /// Wraps a handle owned elsewhere, such as the scene passed into the SaveVRMat and
        /// SaveVROpt callbacks; no callback object is created for it.
        /// </summary>
        public Scene(IntPtr ptr)
        {
            Instance = ptr;
            // Marking the wrapper as already disposed keeps the base class from running Release,
            // and with it VRayAEC_Scene_Destroy, on a scene this wrapper does not own.
            Disposed = true;
        }

        protected override IntPtr Alloc(params object[] prms)
            => NativeMethods.VRayAEC_Scene_Create();

        protected override void Release(IntPtr instance)
        {
            // The callback object is detached from the scene first and only then destroyed, so the
            // scene never keeps a pointer to freed callbacks; the scene itself is destroyed last.
            NativeMethods.VRayAEC_Scene_Unsubscribe(instance, callbacks);
            NativeMethods.VRayAEC_Callbacks_Destroy(callbacks);
            callbacks = IntPtr.Zero;
            NativeMethods.VRayAEC_Scene_Destroy(instance);
        }

        #region Scene ops

        /// <summary>
        /// Reads the scene id with the flag false; NewId calls the same function with true, so the
        /// two differ only in that argument.
        /// </summary>
        public ulong Id
            => NativeMethods.VRayAEC_Scene_GetId(Instance, false);

        public ulong NewId()
            => NativeMethods.VRayAEC_Scene_GetId(Instance, true);

        public void Clear()
            => NativeMethods.VRayAEC_Scene_Clear(Instance);

        public bool Empty
            => NativeMethods.VRayAEC_Scene_Empty(Instance);

        public int SceneFlags
        {
            get => NativeMethods.VRayAEC_Scene_Flags(Instance);
            set => NativeMethods.VRayAEC_Scene_SetFlags(Instance, value);
        }

        /// <summary>
        /// Returns default(MemoryUsage), with every field zero, when the native query fails, so a
        /// zero result can mean either an empty scene or a failed call.
        /// </summary>
        public MemoryUsage MemoryUsage
        {
            get
            {
                // The native call asks the allocator for a buffer through AllocBytes and writes
                // the raw bytes of the structure into it; PtrToStructure then copies them into a
                // managed MemoryUsage.
                using (var alloc = new Allocator<ulong>())
                    return NativeMethods.VRayAEC_Scene_MemoryUsage(Instance, alloc.AllocBytes, IntPtr.Zero)
                        ? (MemoryUsage)Marshal.PtrToStructure(alloc.Pointer, typeof(MemoryUsage))
                        : default;
            }
        }
        #endregion

        #region Import and export

        /// <summary>
        /// Each single-result import or load wraps whatever id native returns in a Plugin,
        /// including 0 when nothing was produced; callers check the resulting Plugin themselves.
        /// </summary>
        public Plugin Open(string fileName, IOFormat format, int flags = 0)
            => new Plugin(this, NativeMethods.VRayAEC_Scene_Open(Instance, fileName, format, flags));

        public Plugin Load(string buffer, IOFormat format, int flags = 0)
            => new Plugin(this, NativeMethods.VRayAEC_Scene_Load(Instance, buffer, format, flags));

        /// <summary>
        /// Multi-buffer overload: returns only the native success flag, not the ids of the created
        /// plugins, and buffers must be non-null because its Length is read first.
        /// </summary>
        public bool Load(string[] buffers, IOFormat format, int flags = 0)
            => NativeMethods.VRayAEC_Scene_LoadMultiple(Instance, buffers, buffers.Length, format, flags);

        public Plugin ImportFrom(string buffer, IOFormat format, int flags = 0)
            => new Plugin(this, NativeMethods.VRayAEC_Scene_ImportBuffer(Instance, buffer, format, flags));

        public bool ImportFrom(string[] buffers, IOFormat format, int flags = 0)
            => NativeMethods.VRayAEC_Scene_ImportMultipleBuffers(Instance, buffers, buffers.Length, format, flags);

        public Plugin Import(Scene scene, int flags = 0)
            => new Plugin(this, NativeMethods.VRayAEC_Scene_Import(Instance, scene.Instance, flags));

        public Plugin Import(string fileName, IOFormat format, int flags = 0)
            => new Plugin(this, NativeMethods.VRayAEC_Scene_ImportFile(Instance, fileName, format, flags));

        /// <summary>
        /// Copies the plugins selected by a graph walker from the walker's scene into this one.
        /// </summary>
        public Plugin Import(VRayAEC.PluginGraph.GraphWalker walker, int flags = 0)
        {
            var callerHandle = walker.Scene.NativeHandle;
            // The source scene must have a live handle and must differ from this scene; importing
            // a scene into itself is rejected before any native call.
            if (callerHandle == IntPtr.Zero || callerHandle == Instance)
                throw new ArgumentException("Walker must not be null and not from this scene", nameof(walker));

            // The walker's ids are materialised once so that the count and the array sent to
            // native always match.
            var pluginIds = walker.PluginIds.ToArray();
            return new Plugin(this, NativeMethods.VRayAEC_Scene_ImportPlugins(Instance, callerHandle, pluginIds.Length, pluginIds, flags));
        }

        /// <summary>
        /// Routes through the list overload, so it gets the same null and same-scene checks;
        /// returns null when nothing was imported, and SingleOrDefault throws
        /// InvalidOperationException if native reports more than one id.
        /// </summary>
        public Plugin Import(Plugin plugin, int flags = 0)
            => ImportPlugins(new[] { plugin }, flags).SingleOrDefault();

        /// <summary>
        /// All ToList variants share one pattern: the native call fills an int allocator with the
        /// created ids, and a false result or no buffer yields an empty sequence rather than null.
        /// </summary>
        public IEnumerable<Plugin> OpenPlugins(string fileName, IOFormat format, int flags = 0)
        {
            // Plugin objects are created lazily by Select, one per returned id, each time the
            // result is enumerated.
            using (var alloc = new Allocator<int>())
                if (NativeMethods.VRayAEC_Scene_OpenToList(Instance, fileName, format, flags, alloc.AllocBytes, IntPtr.Zero) && alloc.Data != null)
                    return alloc.Data.Select(id => new Plugin(this, id));

            return Enumerable.Empty<Plugin>();
        }

        public IEnumerable<Plugin> LoadPlugins(string buffer, IOFormat format, int flags = 0)
        {
            using (var alloc = new Allocator<int>())
                if (NativeMethods.VRayAEC_Scene_LoadToList(Instance, buffer, format, flags, alloc.AllocBytes, IntPtr.Zero) && alloc.Data != null)
                    return alloc.Data.Select(id => new Plugin(this, id));

            return Enumerable.Empty<Plugin>();
        }

        public IEnumerable<Plugin> ImportPluginsFrom(string buffer, IOFormat format, int flags = 0)
        {
            using (var alloc = new Allocator<int>())
                if (NativeMethods.VRayAEC_Scene_ImportBufferToList(Instance, buffer, format, flags, alloc.AllocBytes, IntPtr.Zero) && alloc.Data != null)
                    return alloc.Data.Select(id => new Plugin(this, id));

            return Enumerable.Empty<Plugin>();
        }

        public IEnumerable<Plugin> ImportPlugins(string fileName, IOFormat format, int flags = 0)
        {
            using (var alloc = new Allocator<int>())
                if (NativeMethods.VRayAEC_Scene_ImportFileToList(Instance, fileName, format, flags, alloc.AllocBytes, IntPtr.Zero) && alloc.Data != null)
                    return alloc.Data.Select(id => new Plugin(this, id));

            return Enumerable.Empty<Plugin>();
        }

        /// <summary>
        /// A null source scene returns an empty sequence instead of throwing, unlike the walker
        /// overload.
        /// </summary>
        public IEnumerable<Plugin> ImportPlugins(Scene scene, int flags)
        {
            if (scene == null)
                return Enumerable.Empty<Plugin>();

            using (var alloc = new Allocator<int>())
                if (NativeMethods.VRayAEC_Scene_ImportToList(Instance, scene.Instance, flags, alloc.AllocBytes, IntPtr.Zero) && alloc.Data != null)
                    return alloc.Data.Select(id => new Plugin(this, id));

            return Enumerable.Empty<Plugin>();
        }

        public IEnumerable<Plugin> ImportPlugins(VRayAEC.PluginGraph.GraphWalker walker, int flags)
        {
            var callerHandle = walker.Scene.NativeHandle;
            if (callerHandle == IntPtr.Zero || callerHandle == Instance)
                throw new ArgumentException("Walker must not be null and not from this scene", nameof(walker));

            using (var alloc = new Allocator<int>())
            {
                var pluginIds = walker.PluginIds.ToArray();
                if (NativeMethods.VRayAEC_Scene_ImportPluginsToList(Instance, callerHandle, pluginIds.Length, pluginIds, flags, alloc.AllocBytes, IntPtr.Zero) && alloc.Data != null)
                    return alloc.Data.Select(id => new Plugin(this, id));
            }

            return Enumerable.Empty<Plugin>();
        }

        /// <summary>
        /// Null or empty input returns an empty sequence without calling native.
        /// </summary>
        public IEnumerable<Plugin> ImportPlugins(IEnumerable<Plugin> plugins, int flags = 0)
        {
            if (plugins == null || !plugins.Any())
                return Enumerable.Empty<Plugin>();

            // One null entry or one plugin already belonging to this scene rejects the whole batch
            // before anything is imported.
            if (plugins.Any(p => p == null || p.Scene.Instance == Instance))
                throw new ArgumentException("Plugins must be all valid and from another scene", nameof(plugins));

            // Ids are resolved against the first plugin's scene handle, so every plugin in the
            // batch is expected to come from that same source scene.
            var pluginIds = plugins.Select(p => p.Id).ToArray();
            var callerHandle = plugins.First().Scene.Instance;

            using (var alloc = new Allocator<int>())
                if (NativeMethods.VRayAEC_Scene_ImportPluginsToList(Instance, callerHandle, pluginIds.Length, pluginIds, flags, alloc.AllocBytes, IntPtr.Zero) && alloc.Data != null)
                    return alloc.Data.Select(id => new Plugin(this, id));

            return Enumerable.Empty<Plugin>();
        }

        /// <summary>
        /// Exports the whole scene: a zero count and null id array are passed, and the
        /// StringAllocator receives the text, decoded as UTF-8; returns null on failure.
        /// </summary>
        public string Serialize(IOFormat format, int flags = 0)
        {
            using (var alloc = new StringAllocator())
                return NativeMethods.VRayAEC_Scene_Export(Instance, 0, null, format, flags, alloc.AllocBytes, IntPtr.Zero)
                    ? alloc.Utf8
                    : null;
        }

        /// <summary>
        /// Null or empty ids fall back to the whole-scene export above rather than producing an
        /// empty document.
        /// </summary>
        public string Serialize(IOFormat format, IEnumerable<int> pluginIds, int flags = 0)
        {
            if (pluginIds == null || !pluginIds.Any())
                return Serialize(format, flags);

            using (var alloc = new StringAllocator())
            {
                var ids = pluginIds.ToArray();
                return NativeMethods.VRayAEC_Scene_Export(Instance, ids.Length, ids, format, flags, alloc.AllocBytes, IntPtr.Zero)
                    ? alloc.Utf8
                    : null;
            }
        }

        public string Serialize(IOFormat format, IEnumerable<Plugin> plugins, int flags = 0)
            => Serialize(format, plugins.Select(p => p.Id), flags);

        /// <summary>
        /// Exports only the plugins reached by walking this scene's graph in the given mode.
        /// </summary>
        public string Serialize(IOFormat format, GraphWalkingMode walkMode, int flags = 0)
        {
            // The extra bit is added only for the walk; the export itself receives the caller's
            // flags unchanged.
            var pluginIds = Graph.Walk(walkMode, flags | 0x40000).PluginIds.ToArray();
            // A zero count is what the whole-scene overload passes, so an empty walk is sent as
            // the single id 0 rather than as zero ids; for example a walk reaching nothing exports
            // with ids {0} instead of the full scene.
            if (pluginIds.Length == 0)
                pluginIds = new[] { 0 };

            using (var alloc = new StringAllocator())
                return NativeMethods.VRayAEC_Scene_Export(Instance, pluginIds.Length, pluginIds, format, flags, alloc.AllocBytes, IntPtr.Zero)
                    ? alloc.Utf8
                    : null;
        }

        #endregion

        #region Plugins

        /// <summary>
        /// Creates a plugin of the given type under the given name and wraps the returned id; the
        /// seed flag is passed straight to native.
        /// </summary>
        public Plugin NewPlugin(string name, string type, bool seed = true)
            => new Plugin(this, NativeMethods.VRayAEC_Scene_CreatePlugin(Instance, name, type, seed));

        public Plugin this[string name] => Plugin(name);

        public Plugin this[int id] => Plugin(id);

        public Plugin Plugin(string name)
            => Plugin(NativeMethods.VRayAEC_Scene_Plugin(Instance, name));

        public Plugin Plugin(int id)
            => new Plugin(this, id);

        public Plugin PluginOfType(string type)
            => PluginsByType(type).FirstOrDefault();

        /// <summary>
        /// Looks up by name first and creates only when the lookup yields 0, the value this class
        /// uses to mean no plugin of that name; for example an existing "/Mat" returns its id,
        /// while a missing one is created with the given type.
        /// </summary>
        public Plugin PluginOrCreate(string name, string type, bool seed = true)
        {
            var id = NativeMethods.VRayAEC_Scene_Plugin(Instance, name);
            return new Plugin(this, id != default(int) ? id : NativeMethods.VRayAEC_Scene_CreatePlugin(Instance, name, type, seed));
        }

        public bool DeletePlugin(string name, bool deleteFamily = false, bool unsetReferrers = true)
            => DeletePlugin(NativeMethods.VRayAEC_Scene_Plugin(Instance, name), deleteFamily, unsetReferrers);

        public bool DeletePlugin(Plugin plugin, bool deleteFamily = false, bool unsetReferrers = true)
            => DeletePlugin(plugin.Id, deleteFamily, unsetReferrers);

        public bool DeletePlugin(int id, bool deleteFamily = false, bool unsetReferrers = true)
            => NativeMethods.VRayAEC_Scene_DeletePlugin(Instance, id, deleteFamily, unsetReferrers);

        /// <summary>
        /// A null list counts as success; each name is resolved to an id first, and a missing name
        /// resolves to id 0, which is then sent along with the rest.
        /// </summary>
        public bool DeletePlugins(IEnumerable<string> pluginNames, bool deleteFamily = false, bool unsetReferrers = true)
            => pluginNames == null || DeletePlugins(pluginNames.Select(pn => Plugin(pn).Id), deleteFamily, unsetReferrers);

        public bool DeletePlugins(IEnumerable<Plugin> plugins, bool deleteFamily = false, bool unsetReferrers = true)
            => plugins == null || DeletePlugins(plugins.Select(plugin => plugin.Id), deleteFamily, unsetReferrers);

        /// <summary>
        /// Null or empty input returns true without a native call, so deleting nothing always
        /// reports success.
        /// </summary>
        public bool DeletePlugins(IEnumerable<int> pluginIds, bool deleteFamily = false, bool unsetReferrers = true)
        {
            if (pluginIds == null || !pluginIds.Any())
                return true;

            var ids = pluginIds.ToArray();
            return NativeMethods.VRayAEC_Scene_DeletePlugins(Instance, ids.Length, ids, deleteFamily, unsetReferrers);
        }

        /// <summary>
        /// Parameterless overload: sends a zero count and null array to native.
        /// </summary>
        public void DeleteDynamicUserData()
            => NativeMethods.VRayAEC_Scene_DeleteDynamicUserData(Instance, 0, null);

        public void DeleteDynamicUserData(IEnumerable<Plugin> plugins)
        {
            if (plugins != null && plugins.Any())
                DeleteDynamicUserData(plugins.Select(p => p.Id));
        }

        /// <summary>
        /// An empty or null list returns early, so it never reaches the same zero-count native call
        /// the parameterless overload makes.
        /// </summary>
        public void DeleteDynamicUserData(IEnumerable<int> pluginIds)
        {
            if (pluginIds == null || !pluginIds.Any())
                return;

            var ids = pluginIds.ToArray();
            NativeMethods.VRayAEC_Scene_DeleteDynamicUserData(Instance, ids.Length, ids);
        }

        public void DeleteLegacyParams()
            => NativeMethods.VRayAEC_Scene_DeleteLegacyParams(Instance, 0, null);

        public void DeleteLegacyParams(IEnumerable<Plugin> plugins)
        {
            if (plugins != null && plugins.Any())
                DeleteLegacyParams(plugins.Select(p => p.Id));
        }

        public void DeleteLegacyParams(IEnumerable<int> plugins)
        {
            if (plugins == null || !plugins.Any())
                return;
            
            var ids = plugins.ToArray();
            NativeMethods.VRayAEC_Scene_DeleteLegacyParams(Instance, ids.Length, ids);
        }

        #endregion

        #region Renaming

        public bool RenamePlugin(int pluginId, string newName, bool renameFamily = true, bool renameRefs = true)
            => NativeMethods.VRayAEC_Scene_RenamePlugin(Instance, pluginId, newName, renameFamily, renameRefs);

        public bool RenamePlugin(Plugin plugin, string newName, bool renameFamily = true, bool renameRefs = true)
            => plugin != null && RenamePlugin(plugin.Id, newName, renameFamily, renameRefs);

        public bool RenamePlugin(string oldName, string newName, bool renameFamily = true, bool renameRefs = true)
            => RenamePlugin(Plugin(oldName), newName, renameFamily, renameRefs);

        /// <summary>
        /// Native calls the delegate once per plugin to get its new name; the ids are enumerated
        /// twice, once for the array and once for the count, so the sequence must yield the same
        /// items both times.
        /// </summary>
        public bool RenamePlugins(IEnumerable<int> pluginIds, NativeMethods.RenamePluginsDelegate renamePluginsDelegate,
            bool renameFamily = true, bool renameRefs = true)
            => pluginIds != null &&
            NativeMethods.VRayAEC_Scene_RenamePlugins(Instance, pluginIds.ToArray(), pluginIds.Count(), renamePluginsDelegate,
                renameFamily, renameRefs, IntPtr.Zero);

        /// <summary>
        /// Names are matched to ids by position and both sequences must have equal counts,
        /// otherwise false is returned with nothing renamed.
        /// </summary>
        public bool RenamePlugins(IEnumerable<int> pluginIds, IEnumerable<string> newNames, bool renameFamily = true, bool renameRefs = true)
        {
            if (pluginIds == null || newNames == null || pluginIds.Count() != newNames.Count())
                return false;

            var names = newNames.ToArray();
            // The delegate ignores the id and old name and returns the name at index i; for
            // example ids {4, 9} with names {"/a", "/b"} give plugin 9 the name "/b" when native
            // passes i = 1.
            return RenamePlugins(pluginIds, (i, id, old, ud) => names[i], renameFamily, renameRefs);
        }

        public bool RenamePlugins(IEnumerable<Plugin> plugins, NativeMethods.RenamePluginsDelegate renamePluginsDelegate,
            bool renameFamily = true, bool renameRefs = true)
            => plugins != null && RenamePlugins(plugins.Select(p => p.Id), renamePluginsDelegate, renameFamily, renameRefs);

        public bool RenamePlugins(IEnumerable<Plugin> plugins, IEnumerable<string> newNames, bool renameFamily = true, bool renameRefs = true)
            => plugins != null && RenamePlugins(plugins.Select(p => p.Id), newNames, renameFamily, renameRefs);

        /// <summary>
        /// Each old name is resolved through Plugin(name), so an unknown name contributes id 0 to
        /// the rename request.
        /// </summary>
        public bool RenamePlugins(IEnumerable<string> oldNames, NativeMethods.RenamePluginsDelegate renamePluginsDelegate,
            bool renameFamily = true, bool renameRefs = true)
            => oldNames != null && RenamePlugins(oldNames.Select(on => Plugin(on).Id), renamePluginsDelegate, renameFamily, renameRefs);

        public bool RenamePlugins(IEnumerable<string> oldNames, IEnumerable<string> newNames, bool renameFamily = true, bool renameRefs = true)
            => oldNames != null && RenamePlugins(oldNames.Select(on => Plugin(on).Id), newNames, renameFamily, renameRefs);

        #endregion

        #region Change seed 

        public void SeedPlugins(int flags = 0)
            => NativeMethods.VRayAEC_Scene_SeedPlugins(Instance, 0, null, flags);

        public void SeedPlugins(IEnumerable<Plugin> plugins, int flags = 0)
            => SeedPlugins(plugins.Select(p => p.Id), flags);

        /// <summary>
        /// Unlike the delete helpers, a null list throws here, while an empty list still reaches
        /// native with a zero count and null-free empty array.
        /// </summary>
        public void SeedPlugins(IEnumerable<int> pluginIds, int flags = 0)
        {
            if (pluginIds == null)
                throw new ArgumentException("PluginIds must be non-null", nameof(pluginIds));

            var ids = pluginIds.ToArray();
            NativeMethods.VRayAEC_Scene_SeedPlugins(Instance, ids.Length, ids, flags);
        }

        public void SeedCategories()
            => NativeMethods.VRayAEC_Scene_SeedCategories(Instance, 0, null);

        public void SeedCategories(IEnumerable<Plugin> plugins)
            => SeedCategories(plugins.Select(p => p.Id));

        public void SeedCategories(IEnumerable<int> pluginIds)
        {
            if (pluginIds == null)
                throw new ArgumentException("PluginIds must be non-null", nameof(pluginIds));

            var ids = pluginIds.ToArray();
            NativeMethods.VRayAEC_Scene_SeedCategories(Instance, ids.Length, ids);
        }

        #endregion

        #region Setting names

        /// <summary>
        /// The replacement character is sent as its integer code, for example '_' becomes 95; refs
        /// is passed straight to native with the plugin selection.
        /// </summary>
        public void ReplaceIllegalChars(bool refs = true, char repChar = '_')
            => NativeMethods.VRayAEC_Scene_ReplaceIllegalChars(Instance, Convert.ToInt32(repChar), 0, null, refs);

        public void ReplaceIllegalChars(IEnumerable<Plugin> plugins, bool refs = true, char repChar = '_')
            => ReplaceIllegalChars(plugins.Select(p => p.Id), refs, repChar);

        public void ReplaceIllegalChars(IEnumerable<int> pluginIds, bool refs = true, char repChar = '_')
        {
            if (pluginIds == null)
                throw new ArgumentException("PluginIds must be non-null", nameof(pluginIds));

            var ids = pluginIds.ToArray();
            NativeMethods.VRayAEC_Scene_ReplaceIllegalChars(Instance, Convert.ToInt32(repChar), ids.Length, ids, refs);
        }

        #endregion

        #region Duplication and naming
        public Plugin DuplicatePlugin(Plugin template, string newName, bool includeRefs = true, bool familyOnly = true)
            => DuplicatePlugin(template.Id, newName, includeRefs, familyOnly);

        public Plugin DuplicatePlugin(string name, string newName, bool includeRefs = true, bool familyOnly = true)
            => DuplicatePlugin(Plugin(name), newName, includeRefs, familyOnly);

        public Plugin DuplicatePlugin(int pluginId, string newName, bool includeRefs = true, bool familyOnly = true)
            => new Plugin(this, NativeMethods.VRayAEC_Scene_DuplicateTree(Instance, pluginId, newName, includeRefs, familyOnly));

        /// <summary>
        /// Returns the first name produced for the single template, or null when native produced
        /// none.
        /// </summary>
        public string UniqueName(string template, IEnumerable<string> protectedNames = null, int flags = 0)
            => UniqueNames(new[] { template }, protectedNames, flags).FirstOrDefault();

        /// <summary>
        /// Iterator method: nothing reaches native until enumeration starts, and the whole native
        /// call runs on the first MoveNext.
        /// </summary>
        public IEnumerable<string> UniqueNames(IEnumerable<string> templates, IEnumerable<string> protectedNames = null,
            int flags = 0)
        {
            var tmpls = templates.ToArray();
            var output = new List<StringAllocator>(tmpls.Length);
            string[] protNames = null;
            var protNamesLen = 0;

            if (protectedNames != null)
            {
                protNames = protectedNames.ToArray();
                protNamesLen = protNames.Length;
            }

            // Native calls the allocation lambda once per output name; each call creates its own
            // StringAllocator, so output keeps the names in the order native requested buffers.
            NativeMethods.VRayAEC_Scene_UniqueNames(Instance, tmpls, tmpls.Length, protNames, protNamesLen, flags,
                (ulong size, IntPtr ud) =>
                {
                    var alloc = new StringAllocator();
                    output.Add(alloc);
                    return alloc.Alloc(size);
                }, IntPtr.Zero);

            // Allocators native never filled are skipped, so the result can hold fewer names than
            // templates.
            foreach (var al in output) {
                if (al.Data != null)
                    yield return al.Utf8;

                // dipose immediately at the time we get moved next.
                al.Dispose();
            }
        }


        /// <summary>
        /// A name maps to id 0 when absent, so any nonzero id counts as present.
        /// </summary>
        public bool HasPlugin(string name)
            => NativeMethods.VRayAEC_Scene_Plugin(Instance, name) != default(int);

        public void SetPluginVersion(int version)
            => NativeMethods.VRayAEC_Scene_SetVersion(Instance, version, 0, null);

        public void SetPluginVersion(IEnumerable<Plugin> plugins, int version)
            => SetPluginVersion(plugins.Select(p => p.Id), version);

        public void SetPluginVersion(IEnumerable<int> pluginIds, int version)
        {
            if (pluginIds == null)
                throw new ArgumentException("PluginIds must be non-null", nameof(pluginIds));

            var ids = pluginIds.ToArray();
            NativeMethods.VRayAEC_Scene_SetVersion(Instance, version, ids.Length, ids);
        }

        /// <summary>
        /// Uses the same native function as EliminateCRefs but with the change flag false, so it
        /// only reports a count and leaves the scene unchanged.
        /// </summary>
        public int CRefsCount => NativeMethods.VRayAEC_Scene_EliminateCRefs(Instance, 0, null, false);

        /// <summary>
        /// Passes a zero count with the change flag true and returns the native count.
        /// </summary>
        public int EliminateCRefs()
            => NativeMethods.VRayAEC_Scene_EliminateCRefs(Instance, 0, null, true);

        public int EliminateCRefs(IEnumerable<Plugin> plugins, bool doChange = true)
            => EliminateCRefs(plugins.Select(p => p.Id), doChange);

        /// <summary>
        /// With doChange false this only counts within the given plugins, mirroring CRefsCount for
        /// a subset.
        /// </summary>
        public int EliminateCRefs(IEnumerable<int> pluginIds, bool doChange = true)
        {
            if (pluginIds == null)
                throw new ArgumentException("PluginIds must be non-null", nameof(pluginIds));

            var ids = pluginIds.ToArray();
            return NativeMethods.VRayAEC_Scene_EliminateCRefs(Instance, ids.Length, ids, doChange);
        }

        public void EmptyNullStrings()
            => NativeMethods.VRayAEC_Scene_EmptyNullStrings(Instance, 0, null);

        public void EmptyNullStrings(IEnumerable<Plugin> plugins)
            => EmptyNullStrings(plugins.Select(p => p.Id));

        public void EmptyNullStrings(IEnumerable<int> pluginIds)
        {
            if (pluginIds == null)
                throw new ArgumentException("PluginIds must be non-null", nameof(pluginIds));

            var ids = pluginIds.ToArray();
            NativeMethods.VRayAEC_Scene_EmptyNullStrings(Instance, ids.Length, ids);
        }

        public int DeleteUnnamedPlugins()
            => NativeMethods.VRayAEC_Scene_DeleteUnnamedPlugins(Instance, 0, null);

        public int DeleteUnnamedPlugins(IEnumerable<Plugin> plugins)
            => DeleteUnnamedPlugins(plugins.Select(p => p.Id));

        public int DeleteUnnamedPlugins(IEnumerable<int> pluginIds)
        {
            if (pluginIds == null)
                throw new ArgumentException("PluginIds must be non-null", nameof(pluginIds));

            var ids = pluginIds.ToArray();
            return NativeMethods.VRayAEC_Scene_DeleteUnnamedPlugins(Instance, ids.Length, ids);
        }

        /// <summary>
        /// Applies the scale factor with a zero count and null array; the id overload below sends
        /// parameter ids instead of plugin ids.
        /// </summary>
        public void ScaleParameters(float factor)
            => NativeMethods.VRayAEC_Scene_ScaleParameters(Instance, factor, 0, null);

        public void ScaleParameters(float factor, IEnumerable<int> paramIds)
        {
            if (paramIds == null)
                throw new ArgumentException("ParamIds must be non-null", nameof(paramIds));

            var ids = paramIds.ToArray();
            NativeMethods.VRayAEC_Scene_ScaleParameters(Instance, factor, ids.Length, ids);
        }

        #endregion

        #region Object enumeration

        public IEnumerable<Plugin> PluginsByType(string pluginType)
            => PluginsByTypes(new[] { pluginType });

        /// <summary>
        /// A single null or empty type list returns an empty sequence; otherwise the ids of all
        /// plugins matching any of the types come back through the allocator.
        /// </summary>
        public IEnumerable<Plugin> PluginsByTypes(IEnumerable<string> pluginTypes)
        {
            if (pluginTypes == null || !pluginTypes.Any())
                return Enumerable.Empty<Plugin>();

            using (var alloc = new Allocator<int>())
            {
                var types = pluginTypes.ToArray();
                if (NativeMethods.VRayAEC_Scene_PluginsByTypes(Instance, types, types.Length, alloc.AllocBytes, IntPtr.Zero)
                    && alloc.Data != null)
                    return alloc.Data.Select(id => new Plugin(this, id));
            }

            return Enumerable.Empty<Plugin>();
        }

        public IEnumerable<Plugin> AssetsByType(string assetType)
            => AssetsByTypes(new[] { assetType });

        public IEnumerable<Plugin> AssetsByTypes(IEnumerable<string> assetTypes)
        {
            if (assetTypes == null || !assetTypes.Any())
                return Enumerable.Empty<Plugin>();

            using (var alloc = new Allocator<int>())
            {
                var types = assetTypes.ToArray();
                if (NativeMethods.VRayAEC_Scene_AssetsByTypes(Instance, types, types.Length, alloc.AllocBytes, IntPtr.Zero)
                    && alloc.Data != null)
                    return alloc.Data.Select(id => new Plugin(this, id));
            }

            return Enumerable.Empty<Plugin>();
        }

        public IEnumerable<Plugin> PluginsByCategory(string category)
            => PluginsByCategories(new[] { category });

        public IEnumerable<Plugin> PluginsByCategories(IEnumerable<string> categories)
        {
            if (categories == null || !categories.Any())
                return Enumerable.Empty<Plugin>();

            using (var alloc = new Allocator<int>())
            {
                var cats = categories.ToArray();
                if (NativeMethods.VRayAEC_Scene_PluginsByCategories(Instance, cats, cats.Length, alloc.AllocBytes, IntPtr.Zero)
                    && alloc.Data != null)
                    return alloc.Data.Select(id => new Plugin(this, id));
            }

            return Enumerable.Empty<Plugin>();
        }

        /// <summary>
        /// Returns raw ids instead of Plugin objects; a null or empty category returns an empty
        /// sequence without calling native.
        /// </summary>
        public IEnumerable<int> PluginIdsByCategory(string category)
        {
            if (string.IsNullOrEmpty(category))
                return Enumerable.Empty<int>();

            using (var alloc = new Allocator<int>())
            {
                // Like the other lookups, success with no buffer gives an empty sequence.
                if (NativeMethods.VRayAEC_Scene_PluginsByCategories(Instance, new[] { category }, 1, alloc.AllocBytes, IntPtr.Zero)
                    && alloc.Data != null)
                    return alloc.Data;
            }

            return Enumerable.Empty<int>();
        }

        public IEnumerable<Plugin> AssetsByCategory(string category)
            => AssetsByCategories(new[] { category });

        public IEnumerable<Plugin> AssetsByCategories(IEnumerable<string> categories)
        {
            if (categories == null || !categories.Any())
                return Enumerable.Empty<Plugin>();

            using (var alloc = new Allocator<int>())
            {
                var cats = categories.ToArray();
                if (NativeMethods.VRayAEC_Scene_AssetsByCategories(Instance, cats, cats.Length, alloc.AllocBytes, IntPtr.Zero)
                    && alloc.Data != null)
                    return alloc.Data.Select(id => new Plugin(this, id));
            }

            return Enumerable.Empty<Plugin>();
        }

        /// <summary>
        /// Each enumeration re-reads the ids from native and wraps them, so the result reflects the
        /// scene at enumeration time.
        /// </summary>
        public IEnumerable<Plugin> Plugins => PluginIds.Select(id => new Plugin(this, id));
        public IEnumerable<Plugin> Assets => AssetIds.Select(id => new Plugin(this, id));

        /// <summary>
        /// Returns the ids native writes into the allocator, or an empty sequence when the call
        /// fails or produces no buffer.
        /// </summary>
        public IEnumerable<int> PluginIds
        {
            get {
                using (var alloc = new Allocator<int>())
                    if (NativeMethods.VRayAEC_Scene_Plugins(Instance, alloc.AllocBytes, IntPtr.Zero)
                        && alloc.Data != null)
                        return alloc.Data;
                
                return Enumerable.Empty<int>();
            }
        }

        public IEnumerable<int> AssetIds
        {
            get {
                using (var alloc = new Allocator<int>())
                    if (NativeMethods.VRayAEC_Scene_Assets(Instance, alloc.AllocBytes, IntPtr.Zero)
                        && alloc.Data != null)
                        return alloc.Data;

                return Enumerable.Empty<int>();
            }
        }

        public int PluginCount => NativeMethods.VRayAEC_Scene_PluginCount(Instance);

        public int AssetCount => NativeMethods.VRayAEC_Scene_AssetCount(Instance);

        /// <summary>
        /// Iterator: asks native for the metadata of each id in turn and yields the name, or null
        /// for an id whose metadata lookup fails, so the count matches PluginIds.
        /// </summary>
        public IEnumerable<string> PluginNames
        {
            get
            {
                foreach (var id in PluginIds)
                {
                    yield return NativeMethods.VRayAEC_Scene_PluginMeta(Instance, id, out var name, out string _, out string _, out int _)
                        ? name
                        : null;
                }
            }
        }

        public IEnumerable<string> AssetNames
        {
            get
            {
                foreach (var id in AssetIds)
                {
                    yield return NativeMethods.VRayAEC_Scene_PluginMeta(Instance, id, out var name, out string _, out string _, out int _)
                        ? name
                        : null;
                }
            }
        }
        #endregion

        #region Graphing

        /// <summary>
        /// Builds a new PluginGraph wrapper on each access, passing 0 as its second argument.
        /// </summary>
        public PluginGraph Graph
            => new PluginGraph(this, 0);

        public void Migrate(IEnumerable<Plugin> plugins)
            => Migrate(plugins.Select(p => p.Id));

        /// <summary>
        /// A null list passes a zero count and null array to native; any non-null list, including
        /// an empty one, is sent as an array with its length.
        /// </summary>
        public void Migrate(IEnumerable<int> pluginIds = null)
        {
            if (pluginIds == null) {
                NativeMethods.VRayAEC_Scene_Migrate(Instance, 0, null);
                return;
            }

            var ids = pluginIds.ToArray();
            NativeMethods.VRayAEC_Scene_Migrate(Instance, ids.Length, ids);
        }

        public void GenHandlers(IEnumerable<Plugin> plugins)
            => GenHandlers(plugins.Select(p => p.Id));

        public void GenHandlers(IEnumerable<int> pluginIds = null)
        {
            if (pluginIds == null) {
                NativeMethods.VRayAEC_Scene_GenHandlers(Instance, 0, null);
                return;
            }

            var ids = pluginIds.ToArray();
            NativeMethods.VRayAEC_Scene_GenHandlers(Instance, ids.Length, ids);
        }

        public void AutoGenHandlers()
            => NativeMethods.VRayAEC_Scene_AutoGenHandlers(Instance);

        public void GenInvHandlers(IEnumerable<Plugin> plugins)
            => GenInvHandlers(plugins.Select(p => p.Id));

        public void GenInvHandlers(IEnumerable<int> pluginIds = null)
        {
            if (pluginIds == null) {
                NativeMethods.VRayAEC_Scene_GenInverseHandlers(Instance, 0, null);
                return;
            }

            var ids = pluginIds.ToArray();
            NativeMethods.VRayAEC_Scene_GenInverseHandlers(Instance, ids.Length, ids);
        }

        public void GenHierarchicahlNames(bool globalSingleBRDFMtl = true)
            => NativeMethods.VRayAEC_Scene_GenHierarchicalNames(Instance, globalSingleBRDFMtl);

        #endregion

        #region Super tokens

        /// <summary>
        /// Null tokens are ignored; otherwise every token is passed with the set flag, which
        /// applies to all of them together.
        /// </summary>
        public void SetSuperTokens(IEnumerable<string>tokens, bool set = true)
        {
            if (tokens == null)
                return;

            var toks = tokens.ToArray();
            NativeMethods.VRayAEC_Scene_SetSuperTokens(Instance, toks, toks.Length, set);
        }
        #endregion

        #region Change callbacks

        /// <summary>
        /// The token must be non-empty; each BeginChange is paired with EndChange by the caller.
        /// </summary>
        public void BeginChange(string token)
        {
            if (string.IsNullOrEmpty(token))
                throw new ArgumentException("Change token must be non-empty string", nameof(token));

            NativeMethods.VRayAEC_Scene_BeginChange(Instance, token);
        }

        public void EndChange()
            => NativeMethods.VRayAEC_Scene_EndChange(Instance);

        /// <summary>
        /// Wraps the begin and end pair in an object; its token defaults to null and
        /// ScopedSceneChange decides how that is handled.
        /// </summary>
        public ScopedSceneChange BeginScopedChange(string token = null)
            => new ScopedSceneChange(this, token);

        #endregion
        #region Diff ops
        /// <summary>
        /// Hands the native diff function and this scene's handle to ChangeSet.From, which builds
        /// the set from them.
        /// </summary>
        public ChangeSet Diff
            => ChangeSet.From(NativeMethods.VRayAEC_Scene_Diff, Instance);

        public bool DiffEmpty => NativeMethods.VRayAEC_Scene_DiffEmpty(Instance);

        public int DiffChangeFlags => NativeMethods.VRayAEC_Scene_DiffChangeFlags(Instance);

        #endregion

        #region Scene operation lock

        /// <summary>
        /// The second argument separates lock from unlock and the third separates read-write from
        /// read, as the four wrappers pair them; each Lock call needs its matching Unlock.
        /// </summary>
        public void LockReadWrite() => NativeMethods.VRayAEC_Scene_ExclusiveLock(Instance, 1, 1);
        public void UnlockReadWrite() => NativeMethods.VRayAEC_Scene_ExclusiveLock(Instance, 0, 1);
        public void LockRead() => NativeMethods.VRayAEC_Scene_ExclusiveLock(Instance, 1, 0);
        public void UnlockRead() => NativeMethods.VRayAEC_Scene_ExclusiveLock(Instance, 0, 0);

        #endregion

        #region Callbacks
        /// <summary>
        /// Every event is custom: add and remove go through Subscribe and Unsubscribe so the
        /// handler table and the native event mask stay in step.
        /// </summary>
        public event EventHandler<SceneEventArgs> Cleared {
            add { Subscribe(SceneEvents.Cleared, value); }
            remove { Unsubscribe(SceneEvents.Cleared, value); }
        }
        public event EventHandler<SceneEventArgs> Changed {
            add { Subscribe(SceneEvents.Changed, value); }
            remove { Unsubscribe(SceneEvents.Changed, value); }
        }
        public event EventHandler<SceneEventArgs> Removing {
            add { Subscribe(SceneEvents.Removing, value); }
            remove { Unsubscribe(SceneEvents.Removing, value); }
        }
        public event EventHandler<PluginEventArgs> PluginAdded {
            add { Subscribe(SceneEvents.PluginAdded, value); }
            remove { Unsubscribe(SceneEvents.PluginAdded, value); }
        }
        public event EventHandler<PluginEventArgs> PluginChanged {
            add { Subscribe(SceneEvents.PluginChanged, value); }
            remove { Unsubscribe(SceneEvents.PluginChanged, value); }
        }
        public event EventHandler<PluginEventArgs> PluginRemoving {
            add { Subscribe(SceneEvents.PluginRemoving, value); }
            remove { Unsubscribe(SceneEvents.PluginRemoving, value); }
        }
        public event EventHandler<PluginRenamedEventArgs> PluginRenamed {
            add { Subscribe(SceneEvents.PluginRenamed, value); }
            remove { Unsubscribe(SceneEvents.PluginRenamed, value); }
        }
        public event EventHandler<ParamEventArgs> ParamAdded {
            add { Subscribe(SceneEvents.ParamAdded, value); }
            remove { Unsubscribe(SceneEvents.ParamAdded, value); }
        }
        public event EventHandler<ParamEventArgs> ParamRemoving {
            add { Subscribe(SceneEvents.ParamRemoving, value); }
            remove { Unsubscribe(SceneEvents.ParamRemoving, value); }
        }
        public event EventHandler<ParamEventArgs> ParamChanged {
            add { Subscribe(SceneEvents.ParamChanged, value); }
            remove { Unsubscribe(SceneEvents.ParamChanged, value); }
        }
        public event EventHandler<TransactionEventArgs> TransactionStarted {
            add { Subscribe(SceneEvents.TransactionStarted, value); }
            remove { Unsubscribe(SceneEvents.TransactionStarted, value); }
        }
        public event EventHandler<TransactionEventArgs> TransactionFinishing {
            add { Subscribe(SceneEvents.TransactionFinishing, value); }
            remove { Unsubscribe(SceneEvents.TransactionFinishing, value); }
        }
        public event EventHandler<TransactionEventArgs> TransactionFinished {
            add { Subscribe(SceneEvents.TransactionFinished, value); }
            remove { Unsubscribe(SceneEvents.TransactionFinished, value); }
        }

        // (Re)aggregates scene events from all non-null subscribed handlers.
        SceneEvents SceneEvents {
            // Because the keys are combined with |=, SceneEvents is treated as a flags enum; for
            // example handlers only on Changed and PluginAdded give Changed | PluginAdded.
            get {
                var events = SceneEvents.None;
                foreach (var kvp in subscriptions)
                    if (kvp.Value != null)
                        events |= kvp.Key;
                return events;
            }
        }

        // Combine the new handler with the previous ones and turn on events subscription
        void Subscribe(SceneEvents sceneEvents, Delegate callback)
        {
            // Delegate.Combine appends the new handler to any existing chain, and the mask is then
            // recomputed from all keys, not just this one.
            subscriptions[sceneEvents] = Delegate.Combine(subscriptions[sceneEvents], callback);
            NativeMethods.VRayAEC_Callbacks_SetEvents(callbacks, SceneEvents);
        }

        // Remove the handler from the events and turn off subscription if the last hander removed.
        void Unsubscribe(SceneEvents sceneEvents, Delegate callback)
        {
            // Delegate.Remove returns null when the last handler goes, which drops that key out of
            // the recomputed mask.
            if (callback != null)
                subscriptions[sceneEvents] = Delegate.Remove(subscriptions[sceneEvents], callback);

            // A null handler switches off all native events instead of recomputing the mask, while
            // the table itself is left unchanged.
            var unsubscribe = (callback == null) ? SceneEvents.None : SceneEvents;
            NativeMethods.VRayAEC_Callbacks_SetEvents(callbacks, unsubscribe);
        }

        /// <summary>
        /// Called by native for each enabled event; the token and args pointer are handed to the
        /// event-args class matching the event kind.
        /// </summary>
        void OnNotify(IntPtr userdata, SceneEvents events, string token, int a, IntPtr args)
        {
            // Get delegates subscribed to this message.
            var delegate_ = subscriptions[events];
            // Native may still fire an event whose handlers were all removed if the mask has not
            // caught up; a null chain simply returns.
            if (delegate_ == null)
                return;

            // Stays EventArgs.Empty for any event kind the switch does not list, so such handlers
            // receive plain EventArgs.
            var eventArgs = EventArgs.Empty;
            switch (events)
            {
            case SceneEvents.Cleared:
            case SceneEvents.Changed:
            case SceneEvents.Removing:
                eventArgs = new SceneEventArgs(token, args);
                break;
            case SceneEvents.TransactionStarted:
            case SceneEvents.TransactionFinishing:
            case SceneEvents.TransactionFinished:
                eventArgs = new TransactionEventArgs(args);
                break;
            case SceneEvents.PluginAdded:
            case SceneEvents.PluginChanged:
            case SceneEvents.PluginRemoving:
                eventArgs = new PluginEventArgs(token, args);
                break;
            case SceneEvents.PluginRenamed:
                eventArgs = new PluginRenamedEventArgs(token, args);
                break;
            case SceneEvents.ParamAdded:
            case SceneEvents.ParamChanged:
            case SceneEvents.ParamRemoving:
                eventArgs = new ParamEventArgs(token, args);
                break;
            }

            // DynamicInvoke calls every handler in the combined chain with this scene as sender;
            // an exception thrown by a handler comes back wrapped in TargetInvocationException.
            delegate_.DynamicInvoke(this, eventArgs);
        }

        #endregion

        #region Debug

        public string DebugDump()
            => Serialize(IOFormat.Debug);

        #endregion

        #region Interop

        public IntPtr NativeHandle
            => Instance;

        /// <summary>
        /// A name counts as an asset when it contains a '/' after its first character; for example
        /// "/Mat/Tex" is an asset, while "/Mat" is not, because its only slash is at index 0.
        /// </summary>
        public static bool IsAsset(string name)
            => !string.IsNullOrEmpty(name) && name.IndexOf('/', 1) != -1;

        public bool IsAsset(int pluginId)
            => IsAsset(new Plugin(this, pluginId).Name);

        /// <summary>
        /// Native enumerates the preset as (plugin, parameter, value) entries; a non-empty plugin
        /// name switches the current renderer plugin, and entries with an empty name keep writing
        /// to the plugin chosen last.
        /// </summary>
        public static bool ApplyInteractivityPreset(VRayRenderer renderer, InteractivityLevel level = InteractivityLevel.High)
        {
            VRay.Plugins.Plugin plugin = null;

            return NativeMethods.VRayAEC_EnumInteractivityPreset(level, 
                (plg, prm, value, _) => {
                    // A named plugin that the renderer does not have returns false for that entry
                    // without changing any parameter.
                    if (!string.IsNullOrEmpty(plg))
                    {
                        plugin = renderer.GetInstanceOf(plg);
                        if (plugin == null)
                            return false;
                    }

                    return plugin.SetValue(prm, value);
                }, IntPtr.Zero) != 0;
        }

        /// <summary>
        /// Unlike the interactivity preset, every entry names its plugin; with createPlugins the
        /// plugin is created when missing, otherwise an absent plugin makes that entry return
        /// false.
        /// </summary>
        public static bool ApplyQualityPreset(VRayRenderer renderer, QualityPreset preset = QualityPreset.Medium,
            bool gpu = false, bool createPlugins = false) =>
            NativeMethods.VRayAEC_EnumQualityPreset(preset, gpu, false, 0f, (plg, prm, val, _) => {
                var plugin = createPlugins 
                    ? renderer.GetInstanceOrCreate(plg)
                    : renderer.GetInstanceOf(plg);
                return plugin != null && plugin.SetValue(prm, val);
            }, IntPtr.Zero) != 0;

        /// <summary>
        /// Both properties rebuild the dictionary from native metadata on every access.
        /// </summary>
        public static IDictionary<string, string[]> FileParams => GetFileParams(EnumFileParamsMode.All);
        public static IDictionary<string, string[]> InputFileParams => GetFileParams(EnumFileParamsMode.Input);

        /// <summary>
        /// Groups the parameter names that native reports by plugin type, so one plugin type maps
        /// to all of its file parameters.
        /// </summary>
        static IDictionary<string, string[]> GetFileParams(EnumFileParamsMode fileMode)
        {
            var output = new Dictionary<string, List<string>>();
            NativeMethods.VRayAEC_Meta_EnumFileParams(
                (plg, prm, _) => {
                    // The first parameter of a type creates its list and later ones append,
                    // keeping native order; the callback always returns 1.
                    if (output.TryGetValue(plg, out var list)) {
                        list.Add(prm);
                    } else {
                        output.Add(plg, new List<string>() { prm });
                    }
                    return 1;
                }, (int)fileMode, IntPtr.Zero);

            // Lists are copied into arrays so callers get a fixed snapshot that later enumerations
            // cannot change.
            var ret = new Dictionary<string, string[]>();
            foreach (var kvp in output)
                ret[kvp.Key] = kvp.Value.ToArray();

            return ret;
        }

        /// <summary>
        /// Exports one plugin as a material file, along with its referenced files into filesDir,
        /// using the optional category and preview.
        /// </summary>
        public bool SaveVRMat(string fileName, string filesDir, int pluginId,
            string category = null, string preview = null, SceneDelegate sceneMod = null)
        {
            // Native passes a scene handle to the lambda; it is wrapped in a non-owning Scene so
            // sceneMod can edit it without the wrapper destroying that handle.
            return NativeMethods.VRayAEC_Scene_ExportVRMat(Instance, pluginId, fileName, filesDir, category,
                preview, (s, _) => sceneMod?.Invoke(new Scene(s)), IntPtr.Zero);
        }

        public bool SaveVROpt(string fileName, string filesDir, SceneDelegate sceneMod = null)
        {
            return NativeMethods.VRayAEC_Scene_ExportVROpt(Instance, fileName, filesDir,
                (s, _) => sceneMod?.Invoke(new Scene(s)), IntPtr.Zero);
        }

        /// <summary>
        /// The native result flag is ignored and only the buffer is checked, so a failed call shows
        /// up as an empty sequence.
        /// </summary>
        public IEnumerable<Plugin> OptionsPlugins
        {
            get
            {
                using (var alloc = new Allocator<int>())
                {
                    NativeMethods.VRayAEC_Scene_OptionsPlugins(Instance, alloc.AllocBytes, IntPtr.Zero);
                    return alloc.Data != null ? alloc.Data.Select(id => new Plugin(this, id)) : Enumerable.Empty<Plugin>();
                }
            }
        }

        public void ClearOptionsPlugins()
            => NativeMethods.VRayAEC_Scene_ClearOptionsPlugins(Instance);

        /// <summary>
        /// Validates the name before creating the material from the already-filled parameter block.
        /// </summary>
        public Plugin CreateEnscapeMaterial(string pluginName, ApiMaterialParams @params, float metersScale = 1.0f)
        {
            if (string.IsNullOrEmpty(pluginName))
                throw new ArgumentException("Name must be a non-empty string", nameof(pluginName));

            // The name must be absolute: "/Glass" is accepted, while "Glass" throws.
            if (!pluginName.StartsWith("/"))
                throw new ArgumentException("The name shall start with a forward slash", nameof(pluginName));

            return new Plugin(this, NativeMethods.VRayAEC_Scene_CreateEnscapeMaterial(Instance, pluginName, @params, metersScale));
        }

        /// <summary>
        /// Builds the parameter block from a Material; slots 0 to 3 of Textures are read as
        /// diffuse, bump, roughness and mask, so it needs at least four entries.
        /// </summary>
        public Plugin CreateEnscapeMaterial(string pluginName, Material material, float metersScale = 1.0f)
        {
            if (material == null)
                throw new ArgumentException("The material cannot be null", nameof(material));

            // Each texture path's UTF-8 bytes are pinned so the garbage collector cannot move them
            // while native reads them through the raw pointers in the parameter block.
            var handles = new[] {
                GCHandle.Alloc(material.Textures[0].FilePathUTF8, GCHandleType.Pinned),
                GCHandle.Alloc(material.Textures[1].FilePathUTF8, GCHandleType.Pinned),
                GCHandle.Alloc(material.Textures[2].FilePathUTF8, GCHandleType.Pinned),
                GCHandle.Alloc(material.Textures[3].FilePathUTF8, GCHandleType.Pinned),
            };

            // Booleans become 1 or 0 because the parameter block carries them as ints for native.
            Plugin ret;
            try {
            ret = CreateEnscapeMaterial(pluginName, new ApiMaterialParams {
                materialType = material.MaterialType,
                bumpMapType = material.BumpMapType,
                opacity = material.Opacity,
                imageFade = material.ImageFade,
                roughness = material.Roughness,
                bumpAmount = material.BumpAmount,
                metallic = material.Metallic,
                specular = material.Specular,
                refraction = material.Refraction,
                doubleSided = material.DoubleSided ? 1 : 0,
                isSolidGlass = material.IsSolidGlass ? 1 : 0,
                // Colors
                albedoColor = material.AlbedoColor,
                emissiveColor = material.EmissiveColor,
                tintColor = material.TintColor,
                waterColor = material.WaterColor,
                waveScale = material.WaveScale,
                // diffuse texture
                diffuseTextureSlotSourceChannel = material.Textures[0].TextureSlotSourceChannel,
                diffuseTransformation = material.Textures[0].Transformation,
                diffuseBrightness = material.Textures[0].Brightness,
                diffuseIsInverted = material.Textures[0].IsInverted ? 1 : 0,
                diffuseFilepath = handles[0].AddrOfPinnedObject(),
                // bump texture
                bumpTextureSlotSourceChannel = material.Textures[1].TextureSlotSourceChannel,
                bumpTransformation = material.Textures[1].Transformation,
                bumpBrightness = material.Textures[1].Brightness,
                bumpIsInverted = material.Textures[1].IsInverted ? 1 : 0,
                bumpFilepath = handles[1].AddrOfPinnedObject(),
                // roughness texture
                roughnessTextureSlotSourceChannel = material.Textures[2].TextureSlotSourceChannel,
                roughnessTransformation = material.Textures[2].Transformation,
                roughnessBrightness = material.Textures[2].Brightness,
                roughnessIsInverted = material.Textures[2].IsInverted ? 1 : 0,
                roughnessFilepath = handles[2].AddrOfPinnedObject(),
                // mask texture
                maskTextureSlotSourceChannel = material.Textures[3].TextureSlotSourceChannel,
                maskTransformation = material.Textures[3].Transformation,
                maskBrightness = material.Textures[3].Brightness,
                maskIsInverted = material.Textures[3].IsInverted ? 1 : 0,
                maskFilepath = handles[3].AddrOfPinnedObject(),
        }, metersScale);
            } finally {
            // The pins are released only after the native create call has returned, since that is
            // the last use of the pointers.
            foreach (var handle in handles)
                handle.Free();
            }
            return ret;
        }

        public Plugin ExplodeCosmosAsset(string assetName, float scale = 1.0f, bool triplanar = false)
            => ExplodeCosmosAsset(NativeMethods.VRayAEC_Scene_Plugin(Instance, assetName), scale, triplanar);

        public Plugin ExplodeCosmosAsset(string assetName, out IEnumerable<Plugin> imported, float scale = 1.0f, bool triplanar = false)
            => ExplodeCosmosAsset(NativeMethods.VRayAEC_Scene_Plugin(Instance, assetName), out imported, scale, triplanar);

        public Plugin ExplodeCosmosAsset(Plugin asset, float scale = 1.0f, bool triplanar = false)
            => ExplodeCosmosAsset(asset.Id, scale, triplanar);

        public Plugin ExplodeCosmosAsset(Plugin asset, out IEnumerable<Plugin> imported, float scale = 1.0f, bool triplanar = false)
            => ExplodeCosmosAsset(asset.Id, out imported, scale, triplanar);
        
        public Plugin ExplodeCosmosAsset(int assetId, float scale = 1.0f, bool triplanar = false)
            => new Plugin(this, NativeMethods.VRayAEC_Scene_ExplodeCosmosAsset(Instance, assetId, scale, triplanar, null, IntPtr.Zero));
        
        /// <summary>
        /// Same explode as above, but an allocator also collects the ids of every plugin the
        /// explode imported.
        /// </summary>
        public Plugin ExplodeCosmosAsset(int assetId, out IEnumerable<Plugin> imported, float scale = 1.0f, bool triplanar = false)
        {
            using (var alloc = new Allocator<int>())
            {
                var ret = new Plugin(this, NativeMethods.VRayAEC_Scene_ExplodeCosmosAsset(Instance, assetId, scale, triplanar, 
                    alloc.AllocBytes, IntPtr.Zero));

                // Imported is wrapped lazily from the collected ids and is empty when native wrote
                // no buffer.
                imported = alloc.Data != null ? alloc.Data.Select(id => new Plugin(this, id)) : Enumerable.Empty<Plugin>();
                return ret;
            }
        }
        
        public void ProcessMaterialPreSeed()
            => NativeMethods.VRayAEC_Scene_ProcessMaterialsPreSeed(Instance);

        public void ProcessMaterialPostSeed(float bumpScale = 1.0f)
            => NativeMethods.VRayAEC_Scene_ProcessMaterialsPostSeed(Instance, bumpScale);

        public QualityPreset AssessQualityPreset(bool gpu) =>
            NativeMethods.VRayAEC_Scene_QualityPreset(Instance, gpu);

        static public void PluginMeta(string pluginType, out string category, out int version) =>
            NativeMethods.VRayAEC_Meta_PluginMeta(pluginType, out category, out version);

        static public string PluginCategory(string pluginType) =>
            NativeMethods.VRayAEC_Meta_PluginMeta(pluginType, out var category, out _)
            ? category
            : null;

        static public bool PluginIsOfCategory(string pluginType, string category) =>
            NativeMethods.VRayAEC_Meta_PluginMeta(pluginType, out var cat, out _) && cat == category;

        /// <summary>
        /// Reads a parameter's metadata; defValue is built from the native type, table and size,
        /// and is null when the lookup fails.
        /// </summary>
        static public void ParamMeta(string pluginType, string paramName, out Value defValue,
            out string dataType, out bool userData, out bool filePath)
        {
            defValue = NativeMethods.VRayAEC_Meta_ParamMeta(pluginType, paramName, out dataType,
                out var type, out var table, out var size, out userData, out filePath)
                ? new Value(type, table, size)
                : null;
        }

        static public int PluginsVersion => NativeMethods.VRayAEC_Meta_PluginsVersion();

        public string Path
        {
            get => NativeMethods.VRayAEC_Scene_Path(Instance);
            set => NativeMethods.VRayAEC_Scene_SetPath(Instance, value);
        }

        public bool AddSearchPath(string path)
            => NativeMethods.VRayAEC_Scene_AddSearchPath(Instance, path);

        public void ClearSearchPaths()
            => NativeMethods.VRayAEC_Scene_ClearSearchPaths(Instance);

        public void RelinkFiles(int depth)
            => NativeMethods.VRayAEC_Scene_RelinkFiles(Instance, depth, 0, null);

        public void RelinkFiles(int depth, IEnumerable<Plugin> plugins)
            => RelinkFiles(depth, plugins.Select(p => p.Id));

        /// <summary>
        /// A null or empty list falls back to relinking the whole scene at the same depth.
        /// </summary>
        public void RelinkFiles(int depth, IEnumerable<int> pluginIds)
        {
            if (pluginIds == null || !pluginIds.Any()) {
                RelinkFiles(depth);
                return;
            }

            var ids = pluginIds.ToArray();
            NativeMethods.VRayAEC_Scene_RelinkFiles(Instance, depth, ids.Length, ids);
        }

        /// <summary>
        /// An empty id array is passed, matching what the interactive overload sends for a null
        /// list.
        /// </summary>
        public void RelinkFiles(ResolveFilePathDelegate resolver)
            => RelinkFiles(new int[0], resolver);

        public void RelinkFiles(IEnumerable<Plugin> plugins, ResolveFilePathDelegate resolver)
            => RelinkFiles(plugins.Select(p => p.Id), resolver);

        /// <summary>
        /// Lets the caller rewrite file paths: native hands over tokens and path pointers, the
        /// resolver edits a token-to-path map, and changed paths are written back; a null resolver
        /// returns without calling native.
        /// </summary>
        public void RelinkFiles(IEnumerable<int> pluginIds, ResolveFilePathDelegate resolver)
        {
            if (resolver == null)
                return;

            var ids = pluginIds != null ? pluginIds.ToArray() : new int[0];
            // One UTF-8 marshaller produces the replacement native strings; every pointer it
            // creates is recorded in marshalled so it can be freed after native returns.
            var marshaller = NativeMethods.Utf8Marshaller.GetInstance(null);
            var marshalled = new List<IntPtr>();

            // Native invokes this callback with n entries; paths is a native array of UTF-8
            // pointers that the callback may overwrite in place.
            NativeMethods.VRayAEC_Scene_RelinkFilesInteractive(Instance, (n, tokens, paths, ud) =>
            {
                // Reads each path pointer from the array at offsets of IntPtr.Size, for example 0,
                // 8 and 16 for three entries in a 64-bit process.
                var oldPaths = new IntPtr[n];
                for (var i = 0; i < n; i++)
                    oldPaths[i] = Marshal.ReadIntPtr(paths, i * IntPtr.Size);

                // Tokens and paths are decoded to managed strings and paired by index into the map
                // the resolver receives.
                var oldTokens = tokens.Select(t => Util.FromUTF8(t)).ToArray();
                var oldStrPaths = oldPaths.Select(p => Util.FromUTF8(p)).ToArray();
                var assoc = new Dictionary<string, string>(n);
                // Dictionary.Add throws on a repeated token, so every token in one callback must
                // be distinct.
                for (var i = 0; i < n; i++)
                    assoc.Add(oldTokens[i], oldStrPaths[i]);

                // Returning false from the resolver stops relinking and leaves every native path
                // as it was.
                if (!resolver(assoc))
                    return false;

                // Only entries whose path changed are written back; for example token "t1"
                // remapped from "a.png" to "b.png" gets a new native string in slot 0, while
                // unchanged slots keep the pointers native supplied.
                for (int i = 0; i < oldTokens.Length; i++)
                    if (assoc.TryGetValue(oldTokens[i], out var p) && oldStrPaths[i] != p) {
                        var h = (IntPtr)marshaller.MarshalManagedToNative(p);
                        marshalled.Add(h);
                        Marshal.WriteIntPtr(paths, i * IntPtr.Size, h);
                    }

                return true;
            }, IntPtr.Zero, ids.Length, ids);

            // The replacement strings are freed only after the whole native relink call has
            // returned, so native must finish using them before it returns.
            foreach (var m in marshalled)
                marshaller.CleanUpNativeData(m);
        }

        public void ResolveRelPaths()
            => NativeMethods.VRayAEC_Scene_ResolveRelativePaths(Instance, 0, null);

        public void ResolveRelPaths(IEnumerable<Plugin> plugins)
            => ResolveRelPaths(plugins.Select(p => p.Id));

        /// <summary>
        /// A null list is sent as an empty array with count zero, the same as the parameterless
        /// overload.
        /// </summary>
        public void ResolveRelPaths(IEnumerable<int> pluginIds)
        {
            var ids = pluginIds != null ? pluginIds.ToArray() : new int[0];
            NativeMethods.VRayAEC_Scene_ResolveRelativePaths(Instance, ids.Length, ids);
        }

        public IEnumerable<string> AllFiles => Files((IEnumerable<int>)null);

        /// <summary>
        /// Each native entry is a pointer to a UTF-8 path and is decoded lazily by Select; a null
        /// list asks for zero ids.
        /// </summary>
        public IEnumerable<string> Files(IEnumerable<int> pluginIds)
        {
            using (var alloc = new Allocator<IntPtr>())
            {
                var ids = pluginIds != null ? pluginIds.ToArray() : new int[0];
                NativeMethods.VRayAEC_Scene_AllFiles(Instance, ids.Length, ids, alloc.AllocBytes, IntPtr.Zero);
                if (alloc.Data != null)
                    return alloc.Data.Select(p => Util.FromUTF8(p));
            }
            return Enumerable.Empty<string>();
        }

        public IEnumerable<string> Files(IEnumerable<Plugin> plugins)
            => Files(plugins.Select(p => p.Id));

        /// <summary>
        /// Iterator: nothing is sent to native until enumeration starts; each output path gets its
        /// own string allocator, yielded in the order native asked for them and disposed after it
        /// is yielded.
        /// </summary>
        public static IEnumerable<string> ReduceFilePaths(string[] paths)
        {
            var allocators = new List<StringAllocator>();

            NativeMethods.VRayAEC_ReduceFilePaths(paths.Length, paths, (bytes, _) =>
            {
                var alloc = new StringAllocator();
                allocators.Add(alloc);
                return alloc.Alloc(bytes);
            }, IntPtr.Zero);

            foreach (var al in allocators) {
                yield return al.Utf8;
                al.Dispose();
            }
        }

        /// <summary>
        /// Zips files, optionally under the given entry names; returns the native result code and
        /// forwards progress as (index, total) through cb when it is set.
        /// </summary>
        public static int SaveZip(string fileName, IEnumerable<string> files, IEnumerable<string> entries,
            ProgressDelegate cb = null)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentException("File name must be a non-empty path string", nameof(fileName));

            if (files == null)
                throw new ArgumentException("Files must not be null", nameof(files));

            var filesA = files.ToArray();
            var entriesA = entries != null ? entries.ToArray() : null;

            // Entry names are matched to files by position, so when given they must be exactly as
            // many as the files; a null entries list lets native choose the names.
            if (entriesA != null && entriesA.Length != filesA.Length)
                throw new ArgumentException("Entries must have the size of Files, if specified", nameof(entries));

            // The adapter lambda is always passed, and the ?. makes a null cb a no-op instead of a
            // failure.
            return NativeMethods.VRayAEC_Zipper_Zip(fileName, filesA, entriesA, (ulong)filesA.Length,
                (i, n, ud) => cb?.Invoke(i, n), IntPtr.Zero);
        }

        /// <summary>
        /// Each inner sequence gives a file path followed by an optional entry name, so it needs at
        /// least one element; a missing second element becomes a null entry name.
        /// </summary>
        public static int SaveZip(string fileName, IEnumerable<IEnumerable<string>> fileEntries, ProgressDelegate cb = null)
        {
            if (fileEntries == null)
                throw new ArgumentException("Files and entries must be defined", nameof(fileEntries));

            // The outer sequence is enumerated twice, once for files and once for entries, so it
            // must yield the same items in the same order both times.
            return SaveZip(fileName,
                fileEntries.Select(enm => enm.First()),
                fileEntries.Select(enm => enm.Skip(1).FirstOrDefault()), cb);
        }

        #endregion
    }
}
