// Stand-in for the visual-programming host's archive chunks (GH_IO): named, typed items and nested chunks kept in memory.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GH_IO { sealed class NamespaceMarker { } }

namespace GH_IO.Types
{
    public struct GH_Interval1D
    {
        public double a, b;
        public GH_Interval1D(double a, double b) { this.a = a; this.b = b; }
    }
}

namespace GH_IO.Serialization
{
    public interface GH_IWriter
    {
        GH_IWriter CreateChunk(string name);
        GH_IWriter CreateChunk(string name, int index);
        void SetBoolean(string name, bool value);
        void SetInt32(string name, int value);
        void SetSingle(string name, float value);
        void SetDouble(string name, double value);
        void SetString(string name, string value);
        void SetString(string name, int index, string value);
        void SetGuid(string name, Guid value);
        void SetDoubleArray(string name, double[] value);
        void SetDrawingSizeF(string name, SizeF value);
        void SetDrawingColor(string name, Color value);
        void SetInterval1D(string name, Types.GH_Interval1D value);
    }

    public interface GH_IReader
    {
        GH_IReader FindChunk(string name);
        GH_IReader FindChunk(string name, int index);
        bool ItemExists(string name);
        bool GetBoolean(string name);
        int GetInt32(string name);
        float GetSingle(string name);
        double GetDouble(string name);
        string GetString(string name);
        string GetString(string name, int index);
        Guid GetGuid(string name);
        double[] GetDoubleArray(string name);
        SizeF GetDrawingSizeF(string name);
        Color GetDrawingColor(string name);
        Types.GH_Interval1D GetInterval1D(string name);
        bool TryGetBoolean(string name, ref bool value);
        bool TryGetInt32(string name, ref int value);
        bool TryGetSingle(string name, ref float value);
        bool TryGetString(string name, ref string value);
        bool TryGetDrawingColor(string name, ref Color value);
    }

    // One chunk serves as both writer and reader, so what a Write put in reads back unchanged.
    public class GH_Chunk : GH_IWriter, GH_IReader
    {
        readonly Dictionary<string, object> items = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, GH_Chunk> chunks = new Dictionary<string, GH_Chunk>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// The name is dropped here, while the host's chunk keeps it as its Name.
        /// </summary>
        public GH_Chunk(string name) { }
        static string Key(string name, int index) => index < 0 ? name : name + "[" + index + "]";

        public GH_IWriter CreateChunk(string name) => CreateChunk(name, -1);
        public GH_IWriter CreateChunk(string name, int index) => chunks[Key(name, index)] = new GH_Chunk(name);
        public GH_IReader FindChunk(string name) => FindChunk(name, -1);
        public GH_IReader FindChunk(string name, int index) => chunks.TryGetValue(Key(name, index), out var c) ? c : null;

        void Set(string name, int index, object value) => items[Key(name, index)] = value;
        T Get<T>(string name, int index = -1)
        {
            if (!items.TryGetValue(Key(name, index), out var v)) throw new KeyError(name);
            return (T)v;
        }
        bool TryGet<T>(string name, ref T value) { if (items.TryGetValue(name, out var v) && v is T t) { value = t; return true; } return false; }

        public void SetBoolean(string name, bool value) => Set(name, -1, value);
        public void SetInt32(string name, int value) => Set(name, -1, value);
        public void SetSingle(string name, float value) => Set(name, -1, value);
        public void SetDouble(string name, double value) => Set(name, -1, value);
        public void SetString(string name, string value) => Set(name, -1, value);
        public void SetString(string name, int index, string value) => Set(name, index, value);
        public void SetGuid(string name, Guid value) => Set(name, -1, value);
        public void SetDoubleArray(string name, double[] value) => Set(name, -1, (double[])value.Clone());
        public void SetDrawingSizeF(string name, SizeF value) => Set(name, -1, value);
        public void SetDrawingColor(string name, Color value) => Set(name, -1, value);
        public void SetInterval1D(string name, Types.GH_Interval1D value) => Set(name, -1, value);

        public bool ItemExists(string name) => items.ContainsKey(name);
        public bool GetBoolean(string name) => Get<bool>(name);
        public int GetInt32(string name) => Get<int>(name);
        public float GetSingle(string name) => Get<float>(name);
        public double GetDouble(string name) => Get<double>(name);
        public string GetString(string name) => Get<string>(name);
        public string GetString(string name, int index) => Get<string>(name, index);
        public Guid GetGuid(string name) => Get<Guid>(name);
        public double[] GetDoubleArray(string name) => (double[])Get<double[]>(name).Clone();
        public SizeF GetDrawingSizeF(string name) => Get<SizeF>(name);
        public Color GetDrawingColor(string name) => Get<Color>(name);
        public Types.GH_Interval1D GetInterval1D(string name) => Get<Types.GH_Interval1D>(name);
        public bool TryGetBoolean(string name, ref bool value) => TryGet(name, ref value);
        public bool TryGetInt32(string name, ref int value) => TryGet(name, ref value);
        public bool TryGetSingle(string name, ref float value) => TryGet(name, ref value);
        public bool TryGetString(string name, ref string value) => TryGet(name, ref value);
        public bool TryGetDrawingColor(string name, ref Color value) => TryGet(name, ref value);

        class KeyError : KeyNotFoundException { public KeyError(string name) : base("Archive item not found: " + name) { } }
    }
}
