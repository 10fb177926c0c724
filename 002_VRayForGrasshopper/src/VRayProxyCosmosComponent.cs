/*
 * Builds one proxy definition per solve iteration from a package ID plus placement, visibility and
 * light inputs, and keeps a per-package cache of preview mesh and bounding box. SolveInstance
 * reads the inputs, fills the cache through UpdateCache and ReadAsset, outputs the goo, then posts
 * at most one message based on the package's state. Changing PreviewType rereads every cached
 * entry at the new detail level and expires the preview. GetAsset exposes the cache and returns
 * Empty for unknown IDs. Menu actions move the package input to the latest revisions or start
 * downloads, and download-done events expire the solution while the component is in a document.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Undo;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using VRay;
using VRayRT;

namespace VRayForGrasshopper
{
	public class VRayProxyCosmosComponent:VRayComponent
	{
		/// <summary>
		/// Pairs a preview mesh with the package bounding box. The mesh is null when no detail file
		/// could be read or the preview type is BoundingBox or Point. Empty has a null mesh and an
		/// empty box.
		/// </summary>
		public struct AssetCache
		{
			public AssetCache(Mesh mesh, BoundingBox bb)
			{
				PreviewMesh = mesh;
				BoundingBox = bb;
			}

			public BoundingBox BoundingBox{get;private set;}
			public Mesh PreviewMesh{get;private set;}

			public static AssetCache Empty{get;}= new AssetCache(null,BoundingBox.Empty);
		};

		/// <summary>
		/// The order matches the registration order in RegisterInputParams and the indices 0 to 6
		/// used in SolveInstance, so reordering means changing all three.
		/// </summary>
		public enum Inputs
		{
			Package,
			Plane,
			Scale,
			Visible,
			Lights,
			Intensity,
			Color,
		};

		/// <summary>
		/// ReadAsset casts High, Medium and Low to int to index package.GeometryFiles, so they must
		/// stay 0, 1 and 2 in that order. The value is also saved as an int by Write.
		/// </summary>
		public enum PreviewTypes
		{
			High,
			Medium,
			Low,
			BoundingBox,
			Point,
		};

		/// <summary>
		/// Keyed by the full ID, revision included. Entries are added by UpdateCache and rebuilt
		/// when PreviewType changes, and nothing here removes them.
		/// </summary>
		private readonly Dictionary<CosmosInterface.ID,AssetCache> assetCache;
		private PreviewTypes previewType=PreviewTypes.Medium;

		public VRayProxyCosmosComponent()
			:base("ProxyCosmos","Geometry","61E085E4-638B-4FFE-8181-7C5829887BD9",Resource.Cosmos,GH_Exposure.secondary)
		{
			assetCache=new Dictionary<CosmosInterface.ID,AssetCache>();
		}

		public override void AddedToDocument(GH_Document document)
		{
			base.AddedToDocument(document);
			// Paired with the unsubscription in RemovedFromDocument, so the static event stops
			// calling a component that has left the document.
			VRayInterface.SceneCosmosDownload+=VRayInterface_CosmosDownload;
		}

		public override void RemovedFromDocument(GH_Document document)
		{
			base.RemovedFromDocument(document);
			VRayInterface.SceneCosmosDownload-=VRayInterface_CosmosDownload;
		}

		protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
		{
			// A goo built with no owner serves only as the source of default values, so parameter
			// defaults and goo defaults stay the same.
			var defaults=new VRayProxyCosmosGoo(null,0);
			AddCosmosIDParameter(pManager,Resource.ProxyCosmos_Package_Name,Resource.ProxyCosmos_Package_Nickname,Resource.ProxyCosmos_Package_Description,GH_ParamAccess.item,defaults.packId);
			pManager.AddPlaneParameter(Resource.Proxy_Plane_Name,Resource.Proxy_Plane_Nickname,Resource.Proxy_Plane_Description,GH_ParamAccess.item,defaults.plane);
			pManager.AddNumberParameter(Resource.Proxy_Scale_Name,Resource.Proxy_Scale_Nickname,Resource.Proxy_Scale_Description,GH_ParamAccess.item,defaults.scale);
			pManager.AddBooleanParameter(Resource.ProxyCosmos_Visible_Name,Resource.ProxyCosmos_Visible_Nickname,Resource.ProxyCosmos_Visible_Description,GH_ParamAccess.item,defaults.visible);
			pManager.AddBooleanParameter(Resource.ProxyCosmos_Lights_Name,Resource.ProxyCosmos_Lights_Nickname,Resource.ProxyCosmos_Lights_Description,GH_ParamAccess.item,defaults.lights);
			pManager.AddNumberParameter(Resource.ProxyCosmos_Intensity_Name,Resource.ProxyCosmos_Intensity_Nickname,Resource.ProxyCosmos_Intensity_Description,GH_ParamAccess.item,defaults.intensity);
			pManager.AddColourParameter(Resource.ProxyCosmos_Color_Name,Resource.ProxyCosmos_Color_Nickname,Resource.ProxyCosmos_Color_Description,GH_ParamAccess.item,defaults.color);
			// Base parameters are appended after these seven, which keeps indices 0 to 6 in line
			// with Inputs.
			base.RegisterInputParams(pManager);
		}

		protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
		{
			pManager.AddGenericParameter(Resource.Proxy_VGeometry_Name,Resource.Proxy_VGeometry_Nickname,Resource.Proxy_VGeometry_Description,GH_ParamAccess.item);
		}

		public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
		{
			base.AppendAdditionalMenuItems(menu);

			// Update is offered only for an unwired package input, because OnUpdatePackages
			// rewrites persistent data, which Grasshopper uses only when there are no sources.
			bool enableUpdate=Params.Input[0].SourceCount==0;

			Menu_AppendItem(menu,Resource.ProxyCosmos_Menu_Browser,(object sender,EventArgs ea)=>{VRayGlobal.ShellExecite(Resource.Cosmos_URL);},Resource.Cosmos);
			Menu_AppendItem(menu,Resource.ProxyCosmos_Menu_Update,OnUpdatePackages,Resource.Cosmos_Update,enableUpdate&&UpdatesAvailable,false);
			Menu_AppendItem(menu,Resource.ProxyCosmos_Menu_Download,OnDownloadPackages,Resource.Cosmos_Download,DownlodsAvailable,false);

			// Each submenu item goes through the PreviewType setter, which rebuilds the cache and
			// redraws.
			var item=Menu_AppendItem(menu,Resource.Menu_Preview);
			Menu_AppendItem(item.DropDown,Resource.ProxyCosmos_Menu_Preview_High,(object o,EventArgs e)=>{PreviewType=PreviewTypes.High;},true,PreviewType==PreviewTypes.High);
			Menu_AppendItem(item.DropDown,Resource.ProxyCosmos_Menu_Preview_Medium,(object o,EventArgs e)=>{PreviewType=PreviewTypes.Medium;},true,PreviewType==PreviewTypes.Medium);
			Menu_AppendItem(item.DropDown,Resource.ProxyCosmos_Menu_Preview_Low,(object o,EventArgs e)=>{PreviewType=PreviewTypes.Low;},true,PreviewType==PreviewTypes.Low);
			Menu_AppendItem(item.DropDown,Resource.Menu_Preview_BBox,(object o,EventArgs e)=>{PreviewType=PreviewTypes.BoundingBox;},true,PreviewType==PreviewTypes.BoundingBox);
			Menu_AppendItem(item.DropDown,Resource.Menu_Preview_Point,(object o,EventArgs e)=>{PreviewType=PreviewTypes.Point;},true,PreviewType==PreviewTypes.Point);
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			// If GetData finds no value, the field keeps the value it was constructed with.
			VRayProxyCosmosGoo proxy_def=new VRayProxyCosmosGoo(this,DA.Iteration);
			DA.GetData(0,ref proxy_def.packId);
			DA.GetData(1,ref proxy_def.plane);
			DA.GetData(2,ref proxy_def.scale);
			DA.GetData(3,ref proxy_def.visible);
			DA.GetData(4,ref proxy_def.lights);
			DA.GetData(5,ref proxy_def.intensity);
			DA.GetData(6,ref proxy_def.color);

			// The cache entry for this package exists before the goo is output.
			UpdateCache(proxy_def.packId);

			DA.SetData(0,proxy_def);

			UpdateHashMatrix(proxy_def);

			// An unknown package counts as an error only for a valid ID, so an empty input stays
			// silent. Otherwise purchase outranks download, which outranks update. For example, a
			// package needing both a download and an update gets only the download warning.
			var package=CosmosInterface.GetPackage(proxy_def.packId,true);
			if(package==null)
			{
				if(proxy_def.packId.IsValid)
					AddRuntimeMessage(GH_RuntimeMessageLevel.Error,string.Format(Resource.ProxyCosmos_Error_UnknownAsset,CosmosInterface.GetReprName(proxy_def.packId.Id,true)));
			}
			else if(package.NeedsPurchase)
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,string.Format(Resource.ProxyCosmos_Warning_PurchaseAvailable,CosmosInterface.GetReprName(proxy_def.packId.Id,true)));
			else if(package.NeedsDownload)
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning,string.Format(Resource.ProxyCosmos_Warning_DownloadAvailable,CosmosInterface.GetReprName(proxy_def.packId.Id,true)));
			else if(package.NeedsUpdate)
				AddRuntimeMessage(GH_RuntimeMessageLevel.Remark,string.Format(Resource.ProxyCosmos_Remark_UpdateAvailable,CosmosInterface.GetReprName(proxy_def.packId.Id,true)));
		}

		protected override bool ShallExpirePreview()
		{
			// Visibility, light, intensity and color do not change the previewed geometry, so only
			// these three inputs redraw it.
			return ChangedInputs.HasAny(Inputs.Package,Inputs.Plane,Inputs.Scale);
		}

		public override bool Write(GH_IO.Serialization.GH_IWriter writer)
		{
			base.Write(writer);
			writer.SetInt32("PreviewType",(int)PreviewType);
			return true;
		}

		public override bool Read(GH_IO.Serialization.GH_IReader reader)
		{
			base.Read(reader);
			// Goes through the setter, so a stored type that differs from the current one rereads
			// the cached assets.
			PreviewType=(PreviewTypes)reader.GetInt32("PreviewType");
			return true;
		}

		public PreviewTypes PreviewType
		{
			get
			{
				return previewType;
			}
			set
			{
				// Skips rereading every proxy file when the selection has not changed.
				if(previewType==value)
					return;
				previewType=value;
				// The keys are copied to an array because assigning to the dictionary while
				// enumerating its Keys throws InvalidOperationException.
				foreach(var packId in assetCache.Keys.ToArray())
					assetCache[packId]=ReadAsset(packId,true);
				ExpirePreview(true);
			}
		}

		private void UpdateCache(CosmosInterface.ID packId)
		{
			// Invalid IDs are never cached, so GetAsset returns Empty for them.
			if(!packId.IsValid)
				return;
			AssetCache asset;
			if(!assetCache.TryGetValue(packId,out asset)||asset.PreviewMesh==null)
				asset=ReadAsset(packId,true);
			assetCache[packId]=asset;
		}

		public AssetCache GetAsset(CosmosInterface.ID packId)
		{
			AssetCache asset;
			if(!assetCache.TryGetValue(packId,out asset))
				return AssetCache.Empty;
			return asset;
		}

		/// <summary>
		/// Reads geometry at the current previewType. The bounding box always comes from the
		/// package, even when no mesh is read.
		/// </summary>
		private AssetCache ReadAsset(CosmosInterface.ID packId,bool fallthru=true)
		{
			var package=CosmosInterface.GetPackage(packId,true);
			if(package==null)
				return AssetCache.Empty;

			Mesh mesh=null;

			if(previewType==PreviewTypes.High||previewType==PreviewTypes.Medium||previewType==PreviewTypes.Low)
			{
				int idx=(int)previewType;
				string proxyPath=package.GeometryFiles[idx];
				if(fallthru)
				{
					// Falls through only toward lower detail. For example, Medium (idx 1) with an
					// empty GeometryFiles[1] moves to idx 2 and uses the Low file if present. The
					// pre-increment checks the bound before indexing.
					while(string.IsNullOrEmpty(proxyPath)&&++idx<CosmosInterface.Package.NumExiatingLODs)
						proxyPath=package.GeometryFiles[idx];
				}

				if(!string.IsNullOrEmpty(proxyPath))
				{
					// Only vertex data is requested. If the read returns null, the mesh stays null
					// but the bounding box is still cached.
					VRay.Proxy.ReadData meshData=VRay.Proxy.ReadFullData(new VRay.Proxy.ReadParams{file=proxyPath},new VRay.Proxy.ReadDataFlags{Vertices=true});
					if(meshData!=null)
						mesh=VRayGlobal.MakeMesh(meshData.vertices,meshData.vertexIndices);
				}
			}

			return new AssetCache(mesh,package.BoundingBox);
		}

		private void VRayInterface_CosmosDownload(object sender,EventArgs ea)
		{
			// Any download finishing in the scene re-solves this component, so its messages
			// reflect the new package state.
			ExpireSolution(true);
		}

		private async void OnUpdatePackages(object sender,EventArgs ea)
		{
			bool updatesAvailable=false;
			var downloadAfter=new List<CosmosInterface.ID>();

			var paramPackage=this.Params.Input[0] as GH_PersistentParam<CosmosIDGoo>;
			var packages=paramPackage.VolatileData as GH_Structure<CosmosIDGoo>;
			// Edits a duplicate, so the live volatile data stays untouched until the new tree is
			// installed below.
			var packagesCopy=packages.Duplicate();
			foreach(var packageId in packagesCopy.Branches)if(packageId!=null)foreach(var packageIdGoo in packageId)if(packageIdGoo!=null)
			{
				var current=CosmosInterface.GetPackage(packageIdGoo.Value,true);
				if(current!=null && current.NeedsUpdate)
				{
					// Targets the same asset at its latest revision. If that revision is unknown
					// or needs purchase, the old ID stays.
					var newestId=new CosmosInterface.ID(packageIdGoo.Value.Id,current.LatestRevision);
					var newest=CosmosInterface.GetPackage(newestId,true);
					if(newest!=null && !newest.NeedsPurchase)
					{
						packageIdGoo.Value=newest.Identity;
						updatesAvailable=true;
						if(newest.NeedsDownload)
							downloadAfter.Add(newest.Identity);
					}
				}
			}

			if(!updatesAvailable)
				return;

			// The copy becomes both persistent and volatile data, so the next solution and the
			// menu checks see the new revisions at once.
			paramPackage.VolatileData.Clear();

			VRayGlobal.ClearAndSetPersistentData(paramPackage,packagesCopy);
			paramPackage.AddVolatileDataTree(packagesCopy);

			// When downloads follow, their completion events trigger the re-solve. Otherwise it is
			// requested directly.
			if(downloadAfter.Count!=0)
				await DownloadPackages(downloadAfter);
			else
				ExpireSolution(true);
		}

		private async void OnDownloadPackages(object sender,EventArgs ea)
		{
			await DownloadPackages(DownlodablePackages);
		}

		private async Task DownloadPackages(IEnumerable<CosmosInterface.ID> ids)
		{
			// Read once: a done event re-solves this component and clears the data the lazy list
			// reads.
			ids=ids.ToList();
			if(!ids.Any())
				return;

			SetMessage(Resource.ProxyCosmos_Messag_Downloading);
			// The canvas and document solutions stay off until the background work ends, and
			// ScopedValue keeps the original EnableSolutions value for Restore.
			Instances.ActiveCanvas.Enabled=false;

			var enabledSolutions=VRayGlobal.ScopedValue(GH_Document.EnableSolutions,false,orgVal=>GH_Document.EnableSolutions=orgVal);

			await Task.Run(()=>
			{
				// Counts outstanding downloads. Each ID that is skipped or fails to start
				// decrements immediately, and each done event decrements later. For example, with
				// 3 IDs, one unknown and one refused: the count drops to 1, and one event brings
				// it to 0.
				int count=ids.Count();

				void OnDownloadDone(object a,EventArgs e) // download done
				{
					System.Threading.Interlocked.Decrement(ref count);
				};

				// Subscribed before any download starts, so a quickly finishing download is still
				// counted.
				VRayInterface.SceneCosmosDownload+=OnDownloadDone;

				foreach(var packageid in ids)
				{
					// The foreach variable cannot be modified, so a copy receives the resolved
					// revision when Revision is 0.
					var id=packageid;
					if(id.Revision==0)
					{
						var package=CosmosInterface.GetPackage(packageid,true);
						if(package==null || !package.Identity.IsValid || package.LatestRevision==0)
						{
							System.Threading.Interlocked.Decrement(ref count); // early dispatch to handle good and bad packages after all
							continue;
						}
						id.Revision=package.LatestRevision;
					}
					if(!CosmosInterface.DownloadPacakge(id))
						System.Threading.Interlocked.Decrement(ref count); // early dispatch to handle good and bad packages after all
				}

				// Polls every 250 ms on a pool thread, leaving the UI thread free.
				while(System.Threading.Volatile.Read(ref count) > 0)
					Task.Delay(250).Wait();

				VRayInterface.SceneCosmosDownload-=OnDownloadDone;
			});

			// Runs after the awaited task, on the context the menu handler was called from.
			enabledSolutions.Restore();

			SetMessage(string.Empty);
			Instances.ActiveCanvas.Enabled=true;
		}

		/// <summary>
		/// Lazily yields IDs from the package input whose packages report NeedsUpdate.
		/// </summary>
		private IEnumerable<CosmosInterface.ID> UpdateablePackages
		{
			get
			{
				var paramPackage=this.Params.Input[0];
				var packages=paramPackage.VolatileData.AllData(true);
				foreach(CosmosInterface.ID packageid in packages.Select(p=>(p as CosmosIDGoo).Value))
				{
					var package=CosmosInterface.GetPackage(packageid,true);
					if(package!=null && package.NeedsUpdate)
						yield return packageid;
				}
			}
		}

		/// <summary>
		/// An empty sequence gives default(CosmosInterface.ID), so this returns true only when the
		/// first updatable ID is valid. The lazy enumeration stops after the first match.
		/// </summary>
		private bool UpdatesAvailable{get{return UpdateablePackages.FirstOrDefault().IsValid;}}

		private IEnumerable<CosmosInterface.ID> DownlodablePackages
		{
			get
			{
				var paramPackage=this.Params.Input[0];
				var packages=paramPackage.VolatileData.AllData(true);
				foreach(CosmosInterface.ID packageid in packages.Select(p=>(p as CosmosIDGoo).Value))
				{
					var package=CosmosInterface.GetPackage(packageid,true);
					if(package!=null && package.NeedsDownload)
						yield return packageid;
				}
			}
		}

		/// <summary>
		/// Same check as UpdatesAvailable, applied to packages that need a download.
		/// </summary>
		private bool DownlodsAvailable{get{return DownlodablePackages.FirstOrDefault().IsValid;}}
	}
}
