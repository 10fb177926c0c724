/*
 * Resizable canvas attributes for a Grasshopper object, with a configurable border hot zone and
 * minimum size. The mouse handlers track two flags: IsHot while the base class captures or handles
 * pointer moves, and IsSizing from a press made while hot until the release. SyncLayout copies
 * another attributes object's frame, and Diff reports how this frame differs from it.
 */
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;

namespace VRayForGrasshopper
{
    /// <summary>
    /// Custom resizable  attributes for V-Ray components
    /// </summary>
    internal class VRayResizableAttributes<T> : GH_ResizableAttributes<T> where T : IGH_DocumentObject
    {
        /// <summary>
        /// Border widths handed to the base class as SizingBorders, the band it uses for resizing.
        /// </summary>
        private readonly Padding hotzone;

        public VRayResizableAttributes(T owner, Padding hotzone, Size minSize)
            : base(owner)
        {
            this.hotzone = hotzone;
            this.MinSize = minSize;
            this.IsSizing = false;
            this.IsHot = false;
        }

        protected override Size MinimumSize => this.MinSize;

        public Size MinSize { get; set; }
        protected override Padding SizingBorders => this.hotzone;
        public void SyncLayout(IGH_Attributes attrs)
        {
            this.Bounds = attrs.Bounds;
            this.Pivot  = attrs.Pivot;
        }
        /// <summary>
        /// Offsets are this object's bounds minus the other's; own (10,10,100,50) against
        /// (10,10,80,50) gives w=20 and returns true.
        /// </summary>
        public bool Diff(IGH_Attributes attrs, out float x, out float y, out float w, out float h)
        {
            RectangleF bounds = Bounds;
            RectangleF rectAttr = attrs.Bounds;

            x = bounds.X - rectAttr.X;
            y = bounds.Y - rectAttr.Y;
            w = bounds.Width - rectAttr.Width;
            h = bounds.Height - rectAttr.Height;

            return x != 0 || y != 0 || w != 0 || h != 0;
        }
        public bool IsSizing { get; private set; }
        public bool IsHot { get; private set; }
        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            var response = base.RespondToMouseMove(sender, e);
            this.IsHot = (this.IsSizing || GH_ObjectResponse.Capture == response || GH_ObjectResponse.Handled == response);
            return response;
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            var response = base.RespondToMouseDown(sender, e);
            // A press starts sizing only if the pointer was already hot and the base class
            // captured or handled the press.
            this.IsSizing = this.IsHot && (GH_ObjectResponse.Capture == response || GH_ObjectResponse.Handled == response);
            return response;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Both flags clear before the base handler runs, so a release always ends sizing.
            this.IsSizing = false;
            this.IsHot = false;
            return base.RespondToMouseUp(sender, e);
        }
    }
}
