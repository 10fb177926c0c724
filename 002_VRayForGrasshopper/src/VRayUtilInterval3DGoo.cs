/*
 * Wraps a three-axis domain (UVWInterval) as Grasshopper data so it can flow between components
 * and be checked, converted, shown, saved and edited. Incoming values pass through CastFrom, which
 * accepts 3D, 2D and 1D domains in both raw and goo form and fills any missing axis with the
 * zero-length interval 0 to 0. CastTo hands the value back out. Write and Read store the three
 * axes under the keys U, V and W, and the two must stay in step. EmitProxy returns the nested
 * GH_Interval3DProxy, whose setters never change an axis in place but rebuild the whole value from
 * the edited end and the two untouched axes, and whose middles, lengths and signed volume are read
 * from the current value on every access.
 */
using System;
using System.ComponentModel;
using Rhino.Geometry;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using GH_IO.Serialization;

namespace VRayForGrasshopper
{
    /// <summary>
    /// Domain<sup>3</sup> Type
    /// </summary>
    public class VRayUtilInterval3DGoo : GH_Goo<UVWInterval>
    {
        /// <summary>
        /// Public Constructor
        /// </summary>
        public VRayUtilInterval3DGoo() { }
        /// <summary>
        /// Public Constructor
        /// </summary>
        /// <param name="uv">Initializing Domain</param>
        public VRayUtilInterval3DGoo(UVWInterval uv)
        {
            // Stores the domain as given with no validity check, so an invalid domain is kept and
            // only shows up later through IsValid and ToString.
            this.Value = uv;
        }
        /// <summary>
        /// Public Constructor
        /// </summary>
        /// <param name="other">Intializing instance of 3D Domain for copy</param>
        public VRayUtilInterval3DGoo(VRayUtilInterval3DGoo other)
        {
            // Duplicate and DuplicateInterval both come through here; other must not be null,
            // since its Value is read directly.
            this.Value = other.Value;
        }
        /// <summary>
        /// VALID if U, V and W intervals are valid
        /// </summary>
        public override bool IsValid
        {
            // ToString relies on this to choose between the formatted bounds and its fixed invalid
            // message.
            get { return this.Value.IsValid; }
        }
        /// <summary>
        /// Invalid Reason
        /// </summary>
        public override string IsValidWhyNot
        {
            get
            {
                // Checks the axes in the order U, V, W and returns the first message found, so
                // when several axes are bad only the earliest is reported; an empty string means
                // no axis gave a reason.
                string text = GH_Format.FormatIntervalValidity(this.m_value.U, "Domain.U", false, false);
                if (!string.IsNullOrEmpty(text)) return text;
                text = GH_Format.FormatIntervalValidity(this.m_value.V, "Domain.V", false, false);
                if (!string.IsNullOrEmpty(text)) return text;
                text = GH_Format.FormatIntervalValidity(this.m_value.W, "Domain.W", false, false);
                if (!string.IsNullOrEmpty(text)) return text;
                return string.Empty;
            }
        }
        /// <summary>
        /// TypeDescription - 3D numeric domain
        /// </summary>
        public override string TypeDescription
        {
            get { return "3D numeric domain"; }
        }
        /// <summary>
        /// Name or Nickname for this type.
        /// </summary>
        public override string TypeName
        {
            get { return "Domain³"; }
        }
        /// <summary>
        /// Attempt to cast the goo type from any data. 
        /// 
        /// The Interval3D Goo knows how to fetch its value from:
        ///  - Domain (1D, 2D and 3D)
        ///  - Grasshopper Numeric Domains
        /// </summary>
        /// <param name="source">Source object, do not modify!</param>
        /// <returns>True on success</returns>
        public override bool CastFrom(object source)
        {
            // Null is refused before any type test, so the branches below never see it.
            if (source == null) { return false; }
            // Raw RhinoCommon types are tested before the goo wrappers; each branch sets Value and
            // returns at once, so the first match wins.
            if (source is UVWInterval)
            {
                var uvw = (UVWInterval)source;
                this.Value = uvw;
                return true;
            }
            if (source is UVInterval)
            {
                var uv = (UVInterval)source;
                // A 2D domain keeps its U and V and gets 0 to 0 as W; for example U 0 to 2 and V 1
                // to 3 become u 0 to 2, v 1 to 3, w 0 to 0.
                this.Value = new UVWInterval(uv.U, uv.V, new Interval(0.0, 0.0));
                return true;
            }
            if (source is Interval)
            {
                var i = (Interval)source;
                // A 1D domain fills U only; V and W are both set to 0 to 0, so an interval 2 to 5
                // yields a domain whose volume is 3 × 0 × 0 = 0.
                this.Value = new UVWInterval(i, new Interval(0.0, 0.0), new Interval(0.0, 0.0));
                return true;
            }
            if (source is VRayUtilInterval3DGoo)
            {
                var goo = source as VRayUtilInterval3DGoo;
                // Builds a fresh UVWInterval from the other goo's three axes rather than storing
                // that goo's value object.
                this.Value = new UVWInterval(goo.Value.U, goo.Value.V, goo.Value.W);
                return true;
            }
            if (source is GH_Interval2D)
            {
                var goo = source as GH_Interval2D;
                // Goo-wrapped 2D domains follow the same padding rule as raw UVInterval, with W
                // set to 0 to 0.
                this.Value = new UVWInterval(goo.Value.U, goo.Value.V, new Interval(0.0, 0.0));
                return true;
            }
            if (source is GH_Interval)
            {
                var goo = source as GH_Interval;
                // Goo-wrapped 1D domains follow the same rule as raw Interval, with V and W set to
                // 0 to 0.
                this.Value = new UVWInterval(goo.Value, new Interval(0.0, 0.0), new Interval(0.0, 0.0));
                return true;
            }
            // Every other type, including plain numbers, is refused and Value is left as it was.
            return false;
        }
        /// <summary>
        /// Attempt to cast this instance to some native C# type.
        /// 
        /// Only targets that a UVWInterval can be assigned to are supported.
        /// </summary>
        /// <param name="target">Target object, can be null</param>
        /// <returns>True on success, false on failure.</returns>
        public override bool CastTo<T>(ref T target)
        {
            // T may be UVWInterval itself or any type it is assignable to, such as object; the
            // detour through object is what allows the cast to an unconstrained T.
            if (typeof(T).IsAssignableFrom(typeof(UVWInterval)))
            {
                object value = this.Value;
                target = (T)value;
                return true;
            }
            // A narrower or unrelated target such as Interval or UVInterval leaves target
            // untouched and returns false.
            return false;
        }
        /// <summary>
        /// Duplicate this instance.
        /// </summary>
        /// <returns>Duplicated 3D domain</returns>
        public override IGH_Goo Duplicate()
        {
            // Goes through the copy constructor, so the duplicate starts with this instance's
            // Value.
            return new VRayUtilInterval3DGoo(this);
        }
        /// <summary>
        /// Duplicate this instance.
        /// </summary>
        /// <returns>Duplicated 3D domain</returns>
        public VRayUtilInterval3DGoo DuplicateInterval()
        {
            // Typed twin of Duplicate that spares callers a cast from IGH_Goo.
            return new VRayUtilInterval3DGoo(this);
        }
        /// <summary>
        /// EmitProxy for this object
        /// </summary>
        /// <returns>Proxy to access the value</returns>
        public override IGH_GooProxy EmitProxy()
        {
            // The proxy keeps this goo as its Owner, so every edit made through the proxy replaces
            // this instance's Value directly.
            return new GH_Interval3DProxy(this);
        }
        /// <summary>
        /// Read goo from serializer
        /// </summary>
        /// <param name="reader">Serialization reader</param>
        /// <returns>True on success, false on failure</returns>
        public override bool Read(GH_IReader reader)
        {
            // Reads the same three keys that Write stores; the method returns true whenever these
            // three reads complete.
            var u = reader.GetInterval1D("U");
            var v = reader.GetInterval1D("V");
            var w = reader.GetInterval1D("W");
            // Each stored pair's a becomes the start and b the end of its axis, in that order.
            this.Value = new UVWInterval(new Interval(u.a, u.b), new Interval(v.a, v.b), new Interval(w.a, w.b));
            return true;
        }
        /// <summary>
        /// String representation of this instance.
        /// </summary>
        /// <returns>3D Domain string representation</returns>
        public override string ToString()
        {
            // An invalid value is never formatted, so the bounds of a broken domain do not appear
            // in the text.
            if (!(IsValid))
            {
                return "Invalid Domain³";
            }
            // Produces text of the form u:{…} v:{…} w:{…}, with each axis formatted by
            // GH_Format.FormatInterval.
            return "u:{" + GH_Format.FormatInterval(Value.U) + "} v:{" + GH_Format.FormatInterval(Value.V) + "} w:{" +GH_Format.FormatInterval(Value.W) + "}";
        }
        /// <summary>
        /// Write the goo to a serializer
        /// </summary>
        /// <param name="writer">Serialization writer</param>
        /// <returns>True on success, false on failure</returns>
        public override bool Write(GH_IWriter writer)
        {
            // Min and Max are stored rather than start and end, so direction is not kept: a U axis
            // running 5 to 2 is written as 2 to 5 and comes back increasing after Read.
            writer.SetInterval1D("U", new GH_IO.Types.GH_Interval1D(Value.U.Min, Value.U.Max));
            writer.SetInterval1D("V", new GH_IO.Types.GH_Interval1D(Value.V.Min, Value.V.Max));
            writer.SetInterval1D("W", new GH_IO.Types.GH_Interval1D(Value.W.Min, Value.W.Max));
            return true;
        }

