/*
 * Provides a Swarm component that outputs distributed-rendering settings: an enable flag, a list
 * of worker tags, and whether this machine is used as a worker. The tag input uses
 * VRaySwarmTagParam, which adds a right-click submenu listing the tags known to
 * SwarmInterface.Service. Checked tags are collected in a set while that menu is open and written
 * as the param's persistent data when it closes. The component holds a reference on SwarmInterface
 * from the moment it is added to a document until it is removed, and it offers a menu entry that
 * opens the service's web page.
 */
namespace VRayForGrasshopper
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using System.Windows.Forms;

	using Rhino;
	using Grasshopper.Kernel;
	using Grasshopper.Kernel.Data;
	using Grasshopper.Kernel.Types;
	using Grasshopper.Kernel.Parameters;

	public class VRaySwarmGoo : VRayGoo
	{
		public bool enable;
		public List<string> tags;
		public bool useAsWorker;

		public VRaySwarmGoo(VRayComponent component, int iteration = 0) : base(component, iteration)
		{
			enable = true;
			tags = new List<string>();
			useAsWorker = false;
		}

		public override void AddToRenderer(VRay.VRayRenderer renderer, PluginRegister register)
		{

		}

		public override void UpdateRenderer(VRay.VRayRenderer renderer, PluginRegister register)
		{
		}

		public bool UseAsWorkerChanged
		{
			get { return IsParamChanged(VRaySwarmComponent.Inputs.UseAsWorker); }
		}
		public bool TagsChanged
		{
			// Tag changes count only while the swarm is enabled, so editing tags with enable off
			// reports no change.
			get { return enable && IsParamChanged(VRaySwarmComponent.Inputs.Tags); }
		}


		/// <summary>
		/// Enumerate all fields that will be used to calculate the hash of this plugin
		/// <br>
		/// It is important to include all fields that are involved in the construction of this plugin
		/// because they are used to calculate hash for caching
		/// </br>
		/// </summary>
		public override IEnumerable<object> EnumParamHashSources
		{
			get
			{
				yield return enable;
				yield return tags;
				yield return useAsWorker;
			}
		}
	}

	public class VRaySwarmTagParam : Param_String
	{
		/// <summary>
		/// Holds the checked tags while the tags submenu is open; stays null when that submenu was
		/// built disabled.
		/// </summary>
		private HashSet<string> selectedTags;
		/// <summary>
		/// Captured by Menu_CustomSingleValueItem while the base builds the menu, so
		/// AppendMenuItems can find its position.
		/// </summary>
		private ToolStripMenuItem standardSingle;

		public override string TypeName
		{
			get
			{
				return "Tag";
			}
		}

		public override Guid ComponentGuid
		{
			get { return new Guid(0xF2ACD180, 0x13AD, 0x43F2, 0xA9, 0x64, 0x97, 0x41, 0x94, 0x7C, 0xFC, 0x76); }
		}

		public override GH_Exposure Exposure
		{
			get
			{
				return GH_Exposure.hidden;
			}
		}

		public override bool AppendMenuItems(ToolStripDropDown menu)
		{
			if (!base.AppendMenuItems(menu)) return false;
			int index = menu.Items.IndexOf(standardSingle);
			// Without the standard single-value item there is no insertion point, so the menu is
			// left as the base built it.
			if (index == -1) return true;

			Image icon = Resource.Swarm;
			string caption = "Select Tags";
			// Picking is allowed only for an unwired input. Until the service has acquired its
			// tags, the entry shows a warning icon and stays disabled.
			bool enabled = SourceCount == 0;
			selectedTags = null;
			if(!SwarmInterface.Service.TagsAcquired)
			{
				icon = SystemIcons.Exclamation.ToBitmap();
				caption = "Acquiring Tags...";
				enabled = false;
			}
			ToolStripMenuItem tagsMenu = new ToolStripMenuItem(caption, icon);
			tagsMenu.Enabled = enabled;

			if (tagsMenu.Enabled)
			{
				// Current tags are taken from volatile data if there is any, otherwise from
				// persistent data. Tags already in use start checked and are added to
				// selectedTags.
				IGH_Structure dataTree = null;
				if (VolatileDataCount > 0)
				{
					dataTree = VolatileData;
				}
				else if(PersistentDataCount > 0)
				{
					dataTree = PersistentData;
				}
				selectedTags = new HashSet<string>();
				var tagsAssigned = dataTree == null
					? Enumerable.Empty<string>()
					: dataTree.AllData(true).Select(goo =>
						{
							string s;
							return goo.CastTo(out s) ? s : null;
						}).Where(s => s != null);

				foreach (string t in SwarmInterface.Service.Tags)
				{
					var item = GH_DocumentObject.Menu_AppendItem(tagsMenu.DropDown, t);
					if(tagsAssigned.Contains(t))
					{
						item.Checked = true;
						selectedTags.Add(t);
					}
					item.CheckOnClick = true;
					item.Click += TagItem_Click;
				}

				// The Closing handler keeps the submenu open after each click, so several tags can
				// be toggled in one visit; the outer menu's Closed event then applies the
				// selection.
				tagsMenu.DropDown.Closing += TagsItems_Closing;
				menu.Closed += Menu_Closed;
			}
			
			// Placed directly above the standard single-value item.
			menu.Items.Insert(index, tagsMenu);

			return true;
		}

		private void Menu_Closed(object sender, ToolStripDropDownClosedEventArgs e)
		{
			standardSingle = null;
			// An empty selection leaves the existing data untouched, so unchecking every tag does
			// not clear the input.
			if (selectedTags == null || !selectedTags.Any()) return;
			VRayGlobal.ClearAndSetPersistentData(this, selectedTags.Select(s => new GH_String(s)).ToArray());
			selectedTags = null;
			// Volatile data is replaced with the new persistent data, and the solution is expired
			// so downstream components recompute with the chosen tags.
			VolatileData.ClearData();
			(VolatileData as GH_Structure<GH_String>).MergeStructure(PersistentData);
			ExpireSolution(true);
		}

		private void TagsItems_Closing(object sender, ToolStripDropDownClosingEventArgs e)
		{
			e.Cancel = e.CloseReason == ToolStripDropDownCloseReason.ItemClicked;
		}

		private void TagItem_Click(object sender, EventArgs e)
		{
			var item = sender as ToolStripMenuItem;
			if (item == null || selectedTags == null) return;
			if (item.Checked)
			{
				selectedTags.Add(item.Text);
			}
			else
			{
				selectedTags.Remove(item.Text);
			}
		}

		protected override ToolStripMenuItem Menu_CustomSingleValueItem()
		{
			return standardSingle = base.Menu_CustomSingleValueItem();
		}

		/// <summary>
		/// Both prompts return success without changing the value.
		/// </summary>
		protected override GH_GetterResult Prompt_Plural(ref List<GH_String> value)
		{
			return GH_GetterResult.success;
		}

		protected override GH_GetterResult Prompt_Singular(ref GH_String value)
		{
			return GH_GetterResult.success;
		}

	}

	public class VRaySwarmComponent : VRayComponent
	{
		public VRaySwarmComponent() : base("Swarm", "Render", "723DBB8F-3E09-4780-B7A9-4D379A33F535", Resource.Swarm, GH_Exposure.secondary)
		{
		}

		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			VRaySwarmGoo defvals = new VRaySwarmGoo(null);

			pManager.AddBooleanParameter(
				Resource.Swarm_Enabled_Name,
				Resource.Swarm_Enabled_Nickname,
				Resource.Swarm_Enabled_Description,
				GH_ParamAccess.item, defvals.enable);

			pManager.AddParameter(new VRaySwarmTagParam(),
				Resource.Swarm_Tags_Name,
				Resource.Swarm_Tags_Nickname,
				Resource.Swarm_Tags_Description,
				GH_ParamAccess.list);

			pManager.AddBooleanParameter(
				Resource.Swarm_UseAsWorker_Name,
				Resource.Swarm_UseAsWorker_Nickname,
				Resource.Swarm_UseAsWorker_Description,
				GH_ParamAccess.item, defvals.useAsWorker);

			base.RegisterInputParams(pManager);
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddGenericParameter(
				Resource.Swarm_Swarm_Name,
				Resource.Swarm_Swarm_Nickname,
				Resource.Swarm_Swarm_Description,
				GH_ParamAccess.item);
		}

		public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
		{
			base.AppendAdditionalMenuItems(menu);

			// Enabled only when a swarm service instance exists.
			Menu_AppendItem(menu, "Admin page...", OnShowAdminPage, SwarmInterface.Service != null);
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			VRaySwarmGoo goo = new VRaySwarmGoo(this, DA.Iteration);

			DA.GetData(0, ref goo.enable);
			DA.GetDataList(1, goo.tags);
			DA.GetData(2, ref goo.useAsWorker);

			DA.SetData(0, goo);

			UpdateHashMatrix(goo);
		}

		private void OnShowAdminPage(object sender, EventArgs args)
		{
			// Errors raised while connecting, reading the URL or launching it are shown in a
			// message box instead of propagating.
			try
			{
				var service = SwarmInterface.Service;
				if (service == null)
				{
					return;
				}
				if (!service.Connect(null))
				{
					MessageBox.Show("Cannot connect to the swarm service");
				}
				else
				{
					string url = service.GetWebUrl();
					if (string.IsNullOrEmpty(url))
					{
						MessageBox.Show("Failed to acquire the web server address");
					}
					else
					{
						VRayGlobal.ShellExecite(url);
					}
				}
			}
			catch(Exception e) {
				MessageBox.Show(e.ToString());
			}
		}

		public override void AddedToDocument(GH_Document document)
		{
			base.AddedToDocument(document);
			// This AddRef pairs with the Release in RemovedFromDocument. Connection is tried at
			// most twice, and a failure is not reported.
			SwarmInterface.AddRef();
			bool connected = false;
			for(int attempt = 0; attempt < 2 && !connected; attempt++)
			{
				connected = SwarmInterface.Service.Connect(null);
			}
		}

		public override void RemovedFromDocument(GH_Document document)
		{
			base.RemovedFromDocument(document);
			SwarmInterface.Release();
		}

		/// <summary>
		/// Order must match the input registration and the indices read in SolveInstance, since the
		/// goo's change checks use these values.
		/// </summary>
		public enum Inputs
		{
			Enable,
			Tags,
			UseAsWorker,
		}
	}
}
