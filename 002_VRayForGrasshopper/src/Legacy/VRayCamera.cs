/*
 * Declares each retired camera node version as an input and output layout with blank names, and a
 * chain of upgraders that each turn one version into the next. Each upgrader builds the next
 * version and moves wires, expressions and persistent data slot by slot through its index map. It
 * then moves downstream wires and hands the swap to Replace. Because the maps address inputs by
 * position, the order of Register calls in each version fixes what every upgrader's indices mean.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Special;

using Rhino;
using Rhino.Geometry;

using VRaySDK;
using VRaySDK.Plugins;

using VRayForGrasshopper;

namespace VRayForGrasshopper.Legacy
{
	/// <summary>
	/// Oldest layout: two point inputs, a number, a boolean and three numbers, with a generic and a
	/// number output. Blank names and descriptions are enough because the legacy base never solves
	/// the node and keeps it hidden.
	/// </summary>
	public class VRayCameraComponent1 : VRayComponent // Obsolete
	{
		/// <summary>
		/// Initializes a new instance of the VRayCamera class.
		/// </summary>
		public VRayCameraComponent1()
			: base("Camera", "Render", "A260DF5E-98CD-45CD-B130-34A6F67D5585", Resource.Camera_A)
		{
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
		}
		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddPointParameter("", "", "", GH_ParamAccess.item);
			pManager.AddPointParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
			pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
		}
	}

	/// <summary>
	/// Turns a version 2 camera into version 3, which puts an option picker in front of all nine
	/// old inputs.
	/// </summary>
	public class VRayCameraComponent2Upgrader : VRayComponentUpgrader {

		public VRayCameraComponent2Upgrader()
			: base(new DateTime(2020, 2, 19, 0, 0, 0, DateTimeKind.Utc), "A6A00284-C18A-4067-801B-2ABD98170DE2", "C0CAD4FD-23D6-4A5A-8921-34BA2FA3B332") { }

		override public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
		{
			var from = target as VRayCameraComponent2;
			var to = new VRayCameraComponent3();

			// Derives the new picker's value from the old input at index 4. Each item that casts
			// to a number greater than zero becomes 1, and any other item becomes 0. Example:
			// items 45, 0 and -10 give 1, 0 and 0.
			var fovValueVolData = new List<int>();
			foreach (var floatGoo in from.Params.Input[4].VolatileData.AllData(false))
			{
				double number;
				fovValueVolData.Add(floatGoo.CastTo(out number) && number > 0 ? 1 : 0);
			}

			// The picker's volatile data is cleared first so that only the derived flags, all in
			// branch {0}, remain.
			var optionsRef = to.Params.Input[0];
			optionsRef.VolatileData.Clear();
			optionsRef.AddVolatileDataList(new GH_Path(0), fovValueVolData); ;

			// Every old input moves up one slot because new slot 0 is the picker, while outputs
			// keep their positions. The map never targets slot 0, so the derived flags set above
			// are not overwritten.
			RewireIncomming(from, to, new int[,] { { 0, 1 }, { 1, 2 }, { 2, 3 }, { 3, 4 }, { 4, 5 }, { 5, 6 }, { 6, 7 }, { 7, 8 }, { 8, 9 } } );
			RewireOutgoing(from, to, new int[,] { { 0, 0 }, { 1, 1 } } );

			// Replace adds the new node at the old node's pivot and defers removing the old one to
			// the end of the current solution.
			return Replace(document, from, to);
		}
	}

	/// <summary>
	/// Version 2 layout: nine inputs, where index 4 is the number the version 3 upgrader reads to
	/// derive its picker value.
	/// </summary>
	public class VRayCameraComponent2 : VRayComponent // Obsolete
	{
		/// <summary>
		/// Initializes a new instance of the VRayCamera class.
		/// </summary>
		public VRayCameraComponent2()
			: base("Camera", "Render", "A6A00284-C18A-4067-801B-2ABD98170DE2", Resource.Camera_A)
		{
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
		}
		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddPointParameter("", "", "", GH_ParamAccess.item);
			pManager.AddPointParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
			pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
		}
	}

	/// <summary>
	/// Turns version 3 into version 4, which adds a second option picker at slot 1.
	/// </summary>
	public class VRayCameraComponent3Upgrader : VRayComponentUpgrader {

		public VRayCameraComponent3Upgrader()
			: base(new DateTime(2020, 10, 20, 0, 0, 0, DateTimeKind.Utc), "C0CAD4FD-23D6-4A5A-8921-34BA2FA3B332", "EC2B4909-0925-4567-8FFF-46C8752CA2CA") { }

		override public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
		{
			var from = target as VRayCameraComponent3;
			var to = new VRayCameraComponent4();

			// Slot 0, the first picker, stays in place, and old slots 1 to 9 shift to 2 to 10. New
			// slot 1 gets no wires or data, so it keeps whatever VRayCameraComponent4 registers
			// for it.
			RewireIncomming(from, to, new int[,] { { 0, 0 }, { 1, 2 }, { 2, 3 }, { 3, 4 }, { 4, 5 }, { 5, 6 }, { 6, 7 }, { 7, 8 }, { 8, 9 }, { 9, 10 } } );
			RewireOutgoing(from, to, new int[,] { { 0, 0 }, { 1, 1 } } );

			return Replace(document, from, to);
		}
	}

	/// <summary>
	/// Version 3 layout: the option picker that the version 2 upgrader fills comes first, followed
	/// by the nine version 2 inputs in the same order.
	/// </summary>
	public class VRayCameraComponent3 : VRayComponent // Obsolete
	{
		/// <summary>
		/// Initializes a new instance of the VRayCamera class.
		/// </summary>
		public VRayCameraComponent3()
			: base("Camera", "Render", "C0CAD4FD-23D6-4A5A-8921-34BA2FA3B332", Resource.Camera_A)
		{
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
		}
		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddParameter(new VRayOptionPicker<GH_Integer>(), "", "", "", GH_ParamAccess.item);
			pManager.AddPointParameter("", "", "", GH_ParamAccess.item);
			pManager.AddPointParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
			pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
		}
	}

	/// <summary>
	/// Turns version 4 into version 5, which inserts a colour input at slot 8 and adds a third
	/// output.
	/// </summary>
	public class VRayCameraComponent4Upgrader : VRayComponentUpgrader {

		public VRayCameraComponent4Upgrader()
			: base(new DateTime(2021, 12, 5, 0, 0, 0, DateTimeKind.Utc), "EC2B4909-0925-4567-8FFF-46C8752CA2CA", "3BD87142-1CA3-42A0-A988-920EB5212A92") { }

		override public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
		{
			var from = target as VRayCameraComponent4;
			var to = new VRayCameraComponent5();

			// Slots 0 to 7 keep their positions, old slots 8 to 10 move to 9 to 11, and the new
			// colour slot 8 starts unwired. Only the two old outputs are moved, so the third
			// output starts with no recipients.
			RewireIncomming(from, to, new int[,] { { 0, 0 }, { 1, 1 }, { 2, 2 }, { 3, 3 }, { 4, 4 }, { 5, 5 }, { 6, 6 }, { 7, 7 }, { 8, 9 }, { 9, 10 }, { 10, 11 } } );
			RewireOutgoing(from, to, new int[,] { { 0, 0 }, { 1, 1 } } );
			
			return Replace(document, from, to);
		}
	}

	/// <summary>
	/// Version 4 layout: two option pickers followed by the nine inputs that came after the version
	/// 3 picker, eleven inputs in all.
	/// </summary>
	public class VRayCameraComponent4 : VRayComponent // Obsolete
	{
		/// <summary>
		/// Initializes a new instance of the VRayCamera class.
		/// </summary>
		public VRayCameraComponent4()
			: base("Camera", "Render", "EC2B4909-0925-4567-8FFF-46C8752CA2CA", Resource.Camera_A)
		{
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
		}
		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddParameter(new VRayOptionPicker<GH_Integer>(), "", "", "", GH_ParamAccess.item);
			pManager.AddParameter(new VRayOptionPicker<GH_Integer>(), "", "", "", GH_ParamAccess.item);
			pManager.AddPointParameter("", "", "", GH_ParamAccess.item);
			pManager.AddPointParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
			pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
		}
	}

	/// <summary>
	/// Turns version 5 into the current VRayCameraComponent, whose input 12 takes integer goo where
	/// this version stores a boolean.
	/// </summary>
	public class VRayCameraComponent5Upgrader : VRayComponentUpgrader {

		public VRayCameraComponent5Upgrader()
			: base(new DateTime(2021, 12, 5, 0, 0, 0, DateTimeKind.Utc), "3BD87142-1CA3-42A0-A988-920EB5212A92", "3EFBD040-7FDF-4B27-914F-58ABA4839B00") { }

		override public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
		{
			var from = target as VRayCameraComponent5;
			var to = new VRayForGrasshopper.VRayCameraComponent();

			// Slot 12 is left out of this map because RewireIncomming throws when the persistent
			// goo types differ. Every other input keeps its index.
			RewireIncomming(from, to, new int[,] { { 0, 0 }, { 1, 1 }, { 2, 2 }, { 3, 3 }, { 4, 4 }, { 5, 5 }, { 6, 6 }, { 7, 7 }, { 8, 8 }, { 9, 9 }, { 10, 10 }, { 11, 11 }, { 13, 13 }, { 14, 14 } } );

			// Moves the wires of slot 12 and converts each stored boolean through IConvertible, so
			// true becomes GH_Integer 1 and false becomes 0. Values are carried over only if the
			// new slot is a persistent GH_Integer parameter.
			RewireIncommingCasted<GH_Boolean, bool, GH_Integer, int>(from, to, 12, 12);

			// All three outputs keep their indices.
			RewireOutgoing(from, to, new int[,] { { 0, 0 }, { 1, 1 }, { 2, 2 }  } );
			
			return Replace(document, from, to);
		}
	}

	/// <summary>
	/// Version 5 layout: fifteen inputs, with the colour at 8 and booleans at 7, 12 and 13, plus
	/// three outputs. Like the other versions it derives from the legacy base, so it reports itself
	/// obsolete and is registered hidden.
	/// </summary>
	public class VRayCameraComponent5 : VRayComponent
	{
		/// <summary>
		/// Initializes a new instance of the VRayCamera class.
		/// </summary>
		public VRayCameraComponent5()
			: base("Camera", "Render", "3BD87142-1CA3-42A0-A988-920EB5212A92", Resource.Camera_A)
		{
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddGenericParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
		}
		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddParameter(new VRayOptionPicker<GH_Integer>(), "", "", "", GH_ParamAccess.item);
			pManager.AddParameter(new VRayOptionPicker<GH_Integer>(), "", "", "", GH_ParamAccess.item);
			pManager.AddPointParameter("", "", "", GH_ParamAccess.item);
			pManager.AddPointParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
			pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
			pManager.AddColourParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
			pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
			pManager.AddBooleanParameter("", "", "", GH_ParamAccess.item);
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
		}
	}
}
