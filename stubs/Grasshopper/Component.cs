// Stand-in for the visual-programming host's components and their parameter managers and data access (Grasshopper.Kernel).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public interface IGH_Component : IGH_ActiveObject
    {
        GH_Component.GH_ComponentParamServer Params { get; }
        string Message { get; set; }
        bool Hidden { get; set; }
    }

    public interface IGH_DataAccess
    {
        int Iteration { get; }
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int index, object data);
        void AbortComponentSolution();
    }

    public abstract class GH_Component : GH_ActiveObject, IGH_Component, IGH_PreviewObject
    {
        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { PostConstructor(); }

        public GH_ComponentParamServer Params { get; private set; }
        public int RunCount { get; private set; }
        public string Message { get; set; }
        public bool Hidden { get; set; }
        public virtual BoundingBox ClippingBox => BoundingBox.Empty;

        protected virtual void PostConstructor()
        {
            Params = new GH_ComponentParamServer(this);
            RegisterInputParams(new GH_InputParamManager(this));
            RegisterOutputParams(new GH_OutputParamManager(this));
        }
        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);
        protected virtual void BeforeSolveInstance() { }
        protected virtual void AfterSolveInstance() { }
        public override void CreateAttributes() => m_attributes = new GH_ComponentAttributes(this);

        public override void ClearData()
        {
            base.ClearData();
            foreach (var p in Params.Input.Concat(Params.Output)) p.ClearData();
        }
        public override void CollectData() { foreach (var p in Params.Input) p.CollectData(); }

        // Branches are matched by index and items by longest list; list and tree inputs take the whole branch or tree.
        public override void ComputeData()
        {
            foreach (var p in Params.Output) p.ClearData();
            if (Locked) { RunCount = 0; return; }
            BeforeSolveInstance();
            bool abort = false; int iteration = 0;
            foreach (var p in Params.Input.Where(p => !p.Optional && p.VolatileDataCount == 0))
            { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input parameter {p.NickName} failed to collect data"); abort = true; }
            var matched = Params.Input.Where(p => p.Access != GH_ParamAccess.tree).ToList();
            var lead = matched.Where(p => p.VolatileData.PathCount > 0).OrderByDescending(p => p.VolatileData.PathCount).FirstOrDefault();
            int branches = Math.Max(1, lead?.VolatileData.PathCount ?? 0);
            for (int b = 0; b < branches && !abort; b++)
            {
                var path = lead == null ? new GH_Path(0) : lead.VolatileData.get_Path(Math.Min(b, lead.VolatileData.PathCount - 1));
                int items = Math.Max(1, matched.Where(p => p.Access == GH_ParamAccess.item).Select(p => Branch(p, b).Count).DefaultIfEmpty(0).Max());
                for (int i = 0; i < items && !abort; i++)
                {
                    var da = new GH_DataAccess(this, iteration++, b, i, path);
                    try { SolveInstance(da); }
                    catch (Exception e) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + e.Message); }
                    abort = da.Aborted;
                }
            }
            RunCount = iteration;
            AfterSolveInstance();
        }

        internal static IList Branch(IGH_Param p, int b)
        {
            var s = p.VolatileData; return s.PathCount == 0 ? new IGH_Goo[0] : s.get_Branch(Math.Min(b, s.PathCount - 1));
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            base.Write(writer);
            for (int i = 0; i < Params.Input.Count; i++) Params.Input[i].Write(writer.CreateChunk("param_input", i));
            for (int i = 0; i < Params.Output.Count; i++) Params.Output[i].Write(writer.CreateChunk("param_output", i));
            return true;
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            base.Read(reader);
            for (int i = 0; i < Params.Input.Count; i++) { var c = reader.FindChunk("param_input", i); if (c != null) Params.Input[i].Read(c); }
            for (int i = 0; i < Params.Output.Count; i++) { var c = reader.FindChunk("param_output", i); if (c != null) Params.Output[i].Read(c); }
            return true;
        }

        public class GH_ComponentParamServer
        {
            readonly GH_Component owner;
            internal GH_ComponentParamServer(GH_Component owner) { this.owner = owner; }
            public List<IGH_Param> Input { get; } = new List<IGH_Param>();
            public List<IGH_Param> Output { get; } = new List<IGH_Param>();
            public int InputWidth { get; set; } = 50;
            public int OutputWidth { get; set; } = 50;
            public bool RegisterInputParam(IGH_Param p) => RegisterInputParam(p, Input.Count);
            public bool RegisterInputParam(IGH_Param p, int index) { Attach(p, GH_ParamKind.input); Input.Insert(Math.Min(index, Input.Count), p); return true; }
            public bool RegisterOutputParam(IGH_Param p) { Attach(p, GH_ParamKind.output); Output.Add(p); return true; }
            public bool UnregisterInputParameter(IGH_Param p) { p.RemoveAllSources(); return Input.Remove(p); }
            void Attach(IGH_Param p, GH_ParamKind kind) { if (p is IGH_OwnedParam o) o.SetOwner(owner, kind); }
        }

        public abstract class GH_ParamManager
        {
            protected readonly GH_Component owner;
            protected GH_ParamManager(GH_Component owner) { this.owner = owner; }
            protected abstract List<IGH_Param> List { get; }
            public int ParamCount => List.Count;
            public IGH_Param this[int index] => List[index];
            protected abstract void Register(IGH_Param p);
            public int AddParameter(IGH_Param p) { Register(p); return List.Count - 1; }
            public int AddParameter(IGH_Param param, string name, string nickname, string description, GH_ParamAccess access)
            {
                param.Name = name; param.NickName = nickname; param.Description = description; param.Access = access; return AddParameter(param);
            }
            protected int Add<TP>(TP p, string name, string nickname, string description, GH_ParamAccess access, IEnumerable defaults = null) where TP : IGH_Param
            {
                int i = AddParameter(p, name, nickname, description, access);
                if (defaults != null && p is IGH_PersistentParam pp) pp.SetPersistentObjects(defaults.Cast<object>());
                return i;
            }
            static IEnumerable One(object o) => new[] { o };
            public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_GenericObject(), name, nickname, description, access);
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Number(), name, nickname, description, access);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Integer(), name, nickname, description, access);
            public int AddBoxParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Box(), name, nickname, description, access);
            public int AddTransformParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Transform(), name, nickname, description, access);
        }

        public class GH_InputParamManager : GH_ParamManager
        {
            internal GH_InputParamManager(GH_Component owner) : base(owner) { }
            protected override List<IGH_Param> List => owner.Params.Input;
            protected override void Register(IGH_Param p) => owner.Params.RegisterInputParam(p);
            public void HideParameter(int index) { if (List[index] is IGH_PreviewObject o) o.Hidden = true; }
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double defaultValue) => Add(new Param_Number(), name, nickname, description, access, new[] { defaultValue });
            public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, IEnumerable<double> defaultValue) => Add(new Param_Number(), name, nickname, description, access, defaultValue);
            /// <summary>
            /// This stub adds a plain number parameter, whereas Grasshopper's AddAngleParameter
            /// marks the parameter as an angle so that the user can switch it to degrees; the same
            /// holds for the overload below.
            /// </summary>
            public int AddAngleParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Number(), name, nickname, description, access);
            public int AddAngleParameter(string name, string nickname, string description, GH_ParamAccess access, double defaultValue) => Add(new Param_Number(), name, nickname, description, access, new[] { defaultValue });
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int defaultValue) => Add(new Param_Integer(), name, nickname, description, access, new[] { defaultValue });
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Boolean(), name, nickname, description, access);
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool defaultValue) => Add(new Param_Boolean(), name, nickname, description, access, new[] { defaultValue });
            public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, IEnumerable<bool> defaultValue) => Add(new Param_Boolean(), name, nickname, description, access, defaultValue);
            public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, IEnumerable<int> defaultValue) => Add(new Param_Integer(), name, nickname, description, access, defaultValue);
            public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string defaultValue) => Add(new Param_String(), name, nickname, description, access, new[] { defaultValue });
            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Colour(), name, nickname, description, access);
            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access, Color defaultValue) => Add(new Param_Colour(), name, nickname, description, access, new[] { defaultValue });
            public int AddColourParameter(string name, string nickname, string description, GH_ParamAccess access, IEnumerable<Color> defaultValue) => Add(new Param_Colour(), name, nickname, description, access, defaultValue);
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Point(), name, nickname, description, access);
            public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access, Point3d defaultValue) => Add(new Param_Point(), name, nickname, description, access, new[] { defaultValue });
            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Vector(), name, nickname, description, access);
            public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access, Vector3d defaultValue) => Add(new Param_Vector(), name, nickname, description, access, new[] { defaultValue });
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Plane(), name, nickname, description, access);
            public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access, Plane defaultValue) => Add(new Param_Plane(), name, nickname, description, access, new[] { defaultValue });
            public int AddIntervalParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Interval(), name, nickname, description, access);
            public int AddIntervalParameter(string name, string nickname, string description, GH_ParamAccess access, Interval defaultValue) => Add(new Param_Interval(), name, nickname, description, access, new[] { defaultValue });
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            internal GH_OutputParamManager(GH_Component owner) : base(owner) { }
            protected override List<IGH_Param> List => owner.Params.Output;
            protected override void Register(IGH_Param p) => owner.Params.RegisterOutputParam(p);
        }
    }

    // One iteration's view of the component's inputs and outputs.
    class GH_DataAccess : IGH_DataAccess
    {
        readonly GH_Component owner; readonly int branch, item; readonly GH_Path path;
        internal bool Aborted;
        public GH_DataAccess(GH_Component owner, int iteration, int branch, int item, GH_Path path)
        { this.owner = owner; Iteration = iteration; this.branch = branch; this.item = item; this.path = path; }
        public int Iteration { get; }

        bool Convert<T>(object goo, out T value)
        {
            value = default;
            if (goo == null) return false;
            if (goo is T t) { value = t; return true; }
            if (goo is IGH_Goo g && g.CastTo(out value)) return true;
            if (typeof(IGH_Goo).IsAssignableFrom(typeof(T)) && !typeof(T).IsAbstract && typeof(T).GetConstructor(Type.EmptyTypes) != null)
            {
                var n = (IGH_Goo)Activator.CreateInstance(typeof(T));
                if (n.CastFrom(goo)) { value = (T)n; return true; }
            }
            owner.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {(goo as IGH_Goo)?.TypeName ?? goo.GetType().Name} to {typeof(T).Name}");
            return false;
        }

        public bool GetData<T>(int index, ref T destination)
        {
            if (index < 0 || index >= owner.Params.Input.Count) return false;
            var list = GH_Component.Branch(owner.Params.Input[index], branch);
            if (list.Count == 0) return false;
            if (!Convert(list[Math.Min(item, list.Count - 1)], out T v)) return false;
            destination = v; return true;
        }
        public bool GetDataList<T>(int index, List<T> list)
        {
            if (index < 0 || index >= owner.Params.Input.Count) return false;
            var data = GH_Component.Branch(owner.Params.Input[index], branch);
            list.Clear();
            foreach (var g in data) if (Convert(g, out T v)) list.Add(v);
            return data.Count > 0;
        }
        public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
        {
            tree = new GH_Structure<T>();
            if (index < 0 || index >= owner.Params.Input.Count) return false;
            var s = owner.Params.Input[index].VolatileData;
            for (int b = 0; b < s.PathCount; b++)
            {
                var p = s.get_Path(b); tree.EnsurePath(p);
                foreach (var g in s.get_Branch(b)) if (Convert(g, out T v)) tree.Append(v, p);
            }
            return true;
        }
        public bool SetData(int index, object data)
        {
            if (index < 0 || index >= owner.Params.Output.Count) return false;
            owner.Params.Output[index].AddVolatileData(path, -1, data); return true;
        }
        public void AbortComponentSolution() => Aborted = true;
    }
}