        /// <summary>
        /// Proxy for <see cref="VRayUtilInterval3DGoo"/>.
        /// </summary>
        public class GH_Interval3DProxy : GH_GooProxy<VRayUtilInterval3DGoo>
        {
            /// <summary>
            /// Create a new proxy from Interval3D
            /// </summary>
            /// <param name="nValue">Goo container</param>
            public GH_Interval3DProxy(VRayUtilInterval3DGoo nValue) : base(nValue){ }

            /// <summary>
            /// Minimum value in U. The maximum value in U must be larger than or equal to this value.
            /// </summary>
            [Description("Start of domain in U direction"), Category("U Domain"), RefreshProperties(RefreshProperties.All)]
            public double U0 { get => Owner.Value.U0; set => Owner.Value = new UVWInterval(new Interval(value, Owner.Value.U1), Owner.Value.V, Owner.Value.W); }

            /// <summary>
            /// Maximum value in U.
            /// </summary>
            [Description("End of domain in U direction"), Category("U Domain"), RefreshProperties(RefreshProperties.All)]
            public double U1 { get => Owner.Value.U1; set => Owner.Value = new UVWInterval(new Interval(Owner.Value.U0, value), Owner.Value.V, Owner.Value.W); }

            /// <summary>
            /// Minimum value in V. The maximum value in V must be larger than, or equal to this value.
            /// </summary>
            [Description("Start of domain in V direction"), Category("V Domain"), RefreshProperties(RefreshProperties.All)]
            public double V0 { get => Owner.Value.V0; set => Owner.Value = new UVWInterval(Owner.Value.U, new Interval(value, Owner.Value.V1), Owner.Value.W); }

