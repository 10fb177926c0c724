/*
 * Lets a Grasshopper component be resized on the canvas by dragging a 7-unit band just inside its
 * bounds. A mouse move while not sizing classifies the cursor into one of eight hot zones and sets
 * the matching cursor. Mouse down in a zone records the start point and rectangle, and later moves
 * recompute Pivot and ClientSize from that start, clamped to a minimum size. Mouse up clears the
 * state, and Layout rebuilds Bounds around the client rectangle with room for the parameters.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;
using Rhino.Geometry;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VRayForGrasshopper
{
  public abstract class VRaySizeableAttriubutes : GH_ComponentAttributes
  {
    public enum HotZones { None, TopLeft, TopRight, DownRight, DownLeft, Left, Right, Top, Down };

    protected PointF StartPoint { get; private set; }
    protected RectangleF StartRect { get; private set; }

    private readonly SizeF minSize;

    public VRaySizeableAttriubutes(VRayComponent owner, SizeF minSize, SizeF initialSize)
      : base(owner)
    {
      this.minSize = minSize;

      HotZone = HotZones.None;
      StartPoint = PointF.Empty;
      StartRect = RectangleF.Empty;

      ClientSize = initialSize;
    }

    /// <summary>
    /// Sizing is active only while a hot zone is set and StartSizing has recorded a rectangle; a
    /// client size with zero width or height leaves StartRect empty and so blocks sizing.
    /// </summary>
    public bool IsSizing
    {
      get
      {
        if (HotZone == HotZones.None)
        {
          return false;
        }
        else
        {
          return !StartRect.IsEmpty;
        }
      }
    }
    public bool IsInHotZone
    {
      get
      {
        return HotZone != HotZones.None;
      }
    }
    public SizeF ClientSize { get; private set; }
    public bool IsInCornerHotZone
    {
      get
      {
        return HotZone == HotZones.DownLeft || HotZone == HotZones.DownRight || HotZone == HotZones.TopLeft || HotZone == HotZones.TopRight;
      }
    }

    /// <summary>
    /// Diagonal cursors pair TopLeft with DownRight and TopRight with DownLeft, matching the
    /// direction each corner moves.
    /// </summary>
    public Cursor Cursor
    {
      get
      {
        switch (HotZone)
        {
          case HotZones.TopLeft: return Cursors.SizeNWSE;
          case HotZones.TopRight: return Cursors.SizeNESW;
          case HotZones.DownRight: return Cursors.SizeNWSE;
          case HotZones.DownLeft: return Cursors.SizeNESW;
          case HotZones.Left: return Cursors.SizeWE;
          case HotZones.Right: return Cursors.SizeWE;
          case HotZones.Top: return Cursors.SizeNS;
          case HotZones.Down: return Cursors.SizeNS;
          default: return Cursors.Arrow;
        }
      }
    }

    /// <summary>
    /// Every later move measures from this origin and rectangle, not from the previous move, so
    /// per-move deltas never accumulate.
    /// </summary>
    public void StartSizing(PointF cursorLocation)
    {
      StartPoint = cursorLocation;
      StartRect = new RectangleF(Pivot, ClientSize);
    }

    public void StopSizing()
    {
      HotZone = HotZones.None;
      StartPoint = PointF.Empty;
      StartRect = RectangleF.Empty;
    }

    public HotZones HotZone { get; private set; }

    /// <summary>
    /// With keepAspect, the cursor is projected onto the start rectangle's diagonal through the
    /// start point, mirrored for TopRight and DownLeft, so width and height keep their ratio.
    /// Example: a 200x100 rectangle dragged by DownRight with offset (30, 0) gives dir (0.894,
    /// 0.447), dot 26.8 and a projected offset of (24, 12).
    /// </summary>
    private void CalcNewDimensions(PointF cursorLocation, bool keepAspect)
    {
      if (keepAspect)
      {
        Vector2d dir = new Vector2d(StartRect.Width, StartRect.Height);
        dir.Unitize();

        if (HotZone == HotZones.TopRight || HotZone == HotZones.DownLeft)
        {
          dir.Y = -dir.Y;
        }

        var start = VRayGlobal.ToPoint2d(StartPoint);
        cursorLocation = VRayGlobal.FromPoint2d(start + VRayGlobal.Scale(dir, VRayGlobal.Dot(dir, VRayGlobal.ToPoint2d(cursorLocation) - start)));
      }

      float xDelta = cursorLocation.X - StartPoint.X;
      float yDelta = cursorLocation.Y - StartPoint.Y;

      // Edge zones drop the perpendicular delta so a side drag never changes the other dimension.
      if (HotZone == HotZones.Left || HotZone == HotZones.Right)
      {
        yDelta = 0.0f;
      }
      else if (HotZone == HotZones.Top || HotZone == HotZones.Down)
      {
        xDelta = 0.0f;
      }

      // A drag below 0.000001 on both axes leaves the layout untouched.
      if ((VRayGlobal.Near(xDelta, 0.0, 0.000001)) && (VRayGlobal.Near(yDelta, 0.0, 0.000001)))
      {
        return;
      }

      float leftValue = StartRect.Left;
      float topValue = StartRect.Top;
      float rightValue = StartRect.Right;
      float bottomValue = StartRect.Bottom;

      // Each moved edge is clamped against the opposite one, so the size never drops below
      // minSize. Example: left 100, right 300, minSize.Width 50 and xDelta 280 in TopLeft give
      // left = min(380, 250) = 250.
      switch (HotZone)
      {
        case HotZones.TopLeft:
          leftValue = Math.Min(leftValue + xDelta, rightValue - minSize.Width);
          topValue = Math.Min(topValue + yDelta, bottomValue - minSize.Height);
          break;

        case HotZones.TopRight:
          rightValue = Math.Max(rightValue + xDelta, leftValue + minSize.Width);
          topValue = Math.Min(topValue + yDelta, bottomValue - minSize.Height);
          break;

        case HotZones.DownRight:
          rightValue = Math.Max(rightValue + xDelta, leftValue + minSize.Width);
          bottomValue = Math.Max(bottomValue + yDelta, topValue + minSize.Height);
          break;

        case HotZones.DownLeft:
          leftValue = Math.Min(leftValue + xDelta, rightValue - minSize.Width);
          bottomValue = Math.Max(bottomValue + yDelta, topValue + minSize.Height);
          break;

        case HotZones.Left:
          leftValue = Math.Min(leftValue + xDelta, rightValue - minSize.Width);
          break;

        case HotZones.Right:
          rightValue = Math.Max(rightValue + xDelta, leftValue + minSize.Width);
          break;

        case HotZones.Top:
          topValue = Math.Min(topValue + yDelta, bottomValue - minSize.Height);
          break;

        case HotZones.Down:
          bottomValue = Math.Max(bottomValue + yDelta, topValue + minSize.Height);
          break;
      }

      PointF newPivot = new PointF(leftValue, topValue);
      SizeF newClientSize = new SizeF(rightValue - leftValue,
                                      bottomValue - topValue);

      // ExpireLayout runs only when the pivot or size actually changed.
      bool pivotChanged = newPivot != Pivot;
      if (pivotChanged)
      {
        Pivot = newPivot;
      }

      bool sizeChanged = newClientSize != ClientSize;
      if (sizeChanged)
      {
        ClientSize = newClientSize;
      }

      if (pivotChanged || sizeChanged)
      {
        ExpireLayout();
      }
    }

    /// <summary>
    /// The base response is discarded; Capture is returned while sizing, otherwise Ignore, so other
    /// handlers still see other clicks; sizing starts only on a left click inside a hot zone.
    /// </summary>
    public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
      base.RespondToMouseDown(sender, e);

      if ((e.Button == MouseButtons.Left) && IsInHotZone && !IsSizing)
      {
        StartSizing(e.CanvasLocation);
      }
      return IsSizing ? GH_ObjectResponse.Capture : GH_ObjectResponse.Ignore;
    }

    public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
      // While sizing, Capture keeps mouse events routed here until mouse up, even when the cursor
      // leaves the component.
      if (IsSizing)
      {
        CalcNewDimensions(e.CanvasLocation, IsInCornerHotZone && Control.ModifierKeys.HasFlag(Keys.Shift));
        base.RespondToMouseMove(sender, e);
        sender.Invalidate();
        return GH_ObjectResponse.Capture;
      }

      PointF cursorLocation = e.CanvasLocation;
      RectangleF innerBounds = Bounds;

      HotZone = HotZones.None;

      // Hot zones are the band between Bounds and Bounds shrunk by 7 on each side; corners take
      // priority where bands meet, and the inner area leaves HotZone as None. Example: bounds
      // spanning 0..100 give an inner span of 7..93, so X 5 lies in the left band.
      if (innerBounds.Contains(cursorLocation))
      {
        innerBounds.Inflate(-7.0f, -7.0f);

        if (cursorLocation.X <= innerBounds.Left)
        {
          if (cursorLocation.Y <= innerBounds.Top)
          {
            HotZone = HotZones.TopLeft;
          }
          else if (cursorLocation.Y < innerBounds.Bottom)
          {
            HotZone = HotZones.Left;
          }
          else
          {
            HotZone = HotZones.DownLeft;
          }
        }
        else if (cursorLocation.X < innerBounds.Right)
        {
          if (cursorLocation.Y <= innerBounds.Top)
          {
            HotZone = HotZones.Top;
          }
          else if (cursorLocation.Y >= innerBounds.Bottom)
          {
            HotZone = HotZones.Down;
          }
        }
        else if (cursorLocation.X >= innerBounds.Right)
        {
          if (cursorLocation.Y <= innerBounds.Top)
          {
            HotZone = HotZones.TopRight;
          }
          else if (cursorLocation.Y < innerBounds.Bottom)
          {
            HotZone = HotZones.Right;
          }
          else
          {
            HotZone = HotZones.DownRight;
          }
        }

        // The cursor is set only while inside Bounds; this method never resets it outside.
        sender.Cursor = Cursor;
      }

      base.RespondToMouseMove(sender, e);
      return IsInHotZone ? GH_ObjectResponse.Handled : GH_ObjectResponse.Ignore;
    }

    public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
      // resize is read before StopSizing clears the state, so the mouse up that ends a drag
      // reports Handled.
      bool resize = IsSizing;
      if (IsSizing)
      {
        StopSizing();
        sender.Invalidate();
      }
      var output = base.RespondToMouseUp(sender, e);
      return resize ? GH_ObjectResponse.Handled : output;
    }

    /// <summary>
    /// Bounds widens the client rectangle by the input and output parameter widths plus 5 on each
    /// side and by 2 above and below; Pivot stays the client rectangle's top-left.
    /// </summary>
    protected override void Layout()
    {
      RectangleF inner = new RectangleF(Pivot, ClientSize);

      PointF topLeft = new PointF(inner.Left - Owner.Params.InputWidth - 5.0f, inner.Top - 2.0f);
      PointF bottomRight = new PointF(inner.Right + Owner.Params.OutputWidth + 5.0f, inner.Bottom + 2.0f);

      Bounds = new RectangleF(topLeft, new SizeF(bottomRight.X - topLeft.X, bottomRight.Y - topLeft.Y));
      LayoutInputParams(Owner, inner);
      LayoutOutputParams(Owner, inner);
    }
  }
}
