// Stand-in for the visual-programming host's data trees: paths and branches of items (Grasshopper.Kernel.Data).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    public class GH_Path : IComparable<GH_Path>
    {
        public int[] Indices { get; }
        public GH_Path(params int[] indices) { Indices = indices.Length == 0 ? new[] { 0 } : (int[])indices.Clone(); }
        public GH_Path(GH_Path other) : this(other.Indices) { }
        public int Length => Indices.Length;
        public GH_Path AppendElement(int i) => new GH_Path(Indices.Concat(new[] { i }).ToArray());
        public static GH_Path Parse(string s) => new GH_Path(s.Trim('{', '}', ' ').Split(';').Select(t => int.Parse(t.Trim())).ToArray());
        public override string ToString() => "{" + string.Join(";", Indices) + "}";
        public override bool Equals(object o) => o is GH_Path p && p.Indices.SequenceEqual(Indices);
        public override int GetHashCode() => Indices.Aggregate(17, (h, i) => h * 31 + i);
        public int CompareTo(GH_Path other)
        {
            for (int i = 0; i < Math.Min(Length, other.Length); i++) if (Indices[i] != other.Indices[i]) return Indices[i].CompareTo(other.Indices[i]);
            return Length.CompareTo(other.Length);
        }
    }

    public interface IGH_Structure
    {
        int PathCount { get; }
        bool IsEmpty { get; }
        GH_Path get_Path(int index);
        IList get_Branch(int index);
        IEnumerable<IGH_Goo> AllData(bool skipNulls);
        IList<IList> StructureProxy { get; }
        void Clear();
        void ClearData();
        void EnsurePath(GH_Path path);
        void Flatten(GH_Path path);
        void Graft();
    }

    // Branches keep the order their paths were first used in.
    public class GH_Structure<T> : IGH_Structure where T : IGH_Goo
    {
        /// <summary>
        /// Grasshopper's own structure keeps its branches sorted by path, in the order CompareTo
        /// gives. This list keeps the order in which paths were first added, so get_Path, Branches
        /// and AllData here can list the branches differently when paths are added out of order.
        /// </summary>
        readonly List<GH_Path> paths = new List<GH_Path>();
        readonly Dictionary<GH_Path, List<T>> branches = new Dictionary<GH_Path, List<T>>();
        public GH_Structure() { }
        public GH_Structure(GH_Structure<T> other, bool shallow) { MergeStructure(other); if (!shallow) foreach (var b in branches.Values) for (int i = 0; i < b.Count; i++) if (b[i] != null) b[i] = (T)b[i].Duplicate(); }

        public int PathCount => paths.Count;
        public int DataCount => branches.Values.Sum(b => b.Count);
        public bool IsEmpty => DataCount == 0;
        public IList<GH_Path> Paths => paths.AsReadOnly();
        public IList<List<T>> Branches => paths.Select(p => branches[p]).ToList();
        public GH_Path get_Path(int index) => paths[index];
        public List<T> get_Branch(int index) => branches[paths[index]];
        IList IGH_Structure.get_Branch(int index) => get_Branch(index);
        public delegate TOut ConversionDelegate<TIn, TOut>(TIn item);
        public T this[GH_Path path, int index] { get => get_DataItem(path, index); set => this[path][index] = value; }
        public List<T> this[GH_Path path] => branches.TryGetValue(path, out var b) ? b : null;
        public List<T> EnsurePath(GH_Path path)
        {
            if (!branches.TryGetValue(path, out var b)) { b = new List<T>(); branches[path] = b; paths.Add(path); }
            return b;
        }
        void IGH_Structure.EnsurePath(GH_Path path) => EnsurePath(path);
        public void Append(T item, GH_Path path) => EnsurePath(path).Add(item);
        public void Append(T item) => Append(item, new GH_Path(0));
        public void AppendRange(IEnumerable<T> items, GH_Path path) => EnsurePath(path).AddRange(items);
        public void AppendRange(IEnumerable<T> items) => AppendRange(items, new GH_Path(0));
        public void Clear() { paths.Clear(); branches.Clear(); }
        public void ClearData() { foreach (var b in branches.Values) b.Clear(); }
        public IEnumerable<T> AllData(bool skipNulls) => paths.SelectMany(p => branches[p]).Where(t => !skipNulls || t != null);
        IEnumerable<IGH_Goo> IGH_Structure.AllData(bool skipNulls) => AllData(skipNulls).Cast<IGH_Goo>();
        public IList<IList> StructureProxy => paths.Select(p => (IList)branches[p]).ToList();
        public T get_FirstItem(bool skipNulls) => AllData(skipNulls).FirstOrDefault();
        public T get_DataItem(int index) => AllData(false).ElementAtOrDefault(index);
        public T get_DataItem(GH_Path path, int index) { var b = this[path]; return b != null && index < b.Count ? b[index] : default; }
        public List<T> FlattenData() => AllData(false).ToList();
        public GH_Structure<T> Duplicate() => new GH_Structure<T>(this, false);
        public void MergeStructure(GH_Structure<T> other)
        {
            if (other == null) return;
            foreach (var p in other.paths) AppendRange(other.branches[p], p);
        }
        public void Flatten(GH_Path path) { var all = FlattenData(); Clear(); AppendRange(all, path ?? new GH_Path(0)); }
        public void Graft()
        {
            var old = paths.Select(p => (p, branches[p].ToList())).ToList(); Clear();
            foreach (var (p, items) in old) for (int i = 0; i < items.Count; i++) Append(items[i], p.AppendElement(i));
        }
        public override string ToString() => $"Tree ({PathCount} branches, {DataCount} items)";
    }
}
