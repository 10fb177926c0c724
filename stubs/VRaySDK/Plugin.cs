// Stand-in for the renderer SDK's plugin base: parameters kept by name, one mechanism under every typed plugin class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using VRScene;

namespace VRay.Plugins
{
    public interface IPluginRef { Plugin Plugin { get; } }

    /// <summary>A plugin's output used as a parameter value (written name::output).</summary>
    public class PluginOutput : IPluginRef
    {
        public Plugin Plugin { get; }
        public string Output;
        public PluginOutput(Plugin p, string output) { Plugin = p; Output = output; }
        public override string ToString() => SceneText.Name(string.IsNullOrEmpty(Output) ? Plugin.GetName() : Plugin.GetName() + "::" + Output);
    }

    public class Plugin : IPluginRef
    {
        internal VRayRenderer renderer;
        internal string name, type;
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        internal readonly Dictionary<string, SortedList<double, object>> keys = new Dictionary<string, SortedList<double, object>>();

        Plugin IPluginRef.Plugin => this;
        public string GetName() => name;
        public bool SetName(string newName) => renderer.Rename(this, newName);
        public string Gettype() => type;
        public VRayRenderer GetRenderer() => renderer;
        public bool IsValid() => renderer != null && renderer.GetPlugin(name) == this;
        /// <summary>
        /// Without a renderer, the meta here comes only from this stub's typed class properties
        /// plus the values set on this one plugin, so a parameter that neither names is absent; the
        /// SDK's meta lists every parameter the plugin type defines, whether set or not.
        /// </summary>
        public PluginMeta GetMeta() => renderer?.GetPluginMeta(type) ?? new PluginMeta(type, new[] { this });
        public PropertyRuntimeMeta GetPropertyRuntimeMeta(string param) => GetMeta().GetPropertyMeta(param) is PropertyMeta m ? new PropertyRuntimeMeta(m.Type) : null;
        public override string ToString() => SceneText.Name(name);

        /// <summary>The value at the renderer's current frame when the parameter has keyframes, else the value set.</summary>
        public object GetValue(string param)
        {
            if (keys.TryGetValue(param, out var k) && renderer?.UseAnimatedValues == true)
                return k.LastOrDefault(p => p.Key <= renderer.Frame).Value ?? k.Values[0];
            return values.TryGetValue(param, out var v) ? v : null;
        }

        public List<T> GetValueAsList<T>(string param) => (GetValue(param) as IEnumerable)?.OfType<T>().ToList() ?? new List<T>();

        /// <summary>Sets a parameter (null unsets it); with animated values on, as a keyframe at the renderer's frame.</summary>
        public bool SetValue(string param, object value)
        {
            if (value == null) { keys.Remove(param); return values.Remove(param); }
            if (renderer != null && renderer.UseAnimatedValues)
                return SetValue(param, value, renderer.Frame);
            values[param] = value;
            return true;
        }

        public bool SetValue(string param, object value, double time)
        {
            if (!keys.TryGetValue(param, out var k))
                keys[param] = k = new SortedList<double, object>();
            k[time] = value;
            values[param] = value;
            return true;
        }

        public bool SetValue(string param, Plugin plugin, string output) => SetValue(param, new PluginOutput(plugin, output));

        // The typed properties of the plugin classes: a property Name reads and writes the parameter "name"
        // (ImgWidth -> img_width; a leading class name is dropped: SettingsImageSamplerType -> type).
        protected T Get<T>(T unset = default, [CallerMemberName] string property = null) => Convert<T>(GetValue(ParamName(GetType(), property)), unset);
        protected void Set(object value, [CallerMemberName] string property = null) => SetValue(ParamName(GetType(), property), value);

