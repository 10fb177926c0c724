/*
 * Lets a user pick a material that already exists in the open scene, by name or by list index, and
 * export it to the renderer along with its displacement. The picker parameter caches the scene's
 * material names, turns indices into names for its goo values, and keeps a table from material
 * name to displacement plugin name. Each goo writes into that table when it exports and reads from
 * it through DisplacementPluginName. The picker listens for the document closing and for scene
 * material changes. A change to a material in use bumps Entropy, which feeds the goo hash and
 * forces a re-solve.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;
using Rhino;
using System;
using System.Collections.Generic;
using System.Linq;
using VRay;
using Grasshopper.Kernel.Special;

namespace VRayForGrasshopper
{
    /// <summary>
    /// Holds only a material name. Owner must be a VRayMaterialProjectFloatingParam: AddToRenderer,
    /// DisplacementPluginName and Hash use the result of an `as` cast directly, so any other owner
    /// leads to a null dereference.
    /// </summary>
    public class VRayMaterialProjectGoo : VRayDispMaterialGoo
    {
        /// <summary>
        /// Used where no owner is at hand; after deserialising, the picker's Read attaches itself
        /// through SetOwner.
        /// </summary>
        public VRayMaterialProjectGoo() : this(null)
        {
            UseAsDefault(true);
        }

        public VRayMaterialProjectGoo(GH_ActiveObject component, int iteration = 0) : base(component, iteration)
        {
            // The name starts out null, so an instance stays unusable until CastFrom or Read sets
            // it.
            PrincipalPluginName = null;
        }

        public override void AddToRenderer(VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginAddToRenderer(renderer, register))
                return;

            string matEntryPlugin;

            // ExportMaterial gets a callback that creates or fetches plugins by type and name
            // under this goo's register entry. The plugin name it returns through the out argument
            // is then recorded as this material's displacement.
            VRayInterface.ExportMaterial(renderer, PrincipalPluginName, delegate (string name, string type)
            {
                return FetchPlugin(renderer, register, type, name, false).GetName();
            }, out matEntryPlugin);

            (Owner as VRayMaterialProjectFloatingParam).SetDisplacement(PrincipalPluginName, matEntryPlugin);

            EndAddToRenderer(renderer, register);
        }

        public override void UpdateRenderer(VRayRenderer renderer, PluginRegister register)
        {
            if (!BeginUpdateRenderer(renderer, register))
                return;

            // Rather than patching single values, the update path drops every plugin registered
            // for this owner and iteration and exports the material again from scratch.
            register.Unregister(OwnerGuid, m_iteration, null);
            AddToRenderer(renderer, register);

            EndUpdateRenderer(renderer, register);
        }

        public override string TypeName => "Project Material";

        /// <summary>
        /// Accepts a string, a GH_String, an int index, or any quick-castable value reduced to an
        /// int. Indices resolve against the picker's cached names. With the names {"A","B"}, index
        /// 1 gives "B", while index 5 gives null and the cast returns false. Clearing the name
        /// first keeps a failed cast from leaving a stale name behind.
        /// </summary>
        public override bool CastFrom(object source)
        {
            PrincipalPluginName = null;

            if (source is string)
                PrincipalPluginName = source as string;
            else if (source is GH_String)
                PrincipalPluginName = (source as GH_String).Value;
            else if (source is int)
            {
                int idx = (int)source;
                var param = Owner as VRayMaterialProjectFloatingParam;
                if (param != null)
                    PrincipalPluginName = param[idx];
            }
            else if (source is IGH_QuickCast)
            {
                var param = Owner as VRayMaterialProjectFloatingParam;
                if (param != null)
                    PrincipalPluginName = param[(source as IGH_QuickCast).QC_Int()];
            }

            return (PrincipalPluginName != null);
        }

        public override bool CastTo<T>(out T target)
        {
            if (typeof(T) == typeof(string))
            {
                // The name may be null here, and the cast still reports success.
                target = (T)(object)(PrincipalPluginName);
                return true;
            }
            else
                return base.CastTo(out target);
        }


        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);

            // Only the name is stored. The owner is not saved; the picker's Read restores it.
            writer.SetString("Material Name", PrincipalPluginName);

            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);

            PrincipalPluginName = reader.GetString("Material Name");

            return true;
        }

        internal void SetOwner(GH_ActiveObject component)
        {
            Owner = component;
            // A null owner leaves Guid.Empty as the key for register lookups.
            OwnerGuid = (Owner != null) ? Owner.InstanceGuid : Guid.Empty;
        }

        public override IGH_Goo Duplicate()
        {
            // Keeps the same owner and iteration, so the copy shares the picker's displacement
            // table.
            return new VRayMaterialProjectGoo(Owner, m_iteration) { PrincipalPluginName = PrincipalPluginName };
        }

        public override string PrincipalPluginName {
            get => localPrincipalPluginName; 
            protected set => localPrincipalPluginName = value;
            }

        /// <summary>
        /// Returns whatever AddToRenderer last recorded for this material name in the owner's
        /// table.
        /// </summary>
        public override string DisplacementPluginName => (Owner as VRayMaterialProjectFloatingParam).GetDisplacement(PrincipalPluginName);

        /// <summary>
        /// Mixing in Entropy gives a new hash after a scene material edit, even though the name
        /// stays the same, so dependants see a change.
        /// </summary>
        public override int Hash => VRayGlobal.GetHashCodeFromObjects(base.Hash, (Owner as VRayMaterialProjectFloatingParam).Entropy);
        public override IEnumerable<object> EnumParamHashSources
        { 
            get { 
                yield return PrincipalPluginName;
            }
        }
    }

    /// <summary>
    /// Option picker over the names of the materials in the open scene.
    /// </summary>
    public class VRayMaterialProjectFloatingParam : VRayOptionPicker<VRayMaterialProjectGoo>
    {
        public VRayMaterialProjectFloatingParam() : base("MtlProject", "Materials", "{D1D1DA59-93EF-4269-880F-EF9F1A2A3D5F}", Resource.Material_Doc, GH_Exposure.secondary)
        {
        }
        private void RhinoDoc_CloseDocument(Object sender, Rhino.DocumentEventArgs e)
        {
            // Emptying the cache makes every index resolve to null until Options is read again.
            m_CachedOptions = new string[0];
            PersistentData.Clear();
            VolatileData.Clear();
            ClearData();
            ExpireSolution(false);
            OnDisplayExpired(false);
        }

        private void Rhino_SceneMaterialChanged(object sender, SceneMaterialChangedEventArgs e)
        {
            // With nothing connected downstream there is nothing to refresh.
            if (Recipients.Count == 0)
                return;

            bool changed = false;
            foreach (IGH_Goo goo in VolatileData.AllData(true))
            {
                VRayMaterialProjectGoo project = goo as VRayMaterialProjectGoo;
                if (project != null)
                    if (project.PrincipalPluginName == e.MaterialName)
                    {
                        // One value naming the material is enough, so Entropy is bumped once.
                        changed = true;
                        break;
                    }
            }
            if (changed)
            {
                Entropy++;
                ExpireSolution(true);
            }
        }
        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            RhinoDoc.CloseDocument += RhinoDoc_CloseDocument;
            VRayInterface.SceneMaterialChanged += Rhino_SceneMaterialChanged;
        }
        public override void RemovedFromDocument(GH_Document document)
        {
            base.RemovedFromDocument(document);
            RhinoDoc.CloseDocument -= RhinoDoc_CloseDocument;
            VRayInterface.SceneMaterialChanged -= Rhino_SceneMaterialChanged;
        }

        public override string[] Options {
            get {
                // The cache is refreshed only when VfRLoaded is true; otherwise the last list
                // stays. The indexer and both casts read the cache, so their results depend on
                // when Options was last read.
                if (VRayGlobal.VfRLoaded)
                {
                    m_CachedOptions = VRayInterface.GetMaterialNames().ToArray();
                }
                return m_CachedOptions; 
                }
        }

        public string this[int idx]
        {
            get =>
                (idx < 0 || idx >= m_CachedOptions.Length)
                   ? null
                   : m_CachedOptions[idx];
        }
        public int Entropy { get; private set; }

        protected override VRayMaterialProjectGoo InstantiateT() => new VRayMaterialProjectGoo(this);
        protected override int CastTo(VRayMaterialProjectGoo source)
        {
            if (source == null)
                return -1;

            // Array.IndexOf returns -1 for a name that is no longer cached, the same as for a null
            // goo.
            return Array.IndexOf(m_CachedOptions, source.PrincipalPluginName);
        }

        protected override VRayMaterialProjectGoo CastFrom(int source)
        { 
            if (source < 0 || source >= m_CachedOptions.Length)
                return null;

            var goo = new VRayMaterialProjectGoo(this);
            goo.CastFrom(m_CachedOptions[source]);
            return goo; 
        }

        /// <summary>
        /// Maps material name to displacement plugin name, filled during export.
        /// </summary>
        readonly DictionaryEx<string> Displacements = new DictionaryEx<string>();

        protected override void OnVolatileDataCollected()
        {
            // Duplicates and null names can appear in this list when several values pick the same
            // material or fail to cast.
            List<string> UsedNames = new List<string>();

            foreach (IGH_Goo goo in VolatileData.AllData(true))
            {
                VRayMaterialProjectGoo project = goo as VRayMaterialProjectGoo;
                if (project != null)
                {
                    UsedNames.Add(project.PrincipalPluginName);
                }
            }

            // Names not currently held by any value are passed over, so displacement entries tied
            // to unused materials can be purged.
            Displacements.PurgeUnused(UsedNames);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            base.Read(reader);

            // Goo values read from file have no owner, and they need this picker for index casts
            // and displacement lookups.
            foreach (IGH_Goo goo in PersistentData.AllData(true))
            {
                VRayMaterialProjectGoo project = goo as VRayMaterialProjectGoo;
                if (project != null)
                    project.SetOwner(this);
            }
            return true;
        }

        public string GetDisplacement(string material) => Displacements[material];

        public void SetDisplacement(string material, string displacement)
        {
            Displacements[material] = displacement;
        }

    }
}
