/*
 * Wraps one scene parameter value as a type tag plus a managed copy of its data: a boxed int,
 * float or string, or a flat float, int or string array in which vector, colour, matrix and
 * transform components sit one after another. Values come either from native code, where Parse
 * copies the buffer the scene returns, or from .NET and V-Ray types through the Init overloads,
 * implicit conversions and Set. Set stores the new form, writes it to the bound scene parameter
 * through SetTo and then reads it back, so the object holds what the scene kept. Typed getters
 * turn the stored form back into scalars, vectors, colours, matrices, transforms and lists.
 * ExportToPlugin pushes the value into a V-Ray plugin parameter, choosing the form from the target
 * property's type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using VRay;
using VRay.Plugins;

namespace VRayAEC
{
	/// <summary>
	/// Equality is decided by Equals on type and contents. The scene and parameter id set at
	/// construction make a value bound, and only bound values write through on Set.
	/// </summary>
	[DebuggerDisplay("{ToString()}")]
	class Value: IEquatable<Value>
	{
		#region Data management
		/// <summary>
		/// Holds a boxed int, float or string for scalars, and an int[], float[] or string[] for
		/// everything else. Float3 to Float12 keep their components in a float array even though
		/// they are not lists. Null means empty.
		/// </summary>
		object value;

		/// <summary>
		/// Flags enum whose List bit marks the list forms, such as Float3List.
		/// </summary>
		public ValueTypes Type { get; private set; }
		public bool IsList => (Type & ValueTypes.List) != 0;
		public bool IsEmpty => value == null;
		public bool IsNotEmpty => !IsEmpty;
		/// <summary>
		/// Counts list elements rather than stored numbers: a Float3List holding 6 floats gives 6 /
		/// 3 = 2. Scalars and fixed-size vectors give 0, and SetTo passes that same 0 to native
		/// code as their count.
		/// </summary>
		public int Size {
			get {
				if(IsList && value is IList l)
					return l.Count / Components;
				return 0;
			}
		}

		public int Components => NumComponents(Type);
		/// <summary>
		/// Hash the scene computes for the parameter with flags 0, unlike the default flags of
		/// GetValueHash.
		/// </summary>
		public int ValueHash => GetValueHash(0);

        /// <summary>
        /// Needs a positive parameter id, while SetTo only rejects zero.
        /// </summary>
        public bool Bound => scene != null && paramId > 0;
		readonly Scene scene;
		readonly int paramId;

		public Value() {}

		/// <summary>
		/// Reads the parameter's type, data pointer and list count from the native scene and copies
		/// them into managed storage through Parse. A failed parse leaves the value empty. With a
		/// null scene nothing is read and the value stays empty.
		/// </summary>
		public Value(Scene scene, int paramId) {
			this.scene = scene;
			this.paramId = paramId;
			if(scene != null) {
				Type = NativeMethods.VRayAEC_Scene_Value(scene.NativeHandle, paramId, out var data, out var lc);
				value = Parse(Type, data, lc, out var result);
			}
		}

		/// <summary>
		/// Parses a native buffer without binding to a scene, so Set on the result writes nowhere.
		/// </summary>
		public Value(ValueTypes type, IntPtr data, int lc) {
			Type = type;
			value = Parse(type, data, lc, out var result);
		}

		/// <summary>
		/// Asks the native scene for a hash of the parameter. When unbound, the call gets a zero
		/// handle and the stored id.
		/// </summary>
		public int GetValueHash(int flags = 1 << 20) =>
			NativeMethods.VRayAEC_Scene_ValueHashCode(scene?.NativeHandle ?? IntPtr.Zero, paramId, flags);

		/// <summary>
		/// Gives the number of floats per element, the same for a scalar form and its list form;
		/// e.g. Float9List gives 9. None and any other type give 0.
		/// </summary>
		public static int NumComponents(ValueTypes vt) {
			switch(vt) {
				case ValueTypes.Int:
				case ValueTypes.Float:
				case ValueTypes.String:
				case ValueTypes.IntList:
				case ValueTypes.FloatList:
				case ValueTypes.StringList:
					return 1;
				case ValueTypes.Float3:
				case ValueTypes.Float3List:
					return 3;
				case ValueTypes.Float4:
				case ValueTypes.Float4List:
					return 4;
				case ValueTypes.Float9:
				case ValueTypes.Float9List:
					return 9;
				case ValueTypes.Float12:
				case ValueTypes.Float12List:
					return 12;
			}
			return 0;
		}

		#endregion // Data management

		#region Implicit type conversion

		/// <summary>
		/// Each constructor delegates to the matching Init, which replaces both the type and the
		/// stored data.
		/// </summary>
		public Value(bool value) => Init(value);
		public Value(int    value) => Init(value);
		public Value(float  value) => Init(value);
		public Value(double value) => Init(value);
		public Value(string value) => Init(value);
		public Value(Plugin value) => Init(value);
		public Value(Color  value) => Init(value);
		public Value(Vector value) => Init(value);
		public Value(AColor value) => Init(value);
		public Value(Matrix value) => Init(value);
		public Value(Transform value) => Init(value);

		public Value(IEnumerable<bool> value) => Init(value);
		public Value(IEnumerable<int> value) => Init(value);
		public Value(IEnumerable<float> value) => Init(value);
		public Value(IEnumerable<double> value) => Init(value);
		public Value(IEnumerable<float> value, int nc) => Init(value, nc);
		public Value(IEnumerable<double> value, int nc) => Init(value, nc);
		public Value(IEnumerable<float> value, int nc, int lc) => Init(value, nc, lc);
		public Value(IEnumerable<double> value, int nc, int lc) => Init(value, nc, lc);
		public Value(IEnumerable<string> value) => Init(value);
		public Value(IEnumerable<Plugin> value) => Init(value);
		public Value(IEnumerable<Color> value) => Init(value);
		public Value(IEnumerable<Vector> value) => Init(value);
		public Value(IEnumerable<AColor> value) => Init(value);
		public Value(IEnumerable<Matrix> value) => Init(value);
		public Value(IEnumerable<Transform> value) => Init(value);

		/// <summary>
		/// Booleans are stored as Int, so true reads back as Int 1, and a Value made from true
		/// equals one made from 1.
		/// </summary>
		private Value Init(bool value) => Init(Convert.ToInt32(value));

		private Value Init(int value) {
			Type = ValueTypes.Int;
			this.value = value;
			return this;
		}

		private Value Init(float value) {
			Type = ValueTypes.Float;
			this.value = value;
			return this;
		}

		private Value Init(double value) => Init(Convert.ToSingle(value));

		private Value Init(string value) {
			Type = ValueTypes.String;
			this.value = value;
			return this;
		}

		/// <summary>
		/// Stores only the plugin's name as a String, so a null plugin gives an empty String value.
		/// The Plugin getter resolves the name again against the bound scene.
		/// </summary>
		private Value Init(Plugin value) {
			Type = ValueTypes.String;
			this.value = value?.Name;
			return this;
		}

		/// <summary>
		/// Shares the other value's stored object rather than copying it, so an array ends up
		/// shared by both values.
		/// </summary>
		private Value Init(Value value) {
			Type = value.Type;
			this.value = value.value;
			return this;
		}

		private Value Init(Color value) {
			Type = ValueTypes.Float3;
			this.value = new float[] { value.R, value.G, value.B };
			return this;
		}

		private Value Init(Vector value) {
			Type = ValueTypes.Float3;
			this.value = new float[] { value.X, value.Y, value.Z };
			return this;
		}

		private Value Init(AColor value) {
			Type = ValueTypes.Float4;
			this.value = new float[] { value.R, value.G, value.B, value.Alpha };
			return this;
		}

		/// <summary>
		/// Column-major layout: Column0 X, Y, Z, then Column1, then Column2. The Matrix getter
		/// reads them back in the same order.
		/// </summary>
		private Value Init(Matrix value) {
			Type = ValueTypes.Float9;
			this.value = new float[] {
				value.Column0.X, value.Column0.Y, value.Column0.Z,
				value.Column1.X, value.Column1.Y, value.Column1.Z,
				value.Column2.X, value.Column2.Y, value.Column2.Z };
			return this;
		}

		/// <summary>
		/// Stores the 9 matrix floats in column order, followed by the offset X, Y, Z at indices 9
		/// to 11.
		/// </summary>
		private Value Init(Transform value) {
			Type = ValueTypes.Float12;
			this.value = new float[] {
				value.Matrix.Column0.X, value.Matrix.Column0.Y, value.Matrix.Column0.Z,
				value.Matrix.Column1.X, value.Matrix.Column1.Y, value.Matrix.Column1.Z,
				value.Matrix.Column2.X, value.Matrix.Column2.Y, value.Matrix.Column2.Z,
				value.Offset.X, value.Offset.Y, value.Offset.Z };
			return this;
		}

		/// <summary>
		/// A null bool list becomes an empty int array rather than null, so the result is not empty
		/// in the IsEmpty sense, unlike a null int list. The double overloads do the same.
		/// </summary>
		private Value Init(IEnumerable<bool> value) => Init(value == null ? Enumerable.Empty<int>() : value.Select(b => Convert.ToInt32(b)));

		private Value Init(IEnumerable<int> value) {
			Type = ValueTypes.IntList;
			// ToArray copies the sequence, so later changes to the caller's collection don't reach
			// this value.
			this.value = value?.ToArray();
			return this;
		}

		private Value Init(IEnumerable<float> value) {
			Type = ValueTypes.FloatList;
			this.value = value?.ToArray();
			return this;
		}

		private Value Init(IEnumerable<double> value) => Init(value == null ? Enumerable.Empty<float>() : value.Select(d => Convert.ToSingle(d)));

		/// <summary>
		/// MakeFloatType with lc -1 turns nc into Float, Float3, Float4, Float9 or Float12. The
		/// type is the single form even if the data holds several elements, and an nc outside 0, 1,
		/// 3, 4, 9 and 12 gives None.
		/// </summary>
		private Value Init(IEnumerable<float> value, int nc) {
			Type = MakeFloatType(nc, -1);
			this.value = value?.ToArray();
			return this;
		}

		private Value Init(IEnumerable<double> value, int nc) => Init(value == null ? Enumerable.Empty<float>() : value.Select(d => Convert.ToSingle(d)), nc);

		/// <summary>
		/// An lc of 0 or more only adds the List flag; the count itself is neither stored nor
		/// checked against the data length. E.g. nc 3 and lc 2 with 6 floats give Float3 with the
		/// List bit.
		/// </summary>
		private Value Init(IEnumerable<float> value, int nc, int lc) {
			Type = MakeFloatType(nc, lc);
			this.value = value?.ToArray();
			return this;
		}

		private Value Init(IEnumerable<double> value, int nc, int lc) => Init(value == null ? Enumerable.Empty<float>() : value.Select(d => Convert.ToSingle(d)), nc, lc);

		private Value Init(IEnumerable<string> valuel) {
			Type = ValueTypes.StringList;
			value = valuel?.ToArray();
			return this;
		}

		/// <summary>
		/// Each plugin is replaced by its name, as in the single-plugin form.
		/// </summary>
		private Value Init(IEnumerable<Plugin> value) => Init(value == null ? Enumerable.Empty<string>() : value.Select(p => p.Name));

		/// <summary>
		/// Interleaves the components, so two colours give [R0, G0, B0, R1, G1, B1]. The sequence
		/// is walked twice, once by Count and once by foreach.
		/// </summary>
		private Value Init(IEnumerable<Color> value) {
			Type = ValueTypes.Float3List;
			if(value != null) {
				var data = new float[value.Count() * 3];
				int i = 0;
				foreach(var v in value) {
					data[i * 3] = v.R;
					data[i * 3 + 1] = v.G;
					data[i * 3 + 2] = v.B;
					i++;
				}
				this.value = data;
			}
			return this;
		}

		private Value Init(IEnumerable<Vector> value) {
			Type = ValueTypes.Float3List;
			if(value != null) {
				var data = new float[value.Count() * 3];
				int i = 0;
				foreach(var v in value) {
					data[i * 3] = v.X;
					data[i * 3 + 1] = v.Y;
					data[i * 3 + 2] = v.Z;
					i++;
				}
				this.value = data;
			}
			return this;
		}

		/// <summary>
		/// Stores four floats per colour, with alpha last.
		/// </summary>
		private Value Init(IEnumerable<AColor> value) {
			Type = ValueTypes.Float4List;
			if(value != null) {
				var data = new float[value.Count() * 4];
				int i = 0;
				foreach(var v in value) {
					data[i * 4] = v.R;
					data[i * 4 + 1] = v.G;
					data[i * 4 + 2] = v.B;
					data[i * 4 + 3] = v.Alpha;
					i++;
				}
				this.value = data;
			}
			return this;
		}

		/// <summary>
		/// Stores nine floats per matrix, in the same column order as the single Matrix form.
		/// </summary>
		private Value Init(IEnumerable<Matrix> value) {
			Type = ValueTypes.Float9List;
			if(value != null) {
				var data = new float[value.Count() * 9];
				int i = 0;
				foreach(var v in value) {
					data[i * 9] = v.Column0.X;
					data[i * 9 + 1] = v.Column0.Y;
					data[i * 9 + 2] = v.Column0.Z;
					data[i * 9 + 3] = v.Column1.X;
					data[i * 9 + 4] = v.Column1.Y;
					data[i * 9 + 5] = v.Column1.Z;
					data[i * 9 + 6] = v.Column2.X;
					data[i * 9 + 7] = v.Column2.Y;
					data[i * 9 + 8] = v.Column2.Z;
					i++;
				}
				this.value = data;
			}
			return this;
		}

		/// <summary>
		/// Stores twelve floats per transform: the matrix columns at offsets 0 to 8 of each block
		/// and the translation at 9 to 11.
		/// </summary>
		private Value Init(IEnumerable<Transform> value) {
			Type = ValueTypes.Float12List;
			if(value != null) {
				var data = new float[value.Count() * 12];
				int i = 0;
				foreach(var v in value) {
					data[i * 12] = v.Matrix.Column0.X;
					data[i * 12 + 1] = v.Matrix.Column0.Y;
					data[i * 12 + 2] = v.Matrix.Column0.Z;
					data[i * 12 + 3] = v.Matrix.Column1.X;
					data[i * 12 + 4] = v.Matrix.Column1.Y;
					data[i * 12 + 5] = v.Matrix.Column1.Z;
					data[i * 12 + 6] = v.Matrix.Column2.X;
					data[i * 12 + 7] = v.Matrix.Column2.Y;
					data[i * 12 + 8] = v.Matrix.Column2.Z;
					data[i * 12 + 9] = v.Offset.X;
					data[i * 12 + 10] = v.Offset.Y;
					data[i * 12 + 11] = v.Offset.Z;
					i++;
				}
				this.value = data;
			}
			return this;
		}

		/// <summary>
		/// Scalars and single objects convert implicitly wherever a Value is expected, while arrays
		/// need an explicit cast.
		/// </summary>
		public static implicit operator Value(bool val) => new Value(val);
		public static implicit operator Value(int val) => new Value(val);
		public static implicit operator Value(float val) => new Value(val);
		public static implicit operator Value(double val) => new Value(val);
		public static implicit operator Value(string val) => new Value(val);
		public static implicit operator Value(Plugin val) => new Value(val);
		public static implicit operator Value(Color val) => new Value(val);
		public static implicit operator Value(Vector val) => new Value(val);
		public static implicit operator Value(AColor val) => new Value(val);
		public static implicit operator Value(Matrix val) => new Value(val);
		public static implicit operator Value(Transform val) => new Value(val);

		public static explicit operator Value(bool[] val) => new Value(val);
		public static explicit operator Value(int[] val) => new Value(val);
		public static explicit operator Value(float[] val) => new Value(val);
		public static explicit operator Value(double[] val) => new Value(val);
		public static explicit operator Value(string[] val) => new Value(val);
		public static explicit operator Value(Plugin[] val) => new Value(val);
		public static explicit operator Value(Color[] val) => new Value(val);
		public static explicit operator Value(Vector[] val) => new Value(val);
		public static explicit operator Value(AColor[] val) => new Value(val);
		public static explicit operator Value(Matrix[] val) => new Value(val);
		public static explicit operator Value(Transform[] val) => new Value(val);

		/// <summary>
		/// Lets if(v), &amp;&amp; and || test whether a value holds data.
		/// </summary>
		public static bool operator true(Value v) => v.IsNotEmpty;
		public static bool operator false(Value v) => v.IsEmpty;

		/// <summary>
		/// Each conversion goes through the matching getter, so a mismatched type yields 0, null or
		/// a default rather than throwing.
		/// </summary>
		public static implicit operator int(Value v) => v.Int;
		public static implicit operator float(Value v) => v.Float;
		public static implicit operator double(Value v) => v.Double;
		public static implicit operator string(Value v) => v.String;
		public static implicit operator Plugin(Value v) => v.Plugin;
		public static implicit operator Vector(Value v) => v.Vector;
		public static implicit operator Color(Value v) => v.Color;
		public static implicit operator AColor(Value v) => v.AColor;
		public static implicit operator Matrix(Value v) => v.Matrix;
		public static implicit operator Transform(Value v) => v.Transform;

		public bool Bool => Convert.ToBoolean(Int);

		/// <summary>
		/// A Float is converted with Convert.ToInt32, which rounds to nearest and sends halves to
		/// the even number: 2.5 gives 2 and 3.5 gives 4. Float arrays give their first component,
		/// rounded the same way. Empty lists and other types give 0.
		/// </summary>
		public int Int {
			get {
				switch(Type) {
					case ValueTypes.Int: return (int)value;
					case ValueTypes.IntList: {
							if(value is IEnumerable<int> vl)
								return vl.FirstOrDefault();
							break;
						}
					case ValueTypes.Float: return Convert.ToInt32(value);
					case ValueTypes.Float3:
					case ValueTypes.Float4:
					case ValueTypes.Float9:
					case ValueTypes.Float12:
					case ValueTypes.FloatList:
					case ValueTypes.Float3List:
					case ValueTypes.Float4List:
					case ValueTypes.Float9List:
					case ValueTypes.Float12List: {
							if(value is IEnumerable<float> vl)
								return Convert.ToInt32(vl.FirstOrDefault());
							break;
						}
				}
				return 0;
			}
		}

		/// <summary>
		/// An Int is converted to float. Int lists, vectors and float lists give their first
		/// element. An empty array or any other type gives 0.
		/// </summary>
		public float Float {
			get {
				switch(Type) {
					case ValueTypes.Int: return Convert.ToInt32(value);
					case ValueTypes.IntList: {
							if(value is int[] vl && vl.Length > 0)
								return Convert.ToSingle(vl[0]);
							break;
						}
					case ValueTypes.Float: return (float)value;
					case ValueTypes.Float3:
					case ValueTypes.Float4:
					case ValueTypes.Float9:
					case ValueTypes.Float12:
					case ValueTypes.FloatList:
					case ValueTypes.Float3List:
					case ValueTypes.Float4List:
					case ValueTypes.Float9List:
					case ValueTypes.Float12List: {
							if(value is float[] vl && vl.Length > 0)
								return vl[0];
							break;
						}
				}
				return 0.0f;
			}
		}

		public double Double => Convert.ToSingle(Float);

		/// <summary>
		/// A StringList gives its first entry. An empty list or any non-string type gives null.
		/// </summary>
		public string String {
			get {
				switch(Type) {
					case ValueTypes.String: return value as string;
					case ValueTypes.StringList: {
							if(value is IEnumerable<string> vl)
								return vl.FirstOrDefault();
							break;
						}
				}
				return null;
			}
		}
		
		/// <summary>
		/// Resolves the stored name in the bound scene, so without a scene the result is null.
		/// </summary>
		public Plugin Plugin => scene?.Plugin(String);

		/// <summary>
		/// A FloatList is accepted too, and its first three numbers are used: [1, 2, 3, 4] reads as
		/// Vector(1, 2, 3). Fewer than three floats give the default vector.
		/// </summary>
		public Vector Vector {
			get {
				switch(Type) {
					case ValueTypes.Float3:
					case ValueTypes.FloatList:
					case ValueTypes.Float3List: {
							if(value is float[] vl && vl.Length >= 3)
								return new Vector(vl[0], vl[1], vl[2]);
							break;
						}
				}
				return default(Vector);
			}
		}

		public Color Color {
			get {
				switch(Type) {
					case ValueTypes.Float3:
					case ValueTypes.FloatList:
					case ValueTypes.Float3List: {
							if(value is float[] vl && vl.Length >= 3)
								return new Color(vl[0], vl[1], vl[2]);
							break;
						}
				}
				return default(Color);
			}
		}

		/// <summary>
		/// Same rule with four numbers, taken in the order R, G, B, then alpha.
		/// </summary>
		public AColor AColor {
			get {
				switch(Type) {
					case ValueTypes.Float4:
					case ValueTypes.FloatList:
					case ValueTypes.Float4List: {
							if(value is float[] vl && vl.Length >= 4)
								return new AColor(vl[0], vl[1], vl[2], vl[3]);
							break;
						}
				}
				return default(AColor);
			}
		}

		/// <summary>
		/// Rebuilds the three columns from the first nine floats. Returns null when the type or the
		/// length doesn't fit.
		/// </summary>
		public Matrix Matrix {
			get {
				switch(Type) {
					case ValueTypes.Float9:
					case ValueTypes.FloatList:
					case ValueTypes.Float9List: {
							if(value is float[] vl && vl.Length >= 9)
								return new Matrix(
									new Vector(vl[0], vl[1], vl[2]),
									new Vector(vl[3], vl[4], vl[5]),
									new Vector(vl[6], vl[7], vl[8]));
							break;
						}
				}
				return null;
			}
		}

		/// <summary>
		/// Uses the first twelve floats: nine for the matrix columns and the last three for the
		/// offset.
		/// </summary>
		public Transform Transform {
			get {
				switch(Type) {
					case ValueTypes.Float12:
					case ValueTypes.FloatList:
					case ValueTypes.Float12List: {
							if(value is float[] vl && vl.Length >= 12)
								return new Transform(
									new Matrix(
										new Vector(vl[0], vl[1], vl[2]),
										new Vector(vl[3], vl[4], vl[5]),
										new Vector(vl[6], vl[7], vl[8])),
									new Vector(vl[9], vl[10], vl[11]));
							break;
						}
				}
				return default(Transform);
			}
		}

		/// <summary>
		/// Every nonzero int reads as true.
		/// </summary>
		public IEnumerable<bool> BoolList => IntList.Select(i => i != 0);
		/// <summary>
		/// A scalar Int is wrapped in a one-element array, while an IntList returns the stored
		/// array itself, not a copy. Floats are not converted, so a FloatList gives an empty
		/// sequence.
		/// </summary>
		public IEnumerable<int> IntList {
			get {
				switch(Type) {
					case ValueTypes.Int: return new[] { (int)value };
					case ValueTypes.IntList: {
							if(value is IEnumerable<int> vl)
								return vl;
							break;
						}
				}
				return Enumerable.Empty<int>();
			}
		}

		/// <summary>
		/// Returns the stored float array itself for vectors, colours, matrices and their lists, so
		/// every component comes out flattened. Ints give an empty sequence.
		/// </summary>
		public IEnumerable<float> FloatList {
			get {
				switch(Type) {
					case ValueTypes.Float: return new[] { (float)value };
					case ValueTypes.Float3:
					case ValueTypes.Float4:
					case ValueTypes.Float9:
					case ValueTypes.Float12:
					case ValueTypes.FloatList:
					case ValueTypes.Float3List:
					case ValueTypes.Float4List:
					case ValueTypes.Float9List:
					case ValueTypes.Float12List: {
							if(value is IEnumerable<float> vl)
								return vl;
							break;
						}
				}
				return Enumerable.Empty<float>();
			}
		}

		public IEnumerable<double> DoubleList => FloatList.Select(f => (double)f);

		/// <summary>
		/// A single String is wrapped in a one-element array, so a null String gives one null
		/// entry.
		/// </summary>
		public IEnumerable<string> StringList {
			get {
				switch(Type) {
					case ValueTypes.String: return new[] { (string)value };
					case ValueTypes.StringList: {
							if(value is IEnumerable<string> vl)
								return vl;
							break;
						}
				}
				return Enumerable.Empty<string>();
			}
		}
		
		/// <summary>
		/// Looks up each name in the bound scene, so this getter needs a scene.
		/// </summary>
		public IEnumerable<Plugin> PluginList => StringList.Select(s => scene.Plugin(s));

		/// <summary>
		/// Splits the flat array into triples, and the length must be a multiple of 3. A FloatList
		/// of 7 numbers gives an empty sequence, while one of 6 gives two vectors.
		/// </summary>
		public IEnumerable<Vector> VectorList {
			get {
				if(value is float[] vl && vl.Length % 3 == 0) {
					switch(Type) {
						case ValueTypes.Float3:
						case ValueTypes.FloatList:
						case ValueTypes.Float3List: {
								var vlm = new Vector[vl.Length / 3];
								for(int i = 0; i < vl.Length / 3; i++) {
									vlm[i] = new Vector(vl[i * 3], vl[i * 3 + 1], vl[i * 3 + 2]);
								}
								return vlm;
							}
					}
				}
				return Enumerable.Empty<Vector>();
			}
		}

		public IEnumerable<Color> ColorList {
			get {
				if(value is float[] vl && vl.Length % 3 == 0) {
					switch(Type) {
						case ValueTypes.Float3:
						case ValueTypes.FloatList:
						case ValueTypes.Float3List: {
								var vlm = new Color[vl.Length / 3];
								for(int i = 0; i < vl.Length / 3; i++) {
									vlm[i] = new Color(vl[i * 3], vl[i * 3 + 1], vl[i * 3 + 2]);
								}
								return vlm;
							}
					}
				}
				return Enumerable.Empty<Color>();
			}
		}

		/// <summary>
		/// Same splitting, in groups of four with alpha last.
		/// </summary>
		public IEnumerable<AColor> AColorList {
			get {
				if(value is float[] vl && vl.Length % 4 == 0) {
					switch(Type) {
						case ValueTypes.Float4:
						case ValueTypes.FloatList:
						case ValueTypes.Float4List: {
								var vlm = new AColor[vl.Length / 4];
								for(int i = 0; i < vl.Length / 4; i++) {
									vlm[i] = new AColor(vl[i * 4], vl[i * 4 + 1], vl[i * 4 + 2], vl[i * 4 + 3]);
								}
								return vlm;
							}
					}
				}
				return Enumerable.Empty<AColor>();
			}
		}

		/// <summary>
		/// Splits into groups of nine in column order, so 18 floats give two matrices.
		/// </summary>
		public IEnumerable<Matrix> MatrixList {
			get {
				if(value is float[] vl && vl.Length % 9 == 0) {
					switch(Type) {
						case ValueTypes.Float9:
						case ValueTypes.FloatList:
						case ValueTypes.Float9List: {
								var vlm = new Matrix[vl.Length / 9];
								for(int i = 0; i < vl.Length / 9; i++) {
									vlm[i] = new Matrix(
										new Vector(vl[i * 9], vl[i * 9 + 1], vl[i * 9 + 2]),
										new Vector(vl[i * 9 + 3], vl[i * 9 + 4], vl[i * 9 + 5]),
										new Vector(vl[i * 9 + 6], vl[i * 9 + 7], vl[i * 9 + 8]));
								}
								return vlm;
							}
					}
				}
				return Enumerable.Empty<Matrix>();
			}
		}

		/// <summary>
		/// Splits into groups of twelve, each holding nine matrix floats and then three offset
		/// floats.
		/// </summary>
		public IEnumerable<Transform> TransformList {
			get {
				if(value is float[] vl && vl.Length % 12 == 0) {
					switch(Type) {
						case ValueTypes.Float12:
						case ValueTypes.FloatList:
						case ValueTypes.Float12List: {
								var vlm = new Transform[vl.Length / 12];
								for(int i = 0; i < vl.Length / 12; i++) {
									vlm[i] = new Transform(
										new Matrix(
											new Vector(vl[i * 12], vl[i * 12 + 1], vl[i * 12 + 2]),
											new Vector(vl[i * 12 + 3], vl[i * 12 + 4], vl[i * 12 + 5]),
											new Vector(vl[i * 12 + 6], vl[i * 12 + 7], vl[i * 12 + 8])),
										new Vector(vl[i * 12 + 9], vl[i * 12 + 10], vl[i * 12 + 11]));
								}
								return vlm;
							}
					}
				}
				return Enumerable.Empty<Transform>();
			}
		}

		#endregion // Implicit type conversion

		#region Value-setter methods

		/// <summary>
		/// Each Set replaces the local form first and then writes it to the bound scene. When
		/// unbound, the write returns false, which is ignored, and only the local value changes.
		/// </summary>
		public Value Set(bool val) => Init(val).Set();
		public Value Set(int val) => Init(val).Set();
		public Value Set(float val) => Init(val).Set();
		public Value Set(double val) => Init(val).Set();
		public Value Set(string val) => Init(val).Set();
		public Value Set(Plugin val) => Init(val).Set();
		public Value Set(Value val) => Init(val).Set();
		public Value Set(Color clr) => Init(clr).Set();
		public Value Set(Vector vec) => Init(vec).Set();
		public Value Set(AColor aclr) => Init(aclr).Set();
		public Value Set(Matrix mx) => Init(mx).Set();
		public Value Set(Transform tr) => Init(tr).Set();
		public Value Set(IEnumerable<bool> bl) => Init(bl).Set();
		public Value Set(IEnumerable<int> il) => Init(il).Set();
		public Value Set(IEnumerable<float> fl) => Init(fl).Set();
		public Value Set(IEnumerable<double> dl) => Init(dl).Set();
		public Value Set(IEnumerable<float> fl, int nc) => Init(fl, nc).Set();
		public Value Set(IEnumerable<double> dl, int nc) => Init(dl, nc).Set();
		public Value Set(IEnumerable<float> fl, int nc, int lc) => Init(fl, nc, lc).Set();
		public Value Set(IEnumerable<double> dl, int nc,int lc) => Init(dl, nc, lc).Set();
		public Value Set(IEnumerable<string> sl) => Init(sl).Set();
		public Value Set(IEnumerable<Plugin> pl) => Init(pl).Set();
		public Value Set(IEnumerable<Color> cl) => Init(cl).Set();
		public Value Set(IEnumerable<Vector> vl) => Init(vl).Set();
		public Value Set(IEnumerable<AColor> al) => Init(al).Set();
		public Value Set(IEnumerable<Matrix> ml) => Init(ml).Set();
		public Value Set(IEnumerable<Transform> tl) => Init(tl).Set();

		/// <summary>
		/// Writes with refetch, so after a successful write the local type and data are replaced by
		/// what the scene actually stored.
		/// </summary>
		private Value Set() {
			SetTo(scene, paramId, true);
			return this;
		}

		#endregion // Value-setter methods

		#region Various utility methods

		/// <summary>
		/// Only resets the local copy; the scene parameter keeps its value until something is
		/// written to it.
		/// </summary>
		public void Clear() {
			Type = ValueTypes.None;
			value = null;
		}

		/// <summary>
		/// Compares type, element count and emptiness first, then contents. Arrays are compared
		/// element by element with SequenceEqual, and a boxed int, float or string through its own
		/// Equals. The scene binding is not compared.
		/// </summary>
		public bool Equals(Value other) {
			if(Type != other.Type || Size != other.Size || IsEmpty != other.IsEmpty)
				return false;
			if(IsEmpty)
				return true;
			switch(Type) {
				case ValueTypes.IntList: return (value as IEnumerable<int>).SequenceEqual(other.value as IEnumerable<int>);
				case ValueTypes.StringList: return (value as IEnumerable<string>).SequenceEqual(other.value as IEnumerable<string>);
				case ValueTypes.Float3:
				case ValueTypes.Float4:
				case ValueTypes.Float9:
				case ValueTypes.Float12:
				case ValueTypes.FloatList:
				case ValueTypes.Float3List:
				case ValueTypes.Float4List:
				case ValueTypes.Float9List:
				case ValueTypes.Float12List: return (value as IEnumerable<float>).SequenceEqual(other.value as IEnumerable<float>);
			}
			return value.Equals(other.value);
		}

		/// <summary>
		/// Bound values start with "• ", so a bound Float3 holding 1, 0, 0 prints "• Float3 = [1,
		/// 0, 0]". Lists print their type and element count, but not their elements.
		/// </summary>
		public override string ToString() {
			StringBuilder builder = new StringBuilder();
			if(Bound)
				builder.Append("• ");
			if(Type == ValueTypes.None) {
				builder.Append("None");
			} else {
				builder.Append(Type);
				if(IsList)
					builder.Append(string.Format("[{0}]", Size));
				builder.Append(" = ");
				if(value == null) {
					builder.Append("null");
				} else if(IsList && value is IList l && (l.Count % Components) != 0) {
					builder.Append("invalid");
				} else {
					switch(Type) {
						case ValueTypes.Int:
						case ValueTypes.Float:
						case ValueTypes.String: {
								builder.Append(value);
								break;
							}
						case ValueTypes.Float3:
						case ValueTypes.Float4:
						case ValueTypes.Float9:
						case ValueTypes.Float12: {
								builder.Append("[");
								builder.Append(string.Join(", ", FloatList));
								builder.Append("]");
								break;
								}
					}
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// Returns true when there is nothing to export. When paramName is null, the name comes
		/// from the bound parameter's metadata, so that path needs a scene, and a failed lookup
		/// returns false.
		/// </summary>
		public bool ExportToPlugin(VRay.Plugins.Plugin p, string paramName = null) {
			if(value == null)
				return true;
			if(paramName == null && !NativeMethods.VRayAEC_Scene_ParamMeta(scene.NativeHandle, paramId, out paramName, out var desc, out var animatable, out var animated))
				return false;
			bool success = false;
			switch(Type) {
				case ValueTypes.None: success = true; break;
				case ValueTypes.Int: success = p.SetValue(paramName, Int); break;
				case ValueTypes.Float: success = p.SetValue(paramName, Float); break;
				// Text containing "::" is split once: the part before names a plugin in the target
				// renderer, and the rest is passed as the output name, so "Tex::out" refers to
				// output "out" of plugin "Tex". Plain text naming an existing plugin becomes a
				// plugin reference, and any other text is set as a string. A null string counts as
				// success.
				case ValueTypes.String: {
						string s = String;
						if(s == null) { 
							success = true; break;
						} else if(s.Contains("::")) {
							var blok = s.Split(new[] { "::" }, 2, StringSplitOptions.None);
							var refplug = p.GetRenderer().GetPlugin(blok[0]);
							success = p.SetValue(paramName, refplug, blok[1]);
						} else {
							var refplug = p.GetRenderer().GetPlugin(s);
							if(refplug != null) {
								success = p.SetValue(paramName, refplug);
							} else {
								success = p.SetValue(paramName, s);
							}
						}
						break;
					}
				// Three floats can be a colour or a vector, so the target property's declared type
				// decides. Any other property type leaves success false.
				case ValueTypes.Float3: {
						switch(p.GetRenderer().GetPluginMeta(p.Gettype()).GetPropertyMeta(paramName).Type) {
							case VRayParameterType.TypeColor:
							case VRayParameterType.TypeAColor:
							case VRayParameterType.TypeTexture:
								success = p.SetValue(paramName, Color); break;
							case VRayParameterType.TypeVector:
							case VRayParameterType.TypeTextureVector:
								success = p.SetValue(paramName, Vector); break;
						}
						break;
					}
				case ValueTypes.Float4: success = p.SetValue(paramName, AColor); break;
				case ValueTypes.Float9: success = p.SetValue(paramName, Matrix); break;
				case ValueTypes.Float12: success = p.SetValue(paramName, Transform); break;
				// Int and float lists are passed on as the stored array object.
				case ValueTypes.IntList: success = p.SetValue(paramName, value); break;
				case ValueTypes.FloatList: success = p.SetValue(paramName, value); break;
				// Regroups the floats into triples, as colours or vectors depending on the
				// property type; a texture list receives colours. Other property types leave
				// success false.
				case ValueTypes.Float3List: {
						var farray = value as float[];
						switch(p.GetRenderer().GetPluginMeta(p.Gettype()).GetPropertyMeta(paramName).Type) {
							case VRayParameterType.TypeColorList:
							case VRayParameterType.TypeTextureList: {
									var carray = new Color[farray.Length / 3];
									for(int i = 0; i < carray.Length; i++) {
										carray[i] = new Color(farray[i * 3], farray[i * 3 + 1], farray[i * 3 + 2]);
									}
									success = p.SetValue(paramName, carray);
									break;
								}
							case VRayParameterType.TypeVectorList: {
									var varray = new Vector[farray.Length / 3];
									for(int i = 0; i < varray.Length; i++) {
										varray[i] = new Vector(farray[i * 3], farray[i * 3 + 1], farray[i * 3 + 2]);
									}
									success = p.SetValue(paramName, varray);
									break;
								}
						}
						break;
					}
				// These list forms are not exported, and the call reports false.
				case ValueTypes.Float4List:
				case ValueTypes.Float9List:
				case ValueTypes.Float12List: {
						break;
					}
				// A StringList property gets the array directly. Any other property gets a mixed
				// list: names of existing plugins become references, and other entries are parsed
				// as floats with the current culture, or 0 if unparseable. E.g. ["Tex1", "0.5",
				// "x"] with a plugin Tex1 gives [Tex1, 0.5f, 0f].
				case ValueTypes.StringList: {
						if(value is string[] sarray && sarray.Length > 0) {
							if(p.GetRenderer().GetPluginMeta(p.Gettype()).GetPropertyMeta(paramName).Type == VRayParameterType.TypeStringList) {
								success = p.SetValue(paramName, (object)sarray);
							} else {
								var carray = new List<object>(sarray.Length);
								for(int i = 0; i < sarray.Length; i++) {
									var refplug = p.GetRenderer().GetPlugin(sarray[i]);
									if(refplug != null) {
										carray.Add(refplug);
									} else {
										// An entry starting with "AColor(" or "Color(" that is not
										// a plugin name ends the export with false before anything
										// is set.
										if(sarray[i].StartsWith("AColor(")) {
											return false;
										} else if(sarray[i].StartsWith("Color(")) {
											return false;
										} else {
											if(float.TryParse(sarray[i], out var f))
												carray.Add(f);
											else
												carray.Add(0.0f);
										}
									}
								}
								success = p.SetValue(paramName, (object)carray);
							}
						} else {
							// An empty array is passed to the plugin as it is.
							success = p.SetValue(paramName, (object)(value as string[]));
						}
						break;
					}
				default: break;
			}
			return success;
		}

		/// <summary>
		/// Writes into whichever scene and parameter are given, not only the bound ones, so a value
		/// can be copied to another parameter. Returns false for a null scene or an id of 0. Only
		/// with refetch is the stored result read back into this object.
		/// </summary>
		public bool SetTo(Scene scene, int paramId, bool refetch = false) {
			if(scene == null || paramId == 0)
				return false;
			// Setting a null value is equivalent to resetting
			if(value == null)
				return NativeMethods.VRayAEC_Scene_SetValue(scene.NativeHandle, paramId, Type, IntPtr.Zero, 0);
			bool result;
			switch(Type) {
				// Need an UTF-16 to UTF-8 conversion
				case ValueTypes.String:
				case ValueTypes.StringList: {
						// The marshaller builds a native copy of the text, which is freed right
						// after the call returns. The count passed is the element count for a
						// StringList and 0 for a single String.
						var utf = NativeMethods.Utf8Marshaller.GetInstance(null);
						var ptr = utf.MarshalManagedToNative(value);
						result = NativeMethods.VRayAEC_Scene_SetValue(scene.NativeHandle, paramId, Type, ptr, Size);
						utf.CleanUpNativeData(ptr);
						break;
					}
				default: {
						// Pins the boxed object in memory so that we can get its address
						var handle = GCHandle.Alloc(value, GCHandleType.Pinned);
						// Send the unboxed pointer over to the native code, then free the pinned object
						result = NativeMethods.VRayAEC_Scene_SetValue(scene.NativeHandle, paramId, Type, handle.AddrOfPinnedObject(), Size);
						handle.Free();
						break;
					}
			}
			// The scene will transform the value, so we need to refetch it back
			if(result && refetch) {
				Type = NativeMethods.VRayAEC_Scene_Value(scene.NativeHandle, paramId, out var data, out var lc);
				value = Parse(Type, data, lc, out var _result);
			}
			return result;
		}

		/// <summary>
		/// Copies the native data into a new managed object, so nothing keeps the native pointer
		/// afterwards. By operator precedence the guard reads (a list type with a negative count)
		/// or a null pointer, and either gives null with result false. Scalar types ignore lc.
		/// </summary>
		private static object Parse(ValueTypes type, IntPtr src, int lc, out bool result) {
			result = false;
			if((type & ValueTypes.List) != 0 && lc < 0 || src == IntPtr.Zero)
				return null;
			result = true;
			switch(type) {
				case ValueTypes.Int: return Marshal.ReadInt32(src);
				case ValueTypes.Float: {
						var fa = new float[1];
						Marshal.Copy(src, fa, 0, fa.Length);
						return fa[0];
					}
				case ValueTypes.String: return Util.FromUTF8(src);
				case ValueTypes.Float3:
				case ValueTypes.Float4:
				case ValueTypes.Float9:
				case ValueTypes.Float12: {
						int nc = NumComponents(type);
						var fa = new float[nc];
						Marshal.Copy(src, fa, 0, fa.Length);
						return fa;
					}
				case ValueTypes.IntList: {
						var ia = new int[lc];
						Marshal.Copy(src, ia, 0, ia.Length);
						return ia;
					}
				case ValueTypes.FloatList:
				case ValueTypes.Float3List:
				case ValueTypes.Float4List:
				case ValueTypes.Float9List:
				case ValueTypes.Float12List: {
						int nc = NumComponents(type);
						// Reads lc elements of nc floats each, so a Float4List with lc 3 copies 12
						// floats.
						var fa = new float[lc * nc];
						Marshal.Copy(src, fa, 0, fa.Length);
						return fa;
					}
				// The strings lie back to back, each null-terminated, and the pointer advances by
				// the reported length plus one for the terminator. result is true only when all lc
				// strings were read.
				case ValueTypes.StringList: {
						var sl = new List<string>();
						for(int i = 0; i < lc && src != IntPtr.Zero; i++) {
							sl.Add(Util.FromUTF8(src, out var len));
							src += len + 1;
						}
						result = sl.Count == lc;
						return sl.ToArray();
					}
			}
			// Types not handled above, such as None, give null and false.
			result = false;
			return null;
		}

		/// <summary>
		/// Maps a component count to a float type: nc 0 and 1 both mean Float, and any unlisted
		/// count gives None. An lc of 0 or more adds the List flag, while -1 keeps the single form.
		/// </summary>
		private static ValueTypes MakeFloatType(int nc, int lc) {
			ValueTypes vt;
			switch(nc) {
				case 0:
				case 1: vt = ValueTypes.Float; break;
				case 3: vt = ValueTypes.Float3; break;
				case 4: vt = ValueTypes.Float4; break;
				case 9: vt = ValueTypes.Float9; break;
				case 12: vt = ValueTypes.Float12; break;
				default: return ValueTypes.None;
			}
			if(lc >= 0)
				vt |= ValueTypes.List;
			return vt;
		}

		#endregion // Various utility methods
	}
}
