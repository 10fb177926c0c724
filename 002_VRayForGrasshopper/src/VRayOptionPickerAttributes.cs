/*
 * Draws a floating parameter as a two-part capsule, with the nickname on the left and the current
 * option plus a drop-down arrow on the right, and opens the owner's option menu when the arrow is
 * clicked. Layout sizes the three rectangles from measured text, Render paints them on the objects
 * channel, and RespondToMouseDown hit-tests the arrow rectangle from the last Layout. The shown
 * text comes from the owner's Options and Selection.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Rhino;
using Rhino.Geometry;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace VRayForGrasshopper
{
    public class VRayOptionPickerAttributes<T> : GH_FloatingParamAttributes
        where T : class, Grasshopper.Kernel.Types.IGH_Goo, new()
    {
        /// <summary>
        /// Computed in Layout and reused by Render and RespondToMouseDown, so they hold valid
        /// values only after a layout pass.
        /// </summary>
        RectangleF HeadingRect;
        RectangleF SelectionRect;
        RectangleF ArrowRect;

        public VRayOptionPickerAttributes(VRayOptionPicker<T> owner) : base(owner) {}

        protected override void Layout()
        {
            base.Layout();

            Size nicknameSize = GH_FontServer.MeasureString(Owner.NickName, VRayGlobal.StandardFont);
            // Adds 6 pixels of horizontal and 4 of vertical padding around the measured nickname.
            nicknameSize.Width += 6;
            nicknameSize.Height += 4;

            // Round up widths to nearest even whole integer
            nicknameSize.Width  = (nicknameSize.Width  + 1) & ~0x1;
            // Heights get the same rounding: adding one and then clearing the low bit turns 17
            // into 18 and keeps 18 as 18.
            nicknameSize.Height = (nicknameSize.Height + 1) & ~0x1;

            HeadingRect.Location = Bounds.Location;
            HeadingRect.Size = new SizeF(nicknameSize.Width, nicknameSize.Height);

            Size selectionSize = GH_FontServer.MeasureString(SelectedText, VRayGlobal.StandardFont);
            selectionSize.Width  += 6;
            selectionSize.Height += 4;

            // Round up widths to nearest even whole integer
            selectionSize.Width  = (selectionSize.Width  + 1) & ~0x1;
            selectionSize.Height = (selectionSize.Height + 1) & ~0x1;

            // The row height is the largest of the base layout's height and both padded text
            // heights, and every rectangle shares it.
            float Height = Math.Max(Bounds.Height, Math.Max(HeadingRect.Height, selectionSize.Height));

            HeadingRect.Height = Height;

            SelectionRect.Location = HeadingRect.Location;
            // The selection box is at least 150 wide, otherwise the text width plus one Height,
            // which leaves a square for the arrow; for example, text 100 wide with Height 20 gives
            // 150, and text 160 wide gives 180.
            SelectionRect.Size = new SizeF(Math.Max(150.0f, (float)selectionSize.Width + Height), Height);
            SelectionRect.Offset(HeadingRect.Width, 0);

            float Width = Math.Max(Bounds.Width, HeadingRect.Width + SelectionRect.Width);

            // The arrow square is the rightmost Height-by-Height part of the selection box, shrunk
            // by about 5 on every side.
            ArrowRect.Location = new PointF(SelectionRect.Right - Height, SelectionRect.Top);
            ArrowRect.Size = new SizeF(Height, Height);
            ArrowRect.Inflate(-4.98f, -4.98f);

            // Bounds grows to fit both boxes but never narrows below the base layout's width.
            Bounds = new RectangleF(Bounds.Location, new SizeF(Width, Height));
        }

        /// <summary>
        /// All custom drawing happens on the objects channel, and other channels use the base
        /// rendering. The heading rounds only its left corners and the selection only its right
        /// ones, so the two read as one capsule.
        /// </summary>
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel != GH_CanvasChannel.Objects)
            {
                base.Render(canvas, graphics, channel);
            }
            else
            {
                using (var headingCapsule = GH_Capsule.CreateTextCapsule(HeadingRect, HeadingRect, GH_Palette.White, Owner.NickName,
                                                                         VRayGlobal.StandardFont, new int[]{ 3, 0, 0, 3 }, 0))
                {
                    headingCapsule.Render(graphics, false, false, false);
                }

                GH_Palette selectionPalette = GH_Palette.Normal;

                // The selection box colour follows the owner's warning or error state.
                if (Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Warning)
                    selectionPalette = GH_Palette.Warning;
                else if (Owner.RuntimeMessageLevel == GH_RuntimeMessageLevel.Error)
                    selectionPalette = GH_Palette.Error;

                RectangleF ClipRect = SelectionRect;
                ClipRect.Offset(3, 0);

                using (var selectionCapsule = GH_Capsule.CreateTextCapsule(SelectionRect, ClipRect, selectionPalette, SelectedText,
                                                                           VRayGlobal.StandardFont, GH_Orientation.horizontal_right, new int[]{ 0, 3, 3, 0 }, 0))
                {
                    // The output grip sits at the vertical middle of Bounds.
                    selectionCapsule.AddOutputGrip(Bounds.Top + (Bounds.Height / 2.0f));
                    selectionCapsule.Render(graphics, Selected, Owner.Locked, true);
                }

                // Downward triangle filling ArrowRect, with points at top-left, top-right and
                // bottom middle; the inset copy moves in by √3 sideways and by 1 or 2 vertically
                // to draw a grey inner outline.
                PointF[] Arrow = new PointF[] { new PointF(ArrowRect.Left,                     ArrowRect.Top),
                                                new PointF(ArrowRect.Right,                    ArrowRect.Top),
                                                new PointF(ArrowRect.Left + (ArrowRect.Width / 2.0f), ArrowRect.Bottom) };

                PointF[] ArrowInset = new PointF[] { new PointF(Arrow[0].X + (float)Math.Sqrt(3), Arrow[0].Y + 1),
                                                     new PointF(Arrow[1].X - (float)Math.Sqrt(3), Arrow[1].Y + 1),
                                                     new PointF(Arrow[2].X,                       Arrow[2].Y - 2) };

                // Draw arrow
                graphics.FillPolygon(Brushes.Black, Arrow);
                using (Pen borderPen = new Pen(Color.Black, 1))
                {
                    borderPen.LineJoin = LineJoin.Round;
                    graphics.DrawPolygon(borderPen, Arrow);
                }
                graphics.DrawPolygon(Pens.DarkGray, ArrowInset);
            }
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Base handling always runs and its response is returned; the menu opens only for
            // clicks inside the arrow and is filled by the owner's CreateOptionsMenu.
            GH_ObjectResponse R = base.RespondToMouseDown(sender, e);

            if (!ArrowRect.Contains(e.CanvasLocation))
                return R;

            ContextMenuStrip Menu = new ContextMenuStrip();
            OptionPicker.CreateOptionsMenu(Menu.Items);
            Menu.Show(sender, e.WinFormsEventArgs.Location);

            return R;
        }

        private VRayOptionPicker<T> OptionPicker
        {
            get
            {
                return Owner as VRayOptionPicker<T>;
            }
        }

        /// <summary>
        /// Returns the selected option, or empty text when Selection is out of range. In that case
        /// it adds a warning only while the owner has no message yet, so repeated layouts and
        /// renders do not stack warnings.
        /// </summary>
        public string SelectedText
        {
            get
            {
                VRayOptionPicker<T> Picker = this.OptionPicker;
                string[] Options = Picker.Options;
                int Selection = Picker.Selection;

                if (Selection >= 0 && Selection < Options.Length)
                {
                    return Options[Selection];
                }
                else
                {
                    if (Picker.RuntimeMessageLevel == GH_RuntimeMessageLevel.Blank)
                        Picker.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, Resource.OptionPicker_Warning_NoSelection);

                    return "";
                }
            }
        }
    }
}
