/*
 * An abstract persistent parameter base for pickers that is hidden from the toolbar. Its copy
 * constructor carries over both volatile and persistent data, and its extract menu entry appears
 * only on component inputs.
 */
using System.Linq;

using System.Windows.Forms;


using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;

using Rhino.Geometry;


namespace VRayForGrasshopper
{
    /// <summary>
    /// For some reason GH Columns and Panels are missing from the ExtractableTypes list.
    /// I'm making my own PersistentParams that fit the functionality I need.
    /// </summary>
    public abstract class VRayPicker<T> : GH_PersistentParam<T>, IExtractableEx
        where T : class, IGH_Goo
    {
        protected VRayPicker(string name, string nickname, string description, string category, string subcategory) 
            : base(name, nickname, description, category, subcategory)
        {
        }

        /// <summary>
        /// Merges the other parameter's data after the base copy so a duplicate starts with the
        /// same values.
        /// </summary>
        protected VRayPicker(VRayPicker<T> other) : base(other)
        {
            (VolatileData as GH_Structure<T>).MergeStructure(other.VolatileData as GH_Structure<T>);
            PersistentData.MergeStructure(other.PersistentData);
        }

        protected override void Menu_AppendExtractParameter(ToolStripDropDown menu)
        {
            // Floating and output parameters skip the extract entry.
            if(Kind == GH_ParamKind.input)
                base.Menu_AppendExtractParameter(menu);
        }

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.hidden;
            }
        }
    }

   
}
