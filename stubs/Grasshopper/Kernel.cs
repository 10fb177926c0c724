// Stand-in for the visual-programming host's object model (Grasshopper.Kernel): document objects, components, runtime messages, menus.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    [Flags] public enum GH_Exposure { hidden = -1, primary = 2, secondary = 4, tertiary = 8, quarternary = 16, obscure = 65536 }
    public enum GH_ParamAccess { item, list, tree }
    public enum GH_RuntimeMessageLevel { Blank = 0, Remark = 1, Warning = 10, Error = 20 }
    public enum GH_GetterResult { success, cancel, accept }
    public enum GH_LibraryLicense { unset, free, commercial }
    public enum GH_ParamKind { unknown, input, output, floating }
    public enum GH_DataMapping { None, Flatten, Graft }
    public enum GH_SolutionPhase { Blank, Collecting, Collected, Computing, Computed, Failed }
    public enum GH_ObjectEventType { Unknown, Enabled, Locked, NickName, Sources, PersistentData }

    public interface IGH_InstanceDescription
    {
        string Name { get; set; }
        string NickName { get; set; }
        string Description { get; set; }
        string Category { get; set; }
        string SubCategory { get; set; }
        Guid InstanceGuid { get; }
    }

    public interface IGH_DocumentObject : IGH_InstanceDescription
    {
        Guid ComponentGuid { get; }
        GH_Exposure Exposure { get; }
        bool Obsolete { get; }
        Bitmap Icon_24x24 { get; }
        IGH_Attributes Attributes { get; set; }
        void ExpireSolution(bool recompute);
        void OnDisplayExpired(bool redraw);
        void AddedToDocument(GH_Document document);
        void RemovedFromDocument(GH_Document document);
        bool AppendMenuItems(ToolStripDropDown menu);
        bool Write(GH_IWriter writer);
        bool Read(GH_IReader reader);
        public delegate void ObjectChangedEventHandler(IGH_DocumentObject sender, GH_ObjectChangedEventArgs e);
    }

    public interface IGH_ActiveObject : IGH_DocumentObject
    {
        bool Locked { get; set; }
        GH_SolutionPhase Phase { get; set; }
        GH_RuntimeMessageLevel RuntimeMessageLevel { get; }
        void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text);
        void ClearData();
        void CollectData();
        void ComputeData();
    }

    public interface IGH_PreviewObject { bool Hidden { get; set; } }

    public interface IGH_PreviewData
    {
        BoundingBox ClippingBox { get; }
        void DrawViewportWires(GH_PreviewWireArgs args);
        void DrawViewportMeshes(GH_PreviewMeshArgs args);
    }

    public interface IGH_ExpressionParameter { string Expression { get; set; } }

    public class GH_ObjectChangedEventArgs : EventArgs
    {
        public GH_ObjectChangedEventArgs(IGH_DocumentObject sender, GH_ObjectEventType type) { Sender = sender; Type = type; }
        public IGH_DocumentObject Sender { get; }
        public GH_ObjectEventType Type { get; }
    }

    public class GH_PreviewWireArgs
    {
        public GH_PreviewWireArgs(Rhino.Display.DisplayPipeline pipeline, Color color, int thickness) { Pipeline = pipeline; Color = color; Thickness = thickness; }
        public Rhino.Display.DisplayPipeline Pipeline { get; }
        public Rhino.Display.RhinoViewport Viewport => Pipeline.Viewport;
        public Color Color { get; }
        public int Thickness { get; }
    }

    public class GH_PreviewMeshArgs
    {
        public GH_PreviewMeshArgs(Rhino.Display.DisplayPipeline pipeline, Rhino.Display.DisplayMaterial material) { Pipeline = pipeline; Material = material; }
        public Rhino.Display.DisplayPipeline Pipeline { get; }
        public Rhino.Display.DisplayMaterial Material { get; }
    }

    public abstract class GH_InstanceDescription : IGH_InstanceDescription
    {
        protected GH_InstanceDescription(string name, string nickname, string description, string category, string subCategory)
        { Name = name; NickName = nickname; Description = description; Category = category; SubCategory = subCategory; }
        public virtual string Name { get; set; }
        public virtual string NickName { get; set; }
        public virtual string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public Guid InstanceGuid { get; protected set; } = Guid.NewGuid();
    }

    public abstract class GH_DocumentObject : GH_InstanceDescription, IGH_DocumentObject
    {
        protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }
        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        public virtual bool Obsolete => GetType().IsDefined(typeof(ObsoleteAttribute), false);
        protected virtual Bitmap Icon => null;
        protected virtual Bitmap Internal_Icon_24x24 => Icon;
        public Bitmap Icon_24x24 => Internal_Icon_24x24;
        protected IGH_Attributes m_attributes;
        public IGH_Attributes Attributes { get { if (m_attributes == null) CreateAttributes(); return m_attributes; } set => m_attributes = value; }
        public abstract void CreateAttributes();
        public virtual bool IsBakeCapable => false;
        internal GH_Document document;
        public GH_Document OnPingDocument() => document;
        public virtual void AddedToDocument(GH_Document document) { }
        public virtual void RemovedFromDocument(GH_Document document) { }
        public virtual void ExpireSolution(bool recompute) { ExpireDownStreamObjects(); if (recompute) OnPingDocument()?.NewSolution(false); }
        public virtual void ExpirePreview(bool refreshNow) { OnDisplayExpired(refreshNow); }
        public virtual void ExpireDownStreamObjects() { }
        public void OnDisplayExpired(bool redraw) { if (redraw) Instances.ActiveCanvas?.Invalidate(); }
        public event IGH_DocumentObject.ObjectChangedEventHandler ObjectChanged;
        public void OnObjectChanged(GH_ObjectEventType type) => ObjectChanged?.Invoke(this, new GH_ObjectChangedEventArgs(this, type));
        protected virtual string HtmlHelp_Source() => Description;

        public virtual bool AppendMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendObjectName(menu); AppendAdditionalMenuItems(menu); return true;
        }
        public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu) { }
        public virtual bool Write(GH_IWriter writer)
        {
            writer.SetGuid("InstanceGuid", InstanceGuid); writer.SetString("Name", Name ?? ""); writer.SetString("NickName", NickName ?? "");
            return m_attributes == null || m_attributes.Write(writer.CreateChunk("Attributes"));
        }
        public virtual bool Read(GH_IReader reader)
        {
            if (reader.ItemExists("InstanceGuid")) InstanceGuid = reader.GetGuid("InstanceGuid");
            string nick = null; if (reader.TryGetString("NickName", ref nick)) NickName = nick;
            var a = reader.FindChunk("Attributes"); return a == null || Attributes.Read(a);
        }

        // Menu helpers: plain WinForms items.
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text) => Menu_AppendItem(menu, text, null, null, true, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click) => Menu_AppendItem(menu, text, click, null, true, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled) => Menu_AppendItem(menu, text, click, null, enabled, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled, bool @checked) => Menu_AppendItem(menu, text, click, null, enabled, @checked);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, Image icon) => Menu_AppendItem(menu, text, click, icon, true, false);
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, Image icon, bool enabled, bool @checked)
        {
            var item = new ToolStripMenuItem(text, icon) { Enabled = enabled, Checked = @checked };
            if (click != null) item.Click += click;
            menu?.Items.Add(item); return item;
        }
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, Image icon, bool enabled) => Menu_AppendItem(menu, text, click, icon, enabled, false);
        public static ToolStripSeparator Menu_AppendSeparator(ToolStrip menu) { var s = new ToolStripSeparator(); menu.Items.Add(s); return s; }
        // The text box is followed by an entry that accepts the typed text when clicked.
        public static ToolStripTextBox Menu_AppendTextItem(ToolStrip menu, string text, GH_MenuTextBox.KeyDownEventHandler keydown, GH_MenuTextBox.TextChangedEventHandler textchanged, bool lockOnFocus)
        {
            var box = new GH_MenuTextBox(menu, text, lockOnFocus);
            if (keydown != null) box.KeyDown += keydown;
            if (textchanged != null) box.TextChanged += textchanged;
            menu?.Items.Add(new ToolStripMenuItem("OK"));
            return box.TextBoxItem;
        }
        public static ToolStripTextBox Menu_AppendTextItem(ToolStrip menu, string text, GH_MenuTextBox.KeyDownEventHandler keydown, GH_MenuTextBox.TextChangedEventHandler textchanged, bool enabled, int width, bool lockOnFocus)
        { var box = Menu_AppendTextItem(menu, text, keydown, textchanged, lockOnFocus); box.Enabled = enabled; box.Width = width; return box; }
        public static ToolStripControlHost Menu_AppendCustomItem(ToolStrip menu, Control control) => Menu_AppendCustomItem(menu, control, null, true, control.Width, false);
        public static ToolStripControlHost Menu_AppendCustomItem(ToolStrip menu, Control control, EventHandler click, bool enabled, int width, bool lockOnFocus)
        {
            var host = new ToolStripControlHost(control) { Enabled = enabled, Width = width };
            if (click != null) host.Click += click;
            menu.Items.Add(host); return host;
        }
        public static GH_ColourPicker Menu_AppendColourPicker(ToolStrip menu, Color colour, GH_ColourPicker.ColourChangedEventHandler colourChanged)
        {
            var picker = new GH_ColourPicker { Colour = colour };
            if (colourChanged != null) picker.ColourChanged += colourChanged;
            Menu_AppendCustomItem(menu, picker); return picker;
        }
        public bool Menu_AppendObjectName(ToolStripDropDown menu) { Menu_AppendObjectNameEx(menu); return true; }
        public ToolStripTextBox Menu_AppendObjectNameEx(ToolStripDropDown menu) =>
            Menu_AppendTextItem(menu, NickName, null, (s, t) => { NickName = t; OnObjectChanged(GH_ObjectEventType.NickName); }, true);
        /// <summary>
        /// The Help item gets no click handler here, so choosing it does nothing. In Grasshopper,
        /// the matching helper opens the object's help.
        /// </summary>
        public void Menu_AppendObjectHelp(ToolStripDropDown menu) => Menu_AppendItem(menu, "Help...", null, true);
    }


    public abstract class GH_ActiveObject : GH_DocumentObject, IGH_ActiveObject
    {
        protected GH_ActiveObject(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory) { }
        bool locked;
        public bool Locked { get => locked; set { if (locked == value) return; locked = value; OnObjectChanged(GH_ObjectEventType.Locked); } }
        public GH_SolutionPhase Phase { get; set; }
        readonly List<(GH_RuntimeMessageLevel level, string text)> messages = new List<(GH_RuntimeMessageLevel, string)>();
        public GH_RuntimeMessageLevel RuntimeMessageLevel => messages.Count == 0 ? GH_RuntimeMessageLevel.Blank : messages.Max(m => m.level);
        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) => messages.Where(m => m.level == level).Select(m => m.text).ToList();
        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => messages.Add((level, text));
        public virtual void ClearRuntimeMessages() => messages.Clear();
        public virtual void ClearData() { ClearRuntimeMessages(); Phase = GH_SolutionPhase.Blank; }
        public abstract void CollectData();
        public abstract void ComputeData();
        public override void ExpireSolution(bool recompute)
        {
            ClearData(); base.ExpireSolution(recompute);
        }
        public override void ExpireDownStreamObjects() => document?.ExpireDownStream(this);
        public void Menu_AppendEnableItem(ToolStripDropDown menu) => Menu_AppendItem(menu, "Enabled", (s, e) => { Locked = !Locked; ExpireSolution(true); }, true, !Locked);
        public void Menu_AppendRuntimeMessages(ToolStripDropDown menu) { foreach (var m in messages) Menu_AppendItem(menu, m.text, null, false); }
        /// <summary>
        /// This method appends nothing in this stub. In Grasshopper, it adds the wire display
        /// choices to the menu.
        /// </summary>
        public void Menu_AppendWireDisplay(ToolStripDropDown menu) { }
        /// <summary>
        /// This method appends nothing in this stub. In Grasshopper, it adds entries for
        /// disconnecting the object's wires.
        /// </summary>
        public void Menu_AppendDisconnectWires(ToolStripDropDown menu) { }
    }

    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => "";
        public virtual Bitmap Icon => null;
        public virtual string Description => "";
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => "";
        public virtual string AuthorContact => "";
        public virtual string Version => "";
        public virtual GH_LibraryLicense License => GH_LibraryLicense.unset;
        public string Location => GetType().Assembly.Location;
    }

    public interface IGH_UpgradeObject
    {
        DateTime Version { get; }
        Guid UpgradeFrom { get; }
        Guid UpgradeTo { get; }
        IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document);
    }

    public class GH_SolutionEventArgs : EventArgs
    {
        public GH_SolutionEventArgs(GH_Document document) { Document = document; }
        public GH_Document Document { get; }
    }

    public static class GH_Format
    {
        public static string FormatInterval(Interval i) => $"{i.T0:0.0###} To {i.T1:0.0###}";
        public static string FormatIntervalValidity(Interval i, string name, bool allowDecreasing, bool allowSingular)
        {
            if (!i.IsValid) return name + " is not valid";
            if (!allowSingular && i.T0 == i.T1) return name + " is singular";
            if (!allowDecreasing && i.T0 > i.T1) return name + " is decreasing";
            return null;
        }
    }

    public static class GH_FontServer
    {
        public static Font Standard { get; } = new Font(FontFamily.GenericSansSerif, 8f);
        public static Font StandardAdjusted => Standard;
        public static Font Small { get; } = new Font(FontFamily.GenericSansSerif, 6f);
        public static Size MeasureString(string text, Font font) { using (var b = new Bitmap(1, 1)) using (var g = Graphics.FromImage(b)) return Size.Ceiling(g.MeasureString(text ?? "", font)); }
    }
}
