// Stand-in for the renderer SDK's renderer: plugins by type and name, scene text export, render states and events, blank images.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using VRay.Plugins;
using VRScene;

namespace VRay
{
    public enum RenderMode
    {
        PRODUCTION = 0, PROD_CPU = PRODUCTION, PROD_GPU_CUDA = 1, PROD_GPU_OPTIX = 2,
        RT_CPU = 10, RT_GPU_CUDA = 11, RT_GPU_OPTIX = 12,
    }

    public class RendererOptions
    {
        public bool IsFrameBufferEnabled { get; set; } = true;
        public bool IsFrameBufferShown { get; set; } = true;
        public bool AllowInvalidCharactersInPluginNames { get; set; }
        public bool ShowVfbButtonInteractiveStart { get; set; }
        public bool NoRenderLicensePreCheck { get; set; }
    }

    public class ExportSettings
    {
        public string HostAppString { get; set; }
        public bool Compressed { get; set; }
        public bool HexArrays { get; set; }
        public bool HexTransforms { get; set; }
        public bool VrdataExport { get; set; }
        public bool VrfilesExport { get; set; }
    }

    public class RenderSizeParams
    {
        public int ImgWidth, ImgHeight, RgnLeft, RgnTop, RgnWidth, RgnHeight;
        public bool RgnSizeFlag;
    }

    public class EnableDRClientParams { public bool LocalRendering { get; set; } }
    public class EnableLiveLinkClientParams { public string Hosts { get; set; } }
    public class ComputeDeviceInfo { public string Name { get; set; } }

    public class StateChangedEventArgs : EventArgs { public VRayRenderer.RendererState NewState { get; internal set; } }
    public class ProgressEventArgs : EventArgs { public string Message { get; internal set; } public int Progress { get; internal set; } public int Total { get; internal set; } }
    public class MessageEventArgs : EventArgs { public string Message { get; internal set; } }
    public class RenderLastEventArgs : EventArgs { }
    public class RenderInteractiveEventArgs : EventArgs { }
    public class HostConnectedEventArgs : EventArgs { public string Hostname { get; internal set; } }
    public class HostDisconnectedEventArgs : EventArgs { public string Hostname { get; internal set; } }
    public class VRayException : Exception { }

    /// <summary>The frame-buffer window's state (no window is drawn).</summary>
    public class FrameBuffer
    {
        public bool Shown { get; set; }
        public bool ProgressBarEnabled { get; private set; }
        public string ProgressText { get; private set; }
        public float ProgressValue { get; private set; }
        public IntPtr ParentWindow { get; private set; }
        public void EnableProgressBar(bool on) => ProgressBarEnabled = on;
        public void SetNativeParentWindow(IntPtr parent) => ParentWindow = parent;
        /// <summary>
        /// Always gives a zero handle because no window is created in this stub, unlike the real
        /// SDK, whose frame buffer returns the handle of its native window.
        /// </summary>
        public IntPtr GetNativeHandle() => IntPtr.Zero;
        public void SetProgressText(string text) => ProgressText = text;
        public void SetProgressValue(float value) => ProgressValue = value;
    }

    public static class Globals
    {
        public class CheckDRHostResult
        {
            public enum Status { OK, CheckFailed }
            public Status status;
        }

        public static void SetEnvVar(string name, string value) => Environment.SetEnvironmentVariable(name, value);
        public static string GetVRayVersionDetails() => "7.20.02 standin [renderer SDK stand-in] 2026-12-18";
        public static bool IsDR2() => true;

        /// <summary>Tries a TCP connection to "host:port" for a second.</summary>
        public static CheckDRHostResult CheckDRHost(string address)
        {
            var parts = (address ?? "").Split(':');
            try
            {
                using (var client = new System.Net.Sockets.TcpClient())
                    if (parts.Length == 2 && client.ConnectAsync(parts[0], int.Parse(parts[1])).Wait(1000))
                        return new CheckDRHostResult { status = CheckDRHostResult.Status.OK };
            }
            catch (Exception) { }
            return new CheckDRHostResult { status = CheckDRHostResult.Status.CheckFailed };
        }
    }

#pragma warning disable CS0067 // the frame-buffer window buttons that raise VFBRenderLast/VFBRenderInteractive do not exist here
    public class VRayRenderer : IDisposable
    {
        public enum RendererState { None, Initialized, Running, Paused, AwaitingChanges, ProductionFinished, RTFinished, ExportFinished, Stopped, Error }

