/*
 * Keeps the plugin names that each component has created, keyed by component GUID and solution
 * iteration, so plugins can be found, reused and deleted per component. Register and Existing
 * build the same optionally amended name, so a name registered once can be looked up later. The
 * Unregister overloads drop names, optionally deleting the plugins from a renderer, and raise
 * OnUnregistered for each one. During a renderer update, BeginUpdateRenderer first drops every
 * registration whose component iteration is no longer active; components then register again and
 * mark themselves rendered. GetRegisterHashCode folds the whole register into one value so callers
 * can tell when it changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace VRayForGrasshopper
{
    /// <summary>
    /// The VRay plugin register. Every plugin in the scene has to be accounted for
    /// </summary>
    /// <remarks>
    /// This class is passed to the upstream scene converter to ensure plugins used outside
    /// the core add-in are accounted
    /// </remarks>
    public class PluginRegister
    {
        /// <summary>
        /// Type for the registry event to be passed to the listeners
        /// </summary>
        public class RegisteringEventArgs : EventArgs
        {
            /// <summary>
            /// Create an instance of this class
            /// </summary>
            /// <param name="component"></param>
            /// <param name="iteration"></param>
            /// <param name="pluginName"></param>
            public RegisteringEventArgs(Guid component, int iteration, string pluginName)
            {
                Component = component;
                Iteration = iteration;
                PluginName = pluginName;
            }

            /// <summary>
            /// The scene component
            /// </summary>
            public Guid Component { get; private set; }
            /// <summary>
            /// The iteration within the component
            /// </summary>
            public int Iteration { get; private set; }
            /// <summary>
            /// The plugin name
            /// </summary>
            public string PluginName { get; private set; }
        }

        /// <summary>
        /// Event raised when a plugin is registered
        /// </summary>
        public event EventHandler<RegisteringEventArgs> OnRegistered;

        /// <summary>
        /// Event raised when a plugin is unregistered
        /// </summary>
        public event EventHandler<RegisteringEventArgs> OnUnregistered;

        /// <summary>
        /// Maps component GUID to iteration to the set of plugin names. The overloads that remove
        /// whole iterations also drop a GUID once it has no iterations left.
        /// </summary>
        private readonly Dictionary<Guid, Dictionary<int, HashSet<string>>> register;
        /// <summary>
        /// The goo objects marked as rendered since the last BeginUpdateRenderer or Clear.
        /// </summary>
        private readonly HashSet<VRayGoo> rendered;

        /// <summary>
        /// Create an instance of the class
        /// </summary>
        public PluginRegister()
        {
            register = new Dictionary<Guid, Dictionary<int, HashSet<string>>>();
            rendered = new HashSet<VRayGoo>();
        }

        /// <summary>
        /// Clear any registered plugins. This should be called before the first node is rendered
        /// or updated in any given update call to VRayRendererNode::UpdateRenderer
        /// </summary>
        /// <remarks>
        /// VRayRendererNode should call this
        /// </remarks>
        public void Clear()
        {
            // Drops everything without raising OnUnregistered or deleting plugins from any
            // renderer, so a renderer keeps whatever plugins it already holds.
            register.Clear();
            rendered.Clear();
        }

        /// <summary>
        /// Register the given plugin name as being in on the node (with a given iteration number)
        /// </summary>
        /// <param name="guid">The node GUID</param>
        /// <param name="iteration">The iteration number</param>
        /// <param name="name">The name of the register</param>
        /// <param name="amend">True, if the name should be amended to include identifying information (for instancing with unique names). Otherwise, false</param>
        /// <returns></returns>
        /// <remarks>
        /// This routine will amend the plugin name to have format: NAME_GUID_ITERATION
        /// </remarks>
        public string Register(Guid guid, int iteration, string name, bool amend = true)
        {
            // The per-GUID and per-iteration containers are created on first use, so a new
            // component or iteration needs no prior setup.
            if (!register.TryGetValue(guid, out var iters)) {
                register[guid] = iters = new Dictionary<int, HashSet<string>>();
            }
            if (!iters.TryGetValue(iteration, out var set)) {
                iters[iteration] = set = new HashSet<string>();
            }

            // With amend, the GUID and iteration are appended. For example, name "uvwGenChannel"
            // at iteration 2 becomes "uvwGenChannel_", then the GUID in its default hyphenated
            // form, then "_2". This keeps plugins from different components and iterations apart
            // in one renderer.
            var nn = amend ? string.Format("{0}_{1}_{2}", name, guid, iteration) : name;
            // HashSet.Add returns false for a name already present, so a duplicate registration
            // returns the same name without raising OnRegistered again.
            if( set.Add(nn) ) {
                OnRegistered?.Invoke(this, new RegisteringEventArgs(guid, iteration, nn));
            }

            return nn;
        }

        /// <summary>
        /// Convert the given name into a plugin name (with optional amendment information
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="iteration"></param>
        /// <param name="name"></param>
        /// <param name="amend"></param>
        /// <returns></returns>
        public string Existing(Guid guid, int iteration, string name, bool amend = true)
        {
            // Builds the name exactly as Register does and returns it only if that name is
            // registered for this GUID and iteration. Any missing level gives null, and nothing is
            // created or changed.
            if( !register.TryGetValue(guid, out var iters) ) {
                return null;
            }
            if( !iters.TryGetValue(iteration, out var set) ) {
                return null;
            }

            var nn = amend ? string.Format("{0}_{1}_{2}", name, guid, iteration) : name;
            if( !set.Contains(nn) ) {
                return null;
            }

            return nn;
        }

        /// <summary>
        /// Determine if plugins are registered for a given node iteration. If the iteration is unspecified, assume 0
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="iteration"></param>
        /// <returns></returns>
        public bool Exists(Guid guid, int iteration = 0)
        {
            // True as soon as the iteration key exists, even if its name set was emptied by the
            // names overload of Unregister.
            return register.TryGetValue(guid, out var iters) && iters.ContainsKey(iteration);
        }

        /// <summary>
        /// Unregister all plugins from the given node
        /// </summary>
        /// <param name="guid">The node GUID</param>
        /// <param name="iteration">The iteration number</param>
        /// <param name="renderer">(Optional) If a renderer is passed, the plugins are also deleted</param>
        /// <returns></returns>
        /// <remarks>Unregistering the plugins without deleting them is sometimes useful if they are supposed
        /// to be stored externally (or reused in some clever way). Avoid this, however unless you
        /// know exactly what consequences will follow</remarks>
        public bool Unregister(Guid guid, int iteration, VRay.VRayRenderer renderer = null)
        {
            if (!register.TryGetValue(guid, out var iters)) {
                return false;
            }
            if (!iters.TryGetValue(iteration, out var set)) {
                return false;
            }

            // Plugins are deleted from the renderer before listeners hear of the removal. Without
            // a renderer, the plugins stay in the scene and only the bookkeeping is dropped.
            if (renderer != null) {
                renderer.DeletePlugins(set);
            }

            if (OnUnregistered != null) {
                foreach (var n in set) {
                    OnUnregistered(this, new RegisteringEventArgs(guid, iteration, n));
                }
            }
            // Removing the iteration, and then the GUID once it is empty, stops Exists and
            // EnumPerComponent from reporting them.
            iters.Remove(iteration);
            if( !iters.Any() ) {
                register.Remove(guid);
            }

            return true;
        }

        /// <summary>
        /// Unregister specific plugins on a node
        /// </summary>
        /// <param name="guid">The node GUID</param>
        /// <param name="names">The specific names of plugins to remove</param>
        /// <param name="renderer">(Optional) If a renderer is passed, the plugins are also deleted</param>
        /// <returns></returns>
        public bool Unregister(Guid guid, IEnumerable<string> names, VRay.VRayRenderer renderer = null)
        {
            if( !register.TryGetValue(guid, out var iters) ) {
                return false;
            }

            foreach(var set in iters) {
                // Matches names in every iteration of the component; names is searched once per
                // registered plugin.
                var toRemove = set.Value.Where(plugin => names.Contains(plugin)).ToArray();
                if( renderer != null ) {
                    renderer.DeletePlugins(toRemove);
                }
                if (OnUnregistered != null) {
                    foreach (var item in toRemove) {
                        OnUnregistered(this, new RegisteringEventArgs(guid, set.Key, item));
                    }
                }
                // Only the names are removed, so an emptied iteration entry stays and Exists still
                // reports it. The method returns true whenever the GUID was known, whether or not
                // any name matched.
                set.Value.ExceptWith(toRemove);
            }

            if (!iters.Any()) {
                register.Remove(guid);
            }

            return true;
        }

        /// <summary>
        /// Unregister all plugins on every node, except the node iterations to keep
        /// </summary>
        /// <param name="keep">The node GUIDs and iterations *not* to remove</param>
        /// <param name="renderer">(Optional) If a renderer is passed, the plugins are also deleted</param>
        private void Unregister(Dictionary<Guid, HashSet<int>> keep, VRay.VRayRenderer renderer = null)
        {
            // Targets are gathered first because entries cannot be removed from a Dictionary while
            // it is being enumerated. For example, register {A: 0, 1; B: 0} with keep {A: 1} gives
            // the list A: [0], B: [0].
            var removeUUIDs = new List<Tuple<Guid, int[]>>(register.Count);
            foreach (var reg in register) {
                if (keep.TryGetValue(reg.Key, out var iters)) {
                    removeUUIDs.Add(new Tuple<Guid, int[]>(
                        reg.Key,
                        reg.Value.Keys.Except(iters).ToArray()
                        )
                    );
                } else {
                    removeUUIDs.Add(new Tuple<Guid, int[]>(
                            reg.Key,
                            reg.Value.Keys.ToArray()
                        )
                    );
                }
            }

            // Continuing the example, A keeps iteration 1, while B loses its only iteration and
            // its GUID entry is removed.
            foreach (var reg in removeUUIDs) {
                var iters = register[reg.Item1];
                foreach (var iter in reg.Item2) {
                    var toRemove = iters[iter];

                    if (renderer != null) {
                        renderer.DeletePlugins(toRemove);
                    }
                    if (OnUnregistered != null) {
                        foreach (var n in toRemove) {
                            OnUnregistered(this, new RegisteringEventArgs(reg.Item1, iter, n));
                        }
                    }
                    iters.Remove(iter);
                }
                if (!iters.Any()) {
                    register.Remove(reg.Item1);
                }
            }
        }

        /// <summary>
        /// Enumerate all plugins registered on a given component node
        /// </summary>
        /// <param name="guid">The node GUID</param>
        /// <returns></returns>
        public IEnumerable<string> EnumPerComponent(Guid guid)
        {
            // Evaluated lazily over the live collections, so registering or unregistering for this
            // GUID while the result is being enumerated throws an InvalidOperationException.
            if (register.TryGetValue(guid, out var iters)) {
                foreach (var i in iters) {
                    foreach (var nn in i.Value) {
                        yield return nn;
                    }
                }
            }
        }

        /// <summary>
        /// Enumerate all plugins registered on a given component node and iteration
        /// </summary>
        /// <param name="guid">The node GUID</param>
        /// <param name="iteration">The iteration index</param>
        /// <returns></returns>
        public IEnumerable<string> EnumPerComponent(Guid guid, int iteration)
        {
            if (register.TryGetValue(guid, out var iters) && iters.TryGetValue(iteration, out var set)) {
                // Returns the registered set itself rather than a copy, so later changes to the
                // register show through it.
                return set;
            }

            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Lookup plugins registered on a given node, returning only plugins of the given type
        /// </summary>
        /// <typeparam name="T">The type of plugin to return</typeparam>
        /// <param name="guid">The node GUID</param>
        /// <param name="renderer">The renderer to lookup plugins on (typically, the renderer that has the registered plugins distributed on it)</param>
        /// <returns></returns>
        public IEnumerable<T> EnumPluginsPerComponent<T>(Guid guid, VRay.VRayRenderer renderer)
            where T : VRay.Plugins.Plugin
        {
            // Each name is looked up only when the caller reaches it, and names whose lookup
            // returns null are skipped, so the result can be shorter than the registered list.
            foreach (var nn in EnumPerComponent(guid)) {
                var pp = renderer.GetPlugin<T>(nn);
                if (pp != null) {
                    yield return pp;
                }
            }
        }

        /// <summary>
        /// Lookup plugins registered on a given node, regardless of the type of plugins returned
        /// </summary>
        /// <param name="guid">The node GUID</param>
        /// <param name="renderer">The renderer to lookup plugins on (typically, the renderer that has the registered plugins distributed on it)</param>
        /// <returns></returns>
        public IEnumerable<VRay.Plugins.Plugin> EnumPluginsPerComponent(Guid guid, VRay.VRayRenderer renderer)
        {
            foreach (var nn in EnumPerComponent(guid)) {
                var pp = renderer.GetPlugin(nn);
                if( pp != null ) {
                    yield return pp;
                }
            }
        }

        /// <summary>
        /// Lookup plugins registered on a given node and iteration, returning only plugins of the given type
        /// </summary>
        /// <typeparam name="T">The type of plugin to return</typeparam>
        /// <param name="guid">The node GUID</param>
        /// <param name="iteration">The iteration index</param>
        /// <param name="renderer">The renderer to lookup plugins on (typically, the renderer that has the registered plugins distributed on it)</param>
        /// <returns></returns>
        public IEnumerable<T> EnumPluginsPerComponent<T>(Guid guid, int iteration, VRay.VRayRenderer renderer)
            where T : VRay.Plugins.Plugin
        {
            // The same lazy lookup, limited to one iteration's names.
            foreach (var nn in EnumPerComponent(guid, iteration)) {
                var pp = renderer.GetPlugin<T>(nn);
                if (pp != null) {
                    yield return pp;
                }
            }
        }

        /// <summary>
        /// Lookup plugins registered on a given node and iteration, regardless of the type of plugins returned
        /// </summary>
        /// <param name="guid">The node GUID</param>
        /// <param name="iteration">The iteration index</param>
        /// <param name="renderer">The renderer to lookup plugins on (typically, the renderer that has the registered plugins distributed on it)</param>
        /// <returns></returns>
        public IEnumerable<VRay.Plugins.Plugin> EnumPluginsPerComponent(Guid guid, int iteration, VRay.VRayRenderer renderer)
        {
            foreach (var nn in EnumPerComponent(guid, iteration)) {
                var pp = renderer.GetPlugin(nn);
                if( pp != null ) {
                    yield return pp;
                }
            }
        }

        /// <summary>
        /// This function marks the beginning of the renderer updating inside a Grasshopper UpdateRenderer call
        /// </summary>
        /// <param name="node">The renderer node</param>
        /// <param name="renderer">The renderer</param>
        /// <remarks>
        /// VRayRendererNode should call this before any other component is asked to render to the VRayRenderer instance
        /// </remarks>
        public void BeginUpdateRenderer(VRayRendererGoo node, VRay.VRayRenderer renderer)
        {
            // Clears the rendered marks, then removes every registration whose GUID and iteration
            // are absent from the node's active components, deleting those plugins if a renderer
            // is given. Registrations of active iterations survive, so their plugins can be
            // updated in place.
            rendered.Clear();
            // With no node, only the rendered marks are cleared.
            if( node != null ) {
                Unregister(node.GetActiveComponents(), renderer);
            }
        }

        /// <summary>
        /// Mark a given node as being rendered
        /// </summary>
        /// <param name="node">The node</param>
        public void AddRendered(VRayGoo node)
        {
            // Lets later callers in the same update pass see that this goo has already been added
            // to the renderer.
            rendered.Add(node);
        }

        /// <summary>
        /// Determine if a given node is rendered
        /// </summary>
        /// <param name="node">The node</param>
        /// <returns></returns>
        public bool IsRendered(VRayGoo node)
        {
            return rendered.Contains(node);
        }

        /// <summary>
        /// Get a unique hash code for the current set of registered guids and plugins in the register
        /// </summary>
        /// <returns>
        /// A hash code that can be used to determine if the plugins in the register have changed
        /// </returns>
        public int GetRegisterHashCode()
        {
            if (register == null) return 0;
            // Starts from 0 and folds in each GUID, each iteration and each plugin name with
            // VRayGlobal.GetHashCodeFromObjects, so an empty register hashes to 0.
            int resultHash = 0;
            foreach (var guidRegisterPair in register) {
                resultHash = VRayGlobal.GetHashCodeFromObjects(resultHash, guidRegisterPair.Key);
                foreach (var innerRegister in guidRegisterPair.Value) {
                    resultHash = VRayGlobal.GetHashCodeFromObjects(resultHash, innerRegister.Key);
                    foreach (var plugin in innerRegister.Value) {
                        resultHash = VRayGlobal.GetHashCodeFromObjects(resultHash, plugin);
                    }
                }
            }

            return resultHash;
        }
    }
}
