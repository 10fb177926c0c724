/*
 * Draws a timeline strip inside a Grasshopper component and lets the user drag its frame marker or
 * resize the strip. Render paints the strip, a scale, the shaded run range and the current frame
 * marker with its number, all placed from ScaleLine, which is derived from TimeLineBox. The mouse
 * handlers pass each event to sizeInfo first. While it is sizing, the strip width and pivot
 * change; otherwise a left press on the marker starts a drag that sets the frame through SetFrame
 * on every move and on release. TimeLineWidth is the only state saved with the document, through
 * Write and Read.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

using GH_IO;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;

namespace VRayForGrasshopper
{
    public class VRayTimelineAttributes : GH_ComponentAttributes
    {
        /// <summary>
        /// Resize helper for the strip, created with a 7-unit left and right Padding and a Size of
        /// 200 by 0; Layout overwrites its MinSize on every layout.
        /// </summary>
        private readonly VRayResizableAttributes<VRayTimelineComponent> sizeInfo;
		/// <summary>
		/// True from a left press on the frame marker until the next mouse up; while set, mouse
		/// moves change the frame.
		/// </summary>
		private bool dragging;

        public VRayTimelineAttributes(VRayTimelineComponent owner)
            : base(owner)
        {
            // Starting strip width in canvas units; resizing adds to it and Read replaces it with
            // the saved value.
            this.TimeLineWidth = 300.0f;
            this.sizeInfo = new VRayResizableAttributes<VRayTimelineComponent>(
                owner, new Padding(7, 0, 7, 0), new Size(200, 0));
			dragging = false;
		}

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            // Only the Objects channel is custom drawn; every other channel keeps the base
            // drawing.
            if (channel != GH_CanvasChannel.Objects)
            {
                base.Render(canvas, graphics, channel);
                return;
            }

            // The strip colour follows the owner's runtime message level, so invalid frame inputs
            // show the strip in the error palette.
            GH_Palette palette = GH_Palette.Normal;
            switch (this.Owner.RuntimeMessageLevel)
            {
                case GH_RuntimeMessageLevel.Error:
                    palette = GH_Palette.Error;
                    break;
                case GH_RuntimeMessageLevel.Warning:
                    palette = GH_Palette.Warning;
                    break;
            }

            // The standard component body is drawn first, so the strip capsule is layered on top
            // of it.
            RenderComponentCapsule(canvas, graphics);
			
			VRayTimelineComponent trComponent = this.Owner as VRayTimelineComponent;
			if (trComponent == null)
			{
				return;
			}
			
			RectangleF capsule = this.TimeLineBox;
            using (GH_Capsule capsule2 = GH_Capsule.CreateCapsule(capsule, palette, 0, 0))
            {
                capsule2.Render(graphics, this.Selected, this.Owner.Locked, this.Owner.Hidden);
            }

            RectangleF scaleLine = this.ScaleLine;

            // Draw scale line
            graphics.DrawLine(Pens.Gray, scaleLine.Left, scaleLine.Top, scaleLine.Right, scaleLine.Top);
            const int divisionCount = 10;
            for (int i = 0; i <= divisionCount; ++i)
            {
                // Tick i sits at i/10 of the scale width; with a 300-wide strip the scale is 285
                // wide, so tick 5 lands 142.5 units right of the scale start.
                float t = scaleLine.Left + (float)i / (divisionCount) * scaleLine.Width;
                graphics.DrawLine(Pens.Gray, t, scaleLine.Top + 3, t, scaleLine.Top - 3);
            }

            // Draw running range
			if (trComponent.IsRunRangeSet)
			{
				// Range ends map frame fractions onto the scale; with 30 frames and a range of 5
				// to 10, the shading spans 5/29 to 10/29 of the width.
				float runTimeStart = scaleLine.Left + (float)trComponent.StartFraction * scaleLine.Width;
				float runTimeEnd = scaleLine.Left + (float)trComponent.EndFraction * scaleLine.Width;
				// A one-frame range would have zero width, so it is widened by one unit to stay
				// visible.
				if (runTimeStart == runTimeEnd)
				{
					++runTimeEnd;
				}
				using (SolidBrush rangeBrush = new SolidBrush(Color.FromArgb(100, Color.Gray)))
				{
					graphics.FillRectangle(rangeBrush,
						runTimeStart, capsule.Y + 3, runTimeEnd - runTimeStart, capsule.Height - 6);
				}
			}

			// Draw current frame marker
			float center = scaleLine.Left + (float)trComponent.CurrentFraction * scaleLine.Width;
			// The marker is a 6-unit circle centred on the scale at the current fraction;
			// RespondToMouseDown hit-tests a 10-unit box around the same centre.
			using (Pen pen = new Pen(Color.Black, 2))
			{
                graphics.DrawEllipse(pen, center - 3, scaleLine.Top - 3, 6, 6);
            }

            // Draw current frame number
            using (StringFormat format = new StringFormat() { LineAlignment = StringAlignment.Center, Alignment = StringAlignment.Far })
            {
                // Right-aligned to the marker's left edge and centred vertically on the scale, so
                // the number sits just left of the circle.
                graphics.DrawString(trComponent.CurrentFrame.ToString(), GH_FontServer.Standard, Brushes.Black, center - 3, scaleLine.Top, format);
            }
        }

        /// <summary>
        /// Bounds extend past the strip by the input and output parameter widths plus 5 on each
        /// side and by 2 above and below, so the component grows with TimeLineWidth.
        /// </summary>
        protected override void Layout()
        {
            RectangleF modelBox = this.TimeLineBox;
            PointF pointA = new PointF(modelBox.Left - this.Owner.Params.InputWidth - 5,
                modelBox.Top - 2);
            PointF pointB = new PointF(modelBox.Right + this.Owner.Params.OutputWidth + 5,
                modelBox.Bottom + 2);
            this.Bounds = new RectangleF(pointA,
                new SizeF(pointB.X - pointA.X, pointB.Y - pointA.Y));

			// MinSize width is the Bounds width minus the strip width, which is the space taken by
			// the parameter columns and margins.
			this.sizeInfo.MinSize = new Size(
                (int)(this.Bounds.Width - modelBox.Width),
                0);
            this.sizeInfo.SyncLayout(this);

            // Parameters are laid out against the strip box, so their grips line up with its
            // sides.
            GH_ComponentAttributes.LayoutInputParams(this.Owner, modelBox);
            GH_ComponentAttributes.LayoutOutputParams(this.Owner, modelBox);
        }

        private float TimeLineWidth
        {
            get;
            set;
        }
	
        private RectangleF TimeLineBox
        {
            get
            {
                // Hide nickname before querying the component layout so that we only get the size by Name
                string nickname = this.Owner.NickName;
                // The nickname is restored right after measuring; only the position and height of
                // the measured box are kept, because the width is replaced by TimeLineWidth.
                this.Owner.NickName = "";
                RectangleF rectangle = GH_ComponentAttributes.LayoutComponentBox(this.Owner);
                this.Owner.NickName = nickname;
                rectangle.Width = this.TimeLineWidth;

                return rectangle;
            }
        }

        /// <summary>
        /// Zero-height rectangle at the vertical middle of the strip, inset 10 on the left and 5 on
        /// the right; Left to Left plus Width spans frame 0 to Frames minus 1.
        /// </summary>
        private RectangleF ScaleLine
        {
            get
            {
                RectangleF capsule = this.TimeLineBox;
                return new RectangleF(capsule.Left + 10, capsule.Top + capsule.Height / 2,
                    capsule.Width - 15, 0);
            }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // sizeInfo sees the press first, and its response is returned unless the press starts
            // a marker drag.
            GH_ObjectResponse result = this.sizeInfo.RespondToMouseDown(sender, e);

            if (!this.sizeInfo.IsSizing && e.Button == MouseButtons.Left)
            {
                VRayTimelineComponent trComponent = this.Owner as VRayTimelineComponent;
                if (trComponent != null)
                {
                    RectangleF scaleLine = this.ScaleLine;
                    float center = scaleLine.Left + (float)trComponent.CurrentFraction * scaleLine.Width;
                    RectangleF currentFrameMarkerBox = new RectangleF(center - 5, scaleLine.Top - 5, 10, 10);
                    if (currentFrameMarkerBox.Contains(e.CanvasLocation))
                    {
                        this.dragging = true;
                        sender.Cursor = Cursors.Cross;

                        // Capture keeps the following move and up events coming to this object
                        // even after the pointer leaves the marker.
                        result = GH_ObjectResponse.Capture;
                    }
                }
            }

            // The base handler still runs, but its response is discarded in favour of result.
            base.RespondToMouseDown(sender, e);
            return result;
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            GH_ObjectResponse result = this.sizeInfo.RespondToMouseMove(sender, e);
            float dx, dy, dw, dh;
            // While resizing, only dw changes the strip width, and dx and dy shift the pivot.
            if (this.sizeInfo.IsSizing && this.sizeInfo.Diff(this, out dx, out dy, out dw, out dh))
            {
                this.TimeLineWidth += dw;

                this.Pivot = new PointF(this.Pivot.X + dx, this.Pivot.Y + dy);
                // Expiring the layout makes Layout recompute Bounds and parameter positions for
                // the new width before the repaint.
                this.ExpireLayout();
                sender.Invalidate();
            }
            else if (this.dragging)
            {
                // SetFrame re-solves only when the snapped frame differs from the current one.
                this.SetFrame(e.CanvasX);
                result = GH_ObjectResponse.Handled;
            }

            base.RespondToMouseMove(sender, e);
            return result;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            GH_ObjectResponse result = this.sizeInfo.RespondToMouseUp(sender, e);
            if (this.dragging)
            {
                this.dragging = false;
                sender.Cursor = Cursors.Default;

                // Release sets the frame once more from the final pointer position.
                this.SetFrame(e.CanvasX);

                result = GH_ObjectResponse.Release;
            }

            base.RespondToMouseUp(sender, e);
            return result;
        }

        /// <summary>
        /// Maps canvas x to a frame by its fraction of the scale, using Math.Round, which sends
        /// halves to even. With 30 frames, Width 285 and x 100 units past Left, 100/285*29 is about
        /// 10.18, which gives frame 10. Points beyond the scale ends are clamped by the
        /// CurrentFrame setter to 0 or Frames minus 1.
        /// </summary>
        private void SetFrame(float canvasLocationX)
        {
            VRayTimelineComponent trComponent = this.Owner as VRayTimelineComponent;
            if (trComponent == null)
            {
                return;
            }

            RectangleF scaleLine = this.ScaleLine;
            int currentFrame = trComponent.CurrentFrame;
            trComponent.CurrentFrame = (int)Math.Round((canvasLocationX - scaleLine.Left) / scaleLine.Width * (trComponent.Frames - 1), 0);
            // Comparing with the frame from before the set skips the layout and solution expiry
            // while the drag stays on the same frame.
            if (trComponent.CurrentFrame != currentFrame)
            {
                this.ExpireLayout();
                this.Owner.ExpireSolution(true);
            }
        }

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            // Read takes the width back under this same key.
            writer.SetSingle("TimeLineWidth", this.TimeLineWidth);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            this.TimeLineWidth = reader.GetSingle("TimeLineWidth");
            return true;
        }
    }
}