        readonly List<Plugin> plugins = new List<Plugin>();
        readonly List<string> hosts = new List<string>();
        readonly Queue<int> sequence = new Queue<int>();
        RendererState state = RendererState.None;
        bool drEnabled, drClient;
        int[] optixDevices;

        public VRayRenderer(RendererOptions options) { Options = options; Vfb.Shown = options.IsFrameBufferShown; }

        public RendererOptions Options { get; }
        public FrameBuffer Vfb { get; } = new FrameBuffer();
        public RenderMode RenderMode { get; set; }
        public bool AutoCommit { get; set; } = true;
        public bool KeepInteractiveRunning { get; set; }
        public bool UseAnimatedValues { get; set; }
        public int Frame { get; set; }
        public int NumThreads { get; set; }
        public bool InProcess { get; set; } = true;
        public IntPtr InstanceHandle => IntPtr.Zero;
        public string AllHosts => string.Concat(hosts.Select(h => h + ";"));
        public bool IsRenderEnded => !IsActiveState(state);

        public event EventHandler<StateChangedEventArgs> StateChanged;
        public event EventHandler<ProgressEventArgs> Progress;
        public event EventHandler<MessageEventArgs> LogMessage;
        public event EventHandler<RenderLastEventArgs> VFBRenderLast;
        public event EventHandler<RenderInteractiveEventArgs> VFBRenderInteractive;
        public event EventHandler<HostConnectedEventArgs> HostConnected;
        public event EventHandler<HostDisconnectedEventArgs> HostDisconnected;

        public static bool IsActiveState(RendererState s) => s == RendererState.Initialized || s == RendererState.Running || s == RendererState.Paused || s == RendererState.AwaitingChanges;
        public RendererState GetState() => state;
        public void Dispose() { if (IsActiveState(state)) Stop(); plugins.Clear(); }

        // ---- plugins ----
        public Plugin GetPlugin(string name) => plugins.FirstOrDefault(p => p.name == name);
        public T GetPlugin<T>(string name) where T : Plugin => GetPlugin(name) as T;
        public Plugin[] GetPlugins() => plugins.ToArray();
        public T[] GetPlugins<T>() where T : Plugin => plugins.OfType<T>().ToArray();
        public Plugin GetInstanceOf(string type) => plugins.FirstOrDefault(p => p.type == type);
        public T GetInstanceOf<T>() where T : Plugin => plugins.OfType<T>().FirstOrDefault();
        public Plugin GetInstanceOrCreate(string type) => GetInstanceOf(type) ?? NewPlugin(type, type);
        public T GetInstanceOrCreate<T>(string name = null) where T : Plugin => GetInstanceOf<T>() ?? NewPlugin<T>(name ?? typeof(T).Name);
        public Plugin GetOrCreatePlugin(string type, string name) => GetPlugin(name) is Plugin p && p.type == type ? p : NewPlugin(type, name);
        public T GetOrCreatePlugin<T>(string name) where T : Plugin => GetPlugin(name) as T ?? NewPlugin<T>(name);
        public T NewPlugin<T>(string name) where T : Plugin => (T)NewPlugin(typeof(T).Name, name);
        public PluginMeta GetPluginMeta(string type) => new PluginMeta(type, plugins.Where(p => p.type == type));

        /// <summary>Creates a plugin of the type (its typed class where there is one); an existing plugin of that name is replaced.</summary>
        public Plugin NewPlugin(string type, string name)
        {
            name = string.IsNullOrEmpty(name) ? type + "@" + plugins.Count : name;
            plugins.RemoveAll(p => p.name == name);
            var plugin = PluginTypes.Create(type);
            plugin.renderer = this; plugin.type = type; plugin.name = name;
            plugins.Add(plugin);
            return plugin;
        }

        internal bool Rename(Plugin plugin, string name)
        {
            if (GetPlugin(name) != null) return false;
            plugin.name = name;
            return true;
        }

        public bool DeletePlugins(IEnumerable<string> names) { var set = new HashSet<string>(names); return plugins.RemoveAll(p => set.Contains(p.name)) > 0; }
        public void ClearScene() => plugins.Clear();

