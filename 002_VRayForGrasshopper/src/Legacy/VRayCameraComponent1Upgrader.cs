/*
 * Replaces a VRayCameraComponent1 with a new VRayCameraComponent2, moving its wires across and
 * swapping it into the document.
 */
namespace VRayForGrasshopper.Legacy
{
	using System;
	using Grasshopper.Kernel;

	public class VRayCameraComponent1Upgrader : VRayComponentUpgrader
	{
		public VRayCameraComponent1Upgrader()
			: base(new DateTime(2019, 6, 21, 00, 00, 0, DateTimeKind.Utc),
					"A260DF5E-98CD-45CD-B130-34A6F67D5585",
					"A6A00284-C18A-4067-801B-2ABD98170DE2")
		{
		}

		public override IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
		{
			var component1 = target as VRayCameraComponent1;
			var component2 = new VRayCameraComponent2();

			// Each row pairs an old input index with a new one: inputs 0–2 keep their place, 3–6
			// move to 5–8, and new inputs 3 and 4 receive no wire here.
			RewireIncomming(component1, component2, new int[,] 
			{ 
				{ 0, 0 },
				{ 1, 1 },
				{ 2, 2 },
				{ 3, 5 },
				{ 4, 6 },
				{ 5, 7 },
				{ 6, 8 },
			});

			RewireOutgoing(component1, component2, new int[,]
			{
				{ 0, 0 },
				{ 1, 1 },
			});

			return Replace(document, component1, component2);
		}
	}

}
