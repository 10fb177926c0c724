/*
 * Exposes a colour-texture-file-name value to Grasshopper's property grid by forwarding each
 * property to the wrapped owner. Colour is shown as 0-255 channel integers and as a System.Drawing
 * colour, next to a float and an image path, and each channel write rebuilds the owner's Color
 * from the current channels. FromString parses text into the owner and then refreshes any open
 * data-editor grid showing this proxy.
 */
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Form = System.Windows.Forms.Form;
using PropertyGrid = System.Windows.Forms.PropertyGrid;

namespace VRayForGrasshopper
{
    /// <summary>
    /// UI wrapper for the [VRayAColorTexFileNameGoo]
    /// </summary>
    internal class VRayAColorTexFileNameProxy : IGH_GooProxy
    {
        private readonly VRayAColorTexFileNameGoo _owner;

        public VRayAColorTexFileNameProxy(VRayAColorTexFileNameGoo owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// RefreshProperties.All makes the grid reread every property after an edit, so the channel
        /// and Colour views stay in step.
        /// </summary>
        [Category("Float"),
         Description("Floating point"),
         RefreshProperties(RefreshProperties.All)]
        public float Float
        {
            get
            {
                return _owner.Float;
            }
            set
            {
                _owner.Float = value;
            }
        }

        [Category("Texture"),
         Description("The image file path"),
         Editor(typeof(GraphicsFileNameEditor), typeof(System.Drawing.Design.UITypeEditor)),
         RefreshProperties(RefreshProperties.All)]
        public string FileName
        {
            get
            {
                return _owner.FileName;
            }
            set
            {
                _owner.FileName = value;
            }
        }

        [Category("Channels"),
         Description("The amount of red as integer"),
         RefreshProperties(RefreshProperties.All)]
        public int Red
        {
            get
            {
                // Channels are stored as 0-1 floats and the cast truncates, so 0.5 reads as 127,
                // not 128.
                return (int)(_owner.Color.R * 255);
            }
            set
            {
                // Only the red channel changes; the integer is divided by 255 as given, so 255
                // maps to 1.0.
                _owner.Color = new Color4f(value / 255f, _owner.Color.G, _owner.Color.B, _owner.Color.A);
            }
        }

        [Category("Channels"),
         Description("The amount of green as integer"),
         RefreshProperties(RefreshProperties.All)]
        public int Green
        {
            get
            {
                return (int)(_owner.Color.G * 255);
            }
            set
            {
                _owner.Color = new Color4f(_owner.Color.R, value / 255f, _owner.Color.B, _owner.Color.A);
            }
        }

        [Category("Channels"),
         Description("The amount of blue as integer"),
         RefreshProperties(RefreshProperties.All)]
        public int Blue
        {
            get
            {
                return (int)(_owner.Color.B * 255);
            }
            set
            {
                _owner.Color = new Color4f(_owner.Color.R, _owner.Color.G, value / 255f, _owner.Color.A);
            }
        }

        [Category("Channels"),
         Description("The amount of transparency as integer"),
         RefreshProperties(RefreshProperties.All)]
        public int Alpha
        {
            get
            {
                return (int)(_owner.Color.A * 255);
            }
            set
            {
                _owner.Color = new Color4f(_owner.Color.R, _owner.Color.G, _owner.Color.B, value / 255f);
            }
        }

        [Category("Colour"),
         Description("The colour itself"),
         RefreshProperties(RefreshProperties.All)]
        public System.Drawing.Color Colour
        {
            get
            {
                return _owner.Color.AsSystemColor();
            }
            set
            {
                _owner.Color = new Color4f(value);
            }
        }

        public string TypeDescription { get { return _owner.TypeDescription; } }
        [Description("Name of target data type")]
        public string TypeName { get { return _owner.TypeName; } }
        [Browsable(false)]
        public IGH_Goo ProxyOwner { get { return _owner; } }
        /// <summary>
        /// Data counts as valid whenever the owner's state is anything but Empty.
        /// </summary>
        [Description("Validity of target data")]
        public bool Valid { get { return _owner.State != VRayAColorTexFileNameGoo.States.None; } }

        [Browsable(false)]
        public string UserString
        {
            get { return _owner.ToString(); }
            // Text written through this property is ignored; parsing goes through FromString.
            set { /* Do nothing */ }
        }

        [Browsable(false)]
        public bool IsParsable => true;

        /// <summary>
        /// Nothing to set up, since all state lives in the owner.
        /// </summary>
        public void Construct() { }
        public string FormatInstance()
        {
            return _owner.ToString();
        }
        public bool FromString(string @in)
        {
            // The owner parses the text first; then the visible persistent-data editors owned by
            // the document editor are searched for a property grid at a fixed place in their
            // control tree.
            _owner.CastFrom(@in);
            var forms = Grasshopper.Instances.DocumentEditor.OwnedForms.ToList();
            foreach (var form in forms)
            {
                if (form.Visible && form is GH_PersistentDataEditor)
                {
                    var grid = form.Controls[0].Controls[1].Controls[0] as PropertyGrid;
                    if (grid.SelectedObject == this)
                    {
                        // Reassigning the same object makes the grid rebuild its rows so they show
                        // the newly parsed values.
                        grid.SelectedObject = grid.SelectedObject;
                    }
                }
            }

            // Success means the parse left the owner in a non-Empty state.
            return _owner.State != VRayAColorTexFileNameGoo.States.None;
        }
        public string MutateString(string @in)
        {
            // Input text passes through unchanged before parsing.
            return @in;
        }
    }
}