        // ---- export ----
        /// <summary>Writes every plugin and parameter as scene text; keyframed parameters as interpolate((time, value), ...).</summary>
        public bool Export(string path, ExportSettings settings = null)
        {
            // The settings argument is ignored here, so compression, hex arrays and the other
            // export options change nothing in the written file, unlike the real SDK, which
            // applies them.
            try
            {
                SceneText.Write(path, plugins.Select(ToScene));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                return false;
            }
            return true;
        }

        internal static ScenePlugin ToScene(Plugin p)
        {
            var block = new ScenePlugin(p.type, p.name);
            foreach (var v in p.values)
                block[v.Key] = p.keys.TryGetValue(v.Key, out var k) && k.Count > 1
                    ? "interpolate(" + string.Join(", ", k.Select(f => "(" + SceneText.Format(f.Key) + ", " + SceneText.Format(f.Value) + ")")) + ")"
                    : SceneText.Format(v.Value);
            return block;
        }

        // ---- sizes ----
        SettingsOutput Output => GetInstanceOrCreate<SettingsOutput>("settingsOutput");

        public bool SetImageSize(int width, int height)
        {
            var o = Output;
            o.ImgWidth = o.BmpWidth = o.RgnWidth = width;
            o.ImgHeight = o.BmpHeight = o.RgnHeight = height;
            o.RgnLeft = o.RgnTop = 0;
            return true;
        }

        public RenderSizeParams GetRenderSizes(out bool regionButtonOn)
        {
            var o = Output;
            regionButtonOn = regionOn;
            return new RenderSizeParams { ImgWidth = o.ImgWidth, ImgHeight = o.ImgHeight, RgnLeft = o.RgnLeft, RgnTop = o.RgnTop, RgnWidth = o.RgnWidth, RgnHeight = o.RgnHeight, RgnSizeFlag = regionOn };
        }
        bool regionOn;

        public bool SetRenderSizes(RenderSizeParams p, bool regionButtonOn)
        {
            var o = Output;
            o.ImgWidth = p.ImgWidth; o.ImgHeight = p.ImgHeight;
            o.RgnLeft = p.RgnLeft; o.RgnTop = p.RgnTop; o.RgnWidth = p.RgnWidth; o.RgnHeight = p.RgnHeight;
            regionOn = p.RgnSizeFlag && regionButtonOn;
            return true;
        }

        /// <summary>
        /// Always lists one fixed device in this stub, unlike the real SDK, which reports the
        /// machine's actual OptiX-capable GPUs. The indices passed to SetComputeDevicesOptix are
        /// only stored.
        /// </summary>
        public ComputeDeviceInfo[] GetComputeDevicesOptix() => new[] { new ComputeDeviceInfo { Name = "C++/CPU" } };
        public bool SetComputeDevicesOptix(IEnumerable<int> devices) { optixDevices = devices.ToArray(); return true; }

        // ---- distributed rendering and live link: the hosts are kept ----
        public void SetDREnabled(bool on, bool keepHosts = false) { drEnabled = on; if (!keepHosts) hosts.Clear(); }
        public bool GetDREnabled() => drEnabled;
        public void EnableDRClient(EnableDRClientParams p) => drClient = true;
        public bool IsDRClientEnabled() => drClient;
        public void DisableDRClient() => drClient = false;
        public void EnableLiveLinkClient(EnableLiveLinkClientParams p) => ResetHosts(p.Hosts);

        public void AddHosts(string list)
        {
            foreach (var h in Split(list).Where(h => !hosts.Contains(h)))
            {
                hosts.Add(h);
                HostConnected?.Invoke(this, new HostConnectedEventArgs { Hostname = h });
            }
        }

        public void RemoveHosts(string list)
        {
            foreach (var h in Split(list).Where(hosts.Remove))
                HostDisconnected?.Invoke(this, new HostDisconnectedEventArgs { Hostname = h });
        }

