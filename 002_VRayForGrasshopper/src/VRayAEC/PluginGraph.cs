/*
 * Wraps a native plugin graph bound to a scene and walks it into a flat list of from-plugin,
 * param, to-plugin triplets. PluginGraph owns the native handle, which is created from the scene
 * at construction; a graph built without a scene gets a zero handle, so every walk over it comes
 * back empty. GraphWalker asks the native walk how many triplets there are, provides flat id and
 * name-pointer buffers with three entries per triplet, and turns each three-entry slice into a
 * GraphNode. Export first looks up each target plugin's type and gets or creates a renderer plugin
 * for it, then copies parameters plugin by plugin, stopping at the first failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VRay;
using VRay.Plugins;
using Plugin = VRayAEC.Plugin;

namespace VRayAEC
{
    /// <summary>
    /// Wraps the native scene graph API exposed interface
    /// </summary>
    internal class PluginGraph : Disposable
    {
        /// <summary>
        /// Null when the graph was built without a scene; Alloc then yields a zero handle.
        /// </summary>
        private readonly Scene scene;

        /// <summary>
        /// Constructs a new graph instance for the given scene
        /// </summary>
        public PluginGraph(Scene _scene = null, Int32 id = 0)
        {
            // The scene must be stored before Alloc runs, because Alloc reads it to decide whether
            // a native graph can be created at all.
            scene = _scene;
            // The id is passed through the params array and read back in Alloc as prms[0].
            Instance = Alloc(id);
        }

        /// <summary>
        /// Returns IntPtr.Zero without a scene; walkers check for that zero handle and stay empty
        /// instead of calling native code.
        /// </summary>
        protected override IntPtr Alloc(params object[] prms) => scene == null ? IntPtr.Zero : NativeMethods.VRayAEC_Graph_Create(scene.NativeHandle, (int)prms[0]);

        /// <summary>
        /// Counterpart of Alloc: destroys the native graph created by VRayAEC_Graph_Create.
        /// </summary>
        protected override void Release(IntPtr instance) => NativeMethods.VRayAEC_Graph_Destroy(instance);

        /// <summary>
        /// Gets a plugin suitable for graph building by name
        /// </summary>
        /// <param name="pluginName">The name of the plugin</param>
        /// <returns>A graph node structure for working with the plugin graph around the given plugin</returns>
        public GraphNode Plugin(string pluginName) => Plugin(NativeMethods.VRayAEC_Scene_Plugin(scene.NativeHandle, pluginName));

        /// <summary>
        /// Gets a plugin suitable for graph building
        /// </summary>
        /// <param name="plugin">The plugin, whose id (same scene) or name (other scene) is used to get the equivalent plugin interface object</param>
        /// <returns>A graph node structure for working with the plugin graph around the given plugin</returns>
        public GraphNode Plugin(Plugin plugin) => plugin.Scene.NativeHandle == scene.NativeHandle ? Plugin(plugin.Id) : Plugin(plugin.Name);

        /// <summary>
        /// Gets a plugin suitable for graph building by plugin id
        /// </summary>
        /// <param name="pluginId">The id of the plugin in the scene's plugin list</param>
        /// <returns>A graph node structure for working with the plugin graph around the given plugin</returns>
        public GraphNode Plugin(Int32 pluginId) => new GraphNode(this, pluginId);

        /// <summary>
        /// Gets a plugin node for the graph set by name. Works exactly the same as Plugin
        /// </summary>
        public GraphNode this[string pluginName] => Plugin(pluginName);

        /// <summary>
        /// Gets a plugin node for the graph set by plugin. Works exactly the same as Plugin
        /// </summary>
        public GraphNode this[Plugin plugin] => Plugin(plugin);

        /// <summary>
        /// The root graph node.
        /// </summary>
        public GraphNode Root => new GraphNode(this);

        /// <summary>
        /// Walks the full plugin graph
        /// </summary>
        /// <param name="mode">The mode in which the plugin graph is to be walked</param>
        /// <param name="filter">
        /// Tells the graph walker which paramters to ignore. 
        /// </param>
        /// <returns>The graph walker containing the list of triplets and an iterator over it</returns>
        public GraphWalker Walk(GraphWalkingMode mode, Int32 filter = 0) => new GraphWalker(this, mode, filter);

        /// <summary>
        /// Ignores the given parameter when walking the plugin graph.
        /// </summary>
        /// <param name="paramId">
        /// Numeric id for a given parameter
        /// </param>
        public void SuppressParam(Int32 paramId) => NativeMethods.VRayAEC_Graph_SuppressParam(Instance, paramId);

        /// <summary>
        /// Exports the plugin set from the AEC scene to the renderer by the plugin name and name callback (if any) 
        /// </summary>
        /// <param name="renderer">The renderer for which to export the plugins</param>
        /// <param name="mode">The plugin graph walk mode</param>
        /// <param name="filter">A filter on which parameters to ignore</param>
        /// <param name="plgCb">Optional name callback to change the name of the plugin in the renderer when exporting, otherwise the AEC name is used. Set to null to disable</param>
        /// <param name="prmCb">Optional param export callback that is called before exporting a parameter. Set to null to disable</param>
        /// <returns>True, on a successful export</returns>
        public bool ExportToRenderer(VRayRenderer renderer, GraphWalkingMode mode, Int32 filter = 0, QueryNameDelegate plgCb = null, QueryDoExportDelegate prmCb = null) => Walk(mode, filter).ExportToRenderer(renderer, plgCb, prmCb);

        /// <summary>
        /// A little helper wrapper struct over a node in the graph, pointed at and referenced by its Id instead of its name
        /// </summary>
        public struct GraphNode
        {
            /// <summary>
            /// Null for a default-constructed node, which makes Scene and Graph return null.
            /// </summary>
            private PluginGraph graph;
            /// <summary>
            /// Always three entries: FromId, OnId (the param id) and ToId, in that order.
            /// </summary>
            private Int32[] ids;
            /// <summary>
            /// Parallel to ids: From, Param and To names; all null for nodes built from a plugin id
            /// alone.
            /// </summary>
            private string[] names;

            /// <summary>
            /// A lone plugin is stored as the target of a triplet, so ToId and ToPlugin address it
            /// while FromId and OnId stay 0. Root passes no id, so all three ids are 0.
            /// </summary>
            public GraphNode(PluginGraph source = null, Int32 pluginId = 0)
            {
                // A struct constructor must assign every field, so all three are set here even
                // when Assign overwrites them later.
                graph = source;
                // Slot 2 is ToId; for example, pluginId 7 gives ids {0, 0, 7}.
                ids = new int[] { 0, 0, pluginId };
                // Names stay null here; only the Assign overloads fill them.
                names = new string[3];
            }

            /// <summary>
            /// Chains to the single-source constructor so all fields are initialized before Assign
            /// validates and replaces them.
            /// </summary>
            public GraphNode(PluginGraph source, Int32[] ids, string[] names) : this(source)
            {
                // Assign throws ArgumentException if either array is null or does not hold exactly
                // three entries.
                Assign(source, ids, names);
            }

            /// <summary>
            /// Walks the plugin graph that this graph node belongs to.
            /// </summary>
            /// <param name="mode">The mode in which the plugin graph is to be walked</param>
            /// <param name="filter">
            /// Tells the graph walker which paramters to ignore. 
            /// </param>
            /// <returns>The graph walker containing the list of triplets and an iterator over it</returns>
            public GraphWalker Walk(GraphWalkingMode mode, Int32 filter = 0) => new GraphWalker(graph, mode, filter, ToId);

            /// <summary>
            /// The plugin to which this param belongs to by name.
            /// </summary>
            public string From => names[0];

            /// <summary>
            /// Name of the param
            /// </summary>
            public string Param => names[1];

            /// <summary>
            /// The plugin that is pointed at by the param.
            /// </summary>
            public string To => names[2];

            /// <summary>
            /// The id of the plugin to which this param belongs to.
            /// </summary>
            public Int32 FromId => ids[0];

            /// <summary>
            /// The id of the param.
            /// </summary>
            public Int32 OnId => ids[1];

            /// <summary>
            /// The id of the pointed to plugin
            /// </summary>
            public Int32 ToId => ids[2];

            /// <summary>
            /// The plugin object by its id to which this param belongs
            /// </summary>
            public Plugin FromPlugin => new Plugin(Scene, FromId);

            /// <summary>
            /// The plugin object by its id that is pointed to by the param represented here
            /// </summary>
            public Plugin ToPlugin => new Plugin(Scene, ToId);

            /// <summary>
            /// The param value object by its id
            /// </summary>
            public Value ParamValue => new Value(Scene, OnId);

            /// <summary>
            /// The scene reference owning these
            /// </summary>
            public Scene Scene => graph?.scene;

            /// <summary>
            /// The graph itself
            /// </summary>
            public PluginGraph Graph => graph;

            /// <summary>
            /// Populates all the properties of this structure with actual data
            /// </summary>
            public void Assign(PluginGraph source, Int32[] ids, string[] names)
            {
                // Both arrays must be exactly three long so that From/Param/To and the three ids
                // line up slot for slot.
                if (ids == null || ids.Length != 3)
                {
                    throw new ArgumentException("The length of the ids must be exactly 3", nameof(ids));
                }

                if (names == null || names.Length != 3)
                {
                    throw new ArgumentException("The length of the inamesds must be exactly 3", nameof(names));
                }

                // New arrays are allocated and filled with copies, so later changes to the
                // caller's arrays do not reach this node.
                graph = source;
                this.ids = new int[3];
                this.names = new string[3];
                Array.Copy(ids, this.ids, 3);
                Array.Copy(names, this.names, 3);
            }

            /// <summary>
            /// Reads one triplet out of flat native buffers, starting at offset; names arrive as
            /// UTF-8 string pointers rather than managed strings.
            /// </summary>
            public void Assign(PluginGraph source, Int32[] ids, IntPtr[] names, int offset = 0)
            {
                // Only requires three entries from offset onward, so longer buffers are accepted.
                // For example, offset 6 needs a length of at least 9.
                if (ids == null || offset + 3 > ids.Length)
                {
                    throw new ArgumentException("The length of the ids must be exactly 3", nameof(ids));
                }

                if (names == null || offset + 3 > names.Length)
                {
                    throw new ArgumentException("The length of the inamesds must be exactly 3", nameof(names));
                }

                // Fresh arrays are allocated here too, so a node never aliases the walker's
                // buffers.
                graph = source;
                this.ids = new int[3];
                this.names = new string[3];
                // Triplet 2 at offset 6 reads indexes 6, 7 and 8 into FromId/From, OnId/Param and
                // ToId/To.
                for (int i = 0; i < 3; i++)
                {
                    this.ids[i] = ids[i + offset];
                    // The strings are converted right away, while the native buffer behind the
                    // pointer is still held by the walker's allocator.
                    this.names[i] = Util.FromUTF8(names[i + offset]);
                }
            }
        }

        /// <summary>
        /// Utility structure that walks the plugin graph in the mode specified
        /// See constructor.
        /// </summary>
        public struct GraphWalker : IEnumerable<GraphNode>
        {
            /// <summary>
            /// Triplets in the order the native walk returned them; every query and the export read
            /// this array.
            /// </summary>
            private readonly GraphNode[] programme;

            /// <summary>
            /// Create a new walker instance over the plugin graph built by the source.
            /// </summary>
            /// <param name="mode">
            /// Tells the graph walker how to build the graph.
            /// </param>
            /// <param name="filter">
            /// Tells the graph walker which paramters to ignore.
            /// </param>
            /// <param name="pluginId">The id of the plugin to walk from</param>
            public GraphWalker(PluginGraph source, GraphWalkingMode mode, Int32 filter, Int32 pluginId = 0)
            {
                // A graph without a scene has a zero handle and skips the native walk entirely.
                if (source.Instance != IntPtr.Zero)
                {
                    // since the pointer array itself is allocated in the native code as we don't know how many
                    // plugins and connections will there be in the graph, this is the way we have to marshal it back.
                    using (var ids = new Allocator<int>())
                    using (var names = new Allocator<IntPtr>())
                    {
                        // Set only inside the callback; if the native walk never invokes it, the
                        // walker ends up with zero nodes.
                        ulong numTriplets = 0;
                        // The callback gets the relation count plus two out-slots; the buffers it
                        // supplies are what the native side fills with ids and name pointers.
                        NativeMethods.VRayAEC_Graph_Walk(source.Instance, pluginId, mode, filter, (_numRels, _ids, _names, unused) =>
                        {
                            // The count is captured so that the managed array can be sized after
                            // the native call returns.
                            numTriplets = _numRels;

                            // Three ints per relation, one for each of FromId, OnId and ToId; for
                            // example, 4 relations need 12 ints. The buffer's address is written
                            // into the native out-slot.
                            System.Runtime.InteropServices.Marshal.WriteIntPtr(_ids, ids.Alloc(_numRels * 3));
                            // Name pointers follow the same three-per-relation layout, so index
                            // i*3+k in both buffers refers to the same triplet field.
                            System.Runtime.InteropServices.Marshal.WriteIntPtr(_names, names.Alloc(_numRels * 3));
                        }, IntPtr.Zero);

                        // The elements start as default GraphNodes and are filled in place by
                        // Assign below.
                        programme = new GraphNode[numTriplets]; // we can't use the Allocator api for generic structs

                        // The nodes are built before the using block ends and disposes both
                        // allocators, so every string has been copied out of native memory by
                        // then.
                        for (ulong i = 0; i < numTriplets; i++)
                        {
                            // Triplet i starts at flat index i*3.
                            programme[i].Assign(source, ids.Data, names.Data, (int)i * 3);
                        }
                    }

                    // Returns early so that the readonly field is assigned exactly once on this
                    // path.
                    return;
                }

                // A walker over a graph with a zero handle is empty, not null, so Count, Nodes and
                // the enumerators still work.
                programme = new GraphNode[0];
            }

            /// <summary>
            /// The count of triplets collected by the walk
            /// </summary>
            public Int32 Count => programme.Length;

            /// <summary>
            /// Whether the walk collected no triplets
            /// </summary>
            public bool Empty => programme.Length == 0;

            /// <summary>
            /// The nodes collection containing the list of plugins collected in the order of walking
            /// </summary>
            public GraphNode[] Nodes => programme;

            /// <summary>
            /// A new Plugin object is built from ToId on each enumeration; nothing is cached.
            /// </summary>
            public IEnumerable<Plugin> Plugins => programme.Select(n => n.ToPlugin);

            /// <summary>
            /// Source side of each triplet; Root-style entries with FromId 0 yield plugins with id
            /// 0.
            /// </summary>
            public IEnumerable<Plugin> FromPlugins => programme.Select(n => n.FromPlugin);

            public IEnumerable<string> PluginNames => programme.Select(n => n.To);

            public IEnumerable<string> FromPluginNames => programme.Select(n => n.From);

            public IEnumerable<Int32> PluginIds => programme.Select(n => n.ToId);

            public IEnumerable<Int32> FromPluginIds => programme.Select(n => n.FromId);

            /// <summary>
            /// For an empty walker, FirstOrDefault returns a default GraphNode whose graph is null,
            /// so Scene is null.
            /// </summary>
            public Scene Scene => programme.FirstOrDefault().Scene;

            /// <summary>
            /// Returns true if every collected target plugin was resolved and exported, and false
            /// at the first failure.
            /// </summary>
            public bool ExportToRenderer(VRayRenderer renderer, QueryNameDelegate plgCb = null, QueryDoExportDelegate prmCb = null)
            {
                // Stays null for an empty walker; the loops below then never use it, and the
                // method returns true without touching the renderer.
                var scn = Scene;
                var pluginPairs = new List<Tuple<Plugin, VRay.Plugins.Plugin>>(programme.Length);

                // obtain the pairs first to ensure that we've actually got something before we export
                foreach (var node in programme)
                {
                    // Looks up the target plugin's type. A failed lookup returns false before any
                    // parameter is exported, but renderer plugins already obtained for earlier
                    // nodes stay in the renderer.
                    if (!NativeMethods.VRayAEC_Scene_PluginMeta(scn.NativeHandle, node.ToId, out var _, out var pluginType, out var _, out var _))
                    {
                        return false;
                    }

                    // Preset to the scene name, so that name stays in effect when plgCb is null
                    // and the short-circuit skips the callback.
                    var name = node.To;
                    // A callback returning false skips the node. Returning true with "Mat1_r"
                    // names the renderer plugin "Mat1_r"; returning true with null falls back to
                    // node.To.
                    if (plgCb == null || plgCb(node.To, out name))
                    {
                        // if the user wants to have their own naming for this thing, it's handled here
                        pluginPairs.Add(new Tuple<Plugin, VRay.Plugins.Plugin>(new Plugin(scn, node.ToId), renderer.GetOrCreatePlugin(pluginType, name ?? node.To)));
                    }
                }

                // stop at the first export that fails
                foreach (var tuple in pluginPairs)
                {
                    // Each pair copies its scene parameters into the renderer plugin, with prmCb
                    // consulted per parameter; pairs exported before a failure are not undone.
                    if (!tuple.Item1.ExportToPlugin(tuple.Item2, prmCb))
                    {
                        return false;
                    }
                }

                // Also reached when every node was skipped by plgCb or when the walker is empty.
                return true;
            }

            /// <summary>
            /// The array is cast to the generic interface because an array's own GetEnumerator is
            /// non-generic.
            /// </summary>
            public IEnumerator<GraphNode> GetEnumerator() => ((IEnumerable<GraphNode>)programme).GetEnumerator();
            /// <summary>
            /// The non-generic interface can use the array's own enumerator directly.
            /// </summary>
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => programme.GetEnumerator();
        }
    }
}
