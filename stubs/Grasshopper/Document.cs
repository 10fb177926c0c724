// Stand-in for the visual-programming host's document, solver, object server and global instances (Grasshopper, Grasshopper.Kernel).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;

namespace Grasshopper
{
    public static class Instances
    {
        public static GH_Canvas ActiveCanvas { get; set; }
        public static GH_ComponentServer ComponentServer { get; } = new GH_ComponentServer();
        static GH_DocumentServer documentServer;
        public static GH_DocumentServer DocumentServer => documentServer ??= new GH_DocumentServer();
        public static bool IsDocumentServer => documentServer != null;
        public static bool RunningHeadless { get; set; }
        static Form editor;
        /// <summary>
        /// Never null here, because the first read makes a plain form titled Grasshopper. In the
        /// host this is the editor window, which is null until the editor has been opened.
        /// </summary>
        public static Form DocumentEditor => editor ??= new Form { Text = "Grasshopper" };
    }

    public static class Folders
    {
        public static List<GH_AssemblyFolderInfo> AssemblyFolders { get; } = new List<GH_AssemblyFolderInfo>();
    }
    public class GH_AssemblyFolderInfo { public string Folder { get; set; } }

    /// <summary>
    /// This is a fixed 1.0.0, while the host reports the version of the installed Grasshopper.
    /// </summary>
    public static class Versioning { public static Version Version { get; } = new Version(1, 0, 0); }
    public struct Version { public int major, minor, revision; public Version(int a, int b, int c) { major = a; minor = b; revision = c; } public override string ToString() => $"{major}.{minor}.{revision}"; }
}

namespace Grasshopper.Rhinoceros.Render
{
    public class ModelRenderMaterial
    {
        public Rhino.Render.RenderMaterial RenderMaterial { get; set; }
        public ModelRenderMaterial ToAttributes() => this;
    }
}

