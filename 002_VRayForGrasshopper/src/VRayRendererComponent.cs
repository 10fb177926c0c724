/*
 * Builds a renderable scene from the component's inputs and drives the renderer that consumes it.
 * SolveInstance packs the inputs into a VRayRendererGoo, substituting a shared default camera,
 * light and environment where inputs are empty, and publishes it as the only output. The Scene
 * property reads that output back, so every render or export path works on the last solved scene.
 * Production and interactive renders share one lazily created VRayRenderer whose state events
 * drive the swarm session, viewport tracking and render element locking. Animated work steps a
 * timeline component frame by frame and re-solves before each frame, using a throwaway renderer
 * for exports. Schedule defers animated work until the end of a document solution.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

using Rhino.Geometry;
using Rhino.Display;

using VRayService;
using VRay;
using VRay.Plugins;


namespace VRayForGrasshopper
{
    /// <summary>
    /// Owns one VRayRenderer, created by Init and released by Dispose, plus an optional swarm
    /// session. Renderer events arrive on the renderer's threads, so anything that has to run a new
    /// render is posted back through the SynchronizationContext captured in the constructor.
    /// </summary>
    public class VRayRendererComponent : VRayComponent, IDisposable
    {
        /// <summary>
        /// Selects which deferred workflow Schedule runs once the pending document solution ends.
        /// </summary>
        internal enum ScheduleTypes
        {
            RenderAnimation,
            ExportProxies,
            ExportScene,
            ExportCloud,
            ExportSequence
        }

        /// <summary>
        /// Schedule moves through these states in order: Unscheduled, then Scheduled while waiting
        /// for the solution to end, then Running while the workflow executes, and back to
        /// Unscheduled.
        /// </summary>
        private enum Schedules
        {
            Unscheduled,
            Scheduled,
            Running
        }

        /// <summary>
        /// The order of these values must match the order of the AddParameter calls in
        /// RegisterInputParams and the indices read in SolveInstance, because they are cast to int
        /// to address Params.Input.
        /// </summary>
        public enum Inputs
        {
            Engine,
            Sampler,
            Quality,
            OutputImg,
            OutputRes,
            Camera,
            Lights,
            Geometries,
            Environment,
            Timeline,
            RenderElements,
            Swarm,
            UpdateFrequency
        }

        /// <summary>
        /// Option labels for the quality picker. CheckQualityOption also writes them into pickers
        /// flagged as OlderVersion, so the array order sets which integer each label produces.
        /// </summary>
        private static readonly string[] QualityOptionValues = new string[]
        {
            Resource.Renderer_Option_Quality_Low,
            Resource.Renderer_Option_Quality_LowPlus,
            Resource.Renderer_Option_Quality_Medium,
            Resource.Renderer_Option_Quality_MediumPlus,
            Resource.Renderer_Option_Quality_High,
            Resource.Renderer_Option_Quality_HighPlus
        };


        private VRayOptionPicker<GH_Integer> enginePicker;

        private VRayOptionPicker<GH_Integer> samplerPicker;

        private VRayOptionPicker<GH_Integer> qualityPicker;

        private VRayDefaultFilePicker outputImagePicker;

        /// <summary>
        /// Used when the resolution input is empty or holds one value. SolveInstance can assign
        /// this list itself to a scene, so it is treated as read-only.
        /// </summary>
        private readonly List<int> m_defaultResolution = new List<int>() { 960, 540 };

        /// <summary>
        /// Raises the frame buffer window when the user asks to show it again.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int ShowWindow(IntPtr hWnd, uint Msg);

        /// <summary>
        /// The Rhino viewport followed during an interactive render. Guid.Empty means none is
        /// tracked and OnViewportChange is not subscribed.
        /// </summary>
        private Guid m_rtViewportId;

        /// <summary>
        /// The default camera, light and environment are static. The first constructed component
        /// creates them and every later instance shares them.
        /// </summary>
        private static VRayCameraGoo m_defaultCamera;

        private static VRayLightDirectGoo m_defaultLight;

        private static VRayEnvironmentGoo m_defaultEnvironment;

        /// <summary>
        /// Set on every solve to whether the scene had no lights of its own. It enables the menu
        /// item and decides whether toggling the default light needs a re-solve.
        /// </summary>
        private bool m_defaultLightUsed;

        private bool m_defaultCameraUsed;

        /// <summary>
        /// The user's menu toggle. The default light is added only when both this flag and
        /// m_defaultLightUsed are true.
        /// </summary>
        private bool useDefaultLight = true;

        private Schedules m_schedule;

        /// <summary>
        /// Captured on the thread that constructs the component so that background tasks and
        /// renderer callbacks can post work back to it.
        /// </summary>
        private readonly SynchronizationContext context;

        /// <summary>
        /// A snapshot of the render elements in use when an interactive render started. It is held
        /// while that render runs, because elements cannot be added or removed live, and cleared
        /// when the render ends.
        /// </summary>
        private ReadOnlyCollection<VRayREGoo> m_lockedRenderElements;

        internal SwarmSession swarmSession;

        /// <summary>
        /// The base call passes the component's name, nickname, fixed component GUID, icon and
        /// exposure. The renderer itself is not created here; Init creates it on the first render.
        /// </summary>
        public VRayRendererComponent() : base("Render", "Render", "F8780273-89F7-4EFF-966B-F8F0A15A77D4", Resource.VRay, GH_Exposure.primary)
        {
            Message = Resource.Renderer_Message_Uninitialized;

            Register = new PluginRegister();
            m_rtViewportId = Guid.Empty;

            Renderer = null;
            m_schedule = Schedules.Unscheduled;

            // No camera has been read yet, so the built-in camera counts as in use until the first
            // solve says otherwise.
            m_defaultCameraUsed = true;
            if (m_defaultCamera == null)
            {
                m_defaultCamera = new VRayCameraGoo(this);
                m_defaultCamera.UseAsDefault(true);
            }

            if (m_defaultLight == null)
            {
                m_defaultLight = new VRayLightDirectGoo(this);
                m_defaultLight.UseAsDefault(true);

                // The default light points from this fixed position toward the origin.
                m_defaultLight.position = new Point3d(1, 1, 0.70710678118);
            }

            // The default environment uses a screen-mapped two-stop gradient as the background and
            // an HDR bitmap as the reflection. Each texture gets its own UVW generator so that the
            // mapping changes made to one do not affect the other.
            if (m_defaultEnvironment == null)
            {
                m_defaultEnvironment = new VRayEnvironmentGoo(this);
                m_defaultEnvironment.UseAsDefault(true);

                var grad = new VRayTexRampGoo(this);
                grad.UseAsDefault(true);

                var bitmap = new VRayTexBitmapGoo(this);
                bitmap.UseAsDefault(true);

                VRayUVWGenEnvironmentGoo m0uvw = new VRayUVWGenEnvironmentGoo(this);
                m0uvw.UseAsDefault(true);

                VRayUVWGenEnvironmentGoo m1uvw = new VRayUVWGenEnvironmentGoo(this);
                m1uvw.UseAsDefault(true);

                VRayAColorTexFileNameGoo background = new VRayAColorTexFileNameGoo(this);
                background.UseAsDefault(true);

                VRayAColorTexFileNameGoo reflect = new VRayAColorTexFileNameGoo(this);
                reflect.UseAsDefault(true);

                m0uvw.mappingType = VRayUVWGenEnvironmentGoo.MappingTypes.Screen;

                grad.type = 0;
                grad.interpolation = 4;
                grad.colors = new List<System.Drawing.Color>() {
                    System.Drawing.Color.FromArgb(24, 24, 24),
                    System.Drawing.Color.FromArgb(63, 63, 63)
                };
                grad.positions = new List<double>() { 0d, 1d };
                grad.uvw = m0uvw;

                bool _;
                // LocateFile resolves the bundled HDR map; the flag it returns is not used.
                bitmap.filePath = VRayGlobal.LocateFile(@"maps\BOX_6 (blured).hdr", out _);
                bitmap.transferFunction = 1;
                bitmap.uvw = m1uvw;

                // CastFrom wraps each texture in the color-texture type that the environment's
                // background and reflect slots take.
                background.CastFrom(grad);
                reflect.CastFrom(bitmap);

                m_defaultEnvironment.background = background;
                m_defaultEnvironment.reflect = reflect;
            }

            // Only the SynchronizationContext of the constructing thread is kept.
            // Renderer_RenderLast, Renderer_RenderInteractive and RenderCloud post through it.
            context = SynchronizationContext.Current;
        }

        /// <summary>
        /// Pickers are built here rather than in the constructor because RegisterInputParams adds
        /// these instances as parameters, so they must exist before registration runs.
        /// </summary>
        protected override void PostConstructor()
        {
            enginePicker = new VRayOptionPicker<GH_Integer>(new string[] { 
                Resource.Renderer_Option_Engine_CPU,
                Resource.Renderer_Option_Engine_GPU_CUDA,
                Resource.Renderer_Option_Engine_GPU_RTX
            });

            samplerPicker = new VRayOptionPicker<GH_Integer>(new string[] {
                Resource.Renderer_Optopn_Sampler_Progressive,
                Resource.Renderer_Optopn_Sampler_Bucket
            });

            // The 2 selects the third label, Medium, as the default quality.
            qualityPicker = new VRayOptionPicker<GH_Integer>(QualityOptionValues, 2);

            outputImagePicker = new VRayDefaultFilePicker(FilePickerType.Save, Resource.FileTypeFilter_SaveAllGraphics);

            base.PostConstructor();
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            // Render actions are enabled only while the renderer is idle. Animation also needs
            // data on the timeline input, Stop needs a render in progress, and Show VFB needs an
            // existing renderer.
            var idle = IsIdle;
            var inAni = idle && IsAnimation;
            Menu_AppendItem(menu, Resource.Renderer_Menu_Render, OnRender, Resource.Render_Production, idle);
            Menu_AppendItem(menu, Resource.Renderer_Menu_RenderInteractive, OnRenderInteractive, Resource.Render_Interactive, idle);
            Menu_AppendItem(menu, Resource.Renderer_Menu_RenderAnimation, OnRenderAnimation, Resource.Render_Animation, inAni);
            Menu_AppendItem(menu, Resource.Renderer_Menu_RenderCloud, OnRenderCloud, Resource.Render_Cloud, idle).ToolTipText = Resource.Renderer_Menu_RenderCloud_Tooltip;
            Menu_AppendItem(menu, Resource.Renderer_Menu_Stop, OnStop, Resource.Render_Stop, !idle);
            Menu_AppendItem(menu, Resource.Renderer_Menu_ShowVFB, OnShowVFB, Resource.VFB, Renderer != null);
            Menu_AppendSeparator(menu);
            // The default-light item is enabled only while the scene has no lights of its own, and
            // it is checked according to useDefaultLight.
            Menu_AppendItem(menu, Resource.Renderer_Menu_UseDefaultLight, OnUseDefaultLight, Resource.Light_Direct, m_defaultLightUsed, useDefaultLight).ToolTipText = Resource.Renderer_Menu_UseDefaultLight_Tooltip;
        }

        /// <summary>
        /// Defers a workflow until the current or next document solution ends, so the scene it
        /// reads is fully computed. It returns true when a run is pending. A second call while one
        /// is already pending adds no handler and still returns true. It returns false while a
        /// workflow is running or when the component is not in a document. args[0] must be the file
        /// path for the export workflows.
        /// </summary>
        internal bool Schedule(ScheduleTypes workflow, params object[] args)
        {
            if (m_schedule == Schedules.Unscheduled)
            {
                var doc = OnPingDocument();
                if (doc != null)
                {
                    m_schedule = Schedules.Scheduled;
                    GH_Document.SolutionEndEventHandler onSolutionEnd = (sender, e) =>
                    {
#pragma warning disable CA1031 // Do not catch general exception types
                        try
                        {
                            // The state check keeps the handler from starting the workflow twice
                            // if SolutionEnd fires again before it is removed.
                            if (m_schedule == Schedules.Scheduled)
                            {
                                m_schedule = Schedules.Running;
                                switch (workflow)
                                {
                                    case ScheduleTypes.RenderAnimation:
                                        Render(false, true);
                                        break;
                                    case ScheduleTypes.ExportProxies:
                                        ExportProxies(args[0] as string, animated: true);
                                        break;
                                    case ScheduleTypes.ExportScene:
                                        ExportScene(args[0] as string, animated: true);
                                        break;
                                    case ScheduleTypes.ExportSequence:
                                        ExportSequence(args[0] as string);
                                        break;
                                    case ScheduleTypes.ExportCloud:
                                        RenderCloud();
                                        break;
                                }
                            }
                        }
                        finally
                        {
                            // The state resets even when the workflow throws. The exception is not
                            // caught and still propagates out of the handler.
                            m_schedule = Schedules.Unscheduled;
                        }
#pragma warning restore CA1031 // Do not catch general exception types
                    };
                    doc.SolutionEnd += onSolutionEnd;
                    // The callback given to ScheduleSolution unsubscribes the handler from the
                    // document, so it does not stay attached after the run.
                    doc.ScheduleSolution(0, soluDoc => soluDoc.SolutionEnd -= onSolutionEnd);
                }
            }

            return m_schedule == Schedules.Scheduled;
        }

        private void OnUseDefaultLight(object sender, EventArgs e)
        {
            // A re-solve is needed only when the default light is actually in play. If the scene
            // has its own lights, the toggle changes nothing until they are removed.
            useDefaultLight = !useDefaultLight;
            if (m_defaultLightUsed)
            {
                ExpireSolution(true);
            }
        }

        private void OnRender(object sender, EventArgs e)
        {
            Render(false);
        }

        private void OnRenderInteractive(object sender, EventArgs e)
        {
            Render(true);
        }

        private void OnRenderAnimation(object sender, EventArgs e)
        {
            // interactive keeps its default of false, so this runs the frame-by-frame production
            // loop in Render.
            Render(animation: true);
        }

        private void OnRenderCloud(object sender, EventArgs e)
        {
            RenderCloud();
        }

        private void OnStop(object sender, EventArgs e)
        {
            // The message returns to ready straight away. The state event from the renderer later
            // shows the finished message.
            Renderer?.Stop();
            SetMessage(Resource.Renderer_Message_Ready);
        }

        private void OnShowVFB(object sender, EventArgs e)
        {
            // This menu item is enabled only when Renderer is not null. The window is shown
            // through the SDK and through user32, then regrouped.
            Renderer.Vfb.Shown = true;
            ShowWindow(VFBHandle, SW_SHOW);
            GroupVfbWindow();
        }

        public override void RemovedFromDocument(GH_Document document)
        {
            // Removing the component stops any swarm session and releases the renderer before the
            // base cleanup runs.
            Dispose();
            base.RemovedFromDocument(document);
        }

        /// <summary>
        /// Parameters are added in the order given by Inputs. Lights and render elements are
        /// grafted so that each incoming item arrives on its own branch.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Created only to read the default update frequency for the last input.
            VRayRendererGoo defaultInput = new VRayRendererGoo(null);

            pManager.AddParameter(enginePicker, Resource.Renderer_Engine_Name, Resource.Renderer_Engine_Nickname, Resource.Renderer_Engine_Description, GH_ParamAccess.item);
            pManager.AddParameter(samplerPicker, Resource.Renderer_Sampler_Name, Resource.Renderer_Sampler_Nickname, Resource.Renderer_Sampler_Description, GH_ParamAccess.item);
            pManager.AddParameter(qualityPicker, Resource.Renderer_Quality_Name, Resource.Renderer_Quality_Nickname, Resource.Renderer_Quality_Description, GH_ParamAccess.item);
            pManager.AddParameter(outputImagePicker, Resource.Renderer_Output_Name, Resource.Renderer_Output_Nickname, Resource.Renderer_Output_Description, GH_ParamAccess.item);
            pManager.AddIntegerParameter(Resource.Renderer_OutputResolution_Name, Resource.Renderer_OutputResolution_Nickname, Resource.Renderer_OutputResolution_Description, GH_ParamAccess.list, m_defaultResolution);
            pManager.AddGenericParameter(Resource.Renderer_Camera_Name, Resource.Renderer_Camera_Nickname, Resource.Renderer_Camera_Description, GH_ParamAccess.item);
            pManager.AddGenericParameter(Resource.Renderer_Lights_Name, Resource.Renderer_Lights_Nickname, Resource.Renderer_Lights_Description, GH_ParamAccess.list);
            pManager.AddGenericParameter(Resource.Renderer_VGeometry_Name, Resource.Renderer_VGeometry_Nickname, Resource.Renderer_VGeometry_Description, GH_ParamAccess.list);
            pManager.AddGenericParameter(Resource.Renderer_Environment_Name, Resource.Renderer_Environment_Nickname, Resource.Renderer_Environment_Description, GH_ParamAccess.item);
            pManager.AddGenericParameter(Resource.Renderer_Timeline_Name, Resource.Renderer_Timeline_Nickname, Resource.Renderer_Timeline_Description, GH_ParamAccess.item);
            pManager.AddGenericParameter(Resource.Renderer_RenderElements_Name, Resource.Renderer_RenderElements_Nickname, Resource.Renderer_RenderElements_Description, GH_ParamAccess.list);
            pManager.AddGenericParameter(Resource.Renderer_Swarm_Name, Resource.Renderer_Swarm_Nickname, Resource.Renderer_Swarm_Description, GH_ParamAccess.item);
            pManager.AddIntegerParameter(Resource.Renderer_Frequency_Name, Resource.Renderer_Frequency_Nickname, Resource.Renderer_Frequency_Description, GH_ParamAccess.item, defaultInput.updateFrequency);

            ((GH_ParamManager)pManager)[(int)Inputs.RenderElements].DataMapping = GH_DataMapping.Graft;
            ((GH_ParamManager)pManager)[(int)Inputs.Lights].DataMapping = GH_DataMapping.Graft;

            base.RegisterInputParams(pManager);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(Resource.Renderer_Scene_Name, Resource.Renderer_Scene_Nickname, Resource.Renderer_Scene_Description, GH_ParamAccess.item);
        }

        /// <summary>
        /// Produces one scene per solution. Only the first data iteration is used and later
        /// iterations just raise a warning. Empty inputs are replaced by defaults, the inputs are
        /// validated, and the scene becomes the single output that Scene and AfterSolveInstance
        /// read back.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (DA.Iteration > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Resource.Renderer_Warning_MultipleInstances);
                return;
            }

            VRayRendererGoo renderer = new VRayRendererGoo(this);

            DA.GetData(0, ref renderer.engine);
            DA.GetData(1, ref renderer.sampler);
            DA.GetData(2, ref renderer.quality);
            DA.GetData(3, ref renderer.outputImage);
            DA.GetDataList(4, renderer.outputResolution);
            DA.GetData(5, ref renderer.camera);
            DA.GetDataList(6, renderer.lights);
            DA.GetDataList(7, renderer.geometry);
            DA.GetData(8, ref renderer.environment);
            DA.GetData(9, ref renderer.timeline);
            DA.GetDataList(10, renderer.renderElements);
            DA.GetData(11, ref renderer.swarm);
            DA.GetData(12, ref renderer.updateFrequency);

            // The scene records whether the interactive mode was on when it was built, so it knows
            // which update path applies.
            renderer.interactive = InteractiveOn;

            // Both flags are recomputed on every solve, so connecting a camera or a light switches
            // the defaults off at once.
            m_defaultCameraUsed = renderer.camera == null;
            m_defaultLightUsed = !renderer.InternalGoos.Any(g => g is VRayLightGoo);

            if (m_defaultCameraUsed)
            {
                renderer.camera = m_defaultCamera;
                if (m_rtViewportId != Guid.Empty)
                {
                    // While an interactive render tracks a viewport, the default camera follows
                    // that viewport.
                    renderer.camera.FromViewport(RhinoViewport.FromId(m_rtViewportId));
                }
            }
            if (m_defaultLightUsed && useDefaultLight)
            {
                renderer.lights = new List<VRayLightGoo>() { m_defaultLight };
            }
            if (renderer.environment == null)
            {
                renderer.environment = m_defaultEnvironment;
            }

            // The resolution is always completed to width and height. An empty list becomes
            // 960×540, and a single value is taken as the width with the default height, so [1920]
            // becomes [1920, 540].
            if (renderer.outputResolution == null)
            {
                renderer.outputResolution = m_defaultResolution;
            }
            else if (renderer.outputResolution.Count == 0)
            {
                renderer.outputResolution.AddRange(m_defaultResolution);
            }
            else if (renderer.outputResolution.Count == 1)
            {
                renderer.outputResolution.Add(m_defaultResolution[1]);
            }

            // Only one lighting analysis element is kept. The first one found stays and every
            // later one is removed from the scene's list.
            VRayGoo[] rendererLightingAnalisys = renderer.renderElements.Where(nd => nd is VRayRELightAnalysisGoo).ToArray();
            if (rendererLightingAnalisys.Length > 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Resource.Renderer_Warning_MultipleLightingAnalysis);
                for (int i = 1; i < rendererLightingAnalisys.Length; i++)
                {
                    renderer.renderElements.Remove(rendererLightingAnalisys[i] as VRayREGoo);
                }
            }

            // A running interactive render cannot take added or removed elements. If the set
            // differs from the locked snapshot, the snapshot replaces it. Otherwise the current
            // list becomes the new snapshot.
            if (IsRTActive)
            {
                if (renderer.ModifiedRenderElements(m_lockedRenderElements))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Resource.Renderer_Warning_AddRemoveElements);
                    renderer.renderElements = m_lockedRenderElements.ToList();
                }
                else
                {
                    m_lockedRenderElements = renderer.renderElements.AsReadOnly();
                }
            }

            // The cast to float keeps the fraction. For 960×540 the ratio is about 1.78, which
            // triggers the spherical panorama remark because that case expects exactly 2. A cube
            // map expects 6, for example 3072×512.
            var aspectRatio = (float)renderer.outputResolution[0] / renderer.outputResolution[1];
            switch (renderer.camera.type)
            {
                case VRayCameraGoo.CameraTypes.SphericalPanorama:
                    if (aspectRatio != 2.0)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, string.Format(Resource.Renderer_Remark_AspectSphericalPanorama, aspectRatio));
                    }
                    break;
                case VRayCameraGoo.CameraTypes.CubeMap:
                    if (aspectRatio != 6.0)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, string.Format(Resource.Renderer_Remark_AspectCubeMap, aspectRatio));
                    }
                    break;
            }

            // Values are clamped to 0..100 after the warning, so 150 becomes 100 and −5 becomes 0.
            if (renderer.updateFrequency < 0 || renderer.updateFrequency > 100)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Resource.Renderer_Warning_UpdateFrequencyRange);
                renderer.updateFrequency = Math.Min(Math.Max(renderer.updateFrequency, 0), 100);
            }

            DA.SetData(0, renderer);
            // UpdateHashMatrix runs after the output is set, so the new scene is compared against
            // the previous one. AfterSolveInstance relies on IsParamChanged from this.
            UpdateHashMatrix(renderer);
            CheckQualityOption();
        }

        /// <summary>
        /// Applies changes after each solve. Swarm settings are reconciled while a render is
        /// running, and an active interactive render is updated in place. With no renderer or no
        /// scene nothing happens.
        /// </summary>
        protected override void AfterSolveInstance()
        {
            base.AfterSolveInstance();

            if (Renderer == null)
            {
                return;
            }

            var scene = Scene;
            if (scene == null)
            {
                return;
            }

            var swarmParamChanged = scene.IsParamChanged(Inputs.Swarm);
            // Swarm changes matter only while a render is running. If distributed rendering was
            // not on when it started, the only response is a remark.
            if (!Renderer.IsRenderEnded && swarmParamChanged) // swarm logic start
            {
                // The DR API generation decides which call reports whether distributed rendering
                // is enabled.
                var drEnabled = VRay.Globals.IsDR2() ? Renderer.IsDRClientEnabled() : Renderer.GetDREnabled();
                if (!drEnabled)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Needs restarting");
                }
                else
                {
                    // Toggling use-as-worker on a live session only raises a remark; the session
                    // keeps its original setting.
                    if (scene.swarm != null && scene.swarm.UseAsWorkerChanged)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, "Change will do nothing");
                    }

                    if (swarmSession != null)
                    {
                        // Disabling the swarm stops the session, while a tag change is forwarded
                        // to the existing session.
                        if (scene.swarm == null || !scene.swarm.enable)
                        {
                            StopSwarm();
                        }

                        if (scene.swarm != null && scene.swarm.TagsChanged)
                        {
                            swarmSession.Modify(scene.swarm.tags);
                        }
                    }
                    else
                    {
                        if (scene.swarm != null && scene.swarm.enable)
                        {
                            // A session is started only when none exists and the swarm input is
                            // enabled.
                            StartSwarm(scene.engine, scene.swarm.useAsWorker, scene.swarm.tags);
                        }
                    }
                }
            } // swarm logic end

            if (!IsRTActive)
            {
                return;
            }

            // Register compares the new scene against what it already sent to the renderer, and
            // Commit applies the accumulated changes to the running interactive render.
            Register.BeginUpdateRenderer(scene, Renderer);
            scene.UpdateRenderer(Renderer, Register);
            Renderer.Commit();
        }

        /// <summary>
        /// Creates the renderer once and reuses it afterwards. It returns false and sets a failure
        /// message when the SDK cannot create it, and callers then abort. Event handlers are
        /// attached only here, so a second call cannot subscribe them twice.
        /// </summary>
        public bool Init()
        {
            if (Renderer != null)
            {
                return true;
            }

            SetMessage(Resource.Generic_Message_Initializing);
            // The environment variable is set before the renderer is created so that the newer
            // frame buffer is chosen.
            Globals.SetEnvVar("VRAY_VFB2_ENABLED", "1");

            // initialize vray
            try
            {
                Renderer = new VRayRenderer(new RendererOptions()
                {
                    IsFrameBufferShown = false,
                    IsFrameBufferEnabled = true,
                    AllowInvalidCharactersInPluginNames = true,
                    ShowVfbButtonInteractiveStart = true,
                });
            }
            catch (Exception)
            {
                SetMessage(Resource.Renderer_Message_InitializationFailed);
                return false;
            }

            VRayInterface.SetVFBState(Renderer.InstanceHandle);
            Renderer.Vfb.EnableProgressBar(true);
            Form mainForm = Instances.ActiveCanvas.FindForm();
            // Parents the frame buffer to the window that hosts the Grasshopper canvas.
            Renderer.Vfb.SetNativeParentWindow(mainForm.Handle);

            // let's disable C++/CPU enigne
            var devices = Renderer.GetComputeDevicesOptix();
            if (devices != null)
            {
                var enabledDevices = new List<int>();
                for (int i = 0; i < devices.Length; i++)
                {
                    if (!devices[i].Name.Contains("C++/CPU"))
                    {
                        enabledDevices.Add(i);
                    }
                }
                Renderer.SetComputeDevicesOptix(enabledDevices);
            }

            // attach events
            Renderer.StateChanged += Renderer_StateChanged;
            Renderer.Progress += Renderer_Progress;
            Renderer.LogMessage += Renderer_LogMessage;
            Renderer.VFBRenderLast += Renderer_RenderLast;
            Renderer.VFBRenderInteractive += Renderer_RenderInteractive;

            SetMessage(Resource.Renderer_Message_Ready);
            return true;
        }

        /// <summary>
        /// Carries a region render over into a re-exported scene. It does nothing unless a region
        /// was set and the region button was on. The old region is clamped to the new image size.
        /// For example, an old left of 800 and width 400 on a new 960-wide image gives left 800 and
        /// width min(400, 160) = 160.
        /// </summary>
        private void SetRenderSizes(RenderSizeParams oldRenderSizes, bool oldBtnOn)
        {
            if (!oldRenderSizes.RgnSizeFlag || !oldBtnOn)
            {
                return;
            }
            var newRenderSizes = Renderer.GetRenderSizes(out bool _);
            newRenderSizes.RgnLeft = Math.Min(oldRenderSizes.RgnLeft, newRenderSizes.ImgWidth);
            newRenderSizes.RgnTop = Math.Min(oldRenderSizes.RgnTop, newRenderSizes.ImgHeight);
            newRenderSizes.RgnWidth = Math.Min(oldRenderSizes.RgnWidth, newRenderSizes.ImgWidth - newRenderSizes.RgnLeft);
            newRenderSizes.RgnHeight = Math.Min(oldRenderSizes.RgnHeight, newRenderSizes.ImgHeight - newRenderSizes.RgnTop);
            newRenderSizes.RgnSizeFlag = true;

            Renderer.SetRenderSizes(newRenderSizes, true);
        }

        /// <summary>
        /// Runs a render from the current solved scene. Interactive and production renders rebuild
        /// the renderer's scene and start asynchronously. Animation takes precedence over
        /// interactive and blocks while each timeline frame is re-solved, exported and rendered in
        /// turn.
        /// </summary>
        public void Render(bool interactive = false, bool animation = false)
        {
            if (!Init())
            {
                return;
            }

            // even if we don't enforce animation, the solution still has
            // to produce an animated scene as desired and we have to do
            // the bolierplate scene export work before actually hand it
            // over to vray.

            var scene = Scene;
            if (scene == null)
            {
                return;
            }

            // An animated render is never interactive, even when both flags are passed.
            InteractiveOn = interactive && !animation;
            if (animation)
            {
                var timeline = Timeline;
                // ScopedValue sets the timeline to frame 0 and remembers the original frame, which
                // Restore puts back after the loop.
                var frameCheck = VRayGlobal.ScopedValue(timeline.CurrentFrame, 0, (orgVal) => timeline.CurrentFrame = orgVal);

                Renderer.Vfb.Shown = true;
                GroupVfbWindow();

                // With a null viewport the default camera keeps its current view instead of
                // following one during the render.
                m_defaultCamera.FromViewport(null);

                // in order to properly set image file name
                Renderer.UseAnimatedValues = false;
                Renderer.Frame = 0;

                // The canvas is disabled for the whole loop so that user edits cannot interfere
                // with the solutions the loop forces.
                Instances.ActiveCanvas.Enabled = false;
                for (int frameNumber = timeline.Start; frameNumber <= timeline.End; ++frameNumber)
                {
                    timeline.CurrentFrame = frameNumber;
                    // Expiring the timeline re-solves everything downstream, including this
                    // component, so the Scene read next holds this frame's data. A frame that
                    // yields no scene is skipped.
                    timeline.ExpireSolution(true);
                    timeline.ExpirePreview(true);

                    scene = Scene;
                    if (scene == null)
                    {
                        continue;
                    }

                    SetMessage(Resource.Renderer_Message_ExportingFrame, frameNumber, timeline.Frames);

                    // Every frame starts from an empty renderer scene and an empty register, so
                    // frames never share plugin state.
                    Renderer.ClearScene();
                    Register.Clear();

                    Renderer.Frame = frameNumber;

                    scene.interactive = false;
                    // Sets the animation range used for this frame: 0 to Frames − 1, with the
                    // current frame number.
                    scene.SetAnimationRange(0, timeline.Frames - 1, frameNumber, -1);

                    scene.AddToRenderer(Renderer, Register);

                    var imgOut = Renderer.GetInstanceOf<SettingsOutput>();
                    if (imgOut == null || string.IsNullOrEmpty(imgOut.ImgFile))
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, Resource.Renderer_Remark_NoImageFile);
                    }

                    SetMessage(Resource.Renderer_Message_RenderingFrame, frameNumber, timeline.Frames);

                    // Blocks until this frame finishes. The loop goes on to the next frame only if
                    // the renderer then reports Stopped; any other state ends it.
                    Renderer.RenderSequence();
                    Renderer.WaitForSequenceEnd(-1);

                    // don't "continue" the rendering if it has been "stopped"
                    var syncStatus = Renderer.GetState();
                    if (syncStatus != VRayRenderer.RendererState.Stopped)
                    {
                        break;
                    }
                }

                // Restores the frame the timeline had before the loop and re-solves, so the canvas
                // again shows the original state.
                frameCheck.Restore();
                timeline.ExpireSolution(true);
                timeline.ExpirePreview(true);

                SetMessage(Resource.Renderer_Message_Ready);
                Instances.ActiveCanvas.Enabled = true;
            }
            else
            {
                SetMessage(Resource.Generic_Message_Exporting);

                // The current sizes and region button state are read before the scene is cleared,
                // so SetRenderSizes can restore the region afterwards.
                var oldSizes = Renderer.GetRenderSizes(out bool oldBtnOn);

                // Clears any distributed hosts and rebuilds the scene from scratch.
                // AfterSolveInstance only applies incremental updates while an interactive render
                // is running.
                Renderer.ResetHosts(null);
                Renderer.ClearScene();
                Register.Clear();

                m_defaultCamera.FromViewport(null);

                scene.interactive = InteractiveOn;
                scene.SetAnimationRange(-1, -1, -1, -1);
                scene.AddToRenderer(Renderer, Register);

                SetRenderSizes(oldSizes, oldBtnOn);
                Renderer.Vfb.Shown = true;
                GroupVfbWindow();

                try
                {
                    // StartSync starts the render and returns without waiting. A VRayException is
                    // shown on the component as an error instead of propagating.
                    Renderer.StartSync();
                }
                catch (VRayException ex)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                }
            }
        }

        /// <summary>
        /// Exports the scene to a unique temporary folder and submits it with the Chaos Cloud
        /// command-line app on a background task. The UI thread is free while the job is submitted,
        /// and the folder is deleted after the app exits normally.
        /// </summary>
        public void RenderCloud()
        {
            if (!File.Exists(VRayGlobal.ChaosCloudAppPath))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The Chaos Cloud App was not found");
                return;
            }

            string vrscenePath = null;
            string vrsceneFolder = null;

            SetMessage(Resource.Generic_Message_Exporting);
#pragma warning disable CA1031 // Do not catch general exception types
            try
            {
                // The folder name is a random file name with its dot removed, and the file name is
                // another random name with its extension changed to .vrscene. Each call therefore
                // gets a fresh folder that can be deleted whole.
                var tempName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName().Replace(".", ""), Path.ChangeExtension(Path.GetRandomFileName(), ".vrscene"));

                vrsceneFolder = Path.GetDirectoryName(tempName);
                Directory.CreateDirectory(vrsceneFolder);
                // The scene is animated when the timeline input has data, and the export uses the
                // v2 settings. A null path means the export declined, and nothing is submitted.
                vrscenePath = ExportScene(tempName, IsAnimation, true);
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
                return;
            }
#pragma warning restore CA1031 // Do not catch general exception types
            finally
            {
                SetMessage("");
            }

            if (vrscenePath == null)
            {
                return;
            }

            Task.Run(() =>
            {
                using (Process proc = new Process())
                {
                    proc.StartInfo.FileName = VRayGlobal.ChaosCloudAppPath;
                    // The job name is the document's display name without a trailing asterisk,
                    // with double quotes escaped so that it stays one quoted argument.
                    proc.StartInfo.Arguments = "job submit --name \"" + Instances.ActiveCanvas.Document.DisplayName.TrimEnd('*').Replace("\"", "\\\"") + "\" --gui --sceneFile \"" + vrscenePath + "\"";
                    proc.StartInfo.UseShellExecute = false;
                    proc.StartInfo.RedirectStandardOutput = true;
                    proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    proc.StartInfo.CreateNoWindow = true;

                    try
                    {
                        proc.Start();
                        proc.WaitForExit();
                    }
                    catch (Exception ex)
                    {
                        // Runtime messages are added on the captured context, not on the
                        // background task.
                        context.Post(state => AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Failed to start the Chaos Cloud App: {ex.Message}"), null);
                        return;
                    }

#pragma warning disable CA1031 // Do not catch general exception types
                    try
                    {
                        Directory.Delete(vrsceneFolder, recursive: true);
                    }
                    catch (Exception ex)
                    {
                        context.Post(state => AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Failed to clear temporary files: {ex.Message}"), null);
                    }
#pragma warning restore CA1031 // Do not catch general exception types
                }
            });
        }

        /// <summary>
        /// Replaces any existing session with a new one and forwards host changes to the renderer.
        /// The engine index is shifted by one to form the SwarmEngine value, so picker index 0
        /// becomes 1.
        /// </summary>
        public void StartSwarm(int engine, bool worker, IEnumerable<string> tags)
        {
            if (swarmSession != null)
            {
                StopSwarm();
            }

            swarmSession = SwarmInterface.Service.NewSession((VRayInterface.SwarmEngine)(engine + 1), worker, tags);
            swarmSession.HostsChanged += SwarmSession_HostsChanged;
        }

        /// <summary>
        /// Expects both Renderer and swarmSession to be set. It clears the renderer's hosts before
        /// disposing the session.
        /// </summary>
        public void StopSwarm()
        {
            Renderer.ResetHosts(null);
            swarmSession.Dispose();
            swarmSession = null;
        }

        private void SwarmSession_HostsChanged(object sender, SwarmLifeChangedEventArgs args)
        {
            swarmSession.UpdateHosts(Renderer, args);
        }

        /// <summary>
        /// Writes the scene's meshes into one proxy file and returns its path, or null when there
        /// is no path, the component is not computed, or no renderer is available. When animated,
        /// and only if a timeline is connected, every frame is sampled into animated values. An
        /// exception thrown partway propagates after the timeline and renderer are restored.
        /// </summary>
        public string ExportProxies(string filePath, bool animated = false)
        {
            if (string.IsNullOrEmpty(filePath) || Phase != GH_SolutionPhase.Computed)
            {
                return null;
            }

            VRayTimelineComponent timeline = animated ? Timeline : null;
            // Animation silently falls back to a static export when no timeline component can be
            // found.
            animated &= timeline != null;

            var renderer = VRayGlobal.GetVolatileRenderer();
            if (renderer == null)
            {
                return null;
            }

            int start = -1;
            int end = -1;

            if (animated)
            {
                start = timeline.Start;
                end = timeline.End;

                // The animation range is written into the output settings. FramesPerSecond 1 and
                // the units scales are set explicitly, so that the frame numbers stored with the
                // animated values line up with the timeline frames.
                var outputNode = renderer.GetInstanceOrCreate<SettingsOutput>();
                outputNode.AnimStart = start;
                outputNode.AnimEnd = end;
                outputNode.FrameStart = start;
                outputNode.FramesPerSecond = 1;
                outputNode.Frames = new object[] { new int[] { start, end } };

                var unitsInfo = renderer.GetInstanceOrCreate<SettingsUnitsInfo>();
                unitsInfo.FramesScale = 30;
                unitsInfo.SecondsScale = 1;

                renderer.UseAnimatedValues = true;
                // The timeline's current frame is recorded here and put back in the finally block.
                VRayGlobal.ScopedValueProtect<int> timelineFrameBackup = VRayGlobal.ScopedValue(timeline.CurrentFrame, start, (int oldVal) => timeline.CurrentFrame = oldVal);

#pragma warning disable CA1031 // Do not catch general exception types
                try
                {
                    var register = new PluginRegister();

                    int lastKnownRegisterTypeSet = 0;
                    for (int i = start; i <= end; ++i)
                    {
                        timeline.CurrentFrame = i;
                        timeline.ExpireSolution(true);

                        renderer.Frame = i;
                        Scene.UpdateProxies(renderer, register);

                        // The register's hash summarises which plugins exist. A different hash on
                        // a later frame means the set of meshes changed between frames, and the
                        // export stops with an exception. A hash of 0 on the first pass marks
                        // nothing yet recorded.
                        int registerTypeSet = register.GetRegisterHashCode();

                        if (lastKnownRegisterTypeSet != 0 && lastKnownRegisterTypeSet != registerTypeSet)
                        {
                            throw new InvalidOperationException(Resource.Renderer_Exception_VRMeshChanged);
                        }

                        lastKnownRegisterTypeSet = registerTypeSet;
                    }
                }
                finally
                {
                    timelineFrameBackup.Restore();
                    timeline.ExpireSolution(true);
                    renderer.UseAnimatedValues = false;
                    renderer.Frame = 0;
                }
#pragma warning restore CA1031 // Do not catch general exception types
            }
            else
            {
                Scene.UpdateProxies(renderer, new PluginRegister());
            }

            // Without animation start and end stay −1, so the range passed is −1 to 0. With
            // animation the exclusive end is end + 1.
            if (!Proxy.CreateCombinedMeshFile(renderer.GetPlugins<GeomStaticMesh>(), null,
                VRayGlobal.CreateParams(filePath, start, end + 1)))
            {
                return null;
            }

            return filePath;
        }

        /// <summary>
        /// Writes the scene to a .vrscene file through a throwaway renderer and returns the path,
        /// or null on a missing path, an uncomputed solution or a failed export. The animated
        /// variant runs ApplyAnimation with plugin lifetime tracking turned on. v2 only selects the
        /// export settings.
        /// </summary>
        public string ExportScene(string filePath, bool animated = false, bool v2 = false)
        {
            if (string.IsNullOrEmpty(filePath) || Phase != GH_SolutionPhase.Computed)
            {
                return null;
            }

            VRayTimelineComponent timeline = animated ? Timeline : null;
            animated &= timeline != null;

            var renderer = VRayGlobal.GetVolatileRenderer();
            if (animated)
            {
                ApplyAnimation(renderer, vrsceneCheck: true);
            }
            else
            {
                Scene.AddToRenderer(renderer, new PluginRegister());
            }

            if (!renderer.Export(filePath, VRayGlobal.ExportSettings(v2)))
            {
                return null;
            }

            return filePath;
        }

        /// <summary>
        /// Records the timeline's frames as animated values on the given renderer. Only VRay
        /// components fed by the timeline or by something downstream of it are forced to report
        /// their fed inputs as changed on every frame. Each frame is solved and applied to the
        /// renderer as an incremental update. With vrsceneCheck on, plugins created or removed
        /// mid-sequence are keyed so that they appear only during their lifetime.
        /// </summary>
        public void ApplyAnimation(VRayRenderer renderer, bool vrsceneCheck = false)
        {
            if (renderer == null || Phase != GH_SolutionPhase.Computed)
            {
                return;
            }

            var timeline = Timeline;
            if (timeline == null)
            {
                return;
            }

            var doc = OnPingDocument();
            // The timeline itself is appended so that components wired straight to its outputs are
            // included.
            var recordedComponents = doc.FindAllDownstreamObjects(timeline).Where(c => c is IGH_Component).Cast<IGH_Component>().Append(timeline).ToList();

            HashSet<IGH_Param> anim_sources = new HashSet<IGH_Param>();
            foreach (var comp in recordedComponents)
            {
                anim_sources.UnionWith(comp.Params.Output);
            }

            var activatedVRayCmps = new List<VRayComponent>();
            foreach (var comp in recordedComponents)
            {
                if (comp is VRayComponent vrcmp)
                {
                    // Collects the indices of inputs that any recorded output feeds. Components
                    // with none are left untouched.
                    var recordedInputs = vrcmp.Params.Input.Where(p => anim_sources.Overlaps(p.Sources)).Select(p => vrcmp.Params.Input.IndexOf(p)).ToArray();
                    if (recordedInputs.Length == 0)
                    {
                        continue;
                    }

                    activatedVRayCmps.Add(vrcmp);
                    // The forced inputs are cleared in the finally block, so an exception partway
                    // cannot leave components forcing changes.
                    vrcmp.ForcedChangeInputs = recordedInputs;
                }
            }

            int start = timeline.Start;
            int end = timeline.End;

            var frameCheck = VRayGlobal.ScopedValue(timeline.CurrentFrame, 0, (orgVal) => timeline.CurrentFrame = orgVal);
            var rendererFrameCheck = VRayGlobal.ScopedValue(renderer.Frame, 0, (orgVal) => renderer.Frame = orgVal);
            // All three ScopedValue guards start at fixed values and restore the originals in the
            // finally block, in reverse order of setup.
            var rendererAniValuesCheck = VRayGlobal.ScopedValue(renderer.UseAnimatedValues, true, (orgVal) => renderer.UseAnimatedValues = orgVal);

            renderer.UseAnimatedValues = true;

            var register = new PluginRegister();

            var addedPlugins = new HashSet<string>();
            var removedPlugins = new HashSet<string>();
            var livetime = new Dictionary<int, Lifetime>();

            if (vrsceneCheck)
            {
                // The register reports plugin names as they are created or removed during each
                // frame's update. The two sets are cleared at the start of each frame, so they
                // hold only that frame's changes.
                register.OnRegistered += (_, args) => addedPlugins.Add(args.PluginName);
                register.OnUnregistered += (_, args) => removedPlugins.Add(args.PluginName);
            }

#pragma warning disable CA1031 // Do not catch general exception types
            try
            {
                for (int i = start; i <= end; ++i)
                {
                    addedPlugins.Clear();
                    removedPlugins.Clear();

                    // let's "forget" the component's previous record before updating components
                    // to avoid any discrepancies caused by ran components’ failure or whatsoever.
                    foreach (var vrCmpId in Scene.GetActiveComponents())
                    {
                        var vrCmp = VRayGlobal.FindComponentInstance<VRayComponent>(vrCmpId.Key);
                        if (vrCmp != null)
                        {
                            vrCmp.ClearRecordedChanges();
                        }
                    }

                    timeline.CurrentFrame = i;
                    timeline.ExpireSolution(true);

                    renderer.Frame = i;
                    Scene.SetAnimationRange(0, timeline.Frames - 1, start, end);
                    // The same register is kept across frames, so each update sends only the
                    // differences from the previous frame.
                    register.BeginUpdateRenderer(Scene, null);
                    Scene.UpdateRenderer(renderer, register);

                    // Lifetimes are recorded only for frames after 0, keyed by frame number.
                    if (vrsceneCheck && i > 0)
                    {
                        livetime.Add(i, new Lifetime
                          {
                              addedPlugins = new ReadOnlyCollection<string>(addedPlugins.ToList()),
                              removedPlugins = new ReadOnlyCollection<string>(removedPlugins.ToList())
                          });
                    }
                }
            }
            finally
            {
                rendererAniValuesCheck.Restore();
                rendererFrameCheck.Restore();
                frameCheck.Restore();

                foreach (var comp in activatedVRayCmps)
                {
                    comp.ForcedChangeInputs = null;
                }

                timeline.ExpireSolution(true);
            }
#pragma warning restore CA1031 // Do not catch general exception types

            // For each plugin type in spawnedSet, its activity property is keyframed. A plugin
            // added at frame k is inactive at frame 0 and at frame k − 1, and active at k. A
            // plugin removed at frame k becomes inactive at k. For example, a Node added at frame
            // 5 with start 0 gets visible false at 0 and 4, and true at 5.
            foreach (var vreq in livetime)
            {
                foreach (var pname in vreq.Value.addedPlugins)
                {
                    var plugin = renderer.GetPlugin(pname);
                    if (spawnedSet.TryGetValue(plugin.Gettype(), out KeyValuePair<string, bool> props))
                    {
                        plugin.SetValue(props.Key, !props.Value, 0);
                        plugin.SetValue(props.Key, props.Value, vreq.Key);
                        if (vreq.Key > start)
                        {
                            plugin.SetValue(props.Key, !props.Value, vreq.Key - 1);
                        }
                    }
                }

                foreach (var pname in vreq.Value.removedPlugins)
                {
                    var plugin = renderer.GetPlugin(pname);
                    if (spawnedSet.TryGetValue(plugin.Gettype(), out KeyValuePair<string, bool> props))
                    {
                        plugin.SetValue(props.Key, !props.Value, vreq.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Writes one full .vrscene file per timeline frame, named with a four-digit frame suffix,
        /// so "scene.vrscene" at frame 7 becomes "scene_0007.vrscene". The loop stops at the first
        /// failed export. It returns the first frame's path only if that frame exported, and null
        /// otherwise.
        /// </summary>
        public string ExportSequence(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || Phase != GH_SolutionPhase.Computed)
            {
                return null;
            }

            var timeline = Timeline;
            if (timeline == null)
            {
                return null;
            }

            var renderer = VRayGlobal.GetVolatileRenderer();
            var start = timeline.Start;
            var end = timeline.End;

            var isOk = true;
            var extension = Path.GetExtension(filePath);
            // The base name is the path with its extension text removed, which the frame suffix
            // and the extension are then appended to.
            var baseName = Path.ChangeExtension(filePath, null);

            VRayGlobal.ScopedValueProtect<int> frameCheck = VRayGlobal.ScopedValue(timeline.CurrentFrame, 0, (orgVal) => timeline.CurrentFrame = orgVal);

            renderer.UseAnimatedValues = true;

            var settings = VRayGlobal.ExportSettings(v2: false);

            string firstFrame = null;
            for (int i = start; i <= end && isOk; ++i)
            {
                timeline.CurrentFrame = i;
                timeline.ExpireSolution(true);

                // Each frame clears the renderer and uses a fresh register, so every file holds a
                // complete standalone scene rather than differences from the previous frame.
                renderer.ClearScene();
                renderer.Frame = i;
                Scene.SetAnimationRange(0, timeline.Frames - 1, i, -1);
                Scene.AddToRenderer(renderer, new PluginRegister());

                string current = string.Format("{0}_{1:D4}{2}", baseName, i, extension);
                isOk = renderer.Export(current, settings);
                if (isOk && i == start) {
                    firstFrame = current;
                }
            }

            // These resets run only after the loop ends normally; an exception during the loop
            // skips them.
            renderer.UseAnimatedValues = false;
            renderer.Frame = 0;

            frameCheck.Restore();
            timeline.ExpireSolution(true);

            return firstFrame;
        }

        /// <summary>
        /// Brings older quality pickers up to the current label list. The local qualityPicker
        /// shadows the field. It resolves to the picker wired into the quality input if there is
        /// one, or the input itself. When the input is fed by something other than a picker and the
        /// field picker is an older version, only a warning is raised.
        /// </summary>
        private void CheckQualityOption()
        {
            if (this.qualityPicker.OlderVersion)
            {
                this.qualityPicker.m_CachedOptions = QualityOptionValues;
            }

            // Index 2 is Inputs.Quality.
            var param = Params.Input[2];
            var qualityPicker = ((param.SourceCount > 0) ? param.Sources[0] : param) as VRayOptionPicker<GH_Integer>;

            if (qualityPicker == null)
            {
                if (this.qualityPicker.OlderVersion)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Resource.Renderer_Quality_Warning);
                }

                return;
            }

            if (qualityPicker.OlderVersion)
            {
                qualityPicker.m_CachedOptions = QualityOptionValues;
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Resource.Renderer_Quality_Warning);
                this.qualityPicker.UpdateVersion();
            }
        }

        /// <summary>
        /// Keeps the interactive render's camera in step with the tracked Rhino viewport. Other
        /// viewports are ignored, and so is any scene whose camera is not the shared default
        /// camera. Commit runs only when UpdateRenderView reports a change.
        /// </summary>
        private void OnViewportChange(object sender, CalculateBoundingBoxEventArgs e)
        {
            if (Renderer == null
                || e.Viewport == null
                // ignore refresh when render is triggered
                || e.Viewport.Id != m_rtViewportId)
            {
                return;
            }

            var scene = Scene;
            if (scene == null || scene.camera != m_defaultCamera)
            {
                return;
            }

            if (VRayCameraGoo.UpdateRenderView(Renderer, e.Viewport))
            {
                Renderer.Commit();
            }
        }

        /// <summary>
        /// In the AwaitingChanges state an interactive render is idle, so the frame buffer shows
        /// "Ready" and a progress value of −1 instead of the log text.
        /// </summary>
        private void Renderer_LogMessage(object sender, MessageEventArgs e)
        {
            var renderer = sender as VRayRenderer;
            var state = renderer.GetState();

            if (state == VRayRenderer.RendererState.AwaitingChanges)
            {
                Renderer.Vfb.SetProgressText("Ready");
                Renderer.Vfb.SetProgressValue(-1);
            }
            else
            {
                Renderer.Vfb.SetProgressText(e.Message);
            }
        }

        /// <summary>
        /// Drives the component's state from renderer transitions. Each handled transition is
        /// followed by a canvas repaint and pumped events so that the message updates while the UI
        /// thread is busy.
        /// </summary>
        private void Renderer_StateChanged(object sender, StateChangedEventArgs e)
        {
            switch (e.NewState)
            {
                case VRayRenderer.RendererState.Initialized:
                    {
                        if (InteractiveOn)
                        {
                            // On interactive start the current render elements are locked for
                            // SolveInstance. The active viewport is tracked only if none is
                            // tracked yet. The handler is removed before it is added, so a repeat
                            // subscription cannot duplicate it.
                            m_lockedRenderElements = Scene.renderElements.AsReadOnly();
                            if (m_rtViewportId == Guid.Empty)
                            {
                                var viewport = VRayGlobal.ActiveRhinoViewport;
                                if (viewport != null)
                                {
                                    m_rtViewportId = viewport.Id;
                                    DisplayPipeline.CalculateBoundingBox -= OnViewportChange;
                                    DisplayPipeline.CalculateBoundingBox += OnViewportChange;
                                }
                            }
                        }
                    }
                    break;
                case VRayRenderer.RendererState.Running:
                    {
                        var frame = (sender as VRayRenderer).Frame;
                        // The rendering message is set only for frame 0, so an animation does not
                        // overwrite the per-frame message on each frame.
                        if (frame == 0)
                        {
                            Message = Resource.Renderer_Message_Rendering;
                        }
                    }
                    break;
                case VRayRenderer.RendererState.ProductionFinished:
                    {
                        // rendering a sequence ?
                        Renderer.ContinueSequence();
                    }
                    break;

                case VRayRenderer.RendererState.Stopped:
                case VRayRenderer.RendererState.RTFinished:
                case VRayRenderer.RendererState.ExportFinished:
                case VRayRenderer.RendererState.Error:
                    {
                        // Any terminal state stops viewport tracking, ends the swarm session and
                        // switches distributed rendering off with the call that matches the DR API
                        // generation.
                        if (m_rtViewportId != Guid.Empty)
                        {
                            DisplayPipeline.CalculateBoundingBox -= OnViewportChange;
                            m_rtViewportId = Guid.Empty;
                        }

                        if (swarmSession != null)
                        {
                            StopSwarm();
                            if (Globals.IsDR2())
                            {
                                Renderer.DisableDRClient();
                            }
                            else
                            {
                                Renderer.SetDREnabled(false, true);
                            }
                        }

                        m_lockedRenderElements = null;
                        Renderer.Vfb.SetProgressText("Finished");
                        Renderer.Vfb.SetProgressValue(-1);

                        Message = Resource.Renderer_Message_Finished;
                    }
                    break;
            }

            Instances.ActiveCanvas.Invalidate();
            Application.DoEvents();
        }

        private void Renderer_Progress(object sender, ProgressEventArgs e)
        {
            // The progress fraction is progress over total, so 30 of 120 gives 0.25.
            Renderer.Vfb.SetProgressValue(e.Progress / (float)e.Total);
            Renderer.Vfb.SetProgressText(e.Message);
        }

        private void Renderer_RenderLast(object sender, RenderLastEventArgs e)
        {
            // The frame buffer's re-render buttons post a new render to the captured context
            // instead of calling Render on the renderer's thread.
            context.Post(state => Render(), null);
        }

        private void Renderer_RenderInteractive(object sender, RenderInteractiveEventArgs e)
        {
            context.Post(state => Render(interactive: true), null);
        }

        #region Dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed;

        /// <summary>
        /// Safe to call more than once: later calls return at once. The swarm is stopped even when
        /// not disposing, but the renderer is disposed only when disposing is true, and the
        /// reference is cleared in both cases.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            if (swarmSession != null)
            {
                StopSwarm();
            }

            if (disposing
                && Renderer != null)
            {
                Renderer.Dispose();
            }
            Renderer = null;
            disposed = true;
        }
        #endregion

        #region VFB helper
        private void GroupVfbWindow()
        {
            // Calls the SDK's GroupWindow with the frame buffer's native handle and a zero handle.
            VRayInterface.GroupWindow(Renderer.Vfb.GetNativeHandle(), IntPtr.Zero);
        }

        /// <summary>
        /// The command value that OnShowVFB passes to ShowWindow.
        /// </summary>
        private const int SW_SHOW = 9;

        private IntPtr VFBHandle
        {
            get
            {
                // Returns a zero handle unless VRayGlobal.VfRLoaded is set.
                if (!VRayGlobal.VfRLoaded)
                {
                    return IntPtr.Zero;
                }

                return Renderer.Vfb.GetNativeHandle();
            }
        }
        #endregion

        /// <summary>
        /// True only when the renderer is in an active state and uses one of the three real-time
        /// render modes. A production render in progress therefore counts as not interactive.
        /// </summary>
        public bool IsRTActive
        {
            get
            {
                if (Renderer == null)
                {
                    return false;
                }

                var state = Renderer.GetState();
                switch (state)
                {
                    case VRayRenderer.RendererState.Initialized:
                    case VRayRenderer.RendererState.Running:
                    case VRayRenderer.RendererState.Paused:
                    case VRayRenderer.RendererState.AwaitingChanges:
                        {
                            var renderMode = Renderer.RenderMode;
                            if (renderMode == RenderMode.RT_CPU
                                || renderMode == RenderMode.RT_GPU_CUDA
                                || renderMode == RenderMode.RT_GPU_OPTIX)
                            {
                                return true;
                            }
                        }
                        break;
                }

                return false;
            }
        }

        /// <summary>
        /// Set by Render and copied into each solved scene. It is never true during an animated
        /// render.
        /// </summary>
        private bool InteractiveOn { get; set; } = false;

        /// <summary>
        /// Any finished, stopped or error state counts as idle, as does having no renderer yet.
        /// </summary>
        public bool IsIdle
        {
            get
            {
                if (Renderer == null)
                {
                    return true;
                }

                var state = Renderer.GetState();
                switch (state)
                {
                    case VRayRenderer.RendererState.None:
                    case VRayRenderer.RendererState.Stopped:
                    case VRayRenderer.RendererState.ExportFinished:
                    case VRayRenderer.RendererState.RTFinished:
                    case VRayRenderer.RendererState.ProductionFinished:
                    case VRayRenderer.RendererState.Error:
                        {
                            return true;
                        }
                }

                return false;
            }
        }

        /// <summary>
        /// Reads the timeline input's current data, so this reflects the last solve.
        /// </summary>
        public bool IsAnimation
        {
            get
            {
                var timelineIn = Params.Input[(int)Inputs.Timeline];
                return timelineIn != null && timelineIn.VolatileDataCount > 0;
            }
        }

        public bool IsBuiltInCamera
        {
            get
            {
                return m_defaultCameraUsed;
            }
        }

        public VRayRenderer Renderer { get; private set; }

        public PluginRegister Register { get; private set; }

        /// <summary>
        /// Reads back the scene that SolveInstance last produced from the output's volatile data.
        /// It is null before any solve, and also when the first item cannot be cast to
        /// VRayRendererGoo.
        /// </summary>
        private VRayRendererGoo Scene {
            get
            {
                if (Params.Output.Count == 0)
                {
                    return null;
                }
                VRayRendererGoo scene = null;
                var structure = Params.Output[0].VolatileData;
                if (structure != null && !structure.IsEmpty)
                {
                    structure.AllData(true).First().CastTo(out scene);
                }
                return scene;
            }
        }

        /// <summary>
        /// Finds the timeline component itself through the OwnerGuid of the first goo on the
        /// timeline input. Returns null when there is no data, the data is not a timeline, or no
        /// component matches.
        /// </summary>
        private VRayTimelineComponent Timeline
        {
            get
            {
                VRayTimelineGoo inGoo = null;
                var structure = Params.Input[(int)Inputs.Timeline].VolatileData;

                if (structure != null && !structure.IsEmpty)
                {
                    structure.AllData(true).First().CastTo(out inGoo);
                }

                if (inGoo == null)
                {
                    return null;
                }

                var doc = OnPingDocument();
                return doc.FindComponent(inGoo.OwnerGuid) as VRayTimelineComponent;
            }
        }

        /// <summary>
        /// Define a 'fake' struct that wraps lifetime attributes
        /// </summary>
        private struct Lifetime
        {
            /// <summary>
            /// Names of the plugins created or removed during one frame of ApplyAnimation, keyed in
            /// a dictionary by that frame.
            /// </summary>
            public ReadOnlyCollection<string> addedPlugins;
            public ReadOnlyCollection<string> removedPlugins;
        }

        /// <summary>
        /// define a utility set of offsets either
        /// to be applied for adding and subtrating
        /// registered plugin instances.
        /// </summary>
        private static readonly Dictionary<string, KeyValuePair<string, bool>> spawnedSet = new Dictionary<string, KeyValuePair<string, bool>>
        {
            { "Node",               new KeyValuePair<string, bool>("visible",  true) },
            { "SunLight",           new KeyValuePair<string, bool>("enabled",  true) },
            { "VRayScene",          new KeyValuePair<string, bool>("disable", false) },
            { "LightSpot",          new KeyValuePair<string, bool>("enabled",  true) },
            { "LightSphere",        new KeyValuePair<string, bool>("enabled",  true) },
            { "LightRectangle",     new KeyValuePair<string, bool>("enabled",  true) },
            { "LightOmni",          new KeyValuePair<string, bool>("enabled",  true) },
            { "LightMesh",          new KeyValuePair<string, bool>("enabled",  true) },
            { "LightIES",           new KeyValuePair<string, bool>("enabled",  true) },
            { "LightDome",          new KeyValuePair<string, bool>("enabled",  true) },
            { "MayaLightDirect",    new KeyValuePair<string, bool>("enabled",  true) },
            { "VRayClipper",        new KeyValuePair<string, bool>("enabled",  true) }
        };
    }
}
