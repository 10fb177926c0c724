/*
 * Holds preview caches and reports the union of their bounding boxes, skipping null entries; an
 * empty array yields BoundingBox.Empty.
 */
using Rhino.Display;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;

namespace VRayForGrasshopper
{
	public class PreviewData
	{
		public PreviewCache[] Objects = new PreviewCache[0];
		public BoundingBox BoundingBox 
		{ 
			get 
			{
				BoundingBox bBox = BoundingBox.Empty;
				foreach (var obj in Objects) 
				{
					if (obj != null)
						bBox.Union(obj.boundingBox);
				}
				return bBox;
			}
		}
	}
}
