/*
 * Keeps a live renderer in step with the Grasshopper scene wired into this component and sends
 * that scene to an external viewer reached at address:port. The viewer is launched from the
 * context menu: OnStartVision or OnStartVantage polls Host until it answers, then expires the
 * solution. SolveInstance only reads the inputs, clones the scene and records hashes.
 * AfterSolveInstance creates the renderer on first use, reconnects when Host changes, pushes scene
 * changes through the shared PluginRegister, and then starts or commits. The recording flag
 * silences the solver, the lock handler and the viewport handler while OnExportAnimation rewrites
 * the renderer.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Grasshopper.Kernel;
using VRay;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Rhino.Display;

namespace VRayForGrasshopper
{
    // implementation of the Vision / Vantage live link component
    public class VRaySenderComponent : VRayComponent, IDisposable
    {
        // inputs
        public enum Inputs
        {
            /// <summary>
            /// Member order is also the parameter index: RegisterInputParams adds the inputs in
            /// this order, and SolveInstance and hashMatrix use these values as indices.
            /// </summary>
            On,
            Address,
            Port,
            Scene
        }

        // link app type, used for diposing
        private enum LiveLinkApp
        {
            Unknown,
            Vision,
            Vantage,
        }

        /// <summary>
        /// Posted to the thread that owns the Vision window in Dispose, to end its message loop.
        /// </summary>
        private const int WM_QUIT = 0x0012;

        // value cache
        private string address;
        private int port;
        private bool on;
        /// <summary>
        /// Set by HostConnected and cleared on disconnect or reset. The start menu items are
        /// disabled while it is true, and Export Animation requires it.
        /// </summary>
        private bool connected;
        /// <summary>
        /// True only while OnExportAnimation applies the animation. During that time solving, the
        /// lock handler and viewport commits all return early and leave the renderer alone.
        /// </summary>
        private bool recording;
        private VRayRendererGoo scene;
        /// <summary>
        /// Id of the Rhino viewport whose bounding-box events are followed; Guid.Empty means no
        /// handler is attached.
        /// </summary>
        private Guid viewportGuid;
        /// <summary>
        /// Instance id of the first source wired to Scene. When a different id arrives,
        /// AfterSolveInstance starts a fresh PluginRegister.
        /// </summary>
        private Guid lastSceneGuid;
        private VRayRenderer renderer;
        /// <summary>
        /// Cleared whenever the renderer's scene is cleared, so the two stay in step and everything
        /// is sent again after a reset.
        /// </summary>
        private PluginRegister register;
        /// <summary>
        /// Used only in DR2 mode. Its Hosts value is compared with Host to detect when a reconnect
        /// is needed, and a null object forces the first connect.
        /// </summary>
        private EnableLiveLinkClientParams liveLinkParams;
        /// <summary>
        /// Window handle of a Vision process started here, found once it answers; zero when unknown
        /// or when Vantage was started.
        /// </summary>
        private IntPtr liveLinkHwnd = IntPtr.Zero;
        // context for calls on UI thread or rhino thread
        private readonly SynchronizationContext context;

        // for disposing
        private LiveLinkApp liveLinkApp;
        private bool disposed;

        public VRaySenderComponent() : base(
            "LiveLink", 
            "Render", 
            "{3BD749EE-2D13-450F-A17F-4666F920BD0D}",
            Resource.Live_Link_B,
            GH_Exposure.primary)
        {
            on = true;
            connected = false;
            recording = false;
            address = "127.0.0.1";
            port = 54545;
            scene = null;
            renderer = null;
            register = new PluginRegister();
            // Captured on construction so that host events raised on other threads can post
            // status-message updates back through it.
            context = SynchronizationContext.Current;

            ObjectChanged += VRaySenderComponent_ObjectChanged;
        }

        /// <summary>
        /// Locking the component stops a running renderer, unless an animation export is under way.
        /// </summary>
        void VRaySenderComponent_ObjectChanged(IGH_DocumentObject sender, GH_ObjectChangedEventArgs e)
        {
            if (!recording && e.Type == GH_ObjectEventType.Locked && Locked && renderer != null)
            {
                renderer.Stop();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeat calls return at once, so RemovedFromDocument followed by
        /// another Dispose does nothing further.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                if (renderer != null)
                {
                    renderer.Stop();
                    renderer.Dispose();
                }

                // Only a Vision window is asked to quit, by posting WM_QUIT to the thread id
                // returned for its handle. A Vantage instance is left running.
                if (liveLinkHwnd != IntPtr.Zero && liveLinkApp != LiveLinkApp.Vantage)
                {
                    int pid;
                    VRayInterface.PostThreadMessage(VRayInterface.GetWindowThreadProcessId(liveLinkHwnd, out pid), WM_QUIT, 0, 0);
                }
            }

            renderer = null;
            liveLinkHwnd = IntPtr.Zero;
            liveLinkApp = LiveLinkApp.Unknown;

            disposed = true;
        }

        /// <summary>
        /// Removing the component from the canvas stops and disposes the renderer and closes Vision
        /// before the base class handles the removal.
        /// </summary>
        public override void RemovedFromDocument(GH_Document document)
        {
            Dispose();
            base.RemovedFromDocument(document);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter(
                Resource.LiveLink_On_Name,
                Resource.LiveLink_On_Nickname,
                Resource.LiveLink_On_Description,
                GH_ParamAccess.item, true
            );

            pManager.AddTextParameter(
                Resource.LiveLink_Address_Name,
                Resource.LiveLink_Address_Nickname,
                Resource.LiveLink_Address_Description,
                GH_ParamAccess.item, "127.0.0.1"
            );

            pManager.AddIntegerParameter(
                Resource.LiveLink_Port_Name,
                Resource.LiveLink_Port_Nickname,
                Resource.LiveLink_Port_Description,
                GH_ParamAccess.item, 54545
            );

            pManager.AddGenericParameter(
                Resource.LiveLink_Scene_Name,
                Resource.LiveLink_Scene_Nickname,
                Resource.LiveLink_Scene_Description,
                GH_ParamAccess.item
            );

            // Base inputs are added after these four, so the Inputs indices stay valid.
            base.RegisterInputParams(pManager);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            // Both start items are disabled while the component is locked or already connected.
            // Export Animation also needs a scene with animation turned on.
            Menu_AppendItem(
                menu,
                Resource.LiveLink_Menu_StartVision,
                OnStartVision,
                Resource.Live_Link_B,
                !Locked && !connected
            );

            Menu_AppendItem(
                menu,
                Resource.LiveLink_Menu_StartVantage,
                OnStartVantage,
                Resource.Vantage,
                !Locked && !connected
            );

            Menu_AppendItem(
                menu,
                Resource.LiveLink_Menu_ExportAnimation,
                OnExportAnimation,
                Resource.Export_Animation,
                !Locked && connected && scene != null && scene.AnimOn
            );
        }

        /// <summary>
        /// Outcome of ConnectToDR. OK means the host answered, TimeOut means every attempt failed,
        /// Error means any other check status, and Quit means the launched process exited first.
        /// </summary>
        private enum LinkStartResults
        {
            OK,
            TimeOut,
            Error,
            Quit
        }

        // connects to DR
        private LinkStartResults ConnectToDR(Process process, int attempts = 10)
        {
            // Polls Host on a worker thread once a second, up to attempts times; the default of 10
            // gives roughly ten seconds. Meanwhile the UI thread keeps pumping messages below, so
            // Rhino stays responsive.
            var task = Task.Run(() =>
            {
                var host = Host;

                // check the hosts multiple times
                for (var i = 0; i < attempts; ++i)
                {
                    // Checking for exit before each probe lets a closed or crashed viewer end the
                    // wait with Quit instead of TimeOut.
                    if (process.HasExited)
                    {
                        return LinkStartResults.Quit;
                    }

                    switch (VRay.Globals.CheckDRHost(host).status)
                    {
                        // check again in a while
                        case VRay.Globals.CheckDRHostResult.Status.CheckFailed:
                            // CheckFailed means nothing answers yet, so wait and retry. OK means
                            // the viewer's server is up, and any other status ends the wait as an
                            // error.
                            Thread.Sleep(1000);
                            break;

                        case VRay.Globals.CheckDRHostResult.Status.OK:
                            return LinkStartResults.OK;

                        default:
                            return LinkStartResults.Error;
                    }
                }

                return LinkStartResults.TimeOut;
            });

            // wait for the check to complete
            while (!task.IsCompleted)
            {
                // A DoEvents loop is used instead of a blocking wait so the UI keeps processing
                // messages until the worker finishes.
                Application.DoEvents();
            }

            return task.Result;
        }

        // starts V-Ray Vision and connects live link to it
        private void OnStartVision(object sender, EventArgs ea)
        {

            // get installation directory
            var instDir = VRayGlobal.InstallPath;
            // Both the install path and the App SDK path are needed to build Vision's command
            // line. The log and persistent data go under the app data folder.
            var appDir = VRayGlobal.AppSDKPath;
            var visionDir = Path.Combine(VRayGlobal.AppDataPath, "vrayvision");
            var visionLog = Path.Combine(visionDir, "vrayvision.log");
            if (instDir == null || appDir == null)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Resource.LiveLink_Error_VisionNoDir);
                return;
            }

            SetMessage("Checking...");

            // check vision's dr servers
            var checkResult = VRay.Globals.CheckDRHost(Host);
            SetMessage("");

            // The host check acts as a probe. CheckFailed means nothing listens on Host, so Vision
            // is launched. OK means something already answers there, so only a remark is shown and
            // no process starts.
            switch (checkResult.status)
            {
                case VRay.Globals.CheckDRHostResult.Status.CheckFailed:
                    SetMessage("Starting...");

                    // start vision with given port
                    var proc = Process.Start(
                        Path.Combine(instDir, "vrayvision", "Vision.exe"), 
                        string.Format(
                            "-port {0} -logFile \"{1}\" -vrayDir \"{2}\" -persistentDir \"{3}\"",
                            port,
                            visionLog,
                            appDir,
                            visionDir
                        ));

                    var startResult = ConnectToDR(proc);
                    SetMessage("");

                    switch (startResult)
                    {
                        case LinkStartResults.OK:

                            // get the window handle of the new process
                            liveLinkHwnd = proc.MainWindowHandle;

                            // for some reason MainWindowHandle always return 0
                            if (proc.MainWindowHandle == IntPtr.Zero)
                            {
                                // Falls back to a lookup by window title and process id. If that
                                // also yields zero, the window is neither reparented nor closed in
                                // Dispose.
                                liveLinkHwnd = VRayInterface.FindWindow("V-Ray Vision", proc.Id);
                            }

                            // set the parent
                            if (liveLinkHwnd != IntPtr.Zero)
                            {
                                // Makes the canvas's form the owner of the Vision window, then
                                // appends " [Grasshopper]" to the window's current title.
                                var form = ((Control)Grasshopper.Instances.ActiveCanvas).FindForm();
                                VRayInterface.SetWindowLongPtr(liveLinkHwnd, -8, form.Handle);
                                
                                // rename V-Ray title
                                var windowText = new StringBuilder(256);
                                VRayInterface.GetWindowText(liveLinkHwnd, windowText, windowText.MaxCapacity);
                                VRayInterface.SetWindowTextW(liveLinkHwnd, string.Format("{0} [Grasshopper]", windowText));
                            }

                            liveLinkApp = LiveLinkApp.Vision;

                            // Expiring the solution reruns SolveInstance and AfterSolveInstance,
                            // which connect the renderer to the now-listening viewer.
                            ExpireSolution(true);
                            break;

                        case LinkStartResults.TimeOut:
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Resource.LiveLink_Error_VisionCantConnect);
                            break;

                        case LinkStartResults.Error:
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Resource.LiveLink_Error_DRCheck);
                            break;

                        case LinkStartResults.Quit:
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Resource.LiveLink_Error_VisionCantStart);
                            break;
                    }

                    break;

                case VRay.Globals.CheckDRHostResult.Status.OK:
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, Resource.LiveLink_Remark_DRPortOpened);
                    break;

                default:
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Resource.LiveLink_Error_DRCheck);
                    break;
            }
        }

        // starts V-Ray Vantage and connects live link to it
        private void OnStartVantage(object sender, EventArgs ea)
        {
            // check if vantage is installed on the system
            var programFilesDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            // Tries two install folders under Program Files. If neither exists, the warning quotes
            // the second path.
            var instDir = Path.Combine(programFilesDir, "Chaos", "Vantage", "vantage.exe");
            if (!File.Exists(instDir))
            {
                instDir = Path.Combine(programFilesDir, "Chaos Group", "Vantage", "vantage.exe");
                if (!File.Exists(instDir))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Resource.LiveLink_Warning_VantageNoFile + " \"" + instDir + "\"");
                    return;
                }
            }

            // check vantage's dr servers
            SetMessage(Resource.LiveLink_Message_Checking);
            var checkResult = VRay.Globals.CheckDRHost(Host);
            SetMessage("");

            switch (checkResult.status)
            {
                case VRay.Globals.CheckDRHostResult.Status.CheckFailed:

                    // start vantage with given port
                    string opts = "";
                    var info = FileVersionInfo.GetVersionInfo(instDir);
                    ulong version = ((ulong)info.ProductMajorPart << 48) | ((ulong)info.ProductMinorPart << 32) | ((ulong)info.ProductBuildPart << 16) | ((ulong)info.ProductPrivatePart << 8);
                    if(version >= ((2UL << 48) | (6UL << 32)))
                    {
                        // All three ports derive from port. With DR2, aPort is port - 2, so the
                        // default 54545 gives -lp=54543 -lp2=54545 -cp=54544. Without DR2 it gives
                        // -lp=54545 -lp2=54547 -cp=54546. Either way, one listen port equals port,
                        // which Host points at.
                        int aPort = VRay.Globals.IsDR2() ? port - 2 : port;
                        opts = string.Format("-lp={0} -lp2={1} -cp={2} -skipHome", aPort, aPort + 2, aPort + 1);
                    }
                    SetMessage("Starting...");
                    // No window handle is kept for Vantage, so Dispose never tries to close it.
                    var startResult = ConnectToDR(Process.Start(instDir, opts));
                    SetMessage("");

                    switch (startResult)
                    {
                        case LinkStartResults.OK:
                            liveLinkApp = LiveLinkApp.Vantage;
                            ExpireSolution(true);
                            break;

                        case LinkStartResults.TimeOut:
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Resource.LiveLink_Error_VantageCantConnect);
                            break;

                        case LinkStartResults.Error:
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Resource.LiveLink_Error_DRCheck);
                            break;

                        case LinkStartResults.Quit:
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Resource.LiveLink_Error_VantageCantStart);
                            break;
                    }
                    break;

                case VRay.Globals.CheckDRHostResult.Status.OK:
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, Resource.LiveLink_Remark_DRPortOpened);
                    break;

                default:
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Resource.LiveLink_Error_DRCheck);
                    break;
            }
        }

        /// <summary>
        /// Loads the animation from the renderer component that produced scene, then restarts
        /// rendering. The owner is found by scene.OwnerGuid; if it is gone, nothing happens.
        /// </summary>
        private void OnExportAnimation(object sender, EventArgs args)
        {
            // fetch original renderer definition
            VRayRendererComponent rendererComponent =
                VRayGlobal.FindComponentInstance<VRayRendererComponent>(scene.OwnerGuid);

            if (rendererComponent == null)
            {
                return;
            }

            // Rendering is stopped first. recording stays raised during ApplyAnimation so the
            // solver, the lock handler and viewport commits do not touch the renderer while it is
            // rewritten.
            renderer.Stop();

            // disable all observers from renderer
            recording = true;

            try
            {
                // apply everything from renderer
                rendererComponent.ApplyAnimation(renderer, false);
            }
            catch (Exception e)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
            }
            finally
            {
                // resume sender observer
                recording = false;
            }
        
            try
            {
                // A start failure becomes a runtime error instead of escaping the menu handler.
                renderer.Start();
            }
            catch (Exception e)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
            }
        }

        /// <summary>
        /// Solving only gathers inputs and records hashes, one hashMatrix row per input indexed
        /// like Inputs. All renderer work happens afterwards in AfterSolveInstance.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (recording)
            {
                return;
            }

            // One link per component: if the inputs form more than one iteration, later ones only
            // raise an error, so the first iteration's values are the ones used.
            if (DA.Iteration > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, Resource.LiveLink_Error_MultipleInstances);
                return;
            }

            // Reset first, so a missing Scene input leaves null. AfterSolveInstance treats that
            // the same as On being false and tears the link down.
            scene = null;

            DA.GetData((int)Inputs.On, ref on);
            DA.GetData((int)Inputs.Address, ref address);
            DA.GetData((int)Inputs.Port, ref port);
            DA.GetData((int)Inputs.Scene, ref scene);

            // The settings below are applied only to a duplicate, so the upstream scene object is
            // left as it was.
            if (on && scene != null)
            {
                // clone the scene and mark interactive attribute
                scene = scene.Duplicate() as VRayRendererGoo;
                scene.interactive = true;
                scene.engine = 0;
                scene.sampler = 0;
                scene.quality = 0;
                scene.swarm = null;
            }

            // calc a hash
            hashMatrix[0].Add(on.GetHashCode());
            // Address and scene are hashed through GetHashCodeFromObjects; the bool and int use
            // their own hash codes.
            hashMatrix[1].Add(VRayGlobal.GetHashCodeFromObjects(new object[] { address }));
            hashMatrix[2].Add(port.GetHashCode());
            hashMatrix[3].Add(VRayGlobal.GetHashCodeFromObjects(new object[] { scene }));
        }

        protected override void AfterSolveInstance()
        {
            base.AfterSolveInstance();

            if (recording) 
            {
                return;
            }

            // The link exists only while On is true and a scene arrived. Otherwise, when On or
            // Scene changed, the renderer's scene is cleared and the state returns to not
            // connected.
            bool sceneExists = on && scene != null;

            if(ChangedInputs.HasAny(Inputs.On, Inputs.Scene))
            {
                if(sceneExists)
                {
                    // check if scene is changed
                    var sceneComp = from param in Params.Input[(int)Inputs.Scene].Sources
                                    select param;

                    var firstSceneComp = sceneComp.FirstOrDefault();
                    // A different first source means a different scene, so a new register makes
                    // every plugin be added again instead of updated. Only the first source is
                    // considered.
                    if (firstSceneComp != null && firstSceneComp.InstanceGuid != lastSceneGuid)
                    {
                        lastSceneGuid = firstSceneComp.InstanceGuid;
                        register = new PluginRegister();
                    }
                }
                else // reset the scene
                {
                    if (renderer != null)
                    {
                        if (!renderer.IsRenderEnded)
                        {
                            renderer.Stop();
                        }

                        renderer.ClearScene();
                        // Hosts are reset only in non-DR2 mode, where they were added with
                        // AddHosts.
                        if (!VRay.Globals.IsDR2())
                        {
                            renderer.ResetHosts();
                        }
                    }

                    register.Clear();
                    // The fresh params object has null Hosts, so the next solution with a scene
                    // sees a mismatch and enables the live link again.
                    liveLinkParams = new EnableLiveLinkClientParams();
                    lastSceneGuid = Guid.Empty;
                    connected = false;
                    SetMessage(Resource.LiveLink_Message_NotConnected);
                }
            }

            if(!sceneExists)
            {
                return;
            }

            // setup renderer
            if (renderer == null)
            {
                // The renderer is built on the first solution that has a scene and is then reused
                // across solutions until Dispose. The environment variable is set before
                // construction.
                SetMessage(Resource.Generic_Message_Initializing);

                // initialize renderer
                Globals.SetEnvVar("VRAY_VFB2_ENABLED", "1");
                renderer = new VRayRenderer(new RendererOptions
                {
                    IsFrameBufferEnabled = false,
                    NoRenderLicensePreCheck = true,
                    AllowInvalidCharactersInPluginNames = true,
                });
                renderer.RenderMode = RenderMode.RT_CPU;
                renderer.NumThreads = 1;

                // setup dr if dr2 is not available
                if (!VRay.Globals.IsDR2())
                {
                    // Without DR2 the scene is sent through distributed rendering to Host. Its
                    // connect and disconnect events drive the connected flag and the status
                    // message.
                    renderer.SetDREnabled(true, true);
                    renderer.InProcess = false;
                    renderer.HostConnected += Renderer_HostConnected;
                    renderer.HostDisconnected += Renderer_HostDisconnected;
                }

                // State changes attach or detach the viewport tracker.
                renderer.StateChanged += Renderer_StateChanged;
                SetMessage(Resource.LiveLink_Message_Initialized);
            }

            var hosts = Host;
            // In DR2 mode the viewer is reached through EnableLiveLinkClient. A change of address
            // or port stops rendering, clears the scene and the register, and reconnects. Because
            // liveLinkParams starts null, the first pass always connects.
            if (VRay.Globals.IsDR2())
            {
                // compare ll params
                if (hosts != liveLinkParams?.Hosts)
                {
                    if (!renderer.IsRenderEnded)
                    {
                        renderer.Stop();
                    }

                    renderer.ClearScene();
                    liveLinkParams = new EnableLiveLinkClientParams
                    {
                        Hosts = hosts
                    };

                    renderer.EnableLiveLinkClient(liveLinkParams);
                    connected = true; // no host events are hooked with DR2: the live-link client is the connection
                    SetMessage(Resource.LiveLink_Message_Connected);
                    register.Clear();
                }
            }
            else
            {
                // update DR hosts
                if (hosts != renderer.AllHosts.TrimEnd(';'))
                {
                    renderer.ResetHosts();
                    renderer.ClearScene();
                    renderer.AddHosts(hosts);
                    SetMessage(Resource.LiveLink_Message_NotConnected);
                    register.Clear();
                }
            }

            // The register was cleared whenever the scene was, so after any reset above the whole
            // scene is sent again.
            register.BeginUpdateRenderer(scene, renderer);
            scene.UpdateRenderer(renderer, register);
            
            // A stopped renderer is started, while a running one only commits the changes made by
            // UpdateRenderer. Failures become runtime messages instead of aborting the solution.
            try
            {
                // start rendering or update
                if (renderer.IsRenderEnded)
                {
                    renderer.Start();
                }
                else
                {
                    renderer.Commit();
                }
            }
            catch (Exception e)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
            }
        }

        /// <summary>
        /// Only the host this component targets is handled, by exact string match with Host. The
        /// reset mirrors turning On off, and the message update is posted through the captured
        /// context because these events are marshalled that way.
        /// </summary>
        private void Renderer_HostDisconnected(object sender, HostDisconnectedEventArgs e)
        {
            if (e.Hostname == Host)
            {
                renderer.Stop();
                renderer.ClearScene();
                renderer.ResetHosts();
                register.Clear();
                lastSceneGuid = Guid.Empty;
                connected = false;

                context.Post(delegate
                {
                    SetMessage(Resource.LiveLink_Message_NotConnected);
                }, null);
            }
        }

        /// <summary>
        /// Marks the link as connected for the menu state; the status text is posted through the
        /// captured context.
        /// </summary>
        private void Renderer_HostConnected(object sender, HostConnectedEventArgs e)
        {
            if (e.Hostname == Host)
            {
                connected = true;

                context.Post(delegate
                {
                    SetMessage(Resource.LiveLink_Message_Connected);
                }, null);
            }
        }

        /// <summary>
        /// Viewport tracking is attached once the renderer is ready, to whichever Rhino viewport is
        /// active at that moment. It is detached when rendering ends, fails or pauses. Removing the
        /// handler before adding it keeps it from being attached twice.
        /// </summary>
        private void Renderer_StateChanged(object sender, StateChangedEventArgs e)
        {
            switch (e.NewState)
            {
                // attach viewport events on ready state
                case VRayRenderer.RendererState.AwaitingChanges:
                    if (viewportGuid == Guid.Empty)
                    {
                        var rhinoViewport = VRayGlobal.ActiveRhinoViewport;
                        if (rhinoViewport != null)
                        {
                            viewportGuid = rhinoViewport.Id;
                            DisplayPipeline.CalculateBoundingBox -= OnViewportChange;
                            DisplayPipeline.CalculateBoundingBox += OnViewportChange;
                        }
                    }
                    break;

                case VRayRenderer.RendererState.Error:
                case VRayRenderer.RendererState.Stopped:
                case VRayRenderer.RendererState.RTFinished:
                case VRayRenderer.RendererState.Paused:
                    if (viewportGuid != Guid.Empty)
                    {
                        DisplayPipeline.CalculateBoundingBox -= OnViewportChange;
                        viewportGuid = Guid.Empty;
                    }
                    break;
            }

            Application.DoEvents();
        }

        /// <summary>
        /// Runs on every bounding-box calculation of any viewport. It acts only for the tracked
        /// viewport, only when the scene uses the built-in camera and rendering is running. It
        /// commits only when UpdateRenderView returns true.
        /// </summary>
        private void OnViewportChange(object sender, CalculateBoundingBoxEventArgs e)
        {
            // reset the viewport if match the guid
            if (!recording && scene != null && scene.IsBuiltInCamera
                && e.Viewport != null && e.Viewport.Id == viewportGuid 
                && renderer != null && !renderer.IsRenderEnded
                && VRayCameraGoo.UpdateRenderView(renderer, e.Viewport))
            {
                renderer.Commit();
            }
        }

        public string Host
        {
            get { return address + ":" + port; }
        }
    }
}