        internal static T Convert<T>(object v, T unset)
        {
            // An unset parameter gives the caller's fallback, which is default(T) unless the
            // property passes one, unlike the SDK, which returns the plugin type's own default for
            // a parameter never set.
            if (v == null) return unset;
            if (v is T t) return t;
            if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T))) return (T)System.Convert.ChangeType(v, typeof(T));
            var e = typeof(T).IsArray ? typeof(T).GetElementType() : typeof(T).IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(IList<>) ? typeof(T).GetGenericArguments()[0] : null;
            if (v is IEnumerable list && e != null) { var items = list.Cast<object>().ToArray(); var a = Array.CreateInstance(e, items.Length); Array.Copy(items, a, items.Length); return (T)(object)a; }
            return unset;
        }

        // The mesh parameters whose scene text names are not plain snake case (as the scene library stand-in reads them).
        static readonly Dictionary<string, string> Exceptions = new Dictionary<string, string> { ["FaceMtlIDs"] = "face_mtlIDs", ["FaceNormals"] = "faceNormals" };

        internal static string ParamName(Type cls, string property)
        {
            if (Exceptions.TryGetValue(property, out var exact)) return exact;
            if (property.StartsWith(cls.Name) && property.Length > cls.Name.Length) property = property.Substring(cls.Name.Length);
            var sb = new StringBuilder();
            for (int i = 0; i < property.Length; i++)
            {
                char c = property[i];
                if (i > 0 && char.IsUpper(c) && (char.IsLower(property[i - 1]) || char.IsDigit(property[i - 1]) || i + 1 < property.Length && char.IsLower(property[i + 1])))
                    sb.Append('_');
                sb.Append(char.ToLowerInvariant(c));
            }
            return sb.ToString();
        }
    }

    public enum PluginCategory { MATERIAL, BRDF, TEXTURE, BITMAP, UVWGEN, LIGHT, GEOMETRY, SETTINGS, OTHER }

    public class PluginCategories
    {
        readonly List<PluginCategory> all;
        internal PluginCategories(string type)
        {
            // Categories come only from the type name's prefix (plus the two named light types),
            // so a type outside these prefixes gets an empty list, unlike the SDK, which takes a
            // plugin type's categories from the type's own description.
            all = new List<PluginCategory>();
            if (type.StartsWith("Mtl")) all.Add(PluginCategory.MATERIAL);
            if (type.StartsWith("BRDF")) all.Add(PluginCategory.BRDF);
            if (type.StartsWith("Tex")) all.Add(PluginCategory.TEXTURE);
            if (type.StartsWith("Bitmap")) all.Add(PluginCategory.BITMAP);
            if (type.StartsWith("UVWGen")) all.Add(PluginCategory.UVWGEN);
            if (type.StartsWith("Light") || type == "SunLight" || type == "MayaLightDirect") all.Add(PluginCategory.LIGHT);
            if (type.StartsWith("Geom")) all.Add(PluginCategory.GEOMETRY);
            if (type.StartsWith("Settings")) all.Add(PluginCategory.SETTINGS);
        }
        public List<PluginCategory> GetAll() => all;
        public bool IsLight => all.Contains(PluginCategory.LIGHT);
    }

    public class PropertyMeta
    {
        public VRayParameterType Type { get; }
        public string Name { get; }
        internal PropertyMeta(string name, VRayParameterType type) { Name = name; Type = type; }
    }

    public class PropertyRuntimeMeta
    {
        public VRayParameterType Type { get; }
        public VRayParameterType RuntimeType => Type;
        internal PropertyRuntimeMeta(VRayParameterType type) { Type = type; }
    }

    /// <summary>A plugin type's parameters: those its typed class names, then those set on its plugins.</summary>
    public class PluginMeta
    {
        readonly Dictionary<string, VRayParameterType> types = new Dictionary<string, VRayParameterType>();
        public string Type { get; }
        public List<string> PropertyNames => types.Keys.ToList();

        internal PluginMeta(string type, IEnumerable<Plugin> plugins)
        {
            Type = type;
            var cls = PluginTypes.Find(type);
            if (cls != null)
                foreach (var p in cls.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly))
                    types[Plugin.ParamName(cls, p.Name)] = ParamType(p.PropertyType);
            foreach (var v in plugins.SelectMany(p => p.values))
                if (!types.ContainsKey(v.Key))
                    types[v.Key] = ParamType(v.Value.GetType());
        }

        public PluginCategories GetCategories() => new PluginCategories(Type);
        public PropertyMeta GetPropertyMeta(string name) => types.TryGetValue(name, out var t) ? new PropertyMeta(name, t) : null;

        static VRayParameterType ParamType(Type t)
        {
            if (t == typeof(bool)) return VRayParameterType.TypeBool;
            if (t == typeof(int) || t.IsEnum) return VRayParameterType.TypeInt;
            if (t == typeof(float)) return VRayParameterType.TypeFloat;
            if (t == typeof(double)) return VRayParameterType.TypeDouble;
            if (t == typeof(string)) return VRayParameterType.TypeString;
            if (t == typeof(Color)) return VRayParameterType.TypeColor;
            if (t == typeof(AColor)) return VRayParameterType.TypeAColor;
            if (t == typeof(Vector)) return VRayParameterType.TypeVector;
            if (t == typeof(Matrix)) return VRayParameterType.TypeMatrix;
            if (t == typeof(Transform)) return VRayParameterType.TypeTransform;
            if (typeof(IPluginRef).IsAssignableFrom(t)) return VRayParameterType.TypePlugin;
            if (t == typeof(object)) return VRayParameterType.TypeTexture;
            if (t.IsArray || typeof(IList).IsAssignableFrom(t))
            {
                var e = t.IsArray ? t.GetElementType() : t.IsGenericType ? t.GetGenericArguments()[0] : typeof(object);
                switch (ParamType(e))
                {
                    case VRayParameterType.TypeBool: return VRayParameterType.TypeBoolList;
                    case VRayParameterType.TypeInt: return VRayParameterType.TypeIntList;
                    case VRayParameterType.TypeFloat: return VRayParameterType.TypeFloatList;
                    case VRayParameterType.TypeDouble: return VRayParameterType.TypeDoubleList;
                    case VRayParameterType.TypeString: return VRayParameterType.TypeStringList;
                    case VRayParameterType.TypeColor: return VRayParameterType.TypeColorList;
                    case VRayParameterType.TypeAColor: return VRayParameterType.TypeAColorList;
                    case VRayParameterType.TypeVector: return VRayParameterType.TypeVectorList;
                    case VRayParameterType.TypeMatrix: return VRayParameterType.TypeMatrixList;
                    case VRayParameterType.TypeTransform: return VRayParameterType.TypeTransformList;
                    case VRayParameterType.TypePlugin: return VRayParameterType.TypePluginList;
                    case VRayParameterType.TypeTexture: return VRayParameterType.TextureList;
                    default: return VRayParameterType.TypeList;
                }
            }
            return VRayParameterType.TypeUnspecified;
        }
    }

    /// <summary>The typed plugin classes of this assembly, by plugin type name.</summary>
    internal static class PluginTypes
    {
        static readonly Dictionary<string, Type> byName = typeof(Plugin).Assembly.GetTypes()
            .Where(t => t.Namespace == "VRay.Plugins" && typeof(Plugin).IsAssignableFrom(t) && t != typeof(Plugin)).ToDictionary(t => t.Name);
        internal static Type Find(string type) => type != null && byName.TryGetValue(type, out var t) ? t : null;
        internal static Plugin Create(string type) => Find(type) is Type t ? (Plugin)Activator.CreateInstance(t) : new Plugin();
    }
}

