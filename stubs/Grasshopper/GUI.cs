// Stand-in for the visual-programming host's canvas, object attributes, capsules and menu controls (Grasshopper.GUI.*, Grasshopper.Kernel.Attributes): state and layout only, nothing drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public interface IGH_Attributes
    {
        PointF Pivot { get; set; }
        RectangleF Bounds { get; set; }
        bool Selected { get; set; }
        IGH_Attributes Parent { get; set; }
        IGH_DocumentObject DocObject { get; }
        Guid InstanceGuid { get; }
        IGH_Attributes GetTopLevel { get; }
        void ExpireLayout();
        void PerformLayout();
        bool Write(GH_IWriter writer);
        bool Read(GH_IReader reader);
    }
}

namespace Grasshopper.Kernel.Attributes
{
    public class GH_Attributes<T> : IGH_Attributes where T : IGH_DocumentObject
    {
        public GH_Attributes(T owner) { Owner = owner; }
        public T Owner { get; }
        public IGH_DocumentObject DocObject => Owner;
        public Guid InstanceGuid => Owner.InstanceGuid;
        public virtual PointF Pivot { get; set; }
        RectangleF bounds = new RectangleF(0, 0, 50, 20);
        // Bounds come from the layout, which runs when they are first read after the layout expired.
        public virtual RectangleF Bounds { get { if (expired) PerformLayout(); return bounds; } set => bounds = value; }
        public bool Selected { get; set; }
        public virtual IGH_Attributes Parent { get; set; }
        public IGH_Attributes GetTopLevel => Parent?.GetTopLevel ?? this;
        bool expired = true;
        public void ExpireLayout() => expired = true;
        public void PerformLayout() { expired = false; Layout(); }
        protected virtual void Layout() { Bounds = new RectangleF(Pivot, Bounds.Size); }
        protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel) { }
        public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual bool Write(GH_IWriter writer) { writer.SetDrawingSizeF("Pivot", new SizeF(Pivot)); writer.SetBoolean("Selected", Selected); return true; }
        public virtual bool Read(GH_IReader reader)
        {
            if (reader.ItemExists("Pivot")) Pivot = reader.GetDrawingSizeF("Pivot").ToPointF();
            bool s = false; if (reader.TryGetBoolean("Selected", ref s)) Selected = s; return true;
        }
    }

    public class GH_LinkedParamAttributes : GH_Attributes<IGH_Param>
    {
        public GH_LinkedParamAttributes(IGH_Param owner, IGH_Attributes parent) : base(owner) { explicitParent = parent; }
        readonly IGH_Attributes explicitParent;
        public override IGH_Attributes Parent { get => explicitParent ?? (Owner is IGH_OwnerLink l ? l.Owner?.Attributes : null); set { } }
        // The owning component lays its parameters out.
        public override PointF Pivot { get { _ = Parent?.Bounds; return base.Pivot; } set => base.Pivot = value; }
        protected override void Layout() { _ = Parent?.Bounds; }
    }

    public class GH_FloatingParamAttributes : GH_Attributes<IGH_Param>
    {
        public GH_FloatingParamAttributes(IGH_Param owner) : base(owner) { }
    }

    public class GH_ComponentAttributes : GH_Attributes<IGH_Component>
    {
        public GH_ComponentAttributes(IGH_Component owner) : base(owner) { }
        protected override void Layout()
        {
            Bounds = LayoutComponentBox(Owner);
            LayoutInputParams(Owner, Bounds); LayoutOutputParams(Owner, Bounds);
        }
        // The box grows with the larger parameter list; each parameter gets a 20-unit row beside it.
        public static RectangleF LayoutComponentBox(IGH_Component owner)
        {
            int rows = Math.Max(1, Math.Max(owner.Params.Input.Count, owner.Params.Output.Count));
            var p = owner.Attributes.Pivot; return new RectangleF(p.X - 20, p.Y - rows * 10, 40, rows * 20);
        }
        public static void LayoutInputParams(IGH_Component owner, RectangleF box) => Rows(owner.Params.Input, box.Left - owner.Params.InputWidth, owner.Params.InputWidth, box);
        public static void LayoutOutputParams(IGH_Component owner, RectangleF box) => Rows(owner.Params.Output, box.Right, owner.Params.OutputWidth, box);
        static void Rows(List<IGH_Param> ps, float x, float w, RectangleF box)
        {
            for (int i = 0; i < ps.Count; i++) { var r = new RectangleF(x, box.Top + i * box.Height / ps.Count, w, box.Height / ps.Count); ps[i].Attributes.Bounds = r; ps[i].Attributes.Pivot = new PointF(r.X + r.Width / 2, r.Y + r.Height / 2); }
        }
        /// <summary>
        /// Draws nothing here, while the host paints the component's capsule with this call.
        /// </summary>
        protected void RenderComponentCapsule(GH_Canvas canvas, Graphics graphics) { }
    }

    public abstract class GH_ResizableAttributes<T> : GH_Attributes<T> where T : IGH_DocumentObject
    {
        protected GH_ResizableAttributes(T owner) : base(owner) { }
        protected abstract Size MinimumSize { get; }
        protected abstract Padding SizingBorders { get; }
    }
}

