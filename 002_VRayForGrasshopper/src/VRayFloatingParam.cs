/*
 * An abstract persistent parameter that holds items of goo type T and exposes its first item as a
 * selection of type C, converting between the two through the goo casts. SetSelection writes one
 * value or a sequence into both persistent and volatile data at path {0}, then either expires the
 * solution or, when locked, only redraws. The context menu is built here in a fixed order, and two
 * flags saved with the document gate its manage-collection and extract entries. Prompting from the
 * menu is disabled, so values arrive only through SetSelection, wires or stored data.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Grasshopper.GUI;

using Rhino.Geometry;
using Grasshopper.Kernel.Attributes;

namespace VRayForGrasshopper
{
    public abstract class VRayFloatingParam<T, C> : GH_PersistentParam<T>, IExtractable
        where T : class, IGH_Goo, new()
    {
        /// <summary>
        /// Name, nickname and description are looked up in the resource table under the given key
        /// plus fixed suffixes; the key is kept so copies can repeat the lookup.
        /// </summary>
        protected VRayFloatingParam(string resource, string subCategory, string guid, Bitmap icon = null,
            GH_Exposure exposure = GH_Exposure.primary)
            : base(
                  Resource.ResourceManager.GetString(resource + "_Name"), 
                  Resource.ResourceManager.GetString(resource + "_Nickname"), 
                  Resource.ResourceManager.GetString(resource + "_Description"), "V-Ray", subCategory)
        {
            Access = GH_ParamAccess.item;
            classGuid = new Guid(guid);
            
            HasExtractParameterMenu = true;
            HasManageCollectionMenu = true;

            this.icon = icon;
            this.exposure = exposure;

            m_Resource = resource;
        }
        /// <summary>
        /// Rebuilds from the same resource key, subcategory, GUID and icon, always with primary
        /// exposure, then copies both data stores, the menu flags and the names.
        /// </summary>
        protected VRayFloatingParam(VRayFloatingParam<T, C> other)
            : this(other.m_Resource, other.SubCategory, other.classGuid.ToString(), other.icon, GH_Exposure.primary)
        {
            
            (VolatileData as GH_Structure<T>).MergeStructure(other.VolatileData as GH_Structure<T>);
            PersistentData.MergeStructure(other.PersistentData);

            HasExtractParameterMenu = other.HasExtractParameterMenu;
            HasManageCollectionMenu = other.HasManageCollectionMenu;

            Name = other.Name;
            NickName = other.NickName;
            Description = other.Description;
        }

        public override GH_Exposure Exposure
        {
            get
            {
                return exposure;
            }
        }

        private readonly string m_Resource;
        Guid classGuid;

        public override Guid ComponentGuid
        {
            get
            {
                return classGuid;
            }
        }


        readonly Bitmap icon;
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return icon;
            }
        }

        readonly GH_Exposure exposure;
        

        /// <summary>
        /// Reads the first item of the first volatile branch if there is one, then the first
        /// persistent item, and falls back to InvalidSelection when both are empty; an item that
        /// does not cast to C yields default(C).
        /// </summary>
        public virtual C Selection
        {
            get
            {
                if (VolatileDataCount > 0)
                    return CastTo(VolatileData.StructureProxy[0][0] as T);
                else if(PersistentDataCount > 0)
                    return CastTo(PersistentData.get_FirstItem(false));
                else
                    return InvalidSelection;
            }
        }

        protected virtual C CastTo(T source)
        {
            C result;
            return (source == null || !source.CastTo<C>(out result)) ? default(C) : result;
        }

        /// <summary>
        /// The cast result is ignored, so a value that T cannot take still yields a new T rather
        /// than null.
        /// </summary>
        protected virtual T CastFrom(C source)
        {
            T result = new T();
            result.CastFrom(source);
            return result;
        }

        protected virtual C InvalidSelection { get { return default(C); } }

        public virtual bool HasExtractParameterMenu { get; set; }
        public virtual bool HasManageCollectionMenu { get; set; }

        /// <summary>
        /// Both prompts cancel, so the set-one and set-multiple menu entries change nothing for
        /// these parameters.
        /// </summary>
        protected override GH_GetterResult Prompt_Plural(ref List<T> values)
        {
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Singular(ref T value)
        {
            return GH_GetterResult.cancel;
        }
        /// <summary>
        /// Any IEnumerable&lt;C&gt; is stored as a list; any other value is cast to C directly,
        /// which throws an InvalidCastException for an unrelated type.
        /// </summary>
        public virtual bool SetSelection(object value)
        {
            VolatileData.Clear();

            T single = default(T);
            List<T> list = null;
            if (value is IEnumerable<C>)
            {
                var type = value as IEnumerable<C>;
                list = new List<T>();
                foreach (var item in type)
                {
                    list.Add(CastFrom(item));
                }

                // Persistent and volatile data are both set so that Selection returns the new
                // value right away, before any solve.
                VRayGlobal.ClearAndSetPersistentData(this, list);
                AddVolatileData(new GH_Path(0), 0, list);
            }
            else
            {
                single = CastFrom((C)value);
                VRayGlobal.ClearAndSetPersistentData(this, single);
                AddVolatileData(new GH_Path(0), 0, single);
            }

            // A locked parameter does not solve, so only its display is refreshed.
            if(!Locked)
            {
                ExpireSolution(true);
            }
            else
            {
                OnDisplayExpired(true);
            }

            // When the parameter belongs to a component and the solve left its volatile data
            // empty, the persistent copy is dropped and the value is put back into volatile data
            // only.
            if (Kind != GH_ParamKind.floating && VolatileDataCount == 0)
            {
                PersistentData.Clear();
                if (value is IEnumerable<C>)
                    AddVolatileData(new GH_Path(0), 0, list);
                else
                    AddVolatileData(new GH_Path(0), 0, single);
            }

            return true;
        }

        /// <summary>
        /// Builds the whole menu itself: floating parameters get the editable name and enable
        /// entries, component parameters the plain name, wire display appears only for inputs, and
        /// disconnect appears only when wires exist, otherwise a separator.
        /// </summary>
        public override bool AppendMenuItems(ToolStripDropDown menu)
        {

            if (Kind == GH_ParamKind.floating)
            {
                Menu_AppendObjectNameEx(menu);
                Menu_AppendEnableItem(menu);
            }
            else
            {
                Menu_AppendObjectName(menu);
            }
            GH_DocumentObject.Menu_AppendSeparator(menu);

            // Runtime data
            Menu_AppendRuntimeMessages(menu);
            if (Kind == GH_ParamKind.input)
                Menu_AppendWireDisplay(menu);   // Only for param input
            if (Recipients.Count > 0 || SourceCount > 0)
                Menu_AppendDisconnectWires(menu);
            else
                GH_DocumentObject.Menu_AppendSeparator(menu);
            // A separator follows the custom entries only if AppendAdditionalMenuItems actually
            // added some, which is detected by comparing item counts.
            int num = menu.Items.Count;
            AppendAdditionalMenuItems(menu);
            if (menu.Items.Count > num)
                GH_DocumentObject.Menu_AppendSeparator(menu);
            var stripMenuItem = Menu_CustomSingleValueItem();
            if (stripMenuItem != null)
                menu.Items.Add(stripMenuItem);

            var toolStripMenuItem = Menu_CustomMultiValueItem();
            if (toolStripMenuItem != null)
                menu.Items.Add(toolStripMenuItem);

            if(HasManageCollectionMenu)
                Menu_AppendManageCollection(menu);
            
            GH_DocumentObject.Menu_AppendSeparator(menu);
            Menu_AppendDestroyPersistent(menu);
            // Extraction is offered only on component inputs with the flag set.
            if (Kind == GH_ParamKind.input && HasExtractParameterMenu)
                Menu_AppendExtractParameter(menu);
            GH_DocumentObject.Menu_AppendSeparator(menu);
            Menu_AppendObjectHelp(menu);
            return true;
        }

        /// <summary>
        /// Occurs when the Default menu is opening. This method allows for more object-specific custom menu items.
        /// Note that a separator and the default runtime messages will appear either before or below the custom items.
        /// </summary>
        /// <param name="menu">Menu which has just been created with all default items.</param>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
        }

        /// <summary>
        /// Creates a Menu item that can be used to extract the current datatree as a Grasshopper Parameter
        /// </summary>
        /// <param name="menu"></param>
        protected override void Menu_AppendExtractParameter(ToolStripDropDown menu)
        {
            if (Kind != GH_ParamKind.input)
                return;

            // The entry is shown but disabled while the input has sources.
            ToolStripMenuItem item = new ToolStripMenuItem(Resource.FloatingParam_Menu_ExtractParam, null, OnExtractParameter)
            {
                Enabled = SourceCount == 0
            };

            menu.Items.Add(item);
}

        protected virtual void OnExtractParameter(object sender, EventArgs ea)
        {
        }
        /// <summary>
        /// Runs the extract handler with a null sender and null arguments; the handler here does
        /// nothing until a subclass overrides it.
        /// </summary>
        public void ExtractParameter()
        {
            OnExtractParameter(null, null);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            base.Read(reader);

            // Volatile data is dropped after the base read, so only persistent data remains until
            // the next solve.
            VolatileData.Clear();
            HasExtractParameterMenu = reader.GetBoolean("Has Extract Parameter");
            HasManageCollectionMenu = reader.GetBoolean("Has Manage Collection");

            return true;
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            base.Write(writer);
            // Writes the same two keys that Read expects.
            writer.SetBoolean("Has Extract Parameter", HasExtractParameterMenu);
            writer.SetBoolean("Has Manage Collection", HasManageCollectionMenu);
            return true;
        }
    }
}
