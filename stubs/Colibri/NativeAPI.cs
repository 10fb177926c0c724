// Stand-in for the managed API of the viewer's native scene library (see README, "Stand-ins").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using VRScene;

namespace selratia
{
    public static unsafe class NativeAPI
    {
        public static int Port = 54545;
        public static string ColibriLibDir, AppsdkDir;
        public static OnLogMessage onLogMessage;
        public static CbSettings Settings;
        public static string WindowName;
        public static int WindowMinWidth, WindowMinHeight;
        public static bool WindowOnTop, ServerStarted;

        static readonly Queue<Func<IPluginChangeHandler, PluginChangeResult>> queue = new Queue<Func<IPluginChangeHandler, PluginChangeResult>>();
        static List<Func<IPluginChangeHandler, PluginChangeResult>> retries = new List<Func<IPluginChangeHandler, PluginChangeResult>>();
        static readonly List<GCHandle> pins = new List<GCHandle>();
        static List<ScenePlugin> scene = new List<ScenePlugin>();
        static string lastFile;

        static readonly Queue<KeyValuePair<string, LogLevel>> messages = new Queue<KeyValuePair<string, LogLevel>>();

        /// <summary>A message goes to onLogMessage at once and to the handler's LogMessage at the next poll.</summary>
        static void Log(string message, LogLevel level = LogLevel.Info)
        {
            onLogMessage?.Invoke(message);
            messages.Enqueue(new KeyValuePair<string, LogLevel>(message, level));
        }

        static bool initPassed;

        /// <summary>Whether scenes can be read: only once Init has passed, as the renderer that reads them loads there; without a licence, never.</summary>
        public static bool vrayIsLoaded() => initPassed;

        /// <summary>The real library checks the licence here; this stand-in has none, so it always answers 1 (no licence).</summary>
        public static int Init()
        {
            Log("No licence: the scene library does not start", LogLevel.Error);
            return 1;
        }

        /// <summary>The live-link server: no host ever connects to this stand-in.</summary>
        public static void Start()
        {
            ServerStarted = true;
            Log("No host link in this stand-in; port " + Port + " stays closed");
        }

        public static bool HasConnectedHost() => false;

        /// <summary>Tears the library down: it is again as before Init, holding no scene.</summary>
        public static void Destroy()
        {
            Clear();
            messages.Clear();
            scene = new List<ScenePlugin>();
            lastFile = null;
            initPassed = ServerStarted = WindowOnTop = false;
        }

        public static void UpdateSettings(CbSettings settings) => Settings = settings;

        static void Clear()
        {
            queue.Clear();
            retries.Clear();
            foreach (var pin in pins)
                pin.Free();
            pins.Clear();
        }

        /// <summary>Reads a scene text file and queues its records, framed by the reload and read commands and a final progress.</summary>
        public static void LoadScene(string path)
        {
            lastFile = path;
            Clear();
            List<ScenePlugin> plugins;
            List<Func<IPluginChangeHandler, PluginChangeResult>> records;
            try
            {
                plugins = SceneText.Read(path);
                records = new SceneReader(plugins, path, pins).Records;
            }
            catch (Exception e) { Log("Cannot read scene " + path + ": " + e.Message, LogLevel.Error); return; }
            scene = plugins;
            Queue(h => h.Handle(colibri.Action.Create, new CbCommand { command = CbCommand.Command.CmdReloadFile }));
            Queue(h => h.Handle(colibri.Action.Create, new CbCommand { command = CbCommand.Command.CmdReadFileStart }));
            foreach (var r in records)
                Queue(r);
            Queue(h => h.Handle(colibri.Action.Create, new CbCommand { command = CbCommand.Command.CmdReadFileEnd }));
            int count = records.Count(r => r != null);
            var progress = new PluginChangeProgress { current = count, total = count, loadingMessage = "Loaded " + Path.GetFileName(path) };
            Queue(h => h.Handle(colibri.Action.Create, progress));
            Log("Read " + plugins.Count + " plugins from " + path);
        }

        public static void LoadVisionScene(string path) => LoadScene(path);

        public static void ReloadVisionScene()
        {
            if (lastFile != null)
                LoadScene(lastFile);
        }

        /// <summary>A change as a connected host sends it: handed to the handler at the next poll.</summary>
        public static void Queue(Func<IPluginChangeHandler, PluginChangeResult> record) => queue.Enqueue(record);

        /// <summary>Hands the pending messages and at most max queued records, up to a null that ends a poll, to the handler; records answered Retry wait for PollRetries. Returns how many records were handed.</summary>
        public static int PollChanges(IPluginChangeHandler handler, int max)
        {
            while (messages.Count > 0)
            {
                var m = messages.Dequeue();
                handler.LogMessage(m.Key, m.Value);
            }
            int count = 0;
            while (count < max && queue.Count > 0)
            {
                var record = queue.Dequeue();
                if (record == null)
                {
                    if (count > 0)
                        break;
                    continue;
                }
                count++;
                if (record(handler) == PluginChangeResult.Retry)
                    retries.Add(record);
            }
            return count;
        }

        public static void PollRetries(IPluginChangeHandler handler) => retries = retries.Where(r => r(handler) == PluginChangeResult.Retry).ToList();

