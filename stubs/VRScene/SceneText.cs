// Part of the stand-ins (see README, "Stand-ins"): the one reader and writer of the plain scene
// text that the renderer SDK stand-in exports and the viewer's scene library stand-in loads:
//   Type name {
//     param=value;
//   }
// A value is a number, a "string", a plugin name (optionally name::output; quoted where it holds a
// space, as in the block's head) or a call such as
// Color(1, 0, 0), Vector(0, 0, 1), Transform(Matrix(Vector(..), Vector(..), Vector(..)), Vector(..))
// or List(...), ListInt(...), ListVector(...).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace VRScene
{
    /// <summary>One block of the scene text: a plugin's type, name and parameters in file order.</summary>
    public class ScenePlugin
    {
        public string Type;
        public string Name;
        public readonly List<KeyValuePair<string, string>> Params = new List<KeyValuePair<string, string>>();

        public ScenePlugin(string type, string name) { Type = type; Name = name; }

        /// <summary>The raw text of a parameter's value, null where the block does not set it.</summary>
        public string this[string param]
        {
            get => Params.LastOrDefault(p => p.Key == param).Value;
            set
            {
                Params.RemoveAll(p => p.Key == param);
                Params.Add(new KeyValuePair<string, string>(param, value));
            }
        }

        /// <summary>The parsed value of a parameter, null where the block does not set it.</summary>
        public SceneValue Value(string param) => this[param] is string text ? SceneValue.Parse(text) : null;
    }

    /// <summary>A parsed value: an atom (number, string, name) or a call with arguments.</summary>
    public class SceneValue
    {
        public string Atom;
        public bool IsString;
        public string Call;
        public List<SceneValue> Args = new List<SceneValue>();

        public bool IsCall => Call != null;

        public double Number => double.Parse(Atom, CultureInfo.InvariantCulture);

        /// <summary>Every number under this value, depth first: the floats of a Vector, a Color or a Transform.</summary>
        public IEnumerable<double> Numbers()
        {
            if (!IsCall)
            {
                if (!IsString && double.TryParse(Atom, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
                    yield return d;
                yield break;
            }
            foreach (var a in Args)
                foreach (var d in a.Numbers())
                    yield return d;
        }

        public override string ToString() => IsCall ? Call + "(" + string.Join(", ", Args) + ")" : IsString ? SceneText.Quote(Atom) : Atom;

        public static SceneValue Parse(string text)
        {
            int pos = 0;
            return Parse(text, ref pos);
        }

        static SceneValue Parse(string s, ref int pos)
        {
            SkipSpace(s, ref pos);
            if (pos < s.Length && s[pos] == '"')
                return new SceneValue { Atom = SceneText.ReadString(s, ref pos), IsString = true };
            int start = pos;
            while (pos < s.Length && s[pos] != '(' && s[pos] != ')' && s[pos] != ',' && !char.IsWhiteSpace(s[pos]))
                pos++;
            var word = s.Substring(start, pos - start);
            SkipSpace(s, ref pos);
            if (pos >= s.Length || s[pos] != '(')
                return new SceneValue { Atom = word };
            var value = new SceneValue { Call = word };
            pos++;
            SkipSpace(s, ref pos);
            while (pos < s.Length && s[pos] != ')')
            {
                value.Args.Add(Parse(s, ref pos));
                SkipSpace(s, ref pos);
                if (pos < s.Length && s[pos] == ',')
                    pos++;
            }
            pos++;
            return value;
        }

        static void SkipSpace(string s, ref int pos)
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos]))
                pos++;
        }
    }

    public static class SceneText
    {
        public static List<ScenePlugin> Read(string path) => Parse(File.ReadAllText(path));

        public static List<ScenePlugin> Parse(string text)
        {
            var plugins = new List<ScenePlugin>();
            int pos = 0;
            while (true)
            {
                var type = NextWord(text, ref pos);
                if (type == null)
                    break;
                var name = NextWord(text, ref pos);
                SkipTo(text, ref pos, '{');
                var plugin = new ScenePlugin(type, name);
                while (true)
                {
                    SkipSpaceAndComments(text, ref pos);
                    if (pos >= text.Length || text[pos] == '}')
                    {
                        pos++;
                        break;
                    }
                    int eq = text.IndexOf('=', pos);
                    var param = text.Substring(pos, eq - pos).Trim();
                    pos = eq + 1;
                    plugin.Params.Add(new KeyValuePair<string, string>(param, ReadValueText(text, ref pos)));
                }
                plugins.Add(plugin);
            }
            return plugins;
        }

        public static void Write(string path, IEnumerable<ScenePlugin> plugins)
        {
            var sb = new StringBuilder();
            foreach (var plugin in plugins)
            {
                sb.Append(plugin.Type).Append(' ').Append(Name(plugin.Name)).Append(" {\n");
                foreach (var p in plugin.Params)
                    sb.Append("  ").Append(p.Key).Append('=').Append(p.Value).Append(";\n");
                sb.Append("}\n\n");
            }
            File.WriteAllText(path, sb.ToString());
        }

        /// <summary>The text of a value: numbers with invariant culture, strings quoted, lists as List(...).</summary>
        public static string Format(object value)
        {
            switch (value)
            {
                case null: return "0";
                case string s: return Quote(s);
                case bool b: return b ? "1" : "0";
                case float f: return f.ToString("R", CultureInfo.InvariantCulture);
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case IFormattable n when value.GetType().IsPrimitive || value is Enum: return System.Convert.ToInt64(n).ToString(CultureInfo.InvariantCulture);
                case System.Collections.IEnumerable list: return "List(" + string.Join(", ", list.Cast<object>().Select(Format)) + ")";
                default: return value.ToString();
            }
        }

        /// <summary>A plugin name as written: quoted where it holds a space or a character of the syntax, so that it reads back whole.</summary>
        public static string Name(string name) => name.Any(c => char.IsWhiteSpace(c) || "{};,()=\"".IndexOf(c) >= 0) ? Quote(name) : name;

        public static string Quote(string s) => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";

        internal static string ReadString(string s, ref int pos)
        {
            var sb = new StringBuilder();
            pos++;
            while (pos < s.Length && s[pos] != '"')
            {
                if (s[pos] == '\\' && pos + 1 < s.Length)
                    pos++;
                sb.Append(s[pos++]);
            }
            pos++;
            return sb.ToString();
        }

        static string ReadValueText(string s, ref int pos)
        {
            int start = pos;
            while (pos < s.Length && s[pos] != ';')
            {
                if (s[pos] == '"')
                    ReadString(s, ref pos);
                else
                    pos++;
            }
            var text = s.Substring(start, pos - start).Trim();
            pos++;
            return text;
        }

        static string NextWord(string s, ref int pos)
        {
            SkipSpaceAndComments(s, ref pos);
            if (pos < s.Length && s[pos] == '"')
                return ReadString(s, ref pos);
            int start = pos;
            while (pos < s.Length && !char.IsWhiteSpace(s[pos]) && s[pos] != '{')
                pos++;
            return pos > start ? s.Substring(start, pos - start) : null;
        }

        static void SkipTo(string s, ref int pos, char c)
        {
            while (pos < s.Length && s[pos] != c)
                pos++;
            pos++;
        }

        static void SkipSpaceAndComments(string s, ref int pos)
        {
            while (pos < s.Length)
            {
                if (char.IsWhiteSpace(s[pos]))
                    pos++;
                else if (s[pos] == '/' && pos + 1 < s.Length && s[pos + 1] == '/')
                    SkipTo(s, ref pos, '\n');
                else if (s[pos] == '#')
                    SkipTo(s, ref pos, '\n');
                else
                    break;
            }
        }
    }
}
