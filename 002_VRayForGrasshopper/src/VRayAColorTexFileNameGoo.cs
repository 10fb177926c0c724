/*
 * Holds exactly one of four kinds of material input (a colour, a number, an image file path or a
 * texture) and records which one in the state field. Every typed setter funnels through State, and
 * State clears the fields of the other kinds. Casting routes loose inputs such as text, colours,
 * numbers and textures to the matching setter, and text is tried first as a colour, then as a
 * number, then as a path. Write and Read persist the state and the value fields. The AddToRenderer
 * and UpdateRenderer overloads that take a goo return either a plain value or a texture plugin,
 * depending on the state.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using VRay;
using VRay.Plugins;
using GH_IO.Serialization;

namespace VRayForGrasshopper
{
    public class VRayAColorTexFileNameGoo : VRayGoo
    {
        /// <summary>
        /// None marks an empty, invalid value. It is the default when no setter has run, for
        /// example after the parameterless constructor.
        /// </summary>
        public enum States
        {
            None,
            FileName,
            AColor,
            Texture,
            Float
        }


        private States state;
        private Color4f color = Color4f.Empty;
        private string fileName = "";
        private VRayTextureGoo texture;
        private float fltValue = 0.0f;


        public VRayAColorTexFileNameGoo() : base(null)
        {
        }

        /// <summary>
        /// Component-owned instances start as opaque gray rather than None, so a freshly created
        /// input is already valid.
        /// </summary>
        public VRayAColorTexFileNameGoo(GH_ActiveObject component, int iteration = 0) : base(component, iteration)
        {
            Color = new Color4f(System.Drawing.Color.Gray); // this will also set the state to AColor
        }

        public VRayAColorTexFileNameGoo(System.Drawing.Color color) : base(null)
        {
            Color = new Color4f(color); // this will also set the state to AColor
        }

        public VRayAColorTexFileNameGoo(Color4f color) : base(null)
        {
            Color = color; // this will also set the state to AColor
        }

        public VRayAColorTexFileNameGoo(VRay.AColor clr) : base(null)
        {
            // VRay.AColor is reordered into Color4f.FromArgb's alpha-first argument order.
            Color = Color4f.FromArgb(clr.Alpha, clr.R, clr.G, clr.B); // this will also set the state to AColor
        }

        public VRayAColorTexFileNameGoo(VRay.Color clr) : base(null)
        {
            // VRay.Color carries no alpha, so alpha is fixed at 1.0, which means opaque.
            Color = Color4f.FromArgb(1.0f, clr.R, clr.G, clr.B); // this will also set the state to AColor
        }

        public VRayAColorTexFileNameGoo(string fileName) : base(null)
        {
            FileName = fileName;
        }

        public VRayAColorTexFileNameGoo(float flt) : base(null)
        {
            Float = flt;
        }

        public override bool CastFrom(object source)
        {
            // Order matters here because string implements IConvertible. Text has to be caught
            // before the IConvertible branch, or it would be forced through ToSingle instead of
            // being parsed as a colour, number or path. Likewise, GH_Number is unwrapped before
            // the generic fallback.
            if (source is GH_String)
                FromString((source as GH_String).Value);
            else if (source is string)
                FromString(source as string);
            else if (source is GH_Colour)
                Color = new Color4f((source as GH_Colour).Value);
            else if (source is System.Drawing.Color)
            {
                System.Drawing.Color tmp = (System.Drawing.Color)source;
                Color = new Color4f(tmp);
            }
            else if (source is VRay.Color)
            {
                var tmpVRayColor = (VRay.Color)source;
                Color = new VRayAColorTexFileNameGoo(tmpVRayColor).Color;
            }
            else if (source is VRay.AColor)
            {
                var tmpVRayAColor = (VRay.AColor)source;
                Color = new VRayAColorTexFileNameGoo(tmpVRayAColor).Color;
            }
            else if (source is VRayTextureGoo)
                Texture = source as VRayTextureGoo;
            else if (source is GH_Number)
                Float = (float)(source as GH_Number).Value;
            else if (source is IConvertible)
                Float = (source as IConvertible).ToSingle(System.Globalization.CultureInfo.InvariantCulture);
            else
                MakeInvalid();

            // If FromString parses nothing, the state is left untouched, so the result reflects
            // whatever state the instance already had.
            return IsValid;
        }

        /// <summary>
        /// Returns true only for combinations the current state can answer. Any other target type,
        /// or a state mismatch such as asking for a colour from a file path, falls through to
        /// default(Q) and false.
        /// </summary>
        public override bool CastTo<Q>(out Q target)
        {
            Type targType = typeof(Q);
            if (targType == typeof(System.Drawing.Color))
            {
                if (State == States.AColor)
                {
                    target = (Q)(object)Color.AsSystemColor();
                    return true;
                }
            }
            else if (targType == typeof(string))
            {
                // Strings always succeed. A file path is returned raw, and every other state uses
                // its ToString text.
                if (State == States.FileName)
                    target = (Q)(object)FileName;
                else
                    target = (Q)(object)ToString();
                return true;
            }
            else if (targType == typeof(float))
            {
                if (State == States.Float)
                {
                    target = (Q)(object)Float;
                    return true;
                }
                else if (State == States.AColor)
                {
                    // A colour asked for as a float yields its L value, so colour inputs can still
                    // feed number targets.
                    target = (Q)(object)Color.L;
                    return true;
                }
            }

            target = default(Q);
            return false;
        }

        public override IGH_GooProxy EmitProxy()
        {
            return new VRayAColorTexFileNameProxy(this);
        }


        public override bool Write(GH_IWriter writer)
        {
            // All four value fields are written whatever the state. The fields of inactive kinds
            // hold the cleared defaults that the State setter left there.
            writer.SetInt32("State", (int)state);
            writer.SetDoubleArray("AColor2", new double[] { color.R, color.G, color.B, color.A });
            writer.SetString("FileName", fileName);
            writer.SetSingle("Float", fltValue);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            // The current state is the fallback if the key is missing. Fields are assigned
            // directly rather than through the setters, so loading does not trigger the clearing
            // logic.
            int tempMode = (int)state;
            if (reader.TryGetInt32("State", ref tempMode))
                state = (States)tempMode;
            // Write keeps no texture, so a saved Texture state comes back empty.
            if (state == States.Texture && texture == null)
                state = States.None;

            // "AColor2" stores float components. Data saved under the older "AColor" key is read
            // as a System.Drawing.Color instead. If neither key exists, the colour becomes the
            // default System.Drawing.Color converted to Color4f.
            if (reader.ItemExists("AColor2"))
            {
                var array = reader.GetDoubleArray("AColor2");
                color = new Color4f((float)array[0], (float)array[1], (float)array[2], (float)array[3]);
            }
            else
            {
                System.Drawing.Color tempColor = new System.Drawing.Color();
                reader.TryGetDrawingColor("AColor", ref tempColor);
                color = new Color4f(tempColor);
            }

            reader.TryGetString("FileName", ref fileName);
            reader.TryGetSingle("Float", ref fltValue);

            return base.Read(reader);
        }

        public override bool IsValid
        {
            get { return State != States.None; }
        }

        public override string TypeName
        {
            get { return "AColorTex"; }
        }

        public override string TypeDescription
        {
            get { return "Color or texture File Name"; }
        }

        public override IGH_Goo Duplicate()
        {
            // The object initializer runs after the constructor has set the colour to gray and the
            // state to AColor. Writing the private fields directly then replaces all of it with
            // this instance's values, without any clearing.
            return new VRayAColorTexFileNameGoo(Owner, m_iteration) { state = State, fileName = FileName, color = Color, texture = Texture, fltValue = Float };
        }

        public override string ToString()
        {
            switch(State)
            {
                case States.AColor:
                    // Channels are scaled to 0–255 and truncated, so R = 1.0 and G = 0.5 print as
                    // "255, 127". Alpha is appended in parentheses only when it is not exactly
                    // 1.0, giving the "r, g, b (a)" form that ParseColor reads back.
                    if (color.A == 1.0f)
                        return $"{(int)(color.R * 255.0f):D}, {(int)(color.G * 255.0f):D}, {(int)(color.B * 255.0f):D}";
                    else
                        return $"{(int)(color.R * 255.0f):D}, {(int)(color.G * 255.0f):D}, {(int)(color.B * 255.0f):D} ({(int)(color.A * 255.0f):D})";
                case States.FileName:
                    return fileName;
                case States.Texture:
                    return texture.ToString();
                case States.Float:
                    return fltValue.ToString();
                default:
                    return "Not Set";
            }
        }

        /// <summary>
        /// A bare integer such as "200" parses as a colour first (red 200, green 0, blue 0,
        /// opaque). Only text that fails the colour parse, such as "0.5", becomes a Float. A path
        /// is tried last.
        /// </summary>
        void FromString(string @in)
        {
            Color4f oColor;
            if (ParseColor(@in, out oColor))
            {
                Color = oColor;
            }
            else if (ParseFloat(@in, out float oFloat))
            {
                Float = oFloat;
            }
            else if (ParseName(@in, out string oFileName))
            {
                FileName = oFileName;
            }
        }

        public void MakeInvalid()
        {
            State = States.None;
        }


        public string FileName
        {
            get { return fileName; }
            // Each typed setter stores its value and then assigns State, whose setter clears the
            // fields that belong to the other kinds.
            set
            {
                fileName = value;
                State = States.FileName;
            }
        }

        public Color4f Color
        {
            get { return color; }
            set
            {
                color = value;
                State = States.AColor;
            }
        }

        public VRayTextureGoo Texture
        {
            get { return texture; }
            set
            {
                texture = value;
                State = States.Texture;
            }
        }

        public float Float
        {
            get { return fltValue; }
            set
            {
                fltValue = value;
                State = States.Float;
            }
        }

        public States State
        {
            get { return state; }
            // Keeps only the field belonging to the new state and resets the rest. For example,
            // switching to FileName empties the colour, drops the texture and zeroes the float.
            // None resets all four.
            set
            {
                state = value;
                switch (value)
                {
                    case States.None:
                        fileName = "";
                        color = Color4f.Empty;
                        texture = null;
                        fltValue = 0.0f;
                        break;
                    case States.AColor:
                        fileName = "";
                        texture = null;
                        fltValue = 0.0f;
                        break;
                    case States.FileName:
                        color = Color4f.Empty;
                        texture = null;
                        fltValue = 0.0f;
                        break;
                    case States.Texture:
                        color = Color4f.Empty;
                        fileName = "";
                        fltValue = 0.0f;
                        break;
                    case States.Float:
                        color = Color4f.Empty;
                        fileName = "";
                        texture = null;
                        break;
                }
            }
        }

        public override void AddToRenderer(VRayRenderer renderer, PluginRegister register)
        {
            throw new System.InvalidOperationException("You shall not call this method, but the one bellow");
        }

        /// <summary>
        /// The return type depends on the state: a VRay.Color for colours, a float for numbers, a
        /// texture plugin for file names and textures, and null for None. Callers must inspect the
        /// result before assigning it to a plugin property.
        /// </summary>
        public object AddToRenderer(VRayRenderer renderer, PluginRegister register, VRayGoo goo, string property = "", bool wrapCombineFloat = false)
        {
            switch (state)
            {
                case States.AColor:
                    return (VRay.Color)VRayGlobal.ToVRay(color);
                case States.FileName:
                    // Plugins are keyed by the property name. The bitmap buffer takes the key
                    // "property/bitmap" and the TexBitmap takes the bare property key, so each
                    // material slot gets its own pair.
                    var bmp = goo.FetchPlugin<BitmapBuffer>(renderer, register, $"{property}/bitmap");
                    bmp.TransferFunction = 2;
                    bmp.File = fileName;
                    var tex = goo.FetchPlugin<TexBitmap>(renderer, register, property);
                    tex.Bitmap = bmp;
                    if (wrapCombineFloat)
                        return WrapTexCombineFloat(renderer, register, goo, tex, property);
                    
                    return tex;
                        
                case States.Texture:
                    // The wrapped texture registers its own plugins first, and then its principal
                    // plugin is taken as the texture to return or wrap.
                    texture.AddToRenderer(renderer, register);
                    var tex2 = texture.GetPrincipalPlugin(renderer);
                    if (wrapCombineFloat)
                        return WrapTexCombineFloat(renderer, register, texture, tex2, property);
                    return tex2;
                case States.Float:
                    return fltValue;
                default:
                    return null;
            }
        }
        public override void UpdateRenderer(VRayRenderer renderer, PluginRegister register)
        {
            throw new System.InvalidOperationException("You shall not call this method, but the one bellow");
        }

        /// <summary>
        /// Plain values and file-backed textures are rebuilt by rerunning AddToRenderer with the
        /// same keys. Only the Texture state delegates to the texture's own update path.
        /// </summary>
        public object UpdateRenderer(VRayRenderer renderer, PluginRegister register, VRayGoo goo, string property = "", bool wrapCombineFloat = false)
        {
            switch (state)
            {
                case States.FileName:
                case States.AColor:
                case States.Float:
                    return AddToRenderer(renderer, register, goo, property, wrapCombineFloat);                    
                case States.Texture:
                    texture.UpdateRenderer(renderer, register);
                    var tex = texture.GetPrincipalPlugin(renderer);
                    if (wrapCombineFloat)
                        tex = WrapTexCombineFloat(renderer, register, texture, tex, property);
                    return tex;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Wraps a colour texture in a float-producing plugin stored under "property_combine". The
        /// texture multiplier is fixed at 1 and the constant value at 0.
        /// </summary>
        static private TexCombineFloat WrapTexCombineFloat(VRayRenderer renderer, PluginRegister register, VRayGoo goo, Plugin tex, string property)
        {
            var texMul = goo.FetchPlugin<TexCombineFloat>(renderer, register, $"{property}_combine");
            texMul.Texture = tex;
            texMul.TextureMultiplier = 1.0f;
            texMul.Value = 0.0f;
            return texMul;
        }

        static private bool ParseFloat(string @in, out float oFloat)
        {
            float f = 0;
            // The parsing itself is left to VRayGlobal.ParseFloat. On failure the out value is
            // forced to 0.
            if (VRayGlobal.ParseFloat(@in, out f))
            {
                oFloat = f;
                return true;
            }

            oFloat = 0;
            return false;
        }

        static private bool ParseName(string @in, out string oFileName)
        {
            try
            {
                // Any text that GetFullPath accepts is treated as a file name and made absolute.
                // Only an exception from it rejects the input.
                string fileName = System.IO.Path.GetFullPath(@in);
                oFileName = fileName;
                return true;
            }
            catch(Exception)
            {
                oFileName = null;
                return false;
            }
        }

        static private bool ParseColor(string @in, out Color4f oColor)
        {
            // Known colour names such as "Red" win before any numeric parse.
            System.Drawing.Color namedColor = System.Drawing.Color.FromName(@in);
            if (namedColor.IsKnownColor)
            {
                oColor = new Color4f(namedColor);
                return true;
            }

            oColor = default(Color4f);

            // Normalises the ToString format. "255, 128, 0 (64)" becomes "255,128,0,,64", and
            // splitting with empty entries removed gives four parts.
            @in = @in.Replace('(', ',');
            @in = @in.Replace(" ", "");
            @in = @in.Replace(")", "");

            string[] rgbaStr = @in.Split(new char[] { ',' }, 4, StringSplitOptions.RemoveEmptyEntries);
            int args = rgbaStr.Length;
            if (args == 0)
                return false;

            // Missing channels keep these defaults. "255,128" therefore gives blue 0 and an opaque
            // alpha of 255.
            int r = 0;
            int g = 0;
            int b = 0;
            int a = 255;

            if(!Int32.TryParse(rgbaStr[0], out r))
                return false;
            if (args > 1 && !Int32.TryParse(rgbaStr[1], out g))
                return false;
            if (args > 2 && !Int32.TryParse(rgbaStr[2], out b))
                return false;
            if (args > 3 && !Int32.TryParse(rgbaStr[3], out a))
                return false;

            // Values are divided by 255 without clamping. For example, (255,128,0,64) gives about
            // (1.0, 0.502, 0, 0.251).
            oColor = new Color4f(r / 255.0f, g / 255.0f, b / 255.0f, a / 255.0f);

            return true;
        }

        public override void FillActiveComponents(Dictionary<Guid, HashSet<int>> componentIterations)
        {
            // Only a texture can depend on other components, so the other states contribute
            // nothing.
            if (State == States.Texture
                && Texture != null)
                Texture.FillActiveComponents(componentIterations);
        }

        public override IEnumerable<object> EnumParamHashSources
        {
            get
            {
                // Every field, and the state itself, is part of the sequence, so changing any of
                // them, or only the kind, changes what is enumerated.
                yield return color;
                yield return fileName;
                yield return texture;
                yield return fltValue;
                yield return state;
            }
        }
    }
}
