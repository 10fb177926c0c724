/*
 * Defines the base for data items that carry renderer content through the canvas. Each item
 * remembers the component and iteration that produced it and turns its values into renderer
 * plugins. Renderer work runs in begin, act and end steps: one trio for first insertion and one
 * for later updates. A PluginRegister records handled items so each is processed once per pass.
 * Plugin names are registered under OwnerGuid and the iteration, which ties plugins, change checks
 * and principal plugin names back to the owning component. Abstract subclasses group the items by
 * kind: lights, materials, textures, UVW placement, geometry, render elements and scattering.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

using Rhino.Geometry;

using VRay;
using VRay.Plugins;

using static VRayForGrasshopper.CosmosInterface;


namespace VRayForGrasshopper {
    /// <summary>
    /// Most IGH_Goo members are minimal: casting from other data, duplication and script variables
    /// throw, while reading and writing store nothing and report success.
    /// </summary>
    public abstract class VRayGoo : IGH_Goo, IGH_PreviewData, IHashable {
        protected GH_ActiveObject Owner;
        /// <summary>
        /// Iteration of the owning component that produced this item; it indexes the owner's
        /// preview cache and principal plugin name arrays.
        /// </summary>
        public    int m_iteration;

        #region Miscellaneous subclassing support code

        protected VRayGoo(GH_ActiveObject component, int iteration = 0) {
            Owner       = component;
            // OwnerGuid normally equals the owner's instance GUID; IsParamChanged and the plugin
            // register rely on that match.
            OwnerGuid   = (Owner != null) ? Owner.InstanceGuid : Guid.Empty; // Forcibly empty guid in null ownership state
            m_iteration = iteration;
        }

        public virtual bool BeginAddToRenderer(VRayRenderer renderer, PluginRegister register) {
            // Returns false when there is no renderer or when the register already has this item,
            // so an item reached through several paths is added once; EndAddToRenderer is what
            // records it.
            return (renderer != null) && (!register.IsRendered(this));
        }

        /// <summary>
        /// Adds new plugins needed for the instance to be rendered
        /// </summary>
        public abstract void AddToRenderer(VRayRenderer renderer, PluginRegister register);

        public virtual void EndAddToRenderer(VRayRenderer renderer, PluginRegister register) {
            register.AddRendered(this);
        }

        public virtual bool BeginUpdateRenderer(VRayRenderer renderer, PluginRegister register) {
            // Three outcomes: no renderer or an item already handled gives false; no registration
            // yet for this owner and iteration makes it add the item instead and still return
            // false, so the caller skips UpdateRenderer; otherwise it returns true and the caller
            // updates.
            if (renderer == null || register.IsRendered(this)) {
                return false;
            } else if (!register.Exists(OwnerGuid, m_iteration)) {
                AddToRenderer(renderer, register);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies new values to the renderer for the instance plugins
        /// </summary>
        public abstract void UpdateRenderer(VRayRenderer renderer, PluginRegister register);

        public virtual void EndUpdateRenderer(VRayRenderer renderer, PluginRegister register) {
            register.AddRendered(this);
        }

        protected string localPrincipalPluginName = "";

        /// <summary>
        /// Updates preview cache
        /// </summary>
        public virtual PreviewCache UpdatePreviewCache() {
            return null;
        }

        /// <summary>
        /// True only when the owner is a VRayComponent, OwnerGuid still equals its instance GUID
        /// and one of the given input indices changed in the last solve; after UseAsDefault(true)
        /// it is always false.
        /// </summary>
        public bool IsParamChanged(params IConvertible[] idxs) {
            VRayComponent owner = Owner as VRayComponent;
            return owner != null && OwnerGuid == owner.InstanceGuid && owner.ChangedInputs.HasAny(idxs);
        }

        /// <summary>
        /// Registers the name under owner and iteration, then gets or creates the plugin. Without a
        /// name, one derived from the plugin type's name is used, and it is not localized.
        /// </summary>
        public virtual T FetchPlugin<T>(VRayRenderer renderer, PluginRegister register, string name = null, bool localize = true) 
            where T : VRay.Plugins.Plugin {
            if (String.IsNullOrEmpty(name)) {
                name     = typeof(T).Name;
                name     = Char.ToLower(name[0]) + name.Substring(1); // VRayScene --> vRayScene
                localize = false;
            }

            name = register.Register(OwnerGuid, m_iteration, name, localize);
            return renderer.GetOrCreatePlugin<T>(name);
        }

        protected virtual T GetPlugin<T>(VRayRenderer renderer, PluginRegister register, string name = null, bool localize = true)
           where T : VRay.Plugins.Plugin {
            if (String.IsNullOrEmpty(name)) {
                name = typeof(T).Name;
                name = Char.ToLower(name[0]) + name.Substring(1); // VRayScene --> vRayScene
                localize = false;
            }

            // Looks up an already registered name without registering one, and yields null when
            // there is none, unlike FetchPlugin, which creates.
            name = register.Existing(OwnerGuid, m_iteration, name, localize);
            return (!String.IsNullOrEmpty(name)) ? renderer.GetPlugin<T>(name) : default(T);
        }

        /// <summary>
        /// Same as the generic FetchPlugin but takes the plugin class as a string and derives the
        /// default name from it.
        /// </summary>
        protected virtual Plugin FetchPlugin(VRayRenderer renderer, PluginRegister register, string @class, string name = null, bool localize = true)
        {
            if (String.IsNullOrEmpty(name)) {
                name     = @class;
                name     = Char.ToLower(name[0]) + name.Substring(1); // VRayScene --> vRayScene
                localize = false;
            }

            name = register.Register(OwnerGuid, m_iteration, name, localize);
            return renderer.GetOrCreatePlugin(@class, name);
        }

        /// <summary>
        /// Groups this item's iteration under its OwnerGuid and creates the set on first use;
        /// because it is a set, adding the same iteration twice changes nothing.
        /// </summary>
        public virtual void FillActiveComponents(Dictionary<Guid, HashSet<int>> componentIterations) {
            HashSet<int> iterations;
            if (!componentIterations.TryGetValue(OwnerGuid, out iterations)) {
                iterations = componentIterations[OwnerGuid] = new HashSet<int>();
            }
            iterations.Add(m_iteration);
        }

        /// <summary>
        /// Globally unique (both implicitly and explictly named) plugin ownership tag
        /// </summary>
        public  Guid OwnerGuid { get; protected set; }

        /// <summary>
        /// Unique owner GUID is dynamically generated, to be used for viewport preview instantiations and similar asynchronous cases
        /// </summary>
        public void UseAsDefault(bool use = true) {
            // Passing true yields a fresh GUID on every call, so registrations no longer match the
            // owner's and IsParamChanged returns false; passing false restores the owner's GUID,
            // or Guid.Empty when there is no owner.
            OwnerGuid = use ? Guid.NewGuid() : ((Owner != null) ? Owner.InstanceGuid : Guid.Empty);
        }

        public IEnumerable<VRayGoo> InternalGoos {
            get {
                var goos = new List<VRayGoo>();
                GetInternalGoos(goos);
                // Duplicates found along several paths are removed with Distinct after the walk.
                return goos.Distinct();
            }
        }

        /// <summary>
        /// Collects every VRayGoo reachable from the hash sources, depth first: a VRayGoo source is
        /// added and then searched in turn, and each item of a list source is checked the same way.
        /// The list itself is also passed to the helper, which ignores it unless it is a VRayGoo.
        /// </summary>
        private void GetInternalGoos(IList<VRayGoo> goos) {
            void _addGoo(object obj, IList<VRayGoo> lst) {
                if (!(obj is VRayGoo vrayGoo))
                {
                    return;
                }
                lst.Add(vrayGoo);
                vrayGoo.GetInternalGoos(lst);
            } 
            
            //for *Surface and Param there are multiple input IGH Param values
            foreach (var eachParam in EnumParamHashSources)
            {
                // for IList types we need to iterate all the items in the list
                if (eachParam is System.Collections.IList theList)
                {
                    foreach (var eachListItem in theList)
                    {
                        _addGoo(eachListItem, goos);
                    }
                }
                _addGoo(eachParam, goos);
            }

        }

        #endregion
        #region IGH_Goo optional stubs

        public virtual bool IsValid {
            get { return true; }
        }

        public virtual string IsValidWhyNot { get { return ""; } }
        

        /// <summary>
        /// Overridable type name
        /// </summary>
        public virtual string TypeName {
            get { return "VRayNode"; }
        }

        /// <summary>
        /// Overridable type description
        /// </summary>
        public virtual string TypeDescription {
            get { return "No Description"; }
        }

        public virtual BoundingBox ClippingBox {
            // Defaults to BoundingBox, which stays empty unless a subclass overrides it.
            get { return BoundingBox; }
        }

        public virtual BoundingBox BoundingBox {
            get { return BoundingBox.Empty; }
        }

        public PreviewCache PreviewCache {
            get {
                VRayComponent component = Owner as VRayComponent;
                // Reads the owner's cache slot for this iteration, so the owner must be a
                // VRayComponent and the iteration must be below its last RunCount.
                return component.GetPreviewCache(m_iteration);
            }
        }

        public virtual bool CastFrom(object source) {
            throw new NotSupportedException();
        }

        public virtual bool CastTo<T>(out T target) {
            if (this is T) {
                target = (T)(object)this;
                return true;
            }
            target = default(T);
            return false;
        }

        public virtual IGH_Goo Duplicate() {
            throw new NotSupportedException();
        }

        public virtual IGH_GooProxy EmitProxy() {
            return null;
        }

#pragma warning disable IDE0060, CS1591 // IDE: Remove unused parameter
        public virtual bool Read(GH_IO.Serialization.GH_IReader reader) {
            return true;
        }

        public virtual object ScriptVariable() {
            throw new NullReferenceException();
        }

        public virtual bool Write(GH_IO.Serialization.GH_IWriter writer) {
            return true;
        }

        public virtual void DrawViewportWires(GH_PreviewWireArgs args) { }

        public virtual void DrawViewportMeshes(GH_PreviewMeshArgs args) { }
#pragma warning restore IDE0060, CS1591

        #endregion

        #region Misc

        public Plugin GetPrincipalPlugin(VRayRenderer renderer) {
            // Returns null when there is no renderer or no principal plugin name; otherwise it
            // looks the name up in the renderer.
            if (renderer == null) { return null; }

            var pluginName = PrincipalPluginName;
            if (pluginName == null) { return null; }

            return renderer.GetPlugin(pluginName);
        }

        #endregion

        #region Hashing support

        /// <summary>
        /// Subclasses list the values that define them; the order matters to
        /// VRayComponent.UpdateHashMatrix, which sends the nth source to the nth input.
        /// </summary>
        public virtual IEnumerable<object> EnumParamHashSources { get { return Enumerable.Empty<object>(); } }

        public virtual int Hash {
            get {
                // Includes OwnerGuid, so identical values from two components hash differently.
                return VRayGlobal.GetHashCodeFromObjects(OwnerGuid, EnumParamHashSources.ToArray());
            }
        }

        #endregion
        #region Principal plugin management
        /// <summary>
        /// Use this property to specify a principal plugin name whenever possible
        /// (that is the plugin that will drive full visibility of the related geometry)
        /// </summary>
        public virtual string PrincipalPluginName
        {
            // Within the owner's last RunCount, the name lives in the owner's array, shared by
            // every item of that iteration; beyond it, or without a VRayComponent owner, it lives
            // in this item's field. With RunCount 3, iteration 2 uses the owner's array and
            // iteration 5 the local field.
            get
            {
                VRayComponent owner = Owner as VRayComponent;
                if (owner != null && owner.RunCount > m_iteration)
                {
                    return owner.GetPrincipalPluginName(m_iteration);
                }
                else
                {
                    return localPrincipalPluginName;
                }
            }
            protected set
            {
                VRayComponent owner = Owner as VRayComponent;
                if (owner != null && owner.RunCount > m_iteration)
                {
                    owner.SetPrincipalPluginName(m_iteration, value);
                }
                else
                {
                    localPrincipalPluginName = value;
                }
            }
        }
        #endregion
    }

    #region Goo class definitions

    public abstract class VRayLightGoo : VRayGoo {
        #region Life Cycle

        protected VRayLightGoo(GH_ActiveObject component, int iteration = 0) : base(component, iteration) { }

        #endregion
    
    }

    // NOTE: save style production for all of the abstract classes below
    public abstract class VRayEnvVolGoo : VRayGoo {
        protected VRayEnvVolGoo(GH_ActiveObject component, int iteration = 0) : base(component, iteration) { }
    }

    public abstract class VRayMaterialGoo : VRayGoo {
        protected VRayMaterialGoo(GH_ActiveObject component, int iteration = 0) : base(component, iteration) { }

        /// <summary>
        /// Converting to V-Ray material
        /// </summary>
        public override bool CastTo<T>(out T target) {
            // Asking for a MaterialConverter wraps this material; any other type falls back to the
            // base cast.
            if (typeof(T) == typeof(MaterialConverter)) {
                target = (T)(object)new MaterialConverter(this);
                return true;
            }

            return base.CastTo<T>(out target);
        }

    }

    public abstract class VRayDispMaterialGoo : VRayMaterialGoo {
        protected VRayDispMaterialGoo(GH_ActiveObject component, int iteration = 0) : base(component, iteration) { }

        /// <summary>
        /// Subclasses supply the name of their displacement plugin.
        /// </summary>
        public abstract string DisplacementPluginName { get; }
    }

    public abstract class VRayTextureGoo : VRayGoo {
        #region Life Cycle
        
        protected VRayTextureGoo(GH_ActiveObject component, int iteration = 0) : base(component, iteration) { }

        #endregion

        #region Properties

        virtual public VRayUVWGoo TexturePlacement
        {
            get
            {
                // Null unless a texture subclass provides a placement.
                return null;
            }
        }

        #endregion
    }

    public abstract class VRayUVWGoo : VRayGoo {
        #region Life Cycle

        protected VRayUVWGoo(GH_ActiveObject component, int iteration = 0) : base(component, iteration) { }

        #endregion

        #region Hack

        /// <summary>
        /// Maps up to the first two flags to pTrue or pFalse and fills the rest with pDefault:
        /// [true] with pTrue 1, pFalse 0 and pDefault 5 gives [1, 5]; null or empty gives [5, 5].
        /// Flags past the second are ignored.
        /// </summary>
        protected int[] GetSafePair(IEnumerable<bool> source, int pTrue, int pFalse, int pDefault = 0) {
            int[] output = { pDefault, pDefault };

            if (source != null) {
                int count = source.Count();
                if (count > 0) { output[0] = source.ElementAt(0) ? pTrue : pFalse; }
                if (count > 1) { output[1] = source.ElementAt(1) ? pTrue : pFalse; }
            }

            return output;
        }
        #endregion
    }

    public abstract class VRayGeometryGoo : VRayGoo {
        #region Life Cycle

        protected VRayGeometryGoo(GH_ActiveObject component, int iteration = 0) : base(component, iteration) { }
        #endregion

        #region Overrides of VRayGoo abstraction layer

        public override BoundingBox ClippingBox {
            get {
                return BoundingBox;
            }
        }

        #endregion
    }

    public abstract class VRayREGoo : VRayGoo {
        protected VRayREGoo(GH_ActiveObject component, int iteration = 0) : base(component, iteration) { }

    }

    /// <summary>
    /// V-Ray geometry scattering goo class definition
    /// </summary>
    public abstract class VRayScatteringGoo : VRayGoo {
        #region Life Cycle

        protected VRayScatteringGoo(GH_ActiveObject component, int iteration = 0) : base(component, iteration) { }

        #endregion

        /// <summary>
        /// Scatter plugin parameter name for a surface density map, available to subclasses.
        /// </summary>
        protected const string densityMapParamName = "surface_random_density_map";

        #region Scattering modes enumeration

        /// <summary>
        /// The numeric values are explicit, so reordering the members does not change them.
        /// </summary>
        public enum ScatteringMode {
            Spline  = 0,
            Surface = 1,
            Volume  = 2
        }

        public abstract ScatteringMode Mode { get; }

        #endregion

        #region Scatter node control code

        /// <summary>
        /// Subclasses write their own settings into the given scatter plugin.
        /// </summary>
        public abstract void ApplyToScatter(GeomScatter scatter, VRayRenderer renderer, PluginRegister register);

        #endregion
    }

    #endregion
}
