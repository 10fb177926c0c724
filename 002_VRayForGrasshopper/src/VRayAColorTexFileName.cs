/*
 * Holds a colour, a file name, a texture goo or a float, with State naming which one is live.
 * Setting a value through its property switches State, and the State setter resets the other
 * fields to their empty values. AddToRenderer and UpdateRenderer turn the live value into a
 * colour, a float, or a texture plugin, optionally wrapped in a TexCombineFloat. Write and Read
 * persist the value through Grasshopper's archive.
 */
using Grasshopper;
using GH_IO.Serialization;
using System.Drawing;
using System.IO;
using Rhino.Display;
using System.Windows.Forms;

namespace VRayForGrasshopper
{
  public class VRayAColorTexFileName
  {
    public enum States
    {
      None,
      FileName,
      AColor,
      Texture,
      Float
    };

    /// <summary>
    /// A new value starts in the AColor state with an empty colour.
    /// </summary>
    public VRayAColorTexFileName()
    {
      m_state = States.AColor;
      m_color = Rhino.Display.Color4f.Empty;
      m_texture = null;
      m_fileName = "";
      m_fltValue = 0.0f;
    }

    /// <summary>
    /// Copies the texture reference, so both instances share one goo.
    /// </summary>
    public VRayAColorTexFileName(VRayAColorTexFileName other)
    {
      m_color = other.m_color;
      m_fileName = other.m_fileName;
      m_state = other.m_state;
      m_fltValue = other.m_fltValue;
      m_texture = other.m_texture;
    }

    /// <summary>
    /// Goes through the Color setter, which sets State to AColor and clears the other fields.
    /// </summary>
    public VRayAColorTexFileName(Color clr)
    {
      Color = new Rhino.Display.Color4f(clr);
    }

    public VRayAColorTexFileName(VRay.AColor clr)
    {
      Color = Rhino.Display.Color4f.FromArgb(clr.Alpha, clr.R, clr.G, clr.B);
    }

    /// <summary>
    /// V-Ray Color has no alpha channel, so alpha is fixed at 1.
    /// </summary>
    public VRayAColorTexFileName(VRay.Color clr)
    {
      Color = Rhino.Display.Color4f.FromArgb(1.0f, clr.R, clr.G, clr.B);
    }

    public VRayAColorTexFileName(string fileName)
    {
      FileName = fileName;
    }

    public VRayAColorTexFileName(float flt)
    {
      Float = flt;
    }

    public void MakeInvalid()
    {
      State = States.None;
    }

    public string FileName
    {
      get
      {
        return m_fileName;
      }
      set
      {
        m_fileName = value;
        State = States.FileName;
      }
    }

    public Rhino.Display.Color4f Color
    {
      get
      {
        return m_color;
      }
      set
      {
        m_color = value;
        State = States.AColor;
      }
    }

    public VRayTextureBitmapGoo Texture
    {
      get
      {
        return m_texture;
      }
      set
      {
        m_texture = value;
        State = States.Texture;
      }
    }

    public float Float
    {
      get
      {
        return m_fltValue;
      }
      set
      {
        m_fltValue = value;
        State = States.Float;
      }
    }

    /// <summary>
    /// Setting State to the value it already has still clears the other fields; None also clears
    /// the colour.
    /// </summary>
    public States State
    {
      get
      {
        return m_state;
      }
      set
      {
        m_state = value;

        switch (value)
        {
          case States.None:
            {
              m_fileName = "";
              m_color = Rhino.Display.Color4f.Empty;
              m_texture = null;
              m_fltValue = 0.0f;
            }
            break;

          case States.AColor:
            {
              m_fileName = "";
              m_texture = null;
              m_fltValue = 0.0f;
            }
            break;

          case States.FileName:
            {
              m_color = Rhino.Display.Color4f.Empty;
              m_texture = null;
              m_fltValue = 0.0f;
            }
            break;

          case States.Texture:
            {
              m_color = Rhino.Display.Color4f.Empty;
              m_fileName = "";
              m_fltValue = 0.0f;
            }
            break;

          case States.Float:
            {
              m_color = Rhino.Display.Color4f.Empty;
              m_fileName = "";
              m_texture = null;
            }
            break;
        }
      }
    }

    /// <summary>
    /// Channels are scaled from 0..1 to 0..255 and truncated, and alpha is shown in brackets only
    /// when it is not exactly 1. Example: (1, 0.5, 0, 0.5) prints "255, 127, 0 (127)". None prints
    /// Not Set.
    /// </summary>
    public override string ToString()
    {
      switch (State)
      {
        case States.AColor:
          return m_color.A == 1.0f
              ? string.Format("{0:D}, {1:D}, {2:D}", (int)(m_color.R * 255.0f), (int)(m_color.G * 255.0f), (int)(m_color.B * 255.0f))
              : string.Format("{0:D}, {1:D}, {2:D} ({3:D})", (int)(m_color.R * 255.0f), (int)(m_color.G * 255.0f), (int)(m_color.B * 255.0f), (int)(m_color.A * 255.0f));

        case States.FileName:
          return m_fileName;

        case States.Texture:
          return m_texture.ToString();

        case States.Float:
          return m_fltValue.ToString();
      }

      return "Not Set";
    }

