// Stand-in for the game engine's player: the frame loop with script callbacks and coroutines, and Time/Application/Screen/Quality/Resources state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    // The headless player: Run() runs frames until Application.Quit (or maxFrames) and returns the exit code.
    public static class Player
    {
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> toDestroy = new List<(Object, float)>();
        internal static readonly Stopwatch clock = Stopwatch.StartNew();
        internal static bool quit;
        internal static int exitCode;
        internal static event System.Action FrameEnded;

        public static int Run(int maxFrames = -1)
        {
            for (int n = 0; !quit && (maxFrames < 0 || n < maxFrames); n++) Frame();
            quit = false;
            foreach (var m in Behaviours()) Call(m, "OnApplicationQuit");
            return exitCode;
        }

        public static void Frame()
        {
            double now = clock.Elapsed.TotalSeconds;
            Time.deltaTime = Time.frameCount == 0 ? 0 : (float)(now - Time.lastFrame);
            Time.lastFrame = now;
            Time.time += Time.deltaTime;
            List<MonoBehaviour> pending;
            Graphics.drawn.Clear();
            while ((pending = Behaviours().Where(m => m.on && !m.started).ToList()).Count > 0)
                foreach (var m in pending) { m.started = true; if (Call(m, "Start") is IEnumerator e) m.StartCoroutine(e); }
            foreach (var m in Behaviours()) if (m.on) Call(m, "Update");
            Resume(false);
            foreach (var m in Behaviours()) if (m.on) Call(m, "LateUpdate");
            Unity.Entities.World.UpdateBounds();
            UnityEngine.Rendering.HighDefinition.SkyRenderer.Step();
            Resume(true);
            foreach (var d in toDestroy.Where(d => d.at <= Time.time).ToList()) { toDestroy.Remove(d); d.obj.DestroyNow(); }
            FrameEnded?.Invoke();
            Time.frameCount++;
            // On desktop, Unity ignores targetFrameRate while vSyncCount is above zero and follows
            // the display's refresh rate. This stub lets targetFrameRate win and takes the display
            // to be 60 Hz, so vSyncCount 2 gives 30 frames per second.
            int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : QualitySettings.vSyncCount > 0 ? 60 / QualitySettings.vSyncCount : 0;
            if (fps > 0)
            {
                double wait = Time.lastFrame + 1.0 / fps - clock.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
        }

        // back to a fresh start in this process: no scene objects, coroutines or loaded assets; frame time, input, screen and settings as at launch
        public static void Reset()
        {
            foreach (var g in GameObject.all) { g.destroyed = true; foreach (var c in g.components) c.destroyed = true; } // references kept in statics read as destroyed
            GameObject.all.Clear(); coroutines.Clear(); toDestroy.Clear(); Resources.loaded.Clear(); Shader.globals.Clear();
            quit = false; exitCode = 0; Time.frameCount = 0; Time.time = Time.deltaTime = 0;
            Screen.SetResolution(1280, 720, false); Application.targetFrameRate = -1; QualitySettings.vSyncCount = 1; QualitySettings.SetQualityLevel(2);
            lock (InputSystem.InputControl.all) InputSystem.InputControl.all.Clear();
            InputSystem.Keyboard.current = new InputSystem.Keyboard(); InputSystem.Mouse.current = new InputSystem.Mouse();
            EventSystems.EventSystem.current = null; Unity.Entities.World.DefaultGameObjectInjectionWorld = null;
        }

        static IEnumerable<MonoBehaviour> Behaviours() => GameObject.all.ToList().SelectMany(g => g.components.OfType<MonoBehaviour>().ToList()).Where(m => !m.destroyed);

        static object Call(MonoBehaviour m, string name)
        {
            var key = (m.GetType(), name);
            if (!methods.TryGetValue(key, out var mi))
            {
                for (var t = m.GetType(); t != null && mi == null; t = t.BaseType)
                    mi = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = mi;
            }
            try { return mi?.Invoke(m, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        internal static void Refresh(Component c)
        {
            if (!(c is MonoBehaviour m) || m.destroyed) return;
            bool active = m.go.activeInHierarchy;
            if (active && !m.awoken) { m.awoken = true; Call(m, "Awake"); }
            bool on = active && m.enabled && !m.destroyed;
            if (on == m.on) return;
            m.on = on;
            if (!active) StopCoroutines(m);
            Call(m, on ? "OnEnable" : "OnDisable");
        }

        internal static void RefreshTree(GameObject g)
        {
            bool active = g.activeInHierarchy;
            if (active == g.wasActive) return;
            g.wasActive = active;
            foreach (var c in g.components.ToList()) Refresh(c);
            foreach (Transform ch in g.transform) RefreshTree(ch.gameObject);
        }

        internal static void Deactivate(Component c, bool destroying)
        {
            if (!(c is MonoBehaviour m)) return;
            if (m.on) { m.on = false; Call(m, "OnDisable"); }
            StopCoroutines(m);
            if (destroying && m.awoken) Call(m, "OnDestroy");
        }

        internal static void ScheduleDestroy(Object o, float t) => toDestroy.Add((o, Time.time + t));

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            Advance(c);
            if (!c.done) coroutines.Add(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour m) { foreach (var c in coroutines.Where(c => c.owner == m)) c.done = true; }

        static void Advance(Coroutine c)
        {
            while (c.stack.Count > 0)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.done = true; return; }
                if (!more) { c.stack.Pop(); continue; }
                if (top.Current is IEnumerator inner) { c.stack.Push(inner); continue; }
                c.wait = top.Current;
                c.frame = Time.frameCount;
                if (c.wait is WaitForSeconds w) c.until = Time.time + w.seconds;
                return;
            }
            c.done = true;
        }

        static void Resume(bool endOfFrame)
        {
            foreach (var c in coroutines.ToList())
            {
                if (c.done) continue;
                bool ready = c.wait is WaitForEndOfFrame ? endOfFrame
                    : !endOfFrame && c.frame < Time.frameCount && (c.wait is WaitForSeconds ? Time.time >= c.until : c.wait is Coroutine o ? o.done : true);
                if (ready) Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
        }
    }

    public static class Time
    {
        internal static double lastFrame;
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup => (float)Player.clock.Elapsed.TotalSeconds;
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Points at the process's base directory, not at the data folder beside a built player's
        /// executable as in Unity.
        /// </summary>
        public static string dataPath { get; set; } = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
        public static string productName { get; set; } = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly()?.Location ?? "Player");
        /// <summary>
        /// Unity nests this under the company name as well; here it is the local application data
        /// folder plus productName only.
        /// </summary>
        public static string persistentDataPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), productName);
        public static void Quit() => Quit(0);
        public static void Quit(int exitCode) { Player.exitCode = exitCode; Player.quit = true; }
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }
    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static bool fullScreen { get => fullScreenMode != FullScreenMode.Windowed; set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        /// <summary>
        /// A fixed 1920×1080 at 60 Hz whatever the display, where Unity reports the monitor's
        /// actual mode.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        /// <summary>
        /// Takes effect at once, while Unity applies a resolution change when the current frame
        /// ends.
        /// </summary>
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
    }

    public enum ShadowQuality { Disable, HardOnly, All }
    public enum ShadowResolution { Low, Medium, High, VeryHigh }
    public static class QualitySettings
    {
        static int level = 2;
        public static string[] names { get; set; } = { "Low", "Medium", "High" };
        public static int vSyncCount { get; set; } = 1;
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.High;
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = Math.Max(0, Math.Min(index, names.Length - 1));
    }

    public static class Cursor { public static bool visible { get; set; } = true; }

    public struct LayerMask
    {
        // layer names as the project's settings would give them; the player may add its own
        public static readonly string[] names = new[] { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" }.Concat(new string[26]).ToArray();
        public static int NameToLayer(string n) => Array.IndexOf(names, n);
        public static int GetMask(params string[] layers) => layers.Select(NameToLayer).Where(i => i >= 0).Aggregate(0, (m, i) => m | 1 << i);
    }

    [Flags] public enum CopyTextureSupport { None = 0, Basic = 1, Copy3D = 2, DifferentTypes = 4, TextureToRT = 8, RTToTexture = 16 }
    /// <summary>
    /// Every flag of the enum is set whatever the hardware, where Unity reports the GPU's actual
    /// support.
    /// </summary>
    public static class SystemInfo { public static CopyTextureSupport copyTextureSupport => (CopyTextureSupport)31; }

    public static class Resources
    {
        // the player's Resources folder: placeholder files stand for the assets by path (any extension)
        public static string Folder { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");
        internal static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type type)
        {
            if (loaded.TryGetValue((path, type), out var o)) return o;
            var dir = Path.Combine(Folder, Path.GetDirectoryName(path) ?? "");
            var file = Path.GetFileName(path);
            if (!Directory.Exists(dir) || !Directory.EnumerateFiles(dir).Any(f => Path.GetFileName(f) == file || Path.GetFileNameWithoutExtension(f) == file)) return null;
            o = Blank(type, file);
            return loaded[(path, type)] = o;
        }
        static Object Blank(Type type, string name)
        {
            var o = type == typeof(GameObject) ? new GameObject(name, false) : (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }
        public static T GetBuiltinResource<T>(string path) where T : Object => (T)GetBuiltinResource(typeof(T), path);
        public static Object GetBuiltinResource(Type type, string path)
        {
            if (loaded.TryGetValue((":" + path, type), out var o)) return o;
            var name = Path.GetFileNameWithoutExtension(path);
            // Any path yields an object here: a Mesh is a sphere primitive if the name contains
            // "Sphere" and a cube otherwise, and other types get a blank instance. Unity returns
            // null with an error for a path it does not ship.
            o = type == typeof(Mesh) ? Mesh.Primitive(name.Contains("Sphere") ? PrimitiveType.Sphere : PrimitiveType.Cube) : Blank(type, name);
            o.name = name;
            return loaded[(":" + path, type)] = o;
        }
    }
}