namespace Grasshopper.GUI.Canvas
{
    public enum GH_CanvasChannel { Groups, Wires, Objects, Overlay }
    public enum GH_ObjectResponse { Ignore, Handled, Capture, Release }
    public enum GH_Palette { Normal, Warning, Error, Black, White }
    public enum GH_Orientation { horizontal_center, horizontal_right, vertical_center }

    public class GH_PaletteStyle
    {
        public GH_PaletteStyle(Color fill, Color edge, Color text) { Fill = fill; Edge = edge; Text = text; }
        public Color Fill { get; } public Color Edge { get; } public Color Text { get; }
    }

    public static class GH_CapsuleRenderEngine
    {
        /// <summary>
        /// The colours are fixed here and locked and hidden are not looked at, while the host uses
        /// them to pick the capsule's colours.
        /// </summary>
        public static GH_PaletteStyle GetImpliedStyle(GH_Palette palette, bool selected, bool locked, bool hidden) => palette switch
        {
            GH_Palette.Warning => new GH_PaletteStyle(Color.Orange, Color.Black, Color.Black),
            GH_Palette.Error => new GH_PaletteStyle(Color.Red, Color.Black, Color.White),
            GH_Palette.Black => new GH_PaletteStyle(Color.Black, Color.Black, Color.White),
            GH_Palette.White => new GH_PaletteStyle(Color.White, Color.Black, Color.Black),
            _ => new GH_PaletteStyle(selected ? Color.LightGreen : Color.LightGray, Color.Black, Color.Black)
        };
        public static GH_PaletteStyle GetImpliedStyle(GH_Palette palette, IGH_Attributes attributes) => GetImpliedStyle(palette, attributes.Selected, false, false);
    }

    // A rounded box description; rendering draws nothing.
    public class GH_Capsule : IDisposable
    {
        public RectangleF Box { get; private set; }
        public GH_Palette Palette { get; private set; }
        public string Text { get; private set; }
        public List<float> OutputGrips { get; } = new List<float>();
        /// <summary>
        /// Radius and highlight are ignored and only box and palette are kept, while the host uses
        /// them to round and highlight the drawn capsule.
        /// </summary>
        public static GH_Capsule CreateCapsule(RectangleF box, GH_Palette palette, int radius, int highlight) => new GH_Capsule { Box = box, Palette = palette };
        public static GH_Capsule CreateTextCapsule(RectangleF box, RectangleF textbox, GH_Palette palette, string text, Font font, int[] radii, int highlight) =>
            new GH_Capsule { Box = box, Palette = palette, Text = text };
        public static GH_Capsule CreateTextCapsule(RectangleF box, RectangleF textbox, GH_Palette palette, string text, Font font, GH_Orientation orientation, int[] radii, int highlight) =>
            new GH_Capsule { Box = box, Palette = palette, Text = text };
        public void AddOutputGrip(float y) => OutputGrips.Add(y);
        public void Render(Graphics graphics, bool selected, bool locked, bool hidden) { }
        public void Dispose() { }
    }

    // The canvas holds the document it shows and its state; it paints nothing.
    public class GH_Canvas : Control
    {
        public delegate void CanvasPaintEventHandler(GH_Canvas sender);
        public event CanvasPaintEventHandler CanvasPaintBegin;
        public event CanvasPaintEventHandler CanvasPaintEnd;
        public GH_Document Document { get; set; }
        public int Paints { get; private set; }
        // Stands for one repaint of the canvas: raises the paint events in order.
        public void PaintCanvas()
        {
            CanvasPaintBegin?.Invoke(this);
            if (Document != null) foreach (var o in Document.Objects) { o.Attributes.ExpireLayout(); o.Attributes.PerformLayout(); }
            Paints++; CanvasPaintEnd?.Invoke(this);
        }
        public new void Refresh() => PaintCanvas();
    }
}

namespace Grasshopper.GUI
{
    public class GH_CanvasMouseEvent
    {
        public GH_CanvasMouseEvent(MouseEventArgs e, PointF canvasLocation) { WinFormsEventArgs = e; CanvasLocation = canvasLocation; }
        public MouseEventArgs WinFormsEventArgs { get; }
        public MouseButtons Button => WinFormsEventArgs.Button;
        public PointF CanvasLocation { get; }
        public float CanvasX => CanvasLocation.X;
        public float CanvasY => CanvasLocation.Y;
        public Point ControlLocation => WinFormsEventArgs.Location;
    }