        // --- memory copies of the records' arrays ---

        public static void CbCopyArrayFloat(float* dst, IntPtr src, int count) => Buffer.MemoryCopy((void*)src, dst, count * 4L, count * 4L);

        public static void CbCopyArrayInt(int* dst, IntPtr src, int count) => Buffer.MemoryCopy((void*)src, dst, count * 4L, count * 4L);

        /// <summary>count floats of xyz triples into xy pairs.</summary>
        public static void CbCopyVec3toVec2(float* dst, IntPtr src, int count)
        {
            var s = (float*)src;
            for (int i = 0; i < count / 3; i++)
            {
                dst[i * 2] = s[i * 3];
                dst[i * 2 + 1] = s[i * 3 + 1];
            }
        }

        // --- window ---

        public static void CbSetWindowName(string name) => WindowName = name;
        public static void CbSetWindowMinSize(int width, int height) { WindowMinWidth = width; WindowMinHeight = height; }
        public static void CbSetWindowOnTop(bool onTop) => WindowOnTop = onTop;
        public static float CbGetMouseSpeed() => 1f;

        // --- file dialogs: filters come in pairs of description and patterns ---

        static string Filter(string[] filters)
        {
            if (filters == null)
                return "";
            var parts = new List<string>();
            for (int i = 0; i + 1 < filters.Length; i += 2)
                parts.Add(filters[i] + "|" + string.Join(";", filters[i + 1].Split(new[] { ' ', ';' }, StringSplitOptions.RemoveEmptyEntries)));
            return string.Join("|", parts);
        }

        static T OnUiThread<T>(Func<T> dialog)
        {
            T result = default;
            var thread = new Thread(() => result = dialog());
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            return result;
        }

        public static string[] OpenFiles(string title, string directory, string[] filters, bool multiselect) => OnUiThread(() =>
        {
            using (var d = new OpenFileDialog { Title = title, InitialDirectory = directory ?? "", Filter = Filter(filters), Multiselect = multiselect })
                return d.ShowDialog() == DialogResult.OK ? d.FileNames : new string[0];
        });

        public static string SaveFile(string title, string defaultPath, string[] filters, bool overwritePrompt = false) => OnUiThread(() =>
        {
            using (var d = new SaveFileDialog { Title = title, FileName = defaultPath ?? "", Filter = Filter(filters), OverwritePrompt = overwritePrompt })
                return d.ShowDialog() == DialogResult.OK ? d.FileName : "";
        });

        public static string SaveFolder(string title, string defaultPath) => OnUiThread(() =>
        {
            using (var d = new FolderBrowserDialog { Description = title, SelectedPath = defaultPath ?? "" })
                return d.ShowDialog() == DialogResult.OK ? d.SelectedPath : "";
        });

        // --- scene export: the scene held, with the custom data, in the same text format ---

        class Exporter
        {
            public string File;
            public List<CustomExporterData> Custom = new List<CustomExporterData>();
        }

        static readonly Dictionary<IntPtr, Exporter> exporters = new Dictionary<IntPtr, Exporter>();
        static int nextHandle;

        static IntPtr NewHandle() => new IntPtr(Interlocked.Increment(ref nextHandle));

        public static IntPtr CreataExporter(string file)
        {
            var handle = NewHandle();
            exporters[handle] = new Exporter { File = file };
            return handle;
        }

        public static void AddCustomSceneExporterData(IntPtr exporter, CustomExporterData data) => exporters[exporter].Custom.Add(data);

        /// <summary>Writes the scene; true when the file was written.</summary>
        public static bool ExportVisionScene(IntPtr exporter)
        {
            var e = exporters[exporter];
            var custom = e.Custom.Select((c, i) =>
            {
                var p = new ScenePlugin("CustomExporterData", "customData" + i);
                p["name"] = SceneText.Quote(c.name ?? "");
                p["data"] = SceneText.Quote(c.data ?? "");
                return p;
            });
            try
            {
                SceneText.Write(e.File, scene.Where(p => p.Type != "CustomExporterData").Concat(custom));
                return true;
            }
            catch (Exception ex)
            {
                Log("Cannot export " + e.File + ": " + ex.Message, LogLevel.Error);
                return false;
            }
        }

        public static void DestroyExporter(IntPtr exporter) => exporters.Remove(exporter);

        // --- video ---

        static readonly Dictionary<IntPtr, Video> videos = new Dictionary<IntPtr, Video>();

        public static CbResult VideoStart(CbVideoConfig config, out IntPtr handle)
        {
            handle = NewHandle();
            var video = videos[handle] = new Video();
            return video.Start(config) ? CbResult.OK : CbResult.Error;
        }

        public static CbResult VideoAddFrame(IntPtr handle, byte[] rgb) => videos.TryGetValue(handle, out var v) && v.Add(rgb) ? CbResult.OK : CbResult.Error;

        public static void VideoEnd(IntPtr handle)
        {
            if (videos.TryGetValue(handle, out var v))
            {
                v.End();
                videos.Remove(handle);
            }
        }

        public static string VideoGetLastError(IntPtr handle) => videos.TryGetValue(handle, out var v) ? v.Error : "";
    }
}