        public void ResetHosts(string list = null) { RemoveHosts(AllHosts); AddHosts(list); }
        static string[] Split(string list) => (list ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

        // ---- rendering: synchronous, the events fire in order on the caller's thread ----
        bool IsInteractiveMode => RenderMode >= RenderMode.RT_CPU;

        public void StartSync() => Start();

        /// <summary>
        /// Renders synchronously here: every state change and event fires before Start returns. The
        /// real SDK's Start returns at once and renders in the background, and only StartSync
        /// blocks.
        /// </summary>
        public void Start()
        {
            if (IsActiveState(state)) return;
            StateChange(RendererState.Initialized);
            RenderFrame(Frame);
            EndFrame(false);
        }

        /// <summary>Commits the scene changes: an interactive render re-renders them.</summary>
        public void Commit()
        {
            if (state != RendererState.AwaitingChanges) return;
            RenderFrame(Frame);
            EndFrame(false);
        }

        /// <summary>Renders the frames SettingsOutput lists (ranges as [start, end]), else the current frame.</summary>
        public void RenderSequence()
        {
            sequence.Clear();
            foreach (var item in Output.Frames ?? new object[0])
                if (item is int[] r && r.Length == 2) for (int f = r[0]; f <= r[1]; f++) sequence.Enqueue(f);
                else if (item is int f) sequence.Enqueue(f);
            if (sequence.Count == 0) sequence.Enqueue(Frame);
            StateChange(RendererState.Initialized);
            ContinueSequence();
        }

        public void ContinueSequence()
        {
            if (sequence.Count == 0) { if (state == RendererState.ProductionFinished) StateChange(RendererState.Stopped); return; }
            var frame = sequence.Dequeue();
            Frame = frame;
            RenderFrame(frame);
            EndFrame(true);
        }

        /// <summary>
        /// Both waits return at once with the current state and ignore the timeout. In the real SDK
        /// they block until the render or sequence ends or the timeout passes. Rendering in this
        /// stub is already finished by the time they are called.
        /// </summary>
        public bool WaitForSequenceEnd(int timeout = -1) => !IsActiveState(state);
        public bool WaitForRenderEnd(int timeout = -1) => !IsActiveState(state);

        public void Stop()
        {
            sequence.Clear();
            if (state != RendererState.Stopped && state != RendererState.None) StateChange(RendererState.Stopped);
        }

        void EndFrame(bool inSequence)
        {
            if (state != RendererState.Running) return;
            if (inSequence) StateChange(RendererState.ProductionFinished);
            else if (IsInteractiveMode) StateChange(KeepInteractiveRunning ? RendererState.AwaitingChanges : RendererState.RTFinished);
            else StateChange(RendererState.Stopped);
        }

        /// <summary>
        /// No scene is rendered in this stub. Each frame writes an image of the output size filled
        /// with black, and the plugins are only counted for the log message. The real SDK renders
        /// the scene into that image.
        /// </summary>
        void RenderFrame(int frame)
        {
            StateChange(RendererState.Running);
            var o = Output;
            int w = Math.Max(1, o.ImgWidth), h = Math.Max(1, o.ImgHeight);
            LogMessage?.Invoke(this, new MessageEventArgs { Message = $"Rendering frame {frame} ({w}x{h}), {plugins.Count} plugins" });
            Progress?.Invoke(this, new ProgressEventArgs { Message = "Rendering image...", Progress = 0, Total = 1 });
            var file = OutputFile(o, frame);
            if (file != null)
                using (var image = new Bitmap(w, h))
                {
                    using (var g = Graphics.FromImage(image)) g.Clear(System.Drawing.Color.Black);
                    image.Save(file, ImageFormatOf(file));
                }
            Progress?.Invoke(this, new ProgressEventArgs { Message = "Rendering image...", Progress = 1, Total = 1 });
            LogMessage?.Invoke(this, new MessageEventArgs { Message = file == null ? "Frame done" : "Frame written to " + file });
        }

        static string OutputFile(SettingsOutput o, int frame)
        {
            if (string.IsNullOrEmpty(o.ImgFile)) return null;
            var file = Path.Combine(o.ImgDir ?? "", o.ImgFile);
            if (o.ImgFileNeedFrameNumber)
                file = Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + "." + frame.ToString(new string('0', Math.Max(1, o.AnimFramePadding))) + Path.GetExtension(file));
            return file;
        }

        static ImageFormat ImageFormatOf(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".jpg": case ".jpeg": return ImageFormat.Jpeg;
                case ".bmp": return ImageFormat.Bmp;
                case ".tif": case ".tiff": return ImageFormat.Tiff;
                default: return ImageFormat.Png;
            }
        }

        void StateChange(RendererState s)
        {
            state = s;
            StateChanged?.Invoke(this, new StateChangedEventArgs { NewState = s });
        }
    }
}