    public override int GetHashCode()
    {
      return VRayGlobal.GetHashCodeFromObjects(m_color.R, m_color.G, m_color.B, m_color.A, m_fileName, m_texture, m_fltValue, m_state);
    }

    /// <summary>
    /// For a file name, goo must be non-null: it supplies a BitmapBuffer named property + "/bitmap"
    /// and a TexBitmap named property through FetchPlugin. For a texture, the goo adds its own
    /// plugins and the result is looked up by TexPluginName. None returns null.
    /// </summary>
    public object AddToRenderer(VRay.VRayRenderer renderer, PluginRegister register, VRayGoo goo = null, string property = "", bool wrapCombineFloat = false)
    {
      switch (m_state)
      {
        case States.AColor:
          return (VRay.Color)VRayGlobal.ToVRayColor(this.m_color);

        case States.FileName:
          {
            var bmp = goo.FetchPlugin<VRay.Plugins.BitmapBuffer>(renderer, register, string.Format("{0}/bitmap", property), true);
            bmp.TransferFunction = 2;
            bmp.File = m_fileName;

            var tex = goo.FetchPlugin<VRay.Plugins.TexBitmap>(renderer, register, property, true);
            tex.Bitmap = bmp;
            return wrapCombineFloat
                ? VRayAColorTexFileName.WrapTexCombineFloat(renderer, register, goo, tex, property)
                : (object)tex;
          }
        case States.Texture:
          {
            m_texture.AddToRenderer(renderer, register);
            var tex = renderer.GetPlugin(m_texture.TexPluginName);
            return wrapCombineFloat
                ? VRayAColorTexFileName.WrapTexCombineFloat(renderer, register, m_texture, tex, property)
                : (object)tex;
          }
        case States.Float:
          return m_fltValue;
      }

      return null;
    }

    /// <summary>
    /// Colours, files and floats are rebuilt through AddToRenderer; only textures go through the
    /// goo's update path before the plugin is looked up again.
    /// </summary>
    public object UpdateRenderer(VRay.VRayRenderer renderer, PluginRegister register, VRayGoo goo = null, string property = "", bool wrapCombineFloat = false)
    {
      switch (m_state)
      {
        default: return null;
        case States.FileName:
        case States.AColor:
        case States.Float: return AddToRenderer(renderer, register, goo, property, wrapCombineFloat);
        case States.Texture: m_texture.UpdateRenderer(renderer, register);
          var tex = renderer.GetPlugin(m_texture.TexPluginName);
          return wrapCombineFloat
              ? VRayAColorTexFileName.WrapTexCombineFloat(renderer, register, m_texture, tex, property)
              : (object)tex;
      }
    }

    /// <summary>
    /// The wrapper is fetched under property + "_combine", and its texture, multiplier and value
    /// are reassigned on every call, so a reused plugin always gets these settings.
    /// </summary>
    private static VRay.Plugins.TexCombineFloat WrapTexCombineFloat(VRay.VRayRenderer renderer, PluginRegister register, VRayGoo goo, VRay.Plugins.Plugin tex, string property)
    {
      var wrapper = goo.FetchPlugin<VRay.Plugins.TexCombineFloat>(renderer, register, string.Format("{0}_combine", property), true);
      wrapper.Texture = tex;
      wrapper.TextureMultiplier = 1.0f;
      wrapper.Value = 0.0f;
      return wrapper;
    }

    public bool Write(GH_IWriter writer)
    {
      writer.SetInt32("State", (int)m_state);
      // The colour is saved as four doubles under AColor2; Read falls back to a drawing colour
      // under AColor when AColor2 is absent.
      writer.SetDoubleArray("AColor2", new double[] { m_color.R, m_color.G, m_color.B, m_color.A });
      writer.SetString("FileName", m_fileName);
      writer.SetSingle("Float", m_fltValue);
      return true;
    }

    /// <summary>
    /// Every key is optional, and a missing State keeps the current one. Fields are assigned
    /// directly, bypassing the State setter, so nothing is cleared while reading.
    /// </summary>
    public bool Read(GH_IReader reader)
    {
      int n = (int)m_state;
      if (reader.TryGetInt32("State", ref n))
      {
        m_state = (States)n;
      }

      if (reader.ItemExists("AColor2"))
      {
        var arr = reader.GetDoubleArray("AColor2");
        m_color = new Rhino.Display.Color4f((float)arr[0], (float)arr[1], (float)arr[2], (float)arr[3]);
      }
      else
      {
        Color clr = new Color();
        reader.TryGetDrawingColor("AColor", ref clr);
        m_color = new Rhino.Display.Color4f(clr);
      }

      reader.TryGetString("FileName", ref m_fileName);
      reader.TryGetSingle("Float", ref m_fltValue);
      return true;
    }

    private States m_state;
    private Rhino.Display.Color4f m_color;
    private string m_fileName;
    private float m_fltValue;
    private VRayTextureBitmapGoo m_texture;
  }
}
