// Stand-in for the renderer SDK's structured material file (VRay.VRMat), saved as XML with values in scene text notation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using VRay.Plugins;
using VRScene;

namespace VRay.VRMat
{
    public class Meta
    {
        public const int MaskName = 32, MaskParamType = 1024;
        public int mask;
        public string pluginName, pluginType, paramName, paramType;
        public bool paramFilePath;
    }

    public class StructuredVRMat : IDisposable
    {
        public class ParamNode { public int Id { get; internal set; } public object Value { get; internal set; } internal Meta meta; internal bool flag; }
        public class PluginNode { public int Id { get; internal set; } public List<ParamNode> Params { get; } = new List<ParamNode>(); internal Meta meta; internal string group; }

        readonly List<PluginNode> plugins = new List<PluginNode>();
        readonly Dictionary<int, object> nodes = new Dictionary<int, object>();

        public StructuredVRMat() { Valid = true; }

        public StructuredVRMat(string file)
        {
            foreach (var p in XDocument.Load(file).Root.Elements("plugin"))
            {
                int id = AddPlugin((string)p.Attribute("name"), (string)p.Attribute("type"), (string)p.Attribute("group"));
                foreach (var q in p.Elements("param"))
                {
                    var type = (string)q.Attribute("type");
                    int pid = AddParameter(id, (string)q.Attribute("name"), type, (bool?)q.Attribute("flag") ?? false);
                    ((ParamNode)nodes[pid]).meta.paramFilePath = (bool?)q.Attribute("filePath") ?? false;
                    SetValue(pid, Coerce(SceneValues.ToObject(SceneValue.Parse(q.Value)), type));
                }
            }
            Valid = true;
        }

        public bool Valid { get; private set; }
        public IEnumerable<PluginNode> Plugins => plugins;

        /// <summary>The plugins that no parameter of another plugin names.</summary>
        public IEnumerable<string> TopLevelPlugins
        {
            get
            {
                var used = new HashSet<string>(plugins.SelectMany(p => p.Params).SelectMany(Refs));
                return plugins.Select(p => p.meta.pluginName).Where(n => !used.Contains(n)).ToList();
            }
        }

        public int AddPlugin(string name, string type, string group)
        {
            var p = new PluginNode { Id = nodes.Count, meta = new Meta { pluginName = name, pluginType = type }, group = group };
            nodes[p.Id] = p; plugins.Add(p);
            return p.Id;
        }

        public int AddParameter(int plugin, string name, string type, bool flag = false)
        {
            var owner = (PluginNode)nodes[plugin];
            var q = new ParamNode { Id = nodes.Count, meta = new Meta { pluginName = owner.meta.pluginName, pluginType = owner.meta.pluginType, paramName = name, paramType = type }, flag = flag };
            nodes[q.Id] = q; owner.Params.Add(q);
            return q.Id;
        }

        public int GetPluginId(string name) => plugins.FirstOrDefault(p => p.meta.pluginName == name)?.Id ?? -1;
        public int GetParamId(int plugin, string name) => nodes.TryGetValue(plugin, out var p) && p is PluginNode pn ? pn.Params.FirstOrDefault(q => q.meta.paramName == name)?.Id ?? -1 : -1;
        public object GetValue(int id) => nodes.TryGetValue(id, out var n) && n is ParamNode q ? q.Value : null;

        /// <summary>Plugins are kept by name.</summary>
        public bool SetValue(int id, object value)
        {
            if (!nodes.TryGetValue(id, out var n) || !(n is ParamNode q)) return false;
            q.Value = value is IPluginRef r ? r.Plugin.GetName() : value is IEnumerable<object> l && l.Any(o => o is IPluginRef) ? l.Select(o => o is IPluginRef x ? x.Plugin.GetName() : o).ToArray() : value;
            return true;
        }

        public Meta GetMeta(int id) => nodes.TryGetValue(id, out var n) ? (n as PluginNode)?.meta ?? ((ParamNode)n).meta : null;

