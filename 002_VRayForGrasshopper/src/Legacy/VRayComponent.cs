/*
 * Gives every retired node a hidden base that is always obsolete, never solves and adds no menu
 * items. It also provides deferred self-removal: once Upgraded is set to true, the node waits for
 * the current solution to end, removes itself and, if nothing else is queued, schedules a new
 * solution.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Grasshopper.Kernel;

namespace VRayForGrasshopper.Legacy {
	public abstract class VRayComponent : global::VRayForGrasshopper.VRayComponent
	{
		bool m_Upgraded;

		protected VRayComponent(string resource, string category, string guid, Bitmap icon = null)
			: base(resource, category, guid, icon, GH_Exposure.hidden)
		{
			Upgraded = false;	
		}

		public override bool Obsolete
		{
			get
			{
				return true;
			}
		}

		public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
		{
			// Do nothing, do not hide
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			// Do nothing, will be removed and never reach solve
		}

		public bool Upgraded
		{
			protected get
			{
				return m_Upgraded;
			}
			set
			{
				m_Upgraded = value;
				if (m_Upgraded)
				{
					// The node must already belong to a document, because OnPingDocument supplies
					// the document whose SolutionEnd is subscribed.
					OnPingDocument().SolutionEnd += OnSolutionEnd;
				}
			}
		}

		void OnSolutionEnd(object sender, GH_SolutionEventArgs e)
		{
			// Unsubscribes first so the handler runs only once even if the document solves again.
			e.Document.SolutionEnd -= OnSolutionEnd;
			var removed = e.Document.RemoveObject(this, false);
			if (removed && e.Document.ScheduleDelay < 0)
			{ // Schedule re-compute only if no other changes are queued
				e.Document.ScheduleSolution(500);
			}
		}
	}
}
