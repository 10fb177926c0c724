/*
 * Keeps the retired exporter component loadable. It registers under its old GUID in Render and
 * declares two inputs, a generic item and a file picker, which its upgrader maps by index.
 */
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI.Base;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.FileIO;
using Rhino;
using Grasshopper.GUI.Canvas;
using VRayRhino;
using Rhino.Render.ChangeQueue;
using Rhino.DocObjects;
using VRayForGrasshopper.Parameters;

namespace VRayForGrasshopper.Legacy
{
    public class VRayExporterComponent1 : VRayComponent
    {
        public VRayExporterComponent1() : base(
            "VRayExporter",
            "Render",
            "A3B476D0-4371-49DF-A6AA-2BD469883A87",
            Resource.Export)
        {
        }

        /// <summary>
        /// The order must stay fixed, because the upgrader reads inputs 0 and 1 by position.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
            pManager.AddParameter(new VRayDefaultFilePicker(), "", "", "", GH_ParamAccess.item);
        }
    }
}
