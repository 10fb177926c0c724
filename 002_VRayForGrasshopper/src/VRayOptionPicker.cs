/*
 * Provides a floating Grasshopper parameter whose value is an index into a list of option strings,
 * chosen from a context-menu submenu. Each instance keeps its option list and a version number.
 * The copy constructor copies both, and Write and Read store them in the document. Clicking a menu
 * item stamps the current version, stores the item's index as the selection and, for floating
 * params, redraws the canvas. Extracting an output param creates a copy, places it left of the
 * original and wires it in as the original's source.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace VRayForGrasshopper
{
    /// <summary>
    /// This is the base class for any floating parameter that lets the user choose from a certain
    /// list of options.
    /// </summary>
    public class VRayOptionPicker<T> : VRayFloatingParam<T, int> where T : class, IGH_Goo, new()
    {
        /// <summary>
        /// Version stamped on instances created or edited now; Read stores -1 when a document has
        /// no Version entry, so OlderVersion reports those as older.
        /// </summary>
        private const int CurrentVersion = 1;

        #region Variables

        /// <summary>
        /// Index reported by InvalidSelection only while it lies inside the option list; -1 means
        /// resetting is not allowed.
        /// </summary>
        protected int m_DefaultSelection;
        /// <summary>
        /// Option labels in menu order; a menu item's position in this array is the selection value
        /// that item sets.
        /// </summary>
        public string[] m_CachedOptions;
        /// <summary>
        /// Saved with the document and compared against CurrentVersion by OlderVersion.
        /// </summary>
        private int version;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for pos param
        /// </summary>
        public VRayOptionPicker()
            : this(new string[] { }, -1)
        { 
        }

        /// <summary>
        /// Main constructor
        /// </summary>
        /// <param name="options">All the possible values for this param.</param>
        /// <param name="default">Reset to this value when "Reset" is pressed. -1 means don't allow resetting.</param>
        public VRayOptionPicker(string[] options, int @default = 0)
            : this("OP", "", "{7B7E728A-E481-4EBC-947B-EDDD1BEBBB9B}", Resource.Selectbox)
        {
            m_CachedOptions = options;
            m_DefaultSelection = @default;

            // Applies the default immediately, so a picker built with default 0 starts on the
            // first option, while -1 sets the selection to -1.
            SetSelection(@default);
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other"></param>
        public VRayOptionPicker(VRayOptionPicker<T> other)
            : base(other)
        {
            m_CachedOptions = other.m_CachedOptions;
            m_DefaultSelection = other.m_DefaultSelection;

            version = other.version;
        }

        /// <summary>
        /// Every other constructor chains here: no options, no reset default and the current
        /// version, with the manage-collection menu hidden and the extract-parameter item shown.
        /// </summary>
        public VRayOptionPicker(string resource, string subCategory, string guid, Bitmap icon = null, GH_Exposure exposure = GH_Exposure.hidden)
            : base(resource, subCategory, guid, icon, exposure)
        {
            m_CachedOptions = new string[] { };
            HasManageCollectionMenu = false;
            HasExtractParameterMenu = true;

            m_DefaultSelection = -1;
            version = CurrentVersion;
        }

        #endregion

        #region Methods

        public override void CreateAttributes()
        {
            m_attributes = new VRayOptionPickerAttributes<T>(this);
        }

        /// <summary>
        /// Adds one item per option in order, all routed to OnSetOption, then checks the item at
        /// the current selection; a selection of -1 or past the end leaves nothing checked. The
        /// index check assumes the collection starts empty, as a fresh submenu does.
        /// </summary>
        public virtual void CreateOptionsMenu(ToolStripItemCollection collection)
        {
            foreach (var option in Options)
            {
                collection.Add(option, null, OnSetOption);
            }
            var selected = Selection;
            if (selected >= 0 && selected < collection.Count)
            {
                var item = collection[selected] as ToolStripMenuItem;
                if (item != null)
                {
                    item.Checked = true;
                }
            }
        }

        protected override int InvalidSelection
        {
            get
            {
                // Example: with three options, a default of 1 gives 1, while a default of 3 or -1
                // gives -1.
                if (m_DefaultSelection < 0 || m_DefaultSelection >= m_CachedOptions.Length) return -1;
                return m_DefaultSelection;
            }
        }

        protected virtual void OnSetOption(object sender, EventArgs args)
        {
            var tsmi = sender as ToolStripMenuItem;
            if (tsmi == null)
                return;

            // Any manual choice marks the param as current-version, so OlderVersion is false after
            // a user edit.
            UpdateVersion();

            // The item's index in its owning strip equals the option index because
            // CreateOptionsMenu adds items in Options order.
            SetSelection(tsmi.Owner.Items.IndexOf(tsmi));

            if (Kind == GH_ParamKind.floating)
            {
                base.OnDisplayExpired(true);
            }
        }

        protected override ToolStripMenuItem Menu_CustomSingleValueItem()
        {
            // No options means no submenu at all; otherwise the item is disabled while the param
            // has sources.
            if (m_CachedOptions.Length == 0)
            {
                return null;
            }

            var item = new ToolStripMenuItem(Resource.OptionPicker_Menu_SetOption)
            {
                Enabled = SourceCount == 0
            };

            CreateOptionsMenu(item.DropDownItems);
            return item;
        }

        protected override void OnExtractParameter(object sender, EventArgs ea)
        {
            // Only input params can be extracted; for any other kind the menu item does nothing.
            if (Kind != GH_ParamKind.input)
                return;

            VRayOptionPicker<T> vop = new VRayOptionPicker<T>(this);

            var doc = OnPingDocument();

            // If the document rejects the copy, nothing is wired, moved or changed.
            bool flag = doc.AddObject(vop, false, int.MaxValue);
            if (!flag)
            {
                return;
            }

            // turn off extract option, so people don't create loops
            vop.HasExtractParameterMenu = false;

            // Places the copy 50 units further left than its own width from this param's pivot, at
            // the same height.
            vop.Attributes.Pivot = new PointF((float)(Attributes.Pivot.X - vop.Attributes.Bounds.Width - 50), (float)Attributes.Pivot.Y);

            // Both params replace their persistent data with their current volatile data before
            // the wiring is added.
            PersistentData.Clear();
            PersistentData.MergeStructure(VolatileData as Grasshopper.Kernel.Data.GH_Structure<T>);

            vop.PersistentData.Clear();
            vop.PersistentData.MergeStructure(vop.VolatileData as Grasshopper.Kernel.Data.GH_Structure<T>);

            // Connect the extracted param as source
            this.Sources.Add(vop);

            // Connect original param as its recipient
            vop.Recipients.Add(this);

            vop.Attributes.ExpireLayout();
            vop.OnDisplayExpired(true);

            OnDisplayExpired(true);
        }
        #endregion

        #region I/O *.3dm Serialization

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Base data goes first; the option count precedes the indexed Options entries so Read
            // can size its array before reading them.
            base.Write(writer);
            var options = m_CachedOptions;
            writer.SetInt32("OptionsLength", options.Length);
            for (int i = 0; i < options.Length; ++i)
            {
                writer.SetString("Options", i, options[i]);
            }
            writer.SetInt32("Version", version);
            return true;
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            base.Read(reader);
            int optionsLength = reader.GetInt32("OptionsLength");
            m_CachedOptions = new string[optionsLength];
            for (int i = 0; i < optionsLength; ++i)
            {
                m_CachedOptions[i] = reader.GetString("Options", i);
            }
            // A missing Version entry yields -1, which OlderVersion treats as older than
            // CurrentVersion.
            if (!reader.TryGetInt32("Version", ref version))
            {
                version = -1;
            }

            ClearRuntimeMessages();

            return true;
        }

        public bool OlderVersion { get { return version < CurrentVersion; } }

        public void UpdateVersion()
        {
            version = CurrentVersion;
        }

        #endregion

        /// <summary>
        /// Virtual so subclasses can supply other options; menus are built from this, while
        /// InvalidSelection and Menu_CustomSingleValueItem read m_CachedOptions directly.
        /// </summary>
        public virtual string[] Options
        {
            get
            {
                return m_CachedOptions;
            }
        }
    }

    /// <summary>
    /// Concrete picker holding GH_Integer values, built through the parameterless constructor with
    /// no options and no reset default.
    /// </summary>
    public class VRayOptionPickerFloatingParam : VRayOptionPicker<GH_Integer>
    {
        public VRayOptionPickerFloatingParam()
            : base()
        { }
    }
}
