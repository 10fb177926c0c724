/*
 * Property-grid file-name editor whose open dialog keeps the base setup and then limits choices
 * with the all-graphics file filter.
 */
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace VRayForGrasshopper
{
    internal class GraphicsFileNameEditor : FileNameEditor
    {
        protected override void InitializeDialog(
            System.Windows.Forms.OpenFileDialog openFileDialog)
        {
            base.InitializeDialog(openFileDialog);
            openFileDialog.Filter = Resource.FileTypeFilter_OpenAllGraphics;
        }
    }
}