        public bool SetMeta(int id, Meta meta)
        {
            var m = GetMeta(id);
            if (m == null) return false;
            if ((meta.mask & Meta.MaskName) != 0 && nodes[id] is PluginNode p) Rename(p, meta.pluginName);
            if ((meta.mask & Meta.MaskParamType) != 0) m.paramType = meta.paramType;
            return true;
        }

        /// <summary>Each plugin used by another is named under its user: "parent/child".</summary>
        public void GenerateHierarchicalNames()
        {
            void Walk(PluginNode parent)
            {
                foreach (var r in parent.Params.SelectMany(Refs).ToList())
                    if (plugins.FirstOrDefault(c => c.meta.pluginName == r) is PluginNode child && !child.meta.pluginName.StartsWith(parent.meta.pluginName + "/"))
                    {
                        Rename(child, parent.meta.pluginName + "/" + child.meta.pluginName.TrimStart('/'));
                        Walk(child);
                    }
            }
            foreach (var top in TopLevelPlugins.ToList()) Walk(plugins.First(p => p.meta.pluginName == top));
        }

        public bool Save(string file)
        {
            try
            {
                new XDocument(new XElement("vrmat", plugins.Select(p => new XElement("plugin", new XAttribute("name", p.meta.pluginName), new XAttribute("type", p.meta.pluginType), new XAttribute("group", p.group ?? ""),
                    p.Params.Select(q => new XElement("param", new XAttribute("name", q.meta.paramName), new XAttribute("type", q.meta.paramType ?? ""), new XAttribute("flag", q.flag),
                        new XAttribute("filePath", q.meta.paramFilePath), q.meta.paramType == "plugin" && q.Value is string r ? r : SceneText.Format(q.Value))))))).Save(file);
                return true;
            }
            catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException || e is ArgumentException) { return false; }
        }

        /// <summary>Creates the plugins in the renderer under the names rename gives; parameters naming a plugin of the file then refer to it.</summary>
        public bool AddToRenderer(VRayRenderer renderer, Func<string, string> rename)
        {
            var names = plugins.ToDictionary(p => p.meta.pluginName, p => rename(p.meta.pluginName));
            var created = plugins.ToDictionary(p => p.meta.pluginName, p => renderer.GetOrCreatePlugin(p.meta.pluginType, names[p.meta.pluginName]));
            foreach (var p in plugins)
                foreach (var q in p.Params)
                    created[p.meta.pluginName].SetValue(q.meta.paramName, q.meta.paramType != "plugin" ? q.Value : q.Value is string s ? Find(created, s)
                        : q.Value is object[] list ? list.Select(o => o is string t ? Find(created, t) : o).ToArray() : q.Value);
            return true;
        }

        public bool AddToRenderer(VRayRenderer renderer, int flags, Action<string> added) => AddToRenderer(renderer, n => { added?.Invoke(n); return n; });

        public void Dispose() { }

        /// <summary>The plugin names a "plugin" parameter holds (one, or a list; "name::output" names the plugin "name").</summary>
        static IEnumerable<string> Refs(ParamNode q) => q.meta.paramType != "plugin" ? Enumerable.Empty<string>() : (q.Value is string s ? new object[] { s } : q.Value as object[] ?? new object[0]).OfType<string>().Select(n => n.Split(':')[0]);
        static object Find(Dictionary<string, Plugin> created, string reference) => created.TryGetValue(reference.Split(':')[0], out var p) ? p : (object)reference;

        void Rename(PluginNode p, string name)
        {
            var old = p.meta.pluginName;
            p.meta.pluginName = name;
            foreach (var q in p.Params) q.meta.pluginName = name;
            foreach (var q in plugins.SelectMany(x => x.Params).Where(q => Refs(q).Contains(old)))
                q.Value = q.Value is string s ? name + s.Substring(old.Length) : ((object[])q.Value).Select(o => o is string t && t.Split(':')[0] == old ? name + t.Substring(old.Length) : o).ToArray();
        }

        static object Coerce(object v, string type)
        {
            switch (type)
            {
                case "bool": return Convert.ToBoolean(v);
                case "integer": return Convert.ToInt32(v);
                case "float": return v is IConvertible ? Convert.ToSingle(v) : v;
                case "string": return v?.ToString();
                default: return v;
            }
        }
    }
}
