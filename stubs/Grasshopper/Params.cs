// Stand-in for the visual-programming host's parameters: wires, volatile and persistent data trees, stock parameter types (Grasshopper.Kernel[.Parameters]).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public interface IGH_Param : IGH_ActiveObject
    {
        GH_ParamAccess Access { get; set; }
        GH_DataMapping DataMapping { get; set; }
        bool Optional { get; set; }
        IList<IGH_Param> Sources { get; }
        IList<IGH_Param> Recipients { get; }
        int SourceCount { get; }
        void AddSource(IGH_Param source);
        void RemoveSource(IGH_Param source);
        void RemoveAllSources();
        IGH_Structure VolatileData { get; }
        int VolatileDataCount { get; }
        void AddVolatileData(GH_Path path, int index, object data);
        void AddVolatileDataList(GH_Path path, IEnumerable list);
        void AddVolatileDataTree(IGH_Structure tree);
    }

    interface IGH_OwnedParam { void SetOwner(GH_Component owner, GH_ParamKind kind); }
    public interface IGH_PersistentParam { void SetPersistentObjects(IEnumerable<object> values); }

    public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param, IGH_OwnedParam, IGH_OwnerLink, IGH_PreviewObject where T : class, IGH_Goo
    {
        protected GH_Param(string name, string nickname, string description, string category, string subCategory, GH_ParamAccess access)
            : base(name, nickname, description, category, subCategory) { Access = access; }
        protected GH_Param(IGH_InstanceDescription tag)
            : base(tag.Name, tag.NickName, tag.Description, tag.Category, tag.SubCategory) { }

        protected GH_Structure<T> m_data = new GH_Structure<T>();
        internal GH_Component owner; GH_ParamKind kind = GH_ParamKind.floating;
        void IGH_OwnedParam.SetOwner(GH_Component o, GH_ParamKind k) { owner = o; kind = k; }
        IGH_DocumentObject IGH_OwnerLink.Owner => owner;
        public virtual string TypeName => InstantiateT()?.TypeName ?? typeof(T).Name;
        public GH_ParamKind Kind => kind;
        public GH_ParamAccess Access { get; set; }
        public GH_DataMapping DataMapping { get; set; }
        public bool Optional { get; set; }
        public bool Hidden { get; set; }
        public IList<IGH_Param> Sources { get; } = new List<IGH_Param>();
        public IList<IGH_Param> Recipients { get; } = new List<IGH_Param>();
        public int SourceCount => Sources.Count;
        public void AddSource(IGH_Param source) => AddSource(source, Sources.Count);
        public void AddSource(IGH_Param source, int index)
        {
            if (source == null || Sources.Contains(source)) return;
            Sources.Insert(Math.Min(index, Sources.Count), source); source.Recipients.Add(this);
            OnObjectChanged(GH_ObjectEventType.Sources);
        }
        public void RemoveSource(IGH_Param source) { if (Sources.Remove(source)) source.Recipients.Remove(this); OnObjectChanged(GH_ObjectEventType.Sources); }
        public void RemoveAllSources() { foreach (var s in Sources.ToList()) RemoveSource(s); }

        public IGH_Structure VolatileData => m_data;
        public int VolatileDataCount => m_data.DataCount;
        public override void CreateAttributes() => m_attributes = new GH_LinkedParamAttributes(this, null);
        public override void ClearData() { base.ClearData(); m_data.Clear(); }

        protected virtual T InstantiateT() => typeof(T).IsAbstract || typeof(T).IsInterface || typeof(T).GetConstructor(Type.EmptyTypes) == null ? null : (T)Activator.CreateInstance(typeof(T));
        protected virtual T PreferredCast(object data) => null;
        // A value turns into this parameter's goo: as it is, by the preferred cast, or by a new goo's CastFrom.
        protected T Convert(object data)
        {
            if (data == null) return null;
            if (data is T t) return t;
            var p = PreferredCast(data); if (p != null) return p;
            var n = InstantiateT();
            if (n != null && n.CastFrom(data)) return n;
            if (typeof(T) == typeof(IGH_Goo)) return (T)(data as IGH_Goo ?? GH_Convert.ToGoo(data));
            if (n != null && data is IGH_Goo g && n.CastFrom(g.ScriptVariable())) return n;
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {(data as IGH_Goo)?.TypeName ?? data.GetType().Name} to {TypeName}");
            return null;
        }
        public void AddVolatileData(GH_Path path, int index, object data)
        {
            if (data is IEnumerable e && !(data is string) && !(data is IGH_Goo)) { AddVolatileDataList(path, e); return; }
            m_data.EnsurePath(path);
            var item = Convert(data); if (item == null && data != null) return;
            var branch = m_data[path];
            if (index < 0 || index >= branch.Count) branch.Add(item); else branch.Insert(index, item);
        }
        public void AddVolatileDataList(GH_Path path, IEnumerable list) { m_data.EnsurePath(path); foreach (var d in list) AddVolatileData(path, -1, d); }
        public void AddVolatileDataTree(IGH_Structure tree) { for (int i = 0; i < tree.PathCount; i++) AddVolatileDataList(tree.get_Path(i), tree.get_Branch(i)); }

        public override void CollectData()
        {
            m_data.Clear();
            if (Sources.Count > 0)
                foreach (var s in Sources)
                {
                    OnPingDocument()?.SolveObject(s);
                    AddVolatileDataTree(s.VolatileData);
                }
            else CollectVolatileData_Custom();
            if (DataMapping == GH_DataMapping.Flatten) m_data.Flatten(new GH_Path(0));
            else if (DataMapping == GH_DataMapping.Graft) m_data.Graft();
            if (this is IGH_ExpressionParameter ep && !string.IsNullOrWhiteSpace(ep.Expression)) ApplyExpression(ep.Expression);
            OnVolatileDataCollected();
        }
        // Each item that reads as a number x is replaced by the expression's value; others are kept.
        void ApplyExpression(string expression)
        {
            foreach (var p in m_data.Paths)
            {
                var b = m_data[p];
                for (int i = 0; i < b.Count; i++)
                {
                    if (!GH_Convert.ToDouble(b[i], out var x)) continue;
                    try { b[i] = Convert(GH_ExpressionParser.Evaluate(expression, x)) ?? b[i]; }
                    catch (Exception e) when (e is FormatException || e is ArgumentException) { AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Expression not evaluated: " + e.Message); return; }
                }
            }
        }
        protected virtual void CollectVolatileData_Custom() { }
        protected virtual void OnVolatileDataCollected() { }
        public override void ComputeData() { }
        public override void ExpireSolution(bool recompute)
        {
            if (owner != null && kind == GH_ParamKind.input) { owner.ExpireSolution(recompute); return; }
            base.ExpireSolution(recompute);
        }
        public new GH_Document OnPingDocument() => owner?.OnPingDocument() ?? base.OnPingDocument();
    }

    public abstract class GH_PersistentParam<T> : GH_Param<T>, IGH_PersistentParam where T : class, IGH_Goo
    {
        protected GH_PersistentParam(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory, GH_ParamAccess.item) { }
        protected GH_PersistentParam(IGH_InstanceDescription tag) : base(tag) { }

        public GH_Structure<T> PersistentData { get; } = new GH_Structure<T>();
        public int PersistentDataCount => PersistentData.DataCount;
        public void SetPersistentData(params object[] values) => SetPersistentObjects(values.Length == 1 && values[0] is IEnumerable e && !(values[0] is string) ? e.Cast<object>() : values);
        public void SetPersistentData(IGH_Structure tree) { PersistentData.Clear(); for (int i = 0; i < tree.PathCount; i++) foreach (var o in tree.get_Branch(i)) Persist(tree.get_Path(i), o); }
        void Persist(GH_Path p, object o) { var t = Convert(o); if (t != null) PersistentData.Append(t, p); }
        public void SetPersistentObjects(IEnumerable<object> values) { PersistentData.Clear(); foreach (var v in values) Persist(new GH_Path(0), v); }
        protected override void CollectVolatileData_Custom() { foreach (var p in PersistentData.Paths) { m_data.EnsurePath(p); m_data.AppendRange(PersistentData[p], p); } }

        protected abstract GH_GetterResult Prompt_Singular(ref T value);
        protected abstract GH_GetterResult Prompt_Plural(ref List<T> values);
        protected virtual ToolStripMenuItem Menu_CustomSingleValueItem() => null;
        protected virtual ToolStripMenuItem Menu_CustomMultiValueItem() => null;
        // "Set one/multiple": the prompts' answers replace the persistent data and the solution reruns.
        protected virtual void Menu_AppendPromptOne(ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, "Set one " + TypeName, (s, e) => { var v = PersistentDataCount == 1 ? PersistentData.get_FirstItem(false) : null; if (Prompt_Singular(ref v) == GH_GetterResult.success) Prompted(new List<T> { v }); });
            if (Menu_CustomSingleValueItem() is ToolStripMenuItem i) menu.Items.Add(i);
        }
        protected virtual void Menu_AppendPromptMore(ToolStripDropDown menu)
        {
            Menu_AppendItem(menu, "Set multiple " + TypeName, (s, e) => { var v = new List<T>(); if (Prompt_Plural(ref v) == GH_GetterResult.success) Prompted(v); });
            if (Menu_CustomMultiValueItem() is ToolStripMenuItem i) menu.Items.Add(i);
        }
        void Prompted(List<T> values) { PersistentData.Clear(); foreach (var v in values) PersistentData.Append(v); ExpireSolution(true); }
        /// <summary>
        /// This item has no click handler and is enabled only while persistent data exists, so
        /// choosing it does nothing; in Grasshopper it opens an editor for the persistent values.
        /// </summary>
        protected virtual void Menu_AppendManageCollection(ToolStripDropDown menu) => Menu_AppendItem(menu, "Manage " + TypeName + " collection", null, PersistentDataCount > 0);
        protected virtual void Menu_AppendDestroyPersistent(ToolStripDropDown menu) =>
            Menu_AppendItem(menu, "Clear values", (s, e) => { PersistentData.Clear(); ExpireSolution(true); }, PersistentDataCount > 0);
        /// <summary>
        /// No click handler is given, so this item does nothing here, whereas Grasshopper's command
        /// places a new parameter that holds these values and is wired into this input.
        /// </summary>
        protected virtual void Menu_AppendExtractParameter(ToolStripDropDown menu) => Menu_AppendItem(menu, "Extract parameter", null, Kind == GH_ParamKind.input && SourceCount == 0);
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendPromptOne(menu); Menu_AppendPromptMore(menu); Menu_AppendManageCollection(menu); Menu_AppendSeparator(menu);
            Menu_AppendDestroyPersistent(menu); Menu_AppendExtractParameter(menu);
        }

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            var data = writer.CreateChunk("PersistentData"); int n = 0;
            foreach (var p in PersistentData.Paths)
                foreach (var t in PersistentData[p]) { var c = data.CreateChunk("Item", n++); c.SetString("Path", p.ToString()); t?.Write(c); }
            data.SetInt32("Count", n); return true;
        }
        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            var data = reader.FindChunk("PersistentData"); if (data == null) return true;
            PersistentData.Clear();
            for (int i = 0, n = data.GetInt32("Count"); i < n; i++)
            {
                var c = data.FindChunk("Item", i); var t = InstantiateT(); if (t == null) continue;
                t.Read(c); PersistentData.Append(t, GH_Path.Parse(c.GetString("Path")));
            }
            return true;
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    public abstract class GH_StockParam<T> : GH_PersistentParam<T>, IGH_ExpressionParameter where T : class, IGH_Goo
    {
        public string Expression { get; set; }
        public override bool Write(GH_IWriter writer) { base.Write(writer); if (!string.IsNullOrEmpty(Expression)) writer.SetString("Expression", Expression); return true; }
        public override bool Read(GH_IReader reader) { base.Read(reader); string e = null; if (reader.TryGetString("Expression", ref e)) Expression = e; return true; }
        readonly Guid id;
        protected GH_StockParam(string name, string id) : base(name, name, name, "Params", "Primitive") { this.id = new Guid(id); }
        public override Guid ComponentGuid => id;
        /// <summary>
        /// Both prompts always answer cancel, so the "Set one" and "Set multiple" entries never
        /// change persistent data here; Grasshopper's stock parameters ask the user for values.
        /// </summary>
        protected override GH_GetterResult Prompt_Singular(ref T value) => GH_GetterResult.cancel;
        protected override GH_GetterResult Prompt_Plural(ref List<T> values) => GH_GetterResult.cancel;
        // A stock parameter's standard single-value entry is its custom item, which a derived parameter may take (its prompt is cancelled here).
        protected override ToolStripMenuItem Menu_CustomSingleValueItem() => new ToolStripMenuItem("Set one " + TypeName);
        /// <summary>
        /// The replacement item has no click handler, so choosing "Set one" does nothing in this
        /// stub.
        /// </summary>
        protected override void Menu_AppendPromptOne(ToolStripDropDown menu) { if (Menu_CustomSingleValueItem() is ToolStripMenuItem i) menu.Items.Add(i); }
    }
    public class Param_GenericObject : GH_StockParam<IGH_Goo> { public Param_GenericObject() : base("Data", "d513bed1-6d98-4b7c-a2f3-df70cf53f462") { } }
    public class Param_Number : GH_StockParam<GH_Number> { public Param_Number() : base("Number", "a663c7a2-6330-4ade-a382-0074b45570e4") { } }
    public class Param_Integer : GH_StockParam<GH_Integer> { public Param_Integer() : base("Integer", "606a6e03-3d22-4f92-a489-3ed007b6125d") { } }
    public class Param_Boolean : GH_StockParam<GH_Boolean> { public Param_Boolean() : base("Boolean", "5dcb0447-aca7-4b59-8ef9-94d6d3741863") { } }
    public class Param_String : GH_StockParam<GH_String> { public Param_String() : base("Text", "6c253c6f-2465-4da4-bb7f-7c4eaf999051") { } }
    public class Param_Colour : GH_StockParam<GH_Colour> { public Param_Colour() : base("Colour", "d46a2b50-ce8e-459d-90ff-ae0bbfb8cd55") { } }
    public class Param_Point : GH_StockParam<GH_Point> { public Param_Point() : base("Point", "2969fc6a-6843-40db-823d-17ebd7bd459e") { } }
    public class Param_Vector : GH_StockParam<GH_Vector> { public Param_Vector() : base("Vector", "09f3b221-5c86-4666-9559-990247bf1610") { } }
    public class Param_Plane : GH_StockParam<GH_Plane> { public Param_Plane() : base("Plane", "68111896-4a87-4e20-b812-849b11f0005d") { } }
    public class Param_Interval : GH_StockParam<GH_Interval> { public Param_Interval() : base("Domain", "f831e5d8-c0d5-4800-87d4-4ce2d48fd0ec") { } }
    public class Param_Box : GH_StockParam<GH_Box> { public Param_Box() : base("Box", "b1691083-50c8-4a16-bd18-fb5a18219463") { } }
    public class Param_Transform : GH_StockParam<GH_Transform> { public Param_Transform() : base("Transform", "b58ebe04-0da9-4a6f-bfec-a1f2e8b986a1") { } }
}