            /// <summary>
            /// Maximum value in V.
            /// </summary>
            [Description("End of domain in V direction"), Category("V Domain"), RefreshProperties(RefreshProperties.All)]
            public double V1 { get => Owner.Value.V1; set => Owner.Value = new UVWInterval(Owner.Value.U, new Interval(Owner.Value.V0, value), Owner.Value.W); }

            /// <summary>
            /// Minimum value in W. The maximum value in W must be larger than, or equal to this value.
            /// </summary>
            [Description("Start of domain in W direction"), Category("W Domain"), RefreshProperties(RefreshProperties.All)]
            public double W0 { get => Owner.Value.W0; set => Owner.Value = new UVWInterval(Owner.Value.U, Owner.Value.V, new Interval(value, Owner.Value.W1)); }

            /// <summary>
            /// Maximum value in W.
            /// </summary>
            [Description("End of domain in W direction"), Category("W Domain"), RefreshProperties(RefreshProperties.All)]
            public double W1 { get => Owner.Value.W1; set => Owner.Value = new UVWInterval(Owner.Value.U, Owner.Value.V, new Interval(Owner.Value.W0, value)); }

            /// <summary>
            /// Length of U times the length of V times the length of W
            /// </summary>
            [Description("Signed volume of 3D domain"), Category("Properties")]
            public double Volume => ULength * VLength * WLength;


