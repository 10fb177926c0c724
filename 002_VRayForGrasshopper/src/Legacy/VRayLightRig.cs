/*
 * Declares an abstract base for retired light rig nodes that only forwards its constructor
 * arguments, so subclasses inherit the legacy hidden, obsolete, non-solving behaviour.
 */
using System.Drawing;
using System.Windows.Forms;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Attributes;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;

using Rhino;
using Rhino.Geometry;
using Rhino.Display;

using VRaySDK;
using VRaySDK.Plugins;

namespace VRayForGrasshopper.Legacy
{
	public abstract class VRayLightRig : VRayComponent
	{
		protected VRayLightRig(string resource, string category, string guid, Bitmap icon = null)
			: base(resource, category, guid, icon)
		{
		}
	}
}
