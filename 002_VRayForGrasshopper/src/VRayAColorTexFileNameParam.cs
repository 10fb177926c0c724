/*
 * A Grasshopper input parameter that carries the colour, number, path or texture values. It adds
 * right-click menu entries that set a single persistent value: a colour picker, a validated number
 * box and a file dialog. It also adds an entry that pulls the stored data out into a separate
 * floating parameter wired into this one. Each setter replaces both the persistent and the
 * volatile data with one item at path {0} and then expires the solution so downstream components
 * recompute.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Base;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Parameters.Hints;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;

namespace VRayForGrasshopper
{
    public class VRayAColorTexFileNameParam : GH_PersistentParam<VRayAColorTexFileNameGoo>
    {
        public VRayAColorTexFileNameParam()
            : base("AColorTexFileName", "ColorTex", "Float, AColor, Texture or Texture filename", "V-Ray", "")
        {
           
        }

        // Exposure overrides.
        public override GH_Exposure Exposure
        {
            // Hidden keeps the parameter off the toolbar.
            get { return GH_Exposure.hidden; }
        }

        protected override Bitmap Internal_Icon_24x24
        {
            get { return Resource.Tex_Generic; }
        }

        public override Guid ComponentGuid
        {
            // This GUID identifies the parameter in saved documents, so it must not change.
            get { return new Guid("{69FA6EA6-8D0C-4D70-ADAA-5829962EF59B}"); }
        }


        #region GUI
        protected override void Menu_AppendExtractParameter(ToolStripDropDown menu)
        {
            // The extract and set entries are enabled only while nothing is wired in (SourceCount
            // is 0), because wired input would override the stored values.
            Menu_AppendItem(menu, Resource.FloatingParam_Menu_ExtractParam, new EventHandler(OnExtractParameter), SourceCount == 0);
        }

        private void OnExtractParameter(object sender, EventArgs ea)
        {
            var param = new VRayAColorTexFileNameParam();
            // Copies both persistent and volatile data, so the extracted parameter shows the same
            // values at once, before any recompute.
            param.PersistentData.MergeStructure(this.PersistentData);
            (param.VolatileData as GH_Structure<VRayAColorTexFileNameGoo>).MergeStructure(this.VolatileData as GH_Structure<VRayAColorTexFileNameGoo>);

            param.Attributes = new GH_FloatingParamAttributes(param);
            param.Attributes.PerformLayout();
            // Places the new parameter to the left of this one, offset by its own width plus 50
            // pixels, at the same height.
            param.Attributes.Pivot = new PointF(Attributes.Pivot.X - param.Attributes.Bounds.Width - 50, Attributes.Pivot.Y);

            // Wiring is added on both sides, as a recipient on the new parameter and as a source
            // here, so the link is complete before the object joins the document.
            param.Recipients.Add(this);
            this.Sources.Add(param);

            if (OnPingDocument().AddObject(param, true))
            {
                param.Attributes.ExpireLayout();
                param.OnDisplayExpired(true);
                OnDisplayExpired(true);
            }
        }

        protected override void Menu_AppendPromptOne(ToolStripDropDown menu)
        {
            System.Drawing.Color defaultColor = System.Drawing.Color.White; // used if nothing is set, like a param called with a referenced component expecting that param as input AND there is nothing plugged into that param.
            string defaultColorPath = "";
            float defaultFloat = 0f;

            // Live data is preferred, and stored data is the fallback. Only the first item seeds
            // the menu defaults.
            var source = VolatileData.AllData(true).GetEnumerator() as IEnumerator<IGH_Goo>;
            var sourceStale = PersistentData.AllData(true).GetEnumerator() as IEnumerator<IGH_Goo>;
            IGH_Goo sourceOne = null;

            if (source.MoveNext())
                sourceOne = source.Current;
            else if (sourceStale.MoveNext())
                sourceOne = sourceStale.Current;

            if (sourceOne is VRayAColorTexFileNameGoo goo)
            {
                defaultColor = goo.Color.AsSystemColor();
                defaultColorPath = goo.FileName;
                defaultFloat = goo.Float;
            }

            var itemParent = Menu_AppendItem(menu, Resource.AColorTexFileName_Menu_Color, null, SourceCount == 0);
            Menu_AppendColourPicker(itemParent.DropDown, defaultColor, OnSetOneColor);

            // The number box starts with the current float. Validation writes the parsed number
            // onto the drop-down entry at index 1, which is kept in the text item's Tag. Clicking
            // that entry runs OnSetOneFloat.
            var item = Menu_AppendTextItem(Menu_AppendItem(menu, Resource.AColorTexFileName_Menu_Number, null, SourceCount == 0).DropDown, defaultFloat.ToString(), null, OnValidateOneFloat, true);
            var itemRef = item.GetCurrentParent().Items[1];
            itemRef.Click += OnSetOneFloat;
            item.Tag = itemRef;

            var item2 = Menu_AppendItem(menu, Resource.AColorTexFileName_Menu_Path, OnSetOneFileName, SourceCount == 0);
            // The previous path rides on the menu item's Tag so that the file dialog can open in
            // that folder.
            item2.Tag = defaultColorPath;
        }

        private void OnSetOneColor(object sender, GH_ColourPickerEventArgs e)
        {
            // The same goo instance goes into the persistent data and into volatile path {0} index
            // 0, so the new colour takes effect without waiting for a recompute.
            VolatileData.Clear();
            var goo = new VRayAColorTexFileNameGoo(e.Colour);
            VRayGlobal.ClearAndSetPersistentData(this, goo);
            AddVolatileData(new Grasshopper.Kernel.Data.GH_Path(0), 0, goo);
            this.ExpirePreview(refreshNow: true);
            this.ExpireDownStreamObjects();
            this.ExpireSolution(true);
        }

        private void OnSetOneFileName(object sender, EventArgs ea)
        {
            var openFileDialog = new OpenFileDialog()
            {
                Multiselect = false,
                Filter = Resource.FileTypeFilter_OpenAllGraphics
            };
            string path = (sender as ToolStripMenuItem).Tag as string;
            if (!String.IsNullOrEmpty(path))
            {
                // The dialog is seeded from the earlier path only when one exists.
                openFileDialog.InitialDirectory = System.IO.Path.GetDirectoryName(path);
                openFileDialog.FileName = System.IO.Path.GetFileName(path);
            }
            var result = openFileDialog.ShowDialog();
            string fileName = openFileDialog.FileName;
            openFileDialog.Dispose();
            if (result != DialogResult.OK)
                return;

            VolatileData.Clear();
            var goo = new VRayAColorTexFileNameGoo(fileName);
            VRayGlobal.ClearAndSetPersistentData(this, goo);
            AddVolatileData(new Grasshopper.Kernel.Data.GH_Path(0), 0, goo);
            this.ExpirePreview(refreshNow: true);
            this.ExpireDownStreamObjects();
            this.ExpireSolution(true);
        }

        private void OnValidateOneFloat(GH_MenuTextBox sender, string newText)
        {
            bool canConvert = VRayGlobal.ParseFloat(newText, out float num);
            // The XOR is true only when the current text colour disagrees with the parse result,
            // so the colour changes only on a transition between valid and invalid input.
            if (sender.TextBoxItem.ForeColor == SystemColors.WindowText ^ canConvert)
            {
                sender.TextBoxItem.ForeColor = canConvert ? SystemColors.WindowText : Color.Red;
            }
            (sender.TextBoxItem.Tag as ToolStripItem).Tag = (canConvert ? (object)num : null);
        }

        private void OnSetOneFloat(object sender, System.EventArgs e)
        {
            // Both data sets are cleared first. If the typed text was invalid, the parameter is
            // left empty, but the solution still expires.
            PersistentData.Clear();
            VolatileData.Clear();
            object src = (sender as ToolStripItem).Tag;
            if (src != null)
            {
                var goo = new VRayAColorTexFileNameGoo((float)src);
                SetPersistentData(goo);
                AddVolatileData(new Grasshopper.Kernel.Data.GH_Path(0), 0, goo);
            }
            this.ExpirePreview(refreshNow: true);
            this.ExpireDownStreamObjects();
            this.ExpireSolution(true);
        }

        /// <summary>
        /// No "set multiple" entries are offered.
        /// </summary>
        protected override void Menu_AppendPromptMore(ToolStripDropDown menu)
        {
        }

        // Prompt for one param.
        protected override GH_GetterResult Prompt_Singular(ref VRayAColorTexFileNameGoo value)
        {
            // Cancel means the built-in single-value prompt never changes the value. The context
            // menu entries handle that instead.
            return GH_GetterResult.cancel;
        }

        // Prompt for many params.
        protected override GH_GetterResult Prompt_Plural(ref List<VRayAColorTexFileNameGoo> values)
        {
            // Reports accept without touching the list.
            return GH_GetterResult.accept;
        }
        #endregion
    }
}