            /// <summary>
            /// The middle of the numeric domain in the U direction
            /// </summary>
            [DisplayName("Middle"), Description("Middle of numeric domain"), Category("U Properties")]
            public double UMiddle => Owner.Value.U.Mid;

            /// <summary>
            /// The length of the numeric domain in the U direction
            /// </summary>
            [DisplayName("Length"), Description("Length of numeric domain"), Category("U Properties")]
            public double ULength => Owner.Value.U.Length;

            /// <summary>
            /// Gets or sets an indication of whether the numeric domain is increasing. 
            /// </summary>
            [DisplayName("IsIncreasing"), Description("Increasing interval bounds"), Category("U Properties")]
            public bool UIsIncreasing { get => Owner.Value.U.IsIncreasing; set { var interval = Owner.Value.U; interval.MakeIncreasing(); if (!value) interval.Swap(); Owner.Value = new UVWInterval(interval, Owner.Value.V, Owner.Value.W); } }

            /// <summary>
            /// IsNormalized is true when the distance between the min and max is 1.0.
            /// </summary>
            [DisplayName("IsNormalized"), Description("Increasing interval bounds"), Category("U Properties")]
            public bool UIsNormalized { get => ULength == 1.0; set { if(value) Owner.Value = new UVWInterval(new Interval(U0, U0 + 1.0), Owner.Value.V, Owner.Value.W); } }


            /// <summary>
            /// The middle of the numeric domain in the V direction
            /// </summary>
            [DisplayName("Middle"), Description("Middle of numeric domain"), Category("V Properties")]
            public double VMiddle => Owner.Value.V.Mid;

            /// <summary>
            /// The length of the numeric domain in the V direction
            /// </summary>
            [DisplayName("Length"), Description("Length of numeric domain"), Category("V Properties")]
            public double VLength => Owner.Value.V.Length;

            /// <summary>
            /// Gets or sets an indication of whether the numeric domain is increasing. 
            /// </summary>
            [DisplayName("IsIncreasing"), Description("Increasing interval bounds"), Category("V Properties")]
            public bool VIsIncreasing { get => Owner.Value.V.IsIncreasing; set { var interval = Owner.Value.V; interval.MakeIncreasing(); if (!value) interval.Swap(); Owner.Value = new UVWInterval(Owner.Value.U, interval, Owner.Value.W); } }

            /// <summary>
            /// IsNormalized is true when the distance between the min and max is 1.0.
            /// </summary>
            [DisplayName("IsNormalized"), Description("Increasing interval bounds"), Category("V Properties")]
            public bool VIsNormalized { get => VLength == 1.0; set { if (value) Owner.Value = new UVWInterval(Owner.Value.U, new Interval(V0, V0 + 1.0), Owner.Value.W); } }

            /// <summary>
            /// The middle of the numeric domain in the W direction
            /// </summary>
            [DisplayName("Middle"), Description("Middle of numeric domain"), Category("W Properties")]
            public double WMiddle => Owner.Value.W.Mid;

            /// <summary>
            /// The length of the numeric domain in the W direction
            /// </summary>
            [DisplayName("Length"), Description("Length of numeric domain"), Category("W Properties")]
            public double WLength => Owner.Value.W.Length;


            /// <summary>
            /// Gets or sets an indication of whether the numeric domain is increasing. 
            /// </summary>
            [DisplayName("IsIncreasing"), Description("Increasing interval bounds"), Category("W Properties")]
            public bool WIsIncreasing { get => Owner.Value.W.IsIncreasing; set { var interval = Owner.Value.W; interval.MakeIncreasing(); if (!value) interval.Swap(); Owner.Value = new UVWInterval(Owner.Value.U, Owner.Value.V, interval); } }
            /// <summary>
            /// IsNormalized is true when the distance between the min and max is 1.0.
            /// </summary>
            [DisplayName("IsNormalized"), Description("Increasing interval bounds"), Category("W Properties")]
            public bool WIsNormalized { get => WLength == 1.0; set { if (value) Owner.Value = new UVWInterval(Owner.Value.U, Owner.Value.V, new Interval(W0, W0 + 1.0)); } }
        }
    }
}
