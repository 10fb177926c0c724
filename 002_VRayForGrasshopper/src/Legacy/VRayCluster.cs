/*
 * Base for retired cluster components: it keeps the component GUID and icon passed in, loads name,
 * nickname and description from resources under the resource key, and marks each subclass
 * obsolete, off the component tabs and not bakeable so that old definitions still load it.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

namespace VRayForGrasshopper.Legacy
{
    public class VRayCluster : GH_Cluster
    {
        readonly Bitmap _icon;
        readonly Guid _guid;

        public VRayCluster(string resource, string category,string guid, Bitmap icon = null)
        {
            _guid = new Guid(guid);
            _icon = icon;

            // A missing resource key gives null.
            Name = Resource.ResourceManager.GetString(resource + "_Name");
            NickName = Resource.ResourceManager.GetString(resource+ "_Nickname");
            Description = Resource.ResourceManager.GetString(resource + "_Description");

            Category = "V-Ray";
            SubCategory = category;

        }
        public override bool Obsolete => true;
        public override Guid ComponentGuid => _guid;
        protected override Bitmap Icon => _icon;
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public override bool IsBakeCapable => false;
    }
}