namespace VRay
{
    using VRay.Plugins;

    /// <summary>Parameter types; the other names the callers use name the same codes (outputs 1000-1005, unspecified 10000).</summary>
    public enum VRayParameterType
    {
        TypeBool = 1, TypeInt, TypeFloat, TypeDouble, TypeString, TypeColor, TypeAColor, TypeVector, TypeMatrix, TypeTransform, TypePlugin, TypeTexture, TypeTextureFloat, TypeTextureVector,
        TypeList = 100, TypeBoolList, TypeIntList, TypeFloatList, TypeDoubleList, TypeStringList, TypeColorList, TypeAColorList, TypeVectorList, TypeMatrixList, TypeTransformList, TypePluginList, TypeTextureList,
        TypeOutputPlugin = 1000, TypeOutputTexture, TypeOutputTextureFloat, TypeOutputTextureInt, TypeOutputTextureVector, TypeOutputTextureMatrix,
        TypeUnspecified = 10000,
        TextureList = TypeTextureList,
    }

    public static class Util
    {
        public class PluginLink { public IPluginRef ToPlugin; public string Parameter; }

        /// <summary>The plugins that a plugin's parameters name (recursively when asked).</summary>
        public static PluginLink[] GetChildPlugins(Plugin plugin, bool recursive)
        {
            var links = new List<PluginLink>();
            foreach (var v in plugin.values)
                foreach (var r in (v.Value as IEnumerable)?.OfType<IPluginRef>() ?? new[] { v.Value as IPluginRef })
                    if (r != null && !links.Any(l => l.ToPlugin.Plugin == r.Plugin))
                    {
                        links.Add(new PluginLink { ToPlugin = r.Plugin, Parameter = v.Key });
                        if (recursive) links.AddRange(GetChildPlugins(r.Plugin, true).Where(c => !links.Any(l => l.ToPlugin.Plugin == c.ToPlugin.Plugin)));
                    }
            return links.ToArray();
        }
    }
}
