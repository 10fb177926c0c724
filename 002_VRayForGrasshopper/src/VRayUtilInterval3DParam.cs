/*
 * Defines the Grasshopper parameter that holds VRayUtilInterval3DGoo values, either wired in from
 * other components or stored in the document as persistent data. Users can set one stored value
 * from a context-menu picker, whose change event replaces the stored data and triggers a new
 * solution. They can also answer six Rhino command-line prompts per domain. Incoming data first
 * goes through PreferredCast, which takes only raw UVWInterval values and leaves everything else
 * to the goo's own CastFrom.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

using Rhino.Geometry;
using Rhino;
using Rhino.UI;

using Grasshopper.Kernel;
using Grasshopper.GUI.HTML;
using Grasshopper.GUI;

using System.Runtime;

namespace VRayForGrasshopper
{
    /// <summary>
    /// Interval3D Parameter Class
    /// </summary>
    public class VRayUtilInterval3DParam : GH_PersistentParam<VRayUtilInterval3DGoo>
    {
        #region Constructors
        /// <summary>
        /// Creates a new instance of <see cref="VRayUtilInterval3DParam"/>
        /// </summary>
        public VRayUtilInterval3DParam()
          : base("Domain³", "Domain³", "Contains a collection of 3D number domains", "V-Ray", "Scatter")
        {  }
        /// <summary>
        /// Gets the exposure of the parameter
        /// </summary>
        public override GH_Exposure Exposure
        {
            // Places the parameter in the third section of its toolbar panel.
            get { return GH_Exposure.tertiary; }
        }
        #endregion

        #region Standard GH_Param overrides
        /// <summary>
        /// Name if this Param Type - Domain 3
        /// </summary>
        public override string TypeName 
        {
            get { return "Domain³"; }
        }
        /// <summary>
        /// GUID of this Param Type
        /// </summary>
        public override Guid ComponentGuid
        {
            // Saved documents find this parameter by this fixed value, so changing it breaks
            // loading of files that use it.
            get { return new Guid("E0AB6988-C5C4-4FD1-881F-08F3ECAA8754"); }
        }
        /// <summary>
        /// Icon of this Param Type
        /// </summary>
        protected override Bitmap Icon
        {
            get { return Resource.UVW_Interval; }
        }
        /// <summary>
        /// Actual Instance of this Param Type - Domain3 Goo
        /// </summary>
        /// <returns></returns>
        protected override VRayUtilInterval3DGoo InstantiateT()
        {
            // Returns an empty goo for Grasshopper to fill.
            return new VRayUtilInterval3DGoo();
        }
        /// <summary>
        /// Create custom menu entry
        /// </summary>
        /// <returns></returns>
        protected override ToolStripMenuItem Menu_CustomSingleValueItem()
        {
            var ret = new ToolStripMenuItem("Domain");
            var pick = new GH_Interval3DPicker();

            // The unit domain on every axis is what the picker shows when there is no single
            // stored value to start from.
            var domain = new UVWInterval(new Interval(0.0, 1.0), new Interval(0.0, 1.0), new Interval(0.0, 1.0));

            // Only exactly one stored item seeds the picker; with none or several, the unit domain
            // is shown, because the picker edits a single value.
            if (this.PersistentDataCount == 1)
            {
                // With false, the first item can be null, so the null check keeps the unit default
                // in that case.
                var goo = this.PersistentData.get_FirstItem(false);
                if (goo != null) domain = goo.Value;
            }

            pick.Interval = domain;
            pick.BackColor = SystemColors.Window;
            // Every change in the picker runs IntervalPicker_IntervalChanged, which overwrites the
            // persistent data and recomputes.
            pick.IntervalChanged += IntervalPicker_IntervalChanged;

            // Hosts the picker control inside the menu item's drop-down.
            Menu_AppendCustomItem(ret.DropDown, pick, null, true, 200, true);
            return ret;
        }
        /// <summary>
        /// Attempt to grab the most obvious type from the data tree.
        /// Add other types here if you feel the component *must* have
        /// certain data.
        /// </summary>
        /// <param name="data">non-null data</param>
        /// <returns></returns>
        protected override VRayUtilInterval3DGoo PreferredCast(object data)
        {
            UVWInterval int3;

            // Only a raw UVWInterval takes this direct path; returning null for anything else lets
            // the parameter fall back to its other conversion, which uses the goo's CastFrom.
            if (data is UVWInterval)
                int3 = (UVWInterval)data;
            else
                return null;

            return new VRayUtilInterval3DGoo(int3);
        }
        #endregion

        #region Prompting support
        /// <summary>
        /// Prompting for a single number.
        /// </summary>
        /// <param name="prompt"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        bool Prompt_Number(string prompt, ref double value)
        {
            // Passing false means an empty answer is not accepted; any result other than Success
            // counts as a cancel.
            Rhino.Commands.Result rc = Rhino.Input.RhinoGet.GetNumber(prompt, false, ref value);
            return (rc == Rhino.Commands.Result.Success);
        }

        /// <summary>
        /// GH_PersistentAction must be implemented because Param must read PersitantData from Input objects
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected override GH_GetterResult Prompt_Plural(ref List<VRayUtilInterval3DGoo> value)
        {
            value = new List<VRayUtilInterval3DGoo>();

            // Keeps asking for whole domains until a prompt ends in accept or cancel; each round
            // starts with a null item, so its prompts begin at the unit defaults rather than at
            // the previous entry.
            while (true)
            {
                VRayUtilInterval3DGoo item = null;
                var result = Prompt_Singular(ref item);

                // Prompt_Singular only returns success or cancel, so in practice the first cancel
                // ends the list and keeps the domains already entered.
                if (result == GH_GetterResult.success) value.Add(item);
                else if (result == GH_GetterResult.accept) break;
                else if (result == GH_GetterResult.cancel) break;
            }

            // An empty list counts as a cancel, so nothing is stored when the user cancels the
            // very first prompt.
            if (value.Count == 0) return GH_GetterResult.cancel;
            else return GH_GetterResult.success;
        }
        /// <summary>
        /// GH_PersistentAction must be implemented because Param must read PersitantData from Input objects
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected override GH_GetterResult Prompt_Singular(ref VRayUtilInterval3DGoo value)
        {
            // Defaults are start 0 and end 1 for each of U, V and W, held in that order in the
            // array.
            double[] numbers = new double[6] { 0.0, 1.0, 0.0, 1.0, 0.0, 1.0 };
            // An existing value seeds the prompts with its Min and Max, so a decreasing axis is
            // offered back in increasing order.
            if (value != null)
            {
                numbers[0] = value.Value.U.Min;
                numbers[1] = value.Value.U.Max;

                numbers[2] = value.Value.V.Min;
                numbers[3] = value.Value.V.Max;

                numbers[4] = value.Value.W.Min;
                numbers[5] = value.Value.W.Max;
            }

            // Six prompts run in a fixed order: U start and end, then V, then W; cancelling any
            // one discards the earlier answers and leaves value unchanged.
            if (!Prompt_Number("Start of numeric domain in U direction", ref numbers[0]))
                return GH_GetterResult.cancel;
            if (!Prompt_Number("End of numeric domain in U direction", ref numbers[1]))
                return GH_GetterResult.cancel;

            if (!Prompt_Number("Start of numeric domain in V direction", ref numbers[2]))
                return GH_GetterResult.cancel;
            if (!Prompt_Number("End of numeric domain in V direction", ref numbers[3]))
                return GH_GetterResult.cancel;

            if (!Prompt_Number("Start of numeric domain in W direction", ref numbers[4]))
                return GH_GetterResult.cancel;
            if (!Prompt_Number("End of numeric domain in W direction", ref numbers[5]))
                return GH_GetterResult.cancel;

            // Starts and ends are used as typed with no reordering, so answering 4 and then 1 for
            // U gives a decreasing U axis from 4 to 1.
            value = new VRayUtilInterval3DGoo(new UVWInterval(new Interval(numbers[0], numbers[1]), new Interval(numbers[2], numbers[3]), new Interval(numbers[4], numbers[5])));
            return GH_GetterResult.success;
        }

        #endregion

        #region GH_Documentation

        /// <summary>
        /// HTML_Help is used to show help in the GH tooltip format.
        /// Uses the GH_HtmlFormatter class.
        /// </summary>
        /// <returns>HTML formatted string / HTML-Formatted text</returns>
        protected override string HtmlHelp_Source()
        {
            // Builds the tooltip help page; the three remarks below are added in the order they
            // appear.
            GH_HtmlFormatter html = new GH_HtmlFormatter(this)
            {
                Title = "Domain³ parameter",
                Description = "Contains a collection of three-dimensional domains. 3D Domains are typically used to represent volume fragments. A three-dimensional domain consists of three one-dimensional domains.",
                ContactURI = "https://vendor.example/"
            };
            html.AddRemark(
                "3D Domains can instantiate themselves from 1D Domains. The 1D Domains is copied into both the U, V and the W component.",
                GH_HtmlFormatterPalette.DarkLavender,
                GH_HtmlFormatterPalette.Smoke);
            html.AddRemark(
                "3D Domains can instantiate themselves from all volume types. In these cases the volume domain is duplicated",
                GH_HtmlFormatterPalette.DarkLavender,
                GH_HtmlFormatterPalette.Smoke);
            html.AddRemark(
                "If confronted with uncastable data, the parameter will contain an error message for each failed conversion",
                GH_HtmlFormatterPalette.DarkLavender,
                GH_HtmlFormatterPalette.Smoke);

            return html.HtmlFormat();
        }
        #endregion

        #region UI Event Handlers
        /// <summary>
        /// Raised by the menu picker; it passes this parameter and a new goo holding the picked
        /// domain to VRayGlobal.ClearAndSetPersistentData.
        /// </summary>
        void IntervalPicker_IntervalChanged(GH_Interval3DPicker sender, UVWInterval interval)
        {
            VRayGlobal.ClearAndSetPersistentData<VRayUtilInterval3DGoo>(this, new VRayUtilInterval3DGoo(interval));
            // Expiring with recompute set to true runs a new solution, so downstream components
            // see the picked domain at once.
            this.ExpireSolution(true);
        }
        #endregion
    }
}
