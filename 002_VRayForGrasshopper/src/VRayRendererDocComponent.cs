/*
 * Passes a prepared render scene to the host document's V-Ray plugin set. A static claim ensures
 * only one unlocked instance in the process exports. SolveInstance claims the active slot and
 * stores the scene. AfterSolveInstance then calls Export, which clears the off-document plugins,
 * copies each scene plugin's non-list properties across and commits them. The menu handlers step
 * the timeline frame by frame and re-solve synchronously, either to sample camera or sun
 * transforms or to render each frame, then restore the original frame.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using VRay;
using VRay.Plugins;
using Transform = Rhino.Geometry.Transform;

namespace VRayForGrasshopper
{
	public class VRayRendererDocComponent : VRayComponent, IDisposable
	{
		/// <summary>
		/// Reset to null before every solve, so a solve that returns early leaves nothing to
		/// export; Export then only clears.
		/// </summary>
		private VRayRendererGoo scene;
		/// <summary>
		/// True only while OnRenderAnimation loops, which forces AfterSolveInstance to export every
		/// frame and adds the GH_Animation plugin.
		/// </summary>
		private bool exportAnimDetails;
		private bool disposed;
		/// <summary>
		/// Shared by every instance in the process; Guid.Empty means no instance holds the claim.
		/// </summary>
		private static Guid activeInstance = Guid.Empty;

		public VRayRendererDocComponent() : base(
			"RendererDoc",
			"Render",
			"{5DDC15A0-55E9-4462-9F6E-FA4EB1AE67E4}",
			Resource.Render_In_Project,
			GH_Exposure.primary)
		{ }

		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddGenericParameter(
				Resource.RendererDoc_Scene_Name,
				Resource.RendererDoc_Scene_Nickname,
				Resource.RendererDoc_Scene_Description,
				GH_ParamAccess.item);

			base.RegisterInputParams(pManager);

			// The scene is registered before the base inputs, so it sits at index 0, matching
			// Inputs.Scene.
			pManager[(int)Inputs.Scene].Optional = false;
		}

		public override void AddedToDocument(GH_Document document)
		{
			base.AddedToDocument(document);

			// Enabling or locking the component raises this event, which re-exports or clears.
			ObjectChanged += VRayRendererDocComponent_ObjectChanged;
		}

		public override void RemovedFromDocument(GH_Document document)
		{
			ObjectChanged -= VRayRendererDocComponent_ObjectChanged;

			Dispose();

			base.RemovedFromDocument(document);
		}

		public void Clear()
		{
			// Only the claiming instance owns the off-document plugins, so other instances never
			// wipe them.
			if (activeInstance == InstanceGuid)
				VRayInterface.ClearOffDocPlugins();
		}

		public void Export()
		{
			if (activeInstance != InstanceGuid)
				return;

			VRayInterface.BeginInteractiveUpdate();

			// Clearing happens before the null check, so a null scene leaves the document's plugin
			// set empty.
			Clear();

			if (scene == null)
			{
				// The early return must still close the interactive update opened above.
				VRayInterface.EndInteractiveUpdate();
				return;
			}

			SetMessage(Resource.Generic_Message_Exporting);

			VRayRendererComponent rdrCmp = VRayGlobal.FindComponentInstance<VRayRendererComponent>(scene.OwnerGuid);
			VRayRenderer renderer = rdrCmp.Renderer;
			PluginRegister register = rdrCmp.Register;

			// Without an active interactive render the owner's renderer holds no live plugins, so
			// a fresh register and volatile renderer are filled from the scene's geometry and
			// lights.
			if (!rdrCmp.IsRTActive)
			{
				SetMessage(Resource.RendererDoc_Message_PreparingObject, scene.geometry.Count + scene.lights.Count);

				register = new PluginRegister();
				renderer = VRayGlobal.GetVolatileRenderer();

				foreach (VRayGeometryGoo g in scene.geometry)
					g.AddToRenderer(renderer, register);

				foreach (VRayLightGoo l in scene.lights)
					l.AddToRenderer(renderer, register);
			}

			// Maps component guids to integer sets; only the keys are used below, to choose which
			// components' plugins are copied.
			Dictionary<Guid, HashSet<int>> compCache = new Dictionary<Guid, HashSet<int>>();
			foreach (VRayGeometryGoo g in scene.geometry)
				g.FillActiveComponents(compCache);

			foreach (VRayLightGoo l in scene.lights)
				l.FillActiveComponents(compCache);

			SetMessage(Resource.RendererDoc_Message_Transfering);

			foreach (Plugin p in compCache.Keys
				.SelectMany(g => register.EnumPluginsPerComponent(g, renderer))) // Context is tricky here. LightDome generates multiple types so p.Type is not identical of original plugin type
			{
				if (p == null)
					continue;

				String pStr = p.GetName();
				PluginMeta mt = renderer.GetPluginMeta(p.Gettype());

				// The copy keeps the source name and type, so the property names read from the
				// meta apply to it unchanged.
				VRayInterface.CreateOffDocPlugin(p.GetName(), p.Gettype());

				// A null property list still creates the plugin, with no properties set.
				if (mt.PropertyNames != null)
				foreach (string paramName in mt.PropertyNames)
				{
					PropertyRuntimeMeta prMt = p.GetPropertyRuntimeMeta(paramName);
					if (prMt == null)
						continue;

					switch (prMt.RuntimeType)
					{
						// List-typed runtime properties are not copied; the document plugin keeps
						// whatever values it has for them.
						case VRayParameterType.TypeList:		// Skip those for now
						case VRayParameterType.TypeColorList:

						case VRayParameterType.TypeVectorList:
						case VRayParameterType.TypeMatrixList:
						case VRayParameterType.TypeTransformList:

						case VRayParameterType.TypeIntList:
						case VRayParameterType.TypeFloatList:
							continue;
					}

					object pParam = p.GetValue(paramName);

					// Empty lists are skipped as well.
					if (pParam is System.Collections.IList && ((System.Collections.IList)pParam).Count == 0)
						continue;

					VRayInterface.SetOffDocPluginProperty(pStr, paramName, pParam);
				}
			}

			if (exportAnimDetails)
			{
				String animPluginName = "GH_Animation";
				VRayInterface.CreateOffDocPlugin(animPluginName, animPluginName);
				VRayInterface.SetOffDocPluginProperty(animPluginName, "anim_end", scene.timeline.end);
				// A one-element frame array, so each render in the animation loop records only its
				// own frame.
				VRayInterface.SetOffDocPluginProperty(animPluginName, "frames", new int[] { scene.timeline.currentFrame });
			}

			VRayInterface.CommitOffDocPlugins();

			VRayInterface.EndInteractiveUpdate();

			SetMessage(String.Empty);
		}

		public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
		{
			base.AppendAdditionalMenuItems(menu);

			// Each flag requires the one before it, and short-circuiting avoids reading
			// scene.timeline when scene is null. For example, the sun item needs the active
			// instance, a timeline, no interactive render and a sun light.
			bool isEnabled = !Locked && scene != null && activeInstance == InstanceGuid;
			bool isAnimation = isEnabled && scene.timeline != null;
			bool isOfflineRender = isAnimation && !scene.IsRTActive;
			bool isSceneCamera = isOfflineRender && !scene.IsBuiltInCamera;
			bool isSceneSun = isOfflineRender && scene.lights.Exists(l => l is VRayLightSunGoo);

			Menu_AppendItem(menu, Resource.RendererDoc_Menu_ExportCameraAnimation, OnExportCameraAnimation, isSceneCamera, false)
				.ToolTipText = Resource.RendererDoc_ExportCamAnim_Tooltip;
			Menu_AppendItem(menu, Resource.RendererDoc_Menu_ExportSunAnimation, OnExportSunAnimation, isSceneSun, false)
				.ToolTipText = Resource.RendererDoc_ExportSunAnim_Tooltip;
			Menu_AppendSeparator(menu);
			Menu_AppendItem(menu, Resource.RendererDoc_Menu_RenderInRhino, OnRender, Resource.Render_Production, isEnabled, false)
				.ToolTipText = Resource.RendererDoc_Render_Tooltip;
			Menu_AppendItem(menu, Resource.RendererDoc_Menu_RenderAnimationInRhino, OnRenderAnimation, Resource.Render_Animation, isAnimation, false)
				.ToolTipText = Resource.RendererDoc_RenderAnimation_Tooltip;
		}

		void OnExportCameraAnimation(object sender, EventArgs e)
		{
			VRayTimelineComponent tlCmp = VRayGlobal.FindComponentInstance<VRayTimelineComponent>(scene.timeline.OwnerGuid);
			int nowFrame = tlCmp.CurrentFrame;
			int startFrame = tlCmp.Start;
			int endFrame = tlCmp.End;

			// Arrays are indexed by absolute frame number, so frames Start..End must lie within
			// 0..Frames-1.
			Transform[] camMat = new Transform[tlCmp.Frames];
			float[] camTargetDist = new float[tlCmp.Frames];
			// The temporary viewport serves only to derive the camera-to-world transform and the
			// target distance.
			using (RhinoViewport vp = new RhinoViewport())
			{
				for (int f = startFrame; f <= endFrame; f++)
				{
					tlCmp.CurrentFrame = f;
					// A synchronous re-solve, so scene.camera reflects frame f before it is
					// sampled.
					tlCmp.ExpireSolution(true);

					vp.SetCameraLocations(scene.camera.target, scene.camera.position);

					camMat[f] = vp.GetTransform(
						CoordinateSystem.Camera,
						CoordinateSystem.World);
					camTargetDist[f] = (float)(vp.CameraTarget - vp.CameraLocation).Length;
				}
			}

			// Padding: with Frames=10, Start=2 and End=5, indices 0–1 copy frame 2 and indices 6–9
			// copy frame 5.
			for (int f = 0; f < startFrame; f++)
			{
				camMat[f] = camMat[startFrame];
				camTargetDist[f] = camTargetDist[startFrame];
			}

			for (int f = endFrame + 1; f < tlCmp.Frames; f++)
			{
				camMat[f] = camMat[endFrame];
				camTargetDist[f] = camTargetDist[endFrame];
			}

			tlCmp.CurrentFrame = nowFrame;
			tlCmp.ExpireSolution(true); // revert to current state

			VRayInterface.SetExternalAnimation(VRayInterface.AnimationType.Camera, camMat, camTargetDist);
		}

		void OnExportSunAnimation(object sender, EventArgs e)
		{
			VRayTimelineComponent tlCmp = VRayGlobal.FindComponentInstance<VRayTimelineComponent>(scene.timeline.OwnerGuid);
			// The menu enables this only when a sun light exists, so the lookup is expected to
			// succeed.
			VRayLightSunGoo sun = scene.lights.Find(l => l is VRayLightSunGoo) as VRayLightSunGoo;

			int nowFrame = tlCmp.CurrentFrame;
			int startFrame = tlCmp.Start;
			int endFrame = tlCmp.End;

			Transform[] sunMat = new Transform[tlCmp.Frames];
			for (int f = startFrame; f <= endFrame; f++)
			{
				tlCmp.CurrentFrame = f;
				tlCmp.ExpireSolution(true);
				sun = scene.lights.Find(l => l is VRayLightSunGoo) as VRayLightSunGoo;

				// Direction from the target to the sun's position for this frame.
				sunMat[f] = VRayGlobal.ToTransform(sun.position - sun.target);
			}

			for (int f = 0; f < startFrame; f++)
				sunMat[f] = sunMat[startFrame];

			for (int f = endFrame + 1; f < tlCmp.Frames; f++)
				sunMat[f] = sunMat[endFrame];

			tlCmp.CurrentFrame = nowFrame;
			tlCmp.ExpireSolution(true); // revert to current state

			// The sun has no target distance, so null is passed.
			VRayInterface.SetExternalAnimation(VRayInterface.AnimationType.Sun, sunMat, null);
		}

		void OnRender(object sender, EventArgs e)
		{
			// Runs the host's render command with its last settings on the plugins already
			// exported.
			RhinoApp.RunScript("!-_vrayRender _Last", true);
		}

		void OnRenderAnimation(object sender, EventArgs e)
		{
			// The canvas is disabled so no edits happen while frames are re-solved and rendered.
			Instances.ActiveCanvas.Enabled = false;

			VRayTimelineComponent tlCmp = VRayGlobal.FindComponentInstance<VRayTimelineComponent>(scene.timeline.OwnerGuid);
			int nowFrame = tlCmp.CurrentFrame;
			int startFrame = tlCmp.Start;
			int endFrame = tlCmp.End;

			exportAnimDetails = true;

			for (int f = startFrame; f <= endFrame; f++)
			{
				tlCmp.CurrentFrame = f;
				// The re-solve ends in AfterSolveInstance, which exports because exportAnimDetails
				// is set, so this frame's scene is in the document before Render.
				tlCmp.ExpireSolution(true);

				SetMessage(
					Resource.RendererDoc_Message_Frame,
					f - startFrame + 1,
					endFrame - startFrame + 1);

				// The loop stops when Render returns 0 or the renderer state is not 4; the
				// timeline is still restored afterwards.
				if (VRayInterface.Render(0, -1) == 0 || VRayInterface.GetRendererState() != 4)
				{
					break;
				}
			}

			exportAnimDetails = false;

			tlCmp.CurrentFrame = nowFrame;
			tlCmp.ExpireSolution(true); // revert to current state

			Instances.ActiveCanvas.Enabled = true;
		}

		void VRayRendererDocComponent_ObjectChanged(IGH_DocumentObject sender, GH_ObjectChangedEventArgs e)
		{
			if (e.Type == GH_ObjectEventType.Enabled)
			{
				// A locked component's scene is dropped, so Export only clears (when this instance
				// holds the claim).
				if (Locked)
					scene = null;
				Export();
			}
		}

		protected override void BeforeSolveInstance()
		{
			scene = null;

			base.BeforeSolveInstance();
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			if (!VRayGlobal.VfRLoaded)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Resource.RendererDoc_Error_VfRNotLoaded);
				return;
			}

			// Only the first iteration is used; one scene per component.
			if (DA.Iteration > 0)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Resource.RendererDoc_Error_Multiple_Iterations);
				return;
			}

			HashSet<Guid> meetGuids = new HashSet<Guid>();
			// Collects the unlocked instances in this document; only these can keep or take the
			// claim.
			foreach (VRayRendererDocComponent c in OnPingDocument().ActiveObjects().OfType<VRayRendererDocComponent>())
			{
				if (!c.Locked)
					meetGuids.Add(c.InstanceGuid);
			}

			// The claim is released if its holder is gone or locked, then taken by the instance
			// solving now. Example: A is active and gets locked, so B's next solve resets the
			// claim and takes it.
			if (activeInstance != Guid.Empty && !meetGuids.Contains(activeInstance))
				activeInstance = Guid.Empty;
			if (activeInstance == Guid.Empty)
				activeInstance = InstanceGuid;

			if (activeInstance != InstanceGuid)
			{
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Resource.RendererDoc_Error_Multiple_Active_Components);
				return;
			}
			else if (meetGuids.Count > 1)
				AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, Resource.RendererDoc_Remark_Active_Component);

			if (!DA.GetData(0, ref scene))
				return;

			// The geometry and light hash goes into the base class's hashMatrix for input 0.
			hashMatrix[0].Add(VRayGlobal.GetHashCodeFromObjects(scene.geometry, scene.lights));
		}

		protected override void AfterSolveInstance()
		{
			base.AfterSolveInstance();

			// Export runs only when the scene input changed, or on every frame of an animation
			// render.
			if (exportAnimDetails || ChangedInputs.HasAny(Inputs.Scene))
				Export();
		}

		#region IDisposable
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// A repeat call is a no-op, so the off-document plugins are cleared at most once.
			if (disposed)
				return;

			if (disposing)
				Clear();

			disposed = true;
		}
		#endregion
		#region IO
		public override bool Read(GH_IO.Serialization.GH_IReader reader)
		{
			bool result = base.Read(reader);

			// Every loaded instance starts locked, so none claims the active slot or exports until
			// the user unlocks it.
			Locked = true; // lock state is not serialized yet

			return result;
		}
		#endregion

		public enum Inputs
		{
			/// <summary>
			/// Must equal the index the scene input is registered at.
			/// </summary>
			Scene = 0
		}
	}
}