    public class GH_ColourPickerEventArgs : EventArgs { public GH_ColourPickerEventArgs(Color c) { Colour = c; } public Color Colour { get; } }

    public class GH_ColourPicker : UserControl
    {
        public delegate void ColourChangedEventHandler(object sender, GH_ColourPickerEventArgs e);
        public event ColourChangedEventHandler ColourChanged;
        Color colour;
        public Color Colour { get => colour; set { colour = value; ColourChanged?.Invoke(this, new GH_ColourPickerEventArgs(value)); } }
    }

    // A text box menu item: Enter or focus loss reports the text.
    public class GH_MenuTextBox
    {
        public delegate void KeyDownEventHandler(GH_MenuTextBox sender, KeyEventArgs e);
        public delegate void TextChangedEventHandler(GH_MenuTextBox sender, string newText);
        public event KeyDownEventHandler KeyDown;
        public event TextChangedEventHandler TextChanged;
        public GH_MenuTextBox(ToolStrip menu, string text, bool lockOnFocus)
        {
            OriginalText = text; TextBoxItem = new MenuBox(menu) { Text = text };
            TextBoxItem.KeyDown += (s, e) => KeyDown?.Invoke(this, e);
            TextBoxItem.TextChanged += (s, e) => TextChanged?.Invoke(this, TextBoxItem.Text);
            menu?.Items.Add(TextBoxItem);
        }
        public ToolStripTextBox TextBoxItem { get; }
        // The box knows its menu as soon as it is added, as in a shown menu.
        sealed class MenuBox : ToolStripTextBox { public MenuBox(ToolStrip menu) { Parent = menu; } }
        public string OriginalText { get; }
        public string Text { get => TextBoxItem.Text; set => TextBoxItem.Text = value; }
    }

    public class GH_MenuCustomControl
    {
        public delegate void KeyDownEventHandler(GH_MenuCustomControl sender, KeyEventArgs e);
        public event KeyDownEventHandler KeyDown;
        public GH_MenuCustomControl(ToolStrip menu, Control control, bool lockOnFocus, int width)
        {
            Control = control; Host = new ToolStripControlHost(control);
            if (width > 0) Host.Width = width;
            control.KeyDown += (s, e) => KeyDown?.Invoke(this, e);
            menu?.Items.Add(Host);
        }
        public Control Control { get; }
        public ToolStripControlHost Host { get; }
    }

    // One line of text per item.
    public class GH_MultilineGooEditor : TextBox
    {
        public GH_MultilineGooEditor() { Multiline = true; }
        public void SetDataTree<T>(GH_Structure<T> tree) where T : IGH_Goo => Text = string.Join(Environment.NewLine, tree.AllData(false).Select(g => g?.ToString() ?? ""));
        public GH_Structure<T> GetDataTree<T>() where T : IGH_Goo, new()
        {
            var tree = new GH_Structure<T>();
            foreach (var line in Lines) { var g = new T(); if (g.CastFrom(line)) tree.Append(g, new GH_Path(0)); }
            return tree;
        }
    }

    public class GH_PersistentDataEditor : Form { }
}

namespace Grasshopper.GUI.Base
{
    // A text entry control: Input_Supply gives the text shown, Input_Parse checks typed text, Input_Assign takes it.
    public abstract class GH_TextInputBaseControl : UserControl
    {
        protected abstract string Input_Supply();
        protected abstract bool Input_Parse(string text);
        protected abstract void Input_Assign(string text);
    }
}

namespace Grasshopper.GUI.HTML
{
    public enum GH_HtmlFormatterPalette { Smoke, DarkLavender }

    public class GH_HtmlFormatter
    {
        public GH_HtmlFormatter(IGH_InstanceDescription obj) { Title = obj?.Name; Description = obj?.Description; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ContactURI { get; set; }
        readonly List<(string title, string text)> remarks = new List<(string, string)>();
        /// <summary>
        /// Both palettes are ignored here, while the host colours the remark's header and body with
        /// them.
        /// </summary>
        public void AddRemark(string text, GH_HtmlFormatterPalette header, GH_HtmlFormatterPalette body) => remarks.Add((null, text));
        static string E(string s) => System.Net.WebUtility.HtmlEncode(s ?? "");
        public string HtmlFormat() =>
            $"<html><body><h1>{E(Title)}</h1><p>{E(Description)}</p>" + string.Concat(remarks.Select(r => (r.title != null ? $"<h3>{E(r.title)}</h3>" : "") + $"<p>{E(r.text)}</p>")) +
            (string.IsNullOrEmpty(ContactURI) ? "" : $"<p><a href=\"{E(ContactURI)}\">{E(ContactURI)}</a></p>") + "</body></html>";
    }
}

