/*
 * Holds file paths as goo values and lets the user choose them through an open or save dialog. The
 * file also defines a string goo for paths, its property-grid proxy, and the attributes that draw
 * the parameter. Double-clicking the drawn parameter calls ShowFileDialog, which writes the chosen
 * names into FilePaths. That setter replaces the persistent data and expires the layout and the
 * solution, and the attributes then read FilePath back to show only the file name. FilePaths
 * prefers volatile data over persistent data, and the picker kind, filter and multi-selection flag
 * are saved and restored with the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Drawing.Design;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;

namespace VRayForGrasshopper
{
    public class VRayFilePicker<T> : VRayPicker<T> where T : class, IGH_Goo
    {
        /// <summary>
        /// Defaults to an open dialog with an all-files filter and multiple selection allowed.
        /// </summary>
        public VRayFilePicker()
            :this(FilePickerType.Open, "All Files (*.*)|*.*", true)
        {
        }

        public VRayFilePicker(FilePickerType type, string fileTypes, bool multiple = false)
            : base("FilePicker", "FP", "FilePciker", "V-Ray", "")
        {
            PickerType = type;
            FileTypes = fileTypes;
            // Save dialogs never allow multiple selection, whatever is passed; for example (Save,
            // filter, true) still leaves MultipleFiles false.
            MultipleFiles =  type != FilePickerType.Save ? multiple : false;
        }

        /// <summary>
        /// Copies the data through the base and then the three dialog settings, so a duplicate
        /// opens the same kind of dialog with the same filter.
        /// </summary>
        public VRayFilePicker(VRayFilePicker<T> other)
            : base(other)
        {
            FileTypes = other.FileTypes;
            MultipleFiles = other.MultipleFiles;
            PickerType = other.PickerType;
        }

        public override void CreateAttributes()
        {
            // Replaces the default attributes so the parameter is drawn as a nickname tag followed
            // by a box showing the chosen file name.
            m_attributes = new VRayFilePickerAttributes<T>(this);
        }

        public override Guid ComponentGuid { get { return new Guid("{FE1C0284-A6DF-410B-A9EC-76F29598AF7D}"); } }
        protected override Bitmap Internal_Icon_24x24 { get { return Resource.Open; } }

        /// <summary>
        /// Returns false without showing anything when wires feed the parameter or the picker kind
        /// is neither open nor save; otherwise it shows the dialog and returns true even when the
        /// user cancels.
        /// </summary>
        public virtual bool ShowFileDialog()
        {
            if (SourceCount > 0)
                return false;

            FileDialog dlg;
            switch (PickerType)
            {
                case FilePickerType.Open:
                    dlg = new OpenFileDialog() { Multiselect = MultipleFiles };
                    break;
                case FilePickerType.Save:
                    dlg = new SaveFileDialog();
                    break;
                default:
                    return false;
            }

            // Seeds the dialog with the folder and file name of the current first path, so
            // reopening starts at the last pick.
            var filePath = FilePath;
            if (!String.IsNullOrEmpty(filePath))
            {
                dlg.InitialDirectory = Path.GetDirectoryName(filePath);
                dlg.FileName = Path.GetFileName(filePath);
            }
            dlg.Filter = FileTypes;

            // Only an OK result replaces the data; cancelling keeps the existing paths.
            if (dlg.ShowDialog() == DialogResult.OK)
                FilePaths = dlg.FileNames;
            dlg.Dispose();
            
            return true;
        }

        /// <summary>
        /// The extra-values menu entry is shown only for open pickers with multiple selection; save
        /// and single-file pickers skip it.
        /// </summary>
        protected override void Menu_AppendPromptMore(ToolStripDropDown menu)
        {
            if(PickerType == FilePickerType.Open && MultipleFiles)
                base.Menu_AppendPromptMore(menu);
        }

        /// <summary>
        /// Same gate as the extra-values menu: only multi-select open pickers offer collection
        /// management.
        /// </summary>
        protected override void Menu_AppendManageCollection(ToolStripDropDown menu)
        {
            if (PickerType == FilePickerType.Open && MultipleFiles)
                base.Menu_AppendManageCollection(menu);
        }

        /// <summary>
        /// Returns every value that casts to a non-null string, taken from volatile data if at
        /// least one cast succeeds there and otherwise from persistent data; the result is an empty
        /// array when neither store has one.
        /// </summary>
        public string[] FilePaths
        {
            get
            {
                List<string> results = new List<string>();
                foreach (var value in VolatileData.AllData(true))
                {
                    string path;
                    if (value.CastTo<string>(out path) && path != null)
                        results.Add(path);
                }

                if (results.Count > 0)
                    return results.ToArray();

                foreach (var value in PersistentData.AllData(true))
                {
                    string path;
                    if (value.CastTo<string>(out path) && path != null)
                        results.Add(path);
                }

                return results.ToArray();
            }
            set
            {
                // Both stores are cleared before rebuilding so old paths never mix with the new
                // ones.
                PersistentData.Clear();
                VolatileData.Clear();

                var results = new List<T>();
                foreach (var path in value)
                {
                    // Builds one T per path, in input order.
                    var newValue = InstantiateT();
                    if (!newValue.CastFrom(path))
                        newValue = default(T);

                    results.Add(newValue);
                }
            
                // An empty array leaves both stores empty and raises no persistent-data change
                // event, but the layout and the solution are still expired below.
                if(results.Count > 0)
                {
                    PersistentData.AppendRange(results);
                    OnObjectChanged(GH_ObjectEventType.PersistentData);
                }

                // Relayout is needed because the shown file name, and with it the box width, may
                // change.
                if (Attributes != null)
                    Attributes.ExpireLayout();

                // Expiring downstream objects and the solution makes recipients recompute with the
                // new paths.
                ExpireDownStreamObjects();
                ExpireSolution(true);
            }
        }

        public string FilePath
        {
            get
            {
                var files = FilePaths;
                // Returns the first path made absolute with Path.GetFullPath, which resolves a
                // relative path against the current directory, or an empty string when there are
                // no paths.
                return files.Length > 0 && !String.IsNullOrEmpty(files[0]) ? Path.GetFullPath(files[0]) : "";
                
            }
            set
            {
                // Setting a single path replaces all existing paths with just that one.
                FilePaths = new string[] { value };
            }
        }

        public string FileTypes { get; set; }
        public bool MultipleFiles { get; set; }
        public FilePickerType PickerType { get; set; }

        /// <summary>
        /// The keys written here must match those read in Read; the picker kind is stored as its
        /// integer value.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetInt32("File Picker", (int)PickerType);
            writer.SetBoolean("Multiple Files", MultipleFiles);
            writer.SetString("File Types", FileTypes);
            return true;
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            base.Read(reader);
            // Reads the same three keys that Write stores, after the base has restored the data.
            PickerType = (FilePickerType)reader.GetInt32("File Picker");
            MultipleFiles = reader.GetBoolean("Multiple Files");
            FileTypes = reader.GetString("File Types");
            return true;
        }

        // One file through the same dialog as Prompt_Plural.
        protected override GH_GetterResult Prompt_Singular(ref T value)
        {
            List<T> values = null;
            var result = Prompt_Plural(ref values);
            if (values?.Count > 0)
                value = values[0];
            return result;
        }

        /// <summary>
        /// Serves the extra-values menu entry: it opens a dialog in the folder of the current first
        /// path and appends to values every selected file that T can cast from, creating the list
        /// if it is null.
        /// </summary>
        protected override GH_GetterResult Prompt_Plural(ref List<T> values)
        {
            var dlg = new OpenFileDialog() { Multiselect = MultipleFiles, Filter = FileTypes };
            var filePath = FilePath;
            if (!String.IsNullOrEmpty(filePath))
            {
                dlg.InitialDirectory = Path.GetDirectoryName(filePath);
            }

            if (dlg.ShowDialog() != DialogResult.OK)
            {
                dlg.Dispose();
                return GH_GetterResult.accept;
            }

            if (values == null)
                values = new List<T>();

            foreach (var fileName in dlg.FileNames)
            {
                var path = InstantiateT();
                if (path.CastFrom(fileName))
                    values.Add(path);
            }
            dlg.Dispose();

            return GH_GetterResult.success;
        }
    }

    /// <summary>
    /// A plain string goo that labels its value as a path and is edited through the path proxy in
    /// property editors.
    /// </summary>
    public class VRayPathString : GH_String
    {
        public VRayPathString()
        {
        }
        public VRayPathString(string s)
            : base(s)
        {
        }
        public VRayPathString(VRayPathString other)
            : base(other)
        {
        }
        public override string TypeDescription
        {
            get
            {
                return "A string denoting a file path";
            }
        }

        public override string TypeName
        {
            get
            {
                return "Path";
            }
        }

        /// <summary>
        /// Duplicate returns the same type so copies keep the path label and the proxy.
        /// </summary>
        public override IGH_Goo Duplicate()
        {
            return new VRayPathString(this);
        }

        public override IGH_GooProxy EmitProxy()
        {
            return new VRayGraphicsPathProxy(this);
        }

    }

    /// <summary>
    /// Closes the generic picker over VRayPathString so it can be used without naming a goo type.
    /// </summary>
    public class VRayDefaultFilePicker : VRayFilePicker<VRayPathString>
    {
        public VRayDefaultFilePicker() { }
        public VRayDefaultFilePicker(VRayDefaultFilePicker other) : base(other) { }
        public VRayDefaultFilePicker(FilePickerType type, string fileTypes, bool multiple = false)
            :base(type, fileTypes, multiple)
        {

        }
    }

    /// <summary>
    /// Draws the owner as a black capsule holding its nickname, followed by a selection box holding
    /// the current file name, with an output grip.
    /// </summary>
    class VRayFilePickerAttributes<T> : GH_FloatingParamAttributes
        where T : class, IGH_Goo
    {
        public VRayFilePickerAttributes(VRayFilePicker<T> owner)
            : base(owner)
        {
        }

        RectangleF HeadingRect;
        RectangleF SelectionRect;

        /// <summary>
        /// Each text size is padded by 6 by 4 and rounded up to an even number; for example, a 47
        /// by 13 measurement becomes 53 by 17 and then 54 by 18.
        /// </summary>
        protected override void Layout()
        {
            base.Layout();

            Size measuredHeaderSize = GH_FontServer.MeasureString(Owner.NickName, VRayGlobal.StandardFont);
            measuredHeaderSize.Width += 6;
            measuredHeaderSize.Height += 4;
            measuredHeaderSize.Width = (measuredHeaderSize.Width + 1) & ~1;
            measuredHeaderSize.Height = (measuredHeaderSize.Height + 1) & ~1;
            HeadingRect.Location = Bounds.Location;
            HeadingRect.Size = new SizeF(measuredHeaderSize.Width, measuredHeaderSize.Height);
            Size measuredSize = GH_FontServer.MeasureString(Text, VRayGlobal.StandardFont);
            measuredSize.Width += 6;
            measuredSize.Height += 4;
            measuredSize.Width = (measuredSize.Width + 1) & ~1;
            measuredSize.Height = (measuredSize.Height + 1) & ~1;
            // The shared height is the largest of the base bounds, the header text and the
            // file-name text, and both rectangles use it.
            float height = HeadingRect.Height = Math.Max(Bounds.Height, Math.Max(HeadingRect.Height, measuredSize.Height));


            SelectionRect.Location = HeadingRect.Location;
            // The selection box is at least 150 wide and sits directly to the right of the header.
            SelectionRect.Size = new SizeF((float)Math.Max(150, measuredSize.Width), height);

            SelectionRect.Offset(HeadingRect.Width, 0);

            // The bounds never shrink below what the base layout produced; they only grow to fit
            // both rectangles side by side.
            var width = Math.Max(Bounds.Width, HeadingRect.Width + SelectionRect.Width);
            Bounds = new RectangleF(Bounds.Location, new SizeF(width, height));

        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel == GH_CanvasChannel.Objects)
            {
                // Render header:
                using (var capsule = GH_Capsule.CreateTextCapsule(HeadingRect, HeadingRect, GH_Palette.Black, Owner.NickName, VRayGlobal.StandardFont, new int[] { 3, 0, 0, 3 }, 0))
                {
                    capsule.Render(graphics, false, false, false);
                }

                // Layout selection box:
                var palette = GH_Palette.Normal;
                // The box switches to the warning or error palette when the owner has such a
                // runtime message; other levels keep the normal palette.
                switch (Owner.RuntimeMessageLevel)
                {
                    case GH_RuntimeMessageLevel.Warning: palette = GH_Palette.Warning; break;
                    case GH_RuntimeMessageLevel.Error: palette = GH_Palette.Error; break;
                }

                RectangleF messageArea = SelectionRect;
                messageArea.Offset(3, 0); //add some padding to left side

                using (GH_Capsule capsule = GH_Capsule.CreateTextCapsule(SelectionRect, messageArea, palette, Text, VRayGlobal.StandardFont, GH_Orientation.vertical_center, new int[] { 0, 3, 3, 0 }, 0))
                {
                    // The grip sits at half the bounds height, level with the middle of the box.
                    capsule.AddOutputGrip(Bounds.Top + Bounds.Height / 2.0f);
                    capsule.Render(graphics, Selected, Owner.Locked, true);
                }
            }
            else
            {
                // Every channel other than objects is drawn by the base attributes.
                base.Render(canvas, graphics, channel);
            }
        }

        /// <summary>
        /// The base handler always runs first, but its result is returned only when ShowFileDialog
        /// declines, for example when wires feed the parameter.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            var caller = Owner as VRayFilePicker<T>;
            var result = base.RespondToMouseDoubleClick(sender, e);
            return caller.ShowFileDialog() ? GH_ObjectResponse.Handled : result;
        }

        /// <summary>
        /// Shows only the file name of the first path, or an empty string when no path is set.
        /// </summary>
        public string Text
        {
            get
            {
                var caller = Owner as VRayFilePicker<T>;
                var path = caller.FilePath;
                return !String.IsNullOrEmpty(path) ? Path.GetFileName(path) : "";
            }
        }
    }

    /// <summary>
    /// Exposes a goo's string value in the property grid with a file-name editor; reads and writes
    /// go straight through the goo's CastTo and CastFrom.
    /// </summary>
    internal class VRayGraphicsPathProxy : IGH_GooProxy
    {
        public VRayGraphicsPathProxy(IGH_Goo owner)
        {
            ProxyOwner = owner;
        }

        [System.ComponentModel.Category("File Name")]
        [System.ComponentModel.Description("The file path")]
        [System.ComponentModel.Editor(typeof(GraphicsFileNameEditor), typeof(UITypeEditor))]
        [System.ComponentModel.RefreshProperties(System.ComponentModel.RefreshProperties.All)]
        public virtual string FileName
        {
            get
            {
                string result;
                // Returns null when the owner cannot cast to a string.
                return ProxyOwner.CastTo<string>(out result) ? result : null;
            }
            set
            {
                ProxyOwner.CastFrom(value);
            }
        }

        [System.ComponentModel.Description("Description of target data type")]
        public string TypeDescription
        {
            get
            {
                return ProxyOwner.TypeDescription;
            }
        }

        [System.ComponentModel.Description("Name of target data type")]
        public string TypeName
        {
            get
            {
                return ProxyOwner.TypeName;
            }
        }

        [System.ComponentModel.Description("Number of characters")]
        public int Length
        {
            get
            {
                return this.FileName.Length;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public IGH_Goo ProxyOwner { get; private set; }

        public bool Valid
        {
            get
            {
                return ProxyOwner.IsValid;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public string UserString
        {
            get
            {
                return FileName;
            }
            set
            {
                FileName = value;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public bool IsParsable
        {
            get
            {
                return true;
            }
        }


        #region Functions

        public void Construct()
        {
        }

        public string FormatInstance()
        {
            return FileName;
        }

        /// <summary>
        /// Text typed into the grid is stored through the FileName setter and always reports
        /// success.
        /// </summary>
        public bool FromString(string @in)
        {
            FileName = @in;
            return true;
        }

        public string MutateString(string @in)
        {
            return @in;
        }

        #endregion


    }


}
