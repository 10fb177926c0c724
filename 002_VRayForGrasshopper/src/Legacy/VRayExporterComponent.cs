/*
 * Declares the legacy exporter's two inputs: a generic render item at index 0 and a path from a
 * default file picker at index 1, both kept at the same indices by its upgrader.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;

namespace VRayForGrasshopper.Legacy
{
    public class VRayExporterComponent : VRayComponent
    {
        /// <summary>
        /// Its id string matches the first id in VRayExporterComponentUpgrader.
        /// </summary>
        public VRayExporterComponent() : base("VRayExporter", "Render", "A3B476D0-4371-49DF-A6AA-2BD469883A87", Resource.Export) { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter(Resource.VRayExporter_Render_Name, Resource.VRayExporter_Render_Nickname, Resource.VRayExporter_Render_Description, GH_ParamAccess.item);
            pManager.AddParameter(new VRayDefaultFilePicker(), Resource.VRayExporter_Path_Name, Resource.VRayExporter_Path_Nickname, Resource.VRayExporter_Path_Description, GH_ParamAccess.item);
        }
    }
}