namespace Grasshopper.Kernel
{
    public class GH_DocumentServer : IEnumerable<GH_Document>
    {
        /// <summary>
        /// Nothing here adds documents to this list, so enumerating the server yields none, unlike
        /// the host, whose server lists the open documents.
        /// </summary>
        readonly List<GH_Document> docs = new List<GH_Document>();
        public IEnumerator<GH_Document> GetEnumerator() => docs.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // Finds document object types by their ComponentGuid in the loaded assemblies (each type is instantiated once, when first needed) and makes new ones.
    public class GH_ComponentServer
    {
        readonly Dictionary<Guid, Type> types = new Dictionary<Guid, Type>();
        readonly List<Type> pending = new List<Type>();
        readonly HashSet<Assembly> scanned = new HashSet<Assembly>();
        public IGH_DocumentObject EmitObject(Guid id) => Find(id) is Type t ? (IGH_DocumentObject)Activator.CreateInstance(t) : null;
        public IEnumerable<Guid> ObjectIds { get { Find(Guid.Empty); return types.Keys.ToList(); } }
        // A constructor may itself emit objects; it then continues the scan with the types not yet read.
        Type Find(Guid id)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies()) if (scanned.Add(a)) pending.AddRange(Candidates(new[] { a }, typeof(IGH_DocumentObject)));
            while (!types.ContainsKey(id) && pending.Count > 0)
            {
                var t = pending[0]; pending.RemoveAt(0);
                try { var o = (IGH_DocumentObject)Activator.CreateInstance(t); if (!types.ContainsKey(o.ComponentGuid)) types[o.ComponentGuid] = t; }
                catch (Exception) { }
            }
            return types.TryGetValue(id, out var found) ? found : null;
        }
        public GH_AssemblyInfo FindAssembly(Guid id) =>
            Candidates(AppDomain.CurrentDomain.GetAssemblies(), typeof(GH_AssemblyInfo)).Select(t => { try { return (GH_AssemblyInfo)Activator.CreateInstance(t); } catch { return null; } }).FirstOrDefault(a => a != null && a.Id == id);
        static IEnumerable<Type> Candidates(IEnumerable<Assembly> assemblies, Type baseType) => assemblies
            .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } catch (NotSupportedException) { return Type.EmptyTypes; } })
            .Where(t => t.IsPublic && !t.IsAbstract && !t.ContainsGenericParameters && baseType.IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null);
    }

    public delegate void GH_ScheduleDelegate(GH_Document doc);

    public class GH_Document
    {
        public static bool EnableSolutions { get; set; } = true;
        public delegate void SolutionEndEventHandler(object sender, GH_SolutionEventArgs e);
        public event SolutionEndEventHandler SolutionEnd;
        public event EventHandler<GH_DocObjectEventArgs> ObjectsAdded;
        public event EventHandler<GH_DocObjectEventArgs> ObjectsDeleted;

        readonly List<IGH_DocumentObject> objects = new List<IGH_DocumentObject>();
        public IList<IGH_DocumentObject> Objects => objects.AsReadOnly();
        public string FilePath { get; set; }
        public string DisplayName => IsFilePathDefined ? System.IO.Path.GetFileNameWithoutExtension(FilePath) : "unnamed";
        public bool IsFilePathDefined => !string.IsNullOrEmpty(FilePath);
        public bool SolutionRunning { get; private set; }

        public bool AddObject(IGH_DocumentObject obj, bool update, int index = int.MaxValue)
        {
            if (obj == null || objects.Contains(obj)) return false;
            objects.Insert(Math.Max(0, Math.Min(index, objects.Count)), obj);
            if (obj is GH_DocumentObject d) d.document = this;
            foreach (var p in OwnParams(obj)) if (p is GH_DocumentObject pd) pd.document = this;
            _ = obj.Attributes;
            obj.AddedToDocument(this);
            ObjectsAdded?.Invoke(this, new GH_DocObjectEventArgs(this, obj));
            return true;
        }
        public bool RemoveObject(IGH_DocumentObject obj, bool update)
        {
            if (!objects.Remove(obj)) return false;
            foreach (var p in OwnParams(obj)) { p.RemoveAllSources(); foreach (var r in p.Recipients.ToList()) r.RemoveSource(p); }
            obj.RemovedFromDocument(this);
            if (obj is GH_DocumentObject d) d.document = null;
            ObjectsDeleted?.Invoke(this, new GH_DocObjectEventArgs(this, obj));
            return true;
        }
        internal static IEnumerable<IGH_Param> OwnParams(IGH_DocumentObject obj) => obj switch
        {
            IGH_Component c => c.Params.Input.Concat(c.Params.Output),
            IGH_Param p => new[] { p },
            _ => Enumerable.Empty<IGH_Param>()
        };
        internal static IGH_ActiveObject TopLevel(IGH_Param p) => (p as IGH_OwnerLink)?.Owner as IGH_ActiveObject ?? p;

        public IGH_Component FindComponent(Guid id) => objects.OfType<IGH_Component>().FirstOrDefault(c => c.InstanceGuid == id);
        public List<IGH_ActiveObject> ActiveObjects() => objects.OfType<IGH_ActiveObject>().ToList();
        public List<IGH_DocumentObject> SelectedObjects() => objects.Where(o => o.Attributes.Selected).ToList();
        public void DeselectAll() { foreach (var o in objects) o.Attributes.Selected = false; }
        public List<IGH_ActiveObject> FindAllDownstreamObjects(IGH_ActiveObject obj)
        {
            var found = new List<IGH_ActiveObject>(); var todo = new Queue<IGH_DocumentObject>(new[] { obj });
            while (todo.Count > 0)
                foreach (var p in Outputs(todo.Dequeue()))
                    foreach (var r in p.Recipients)
                    {
                        var top = TopLevel(r);
                        if (top != obj && !found.Contains(top)) { found.Add(top); todo.Enqueue(top); }
                    }
            return found;
        }
        static IEnumerable<IGH_Param> Outputs(IGH_DocumentObject o) => o is IGH_Component c ? c.Params.Output : o is IGH_Param p ? new[] { p } : Enumerable.Empty<IGH_Param>();
        internal void ExpireDownStream(IGH_ActiveObject obj) { foreach (var d in FindAllDownstreamObjects(obj)) d.ClearData(); }

        // Solves every object not yet computed, in document order; sources are solved first when a parameter collects.
        public void NewSolution(bool expireAllObjects)
        {
            if (!EnableSolutions || SolutionRunning) return;
            SolutionRunning = true;
            try
            {
                if (expireAllObjects) foreach (var o in ActiveObjects()) o.ClearData();
                foreach (var o in ActiveObjects()) Solve(o);
            }
            finally { SolutionRunning = false; }
            SolutionEnd?.Invoke(this, new GH_SolutionEventArgs(this));
            if (Instances.ActiveCanvas?.Document == this) Instances.ActiveCanvas.PaintCanvas();
        }
        internal void SolveObject(IGH_Param source) => Solve(TopLevel(source));
        void Solve(IGH_ActiveObject o)
        {
            if (o.Phase == GH_SolutionPhase.Computed || o.Phase == GH_SolutionPhase.Collecting || o.Phase == GH_SolutionPhase.Computing) return;
            o.Phase = GH_SolutionPhase.Collecting; o.CollectData();
            o.Phase = GH_SolutionPhase.Computing; o.ComputeData();
            o.Phase = GH_SolutionPhase.Computed;
        }

        public int ScheduleDelay { get; private set; } = -1;
        readonly List<GH_ScheduleDelegate> scheduled = new List<GH_ScheduleDelegate>();
        System.Threading.Timer timer;
        // The solution runs when the delay passes if a synchronisation context (a message loop) was current, else on RunScheduledSolution.
        public void ScheduleSolution(int delay, GH_ScheduleDelegate callback = null)
        {
            if (callback != null) scheduled.Add(callback);
            if (ScheduleDelay < 0 || delay < ScheduleDelay) ScheduleDelay = Math.Max(0, delay);
            var ctx = SynchronizationContext.Current;
            if (ctx != null) timer = new System.Threading.Timer(_ => ctx.Post(__ => RunScheduledSolution(), null), null, ScheduleDelay, Timeout.Infinite);
        }
        public bool RunScheduledSolution()
        {
            if (ScheduleDelay < 0) return false;
            ScheduleDelay = -1; var calls = scheduled.ToList(); scheduled.Clear();
            foreach (var c in calls) c(this);
            NewSolution(false); return true;
        }
    }

    interface IGH_OwnerLink { IGH_DocumentObject Owner { get; } }

    public class GH_DocObjectEventArgs : EventArgs
    {
        public GH_DocObjectEventArgs(GH_Document doc, IGH_DocumentObject obj) { Document = doc; Objects = new List<IGH_DocumentObject> { obj }; }
        public GH_Document Document { get; }
        public List<IGH_DocumentObject> Objects { get; }
    }
}
