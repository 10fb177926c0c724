/*
 * Draws a graph component on the Grasshopper canvas as a resizable box holding a grid, axis
 * labels, a cubic Bézier curve and vertical sample lines, and turns mouse input into edits of that
 * curve. DomainTransform maps between the component's UV domain and screen pixels. Render,
 * PickPoint and the mouse handlers each build one from the current domain and GraphRect, while a
 * drag reuses the one captured when it started. DraggingInfo holds the state of a point drag from
 * mouse-down to mouse-up, and the sizing helper handles resizing whenever no drag is active. Curve
 * points are stored as a knot at every third index with two tangent points between neighbouring
 * knots, and every handler relies on that layout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace VRayForGrasshopper
{
	/// <summary>
	/// Defines how the VRayGraphComponent looks like (resizable box containing a graph).
	/// </summary>
	public class VRayGraphAttributes : GH_ComponentAttributes
	{
		#region Enclosing types

		/// <summary>
		/// Defines an affine transformation between domain and screen space.
		/// Domain space is in render units (0.0 is left/bottom border, 1.0 is right/top border).
		/// Uses a screen vector (X to the right, Y down).
		/// </summary>
		private struct DomainTransform
		{
			/// <summary>
			/// Screen transform offset for X dimension.
			/// Transformations are of form: ScreenX = DomainX * multX + offX.
			/// </summary>
			private double offX;
			/// <summary>
			/// Screen transform offset for Y dimension.
			/// Transformations are of form: ScreenY = DomainY * multY + offY.
			/// </summary>
			private double offY;
			/// <summary>
			/// Screen transform multiplier for X dimension.
			/// Transformations are of form: ScreenX = DomainX * multX + offX.
			/// </summary>
			private double multX;
			/// <summary>
			/// Screen transform multiplier for Y dimension.
			/// Transformations are of form: ScreenY = DomainY * multY + offY.
			/// </summary>
			private double multY;

			/// <summary>
			/// Transforms a domain point into screen coordinates.
			/// </summary>
			/// <param name="domainPoint">The domain point to transform.</param>
			/// <returns>Screen location of the domain point.</returns>
			public PointF DomainToScreen(Point2d domainPoint)
			{
				return new PointF((float)(domainPoint.X * multX + offX), (float)(domainPoint.Y * multY + offY));
			}

			/// <summary>
			/// Transforms domain X or Y coordinate into screen X or Y.
			/// </summary>
			/// <param name="domain">X or Y domain coordinates for transform.</param>
			/// <param name="X">If true, will interpret <paramref name="domain"/> as X coordinate; else, Y.</param>
			/// <returns>Screen x or y of the transformed coordinate.</returns>
			public float DomainToScreen(double domain, bool X = true)
			{
				if (X)
				{
					return (float)(domain * multX + offX);
				}
				else
				{
					return (float)(domain * multY + offY);
				}
			}

			/// <summary>
			/// Transforms a screen point into a domain coordinate.
			/// </summary>
			/// <param name="screenPoint">The screen point to transform.</param>
			/// <returns>Domain coordinates of the screen point.</returns>
			public Point2d ScreenToDomain(PointF screenPoint)
			{
				// Inverse of DomainToScreen: subtracting the offset and dividing by the multiplier
				// recovers the domain value, so a round trip returns the original point up to
				// float rounding.
				return new Point2d((screenPoint.X - offX) / multX, (screenPoint.Y - offY) / multY);
			}

			/// <summary>
			/// Transforms a screen x or y coordinate into domain.
			/// </summary>
			/// <param name="screen">The screen coordinate to transform.</param>
			/// <param name="X">If true, will interpret <paramref name="screen"/> as X coordinate; else, Y.</param>
			/// <returns>Domain value of the screen coordinate.</returns>
			public double ScreenToDomain(float screen, bool X = true)
			{
				return X ? (screen - offX) / multX : (screen - offY) / multY;
			}

			/// <summary>
			/// Obtains a transform matrix which maps
			/// <paramref name="domain"/> points to <paramref name="screenBox"/> points.
			/// Also, x and y directions of the screen space in the <paramref name="screenBox"/> correspond with the
			/// u and v components of domain coordinates in <paramref name="domain"/>.
			/// </summary>
			public static DomainTransform Construct(UVInterval domain, RectangleF screenBox)
			{
				var trans = new DomainTransform();
				// An invalid domain or an empty box gives the identity mapping, so callers always
				// get a transform rather than one built from undefined intervals.
				if (!domain.IsValid || screenBox.IsEmpty)
				{
					trans.multX = trans.multY = 1.0;
					trans.offX = trans.offY = 0.0;
				}
				else
				{
					// U maps left to right. With U = [2, 4] and a box at Left 100 with Width 200,
					// multX is 100 and offX is 100 - 2*100 = -100, so U 2 lands on 100 and U 4 on
					// 300.
					trans.offX = screenBox.Left - domain.U.Min * screenBox.Width / domain.U.Length;
					trans.multX = screenBox.Width / domain.U.Length;
					// V is flipped because screen Y grows downward. With V = [2, 4], Bottom 150
					// and Height 100, multY is -50 and offY is 150 + 2*50 = 250, so V 2 lands on
					// the bottom edge (150) and V 4 on the top edge (50).
					trans.offY = screenBox.Bottom + domain.V.Min * screenBox.Height / domain.V.Length;
					trans.multY = -screenBox.Height / domain.V.Length;
				}
				return trans;
			}
		}

		/// <summary>
		/// Defines information on the "dragging" mode which happens when the user grabs a draggable point.
		/// </summary>
		private sealed class DraggingInfo
		{
			/// <summary>
			/// Defines the domain of the curve.
			/// </summary>
			public UVInterval activeDomain;

			/// <summary>
			/// The curve being dragged at the moment.
			/// If this is null, we are not dragging.
			/// </summary>
			public VRayGraphCurve activeCurve;

			/// <summary>
			/// The transform from domain into screen space valid when dragging.
			/// </summary>
			public DomainTransform activeTransform;

			/// <summary>
			/// The initial location of the moused when we grasped some point.
			/// We want to ensure that the mouse moves by a certain threshold before we change a point.
			/// </summary>
			public PointF initialCanvasLocation;

			/// <summary>
			/// The tip which shows the coordinates of the current point when it is being dragged.
			/// </summary>
			public Label tip;

			/// <summary>
			/// Initial point location we are moving.
			/// </summary>
			public Point2d initialPointLocation;

			/// <summary>
			/// Contains directions used when snapping points in the domain space.
			/// </summary>
			public double[] snapAngles;

			/// <summary>
			/// Defines the point in <see cref="activeCurve"/> that is being dragged.
			/// Can be an on-curve point or a tangent point. Any value outside of the range of <see cref="activeCurve"/>
			/// denotes dragging inactive.
			/// </summary>
			public int cv;

			/// <summary>
			/// Determines whether are in a dragging mode.
			/// </summary>
			public bool IsDragging
			{
				get
				{
					// Dragging is active only while a curve is held and cv indexes into its
					// points. StopDragging clears both, and a points array that shrinks below cv
					// also ends the drag.
					return activeCurve != null && cv >= 0 && cv < activeCurve.points.Length;
				}
			}

			/// <summary>
			/// Moves the currently active point near the location under the cursor in screen space.
			/// </summary>
			/// <param name="cursorLoc">Canvas location of the cursor.</param>
			/// <param name="symmetry">If true and dragging a tangent, makes it so that moving the tangent point also moves its symmetric counterpart.</param>
			/// <param name="snap">If true, snaps the point to 45-deg angles measured from the starting point or the knot.</param>
			public void DragOnScreen(PointF cursorLoc, bool symmetry = false, bool snap = false)
			{
				// Does nothing unless a drag is active, so move events after StopDragging leave
				// the curve untouched.
				if (IsDragging)
				{
					// map current canvas coords into logical coords.
					Point2d curDomaincLoc = activeTransform.ScreenToDomain(cursorLoc);

					if (snap)
					{
						Vector2d drag;
						// Knots sit at multiples of three. They snap along a direction measured
						// from where the knot was when the drag started, not from its previous
						// position.
						if (cv % 3 == 0)
						{
							// if we are moving a knot, snap based on horizontal and vertical.
							drag = SnapVector(VRayGlobal.Atan2(
								curDomaincLoc.Y - initialPointLocation.Y,
								curDomaincLoc.X - initialPointLocation.X));
							// Projects the cursor's offset onto the snapped unit direction (the
							// Vector2d product is a dot product) and keeps only the part along it.
							// Example: start (0, 0) and cursor (1, 0.2) give an angle of about 0.2
							// rad, which snaps to 0. Drag is then (1, 0), the dot product is 1,
							// and the knot goes to (1, 0).
							curDomaincLoc = initialPointLocation + drag * (drag * (curDomaincLoc - initialPointLocation));
						}
						else
						{
							// if we are moving a tangent, snap based on the knot position.
							Point2d knot = activeCurve.points[activeCurve.GetKnotPoint(cv)];
							drag = SnapVector(VRayGlobal.Atan2(
								curDomaincLoc.Y - knot.Y,
								curDomaincLoc.X - knot.X));
							// The same projection as for knots, but anchored at the knot rather
							// than at the tangent point's starting location.
							curDomaincLoc = knot + drag * (drag * (curDomaincLoc - knot));
						}
					}

					// move the point.
					activeCurve.MovePoint(cv, curDomaincLoc, symmetry);

					// change tip text and location to match.
					tip.SuspendLayout();
					// The tip reads the point back after MovePoint, so the text shows the stored
					// position with three decimals.
					tip.Text = string.Format("{0:F3}, {1:F3}", activeCurve.points[cv].X, activeCurve.points[cv].Y);
					// Cursor.Position is in screen coordinates. Converting it through the tip's
					// parent, the canvas it was created on, places the tip 10 pixels right of and
					// below the cursor.
					tip.Location = tip.Parent.PointToClient(Cursor.Position + new Size(10, 10));
					tip.ResumeLayout();
				}
			}

			/// <summary>
			/// Starts dragging mode and prepares all required components for it.
			/// </summary>
			public void StartDragging(VRayGraphCurve curve, int point, UVInterval domain, DomainTransform transform, PointF currentCursor)
			{
				// store basic info.
				activeCurve = curve;
				// The domain and transform captured here are used by Render and ContentRect for
				// the whole drag, so the grid, labels and layout stay fixed while the point moves.
				activeDomain = domain;
				activeTransform = transform;
				initialCanvasLocation = currentCursor;
				// The starting location anchors knot snapping in DragOnScreen.
				initialPointLocation = curve.points[point];
				cv = point;

				// Knots snap to the four axis directions. 0 and 2π give the same vector, so it
				// makes no difference which of them is nearest.
				if (cv % 3 == 0)
				{
					// make snapping at axis angles (four orthogonal directions)
					snapAngles = new[]
					{
						0, Math.PI * .5, Math.PI, Math.PI * 1.5, Math.PI * 2.0
					};
				}
				else
				{
					// make snapping around tangent points, or orthogonal directions along knot.
					Point2d knot = activeCurve.points[activeCurve.GetKnotPoint(cv)];
					// Besides the axes, a tangent point may snap to its own starting direction
					// from the knot. It may also snap to the line running from the symmetric
					// tangent point through the knot, which lines both up into one straight
					// tangent.
					Point2d other = activeCurve.points[activeCurve.GetSymTangentPoint(cv)];

					snapAngles = new[]
					{
						0,
						Math.PI * 0.5,
						Math.PI,
						Math.PI * 1.5,
						Math.PI * 2.0,
						VRayGlobal.Angle(initialPointLocation - knot),
						VRayGlobal.Angle(knot - other)
					};
				}

				// show the tip with coords.
				tip.Show();
			}

			/// <summary>
			/// Ends dragging mode and cleans up the transients.
			/// </summary>
			public void StopDragging()
			{
				// Clearing the curve and setting cv to -1 both make IsDragging false. The tip is
				// hidden so it does not stay on the canvas.
				activeCurve = null;
				tip.Hide();
				cv = -1;
			}

			/// <summary>
			/// Helper function which finds the closest angle to <see cref="snapAngles"/> and returns the
			/// identity vector pointing into that direction.
			/// </summary>
			/// <param name="angle">The raw angle.</param>
			/// <returns>The snapped vector.</returns>
			public Vector2d SnapVector(double angle)
			{
				// Picks the nearest entry by absolute angle difference. On a tie the earlier entry
				// wins because the comparison is strict. StartDragging always fills snapAngles
				// before IsDragging can be true, so DragOnScreen never calls this with an empty
				// list.
				double dist = double.PositiveInfinity;
				double choice = double.PositiveInfinity;
				foreach (var snap in snapAngles)
				{
					double d = Math.Abs(angle - snap);
					if (d < dist)
					{
						dist = d;
						choice = snap;
					}
				}

				// Returns a unit vector for the chosen angle. For example, a raw angle of 1.4 rad
				// picks π/2 and gives (0, 1).
				return new Vector2d(Math.Cos(choice), Math.Sin(choice));
			}

			public DraggingInfo()
			{
				activeCurve = null;
				this.activeDomain = new UVInterval(Interval.Unset, Interval.Unset);
				// One tip label is created per attribute block and parented to the canvas active
				// at construction. StartDragging shows it and StopDragging hides it.
				this.tip = new Label()
				{
					Parent = Instances.ActiveCanvas,
					AutoSize = true,
					BorderStyle = BorderStyle.FixedSingle,
					TextAlign = ContentAlignment.MiddleLeft
				};
				// A cv of -1 marks the block as not dragging from the start.
				this.cv = -1;
			}
		}

		#endregion
		#region Graph rendering and input handling

		/// <summary>
		/// Constructs a new graph attribute block.
		/// </summary>
		/// <param name="owner">The owning component of this block.</param>
		public VRayGraphAttributes(VRayGraphComponent owner) : base(owner)
		{
			// The drag state must exist before ContentRect or Render run, since both read
			// IsDragging.
			this.dragInfo = new DraggingInfo();
			// Starting graph size. GraphRect never lets the drawn size fall below
			// sizeInfo.MinSize.
			this.Size = new SizeF(100f, 100f);
			this.sizeInfo = new VRayResizableAttributes<VRayGraphComponent>(owner, new System.Windows.Forms.Padding(7), new Size(20, 20));
		}

		/// <summary>
		/// Resizable attributes support struct, which we use for some basic support functionality.
		/// </summary>
		private readonly VRayResizableAttributes<VRayGraphComponent> sizeInfo;

		/// <summary>
		/// Information on the point dragging state.
		/// </summary>
		private readonly DraggingInfo dragInfo;

		/// <summary>
		/// Defines the graph size. Graph location is in the base class, Pivot property.
		/// </summary>
		public SizeF Size
		{
			get;
			set;
		}

		/// <summary>
		/// Static controls the graph point hot zone (not the snapping region!).
		/// </summary>
		private static readonly double PointHotRadius = 10.0;

		#region Layout

		/// <summary>
		/// Gets the rectangle defining the graph body.
		/// XY is location of <see cref="GH_Attributes{T}.Pivot"/>, and WH is minimum <see cref="Size"/>.
		/// </summary>
		private RectangleF GraphRect
		{
			get
			{
				// The stored Size may be smaller than the minimum, so each dimension is clamped up
				// here. Every drawing and picking routine uses this clamped rectangle.
				return new RectangleF(
					this.Pivot,
					new SizeF(
						Math.Max(this.sizeInfo.MinSize.Width, this.Size.Width),
						Math.Max(this.sizeInfo.MinSize.Height, this.Size.Height)));
			}
		}

		/// <summary>
		/// Gets the rectangle defining all of the GUI here, including the parameters.
		/// </summary>
		private RectangleF ContentRect
		{
			get
			{
				RectangleF result = this.GraphRect;

				// the above rectangle is calculated based on our size and position, but we have the interval names
				// in the way, so here we expand the rect to fit the names. Note that we check if we are currently
				// dragging, and use the active interval if that's the case.
				var domain = this.dragInfo.IsDragging ? this.dragInfo.activeDomain : (Owner as VRayGraphComponent).Domain;

				// Render draws the bottom labels rotated 270 degrees, so the text width of the U
				// end values becomes vertical extent. The wider of the two plus 7 pixels is added
				// below the graph.
				SizeF leftBox = GH_FontServer.MeasureString(string.Format("{0:G3}", Math.Round(domain.U0, 6)), GH_FontServer.Small);
				SizeF rightBox = GH_FontServer.MeasureString(string.Format("{0:G3}", Math.Round(domain.U1, 6)), GH_FontServer.Small);
				float deltaHeight = 7f + Math.Max(leftBox.Width, rightBox.Width); // we give it a bit of juice on bottom, to allow room for the selected vert as well.

				// Left labels are drawn unrotated, so the width of the wider V end value plus 7
				// pixels is added on the left. Values are rounded to six places and printed with
				// three significant digits, the same format Render uses.
				SizeF topBox = GH_FontServer.MeasureString(string.Format("{0:G3}", Math.Round(domain.V0, 6)), GH_FontServer.Small);
				SizeF botBox = GH_FontServer.MeasureString(string.Format("{0:G3}", Math.Round(domain.V1, 6)), GH_FontServer.Small);
				float deltaWidth = 7f + Math.Max(topBox.Width, botBox.Width); // we give it a bit of juice on the left, to allow room for the selected vert as well.
                
				// Growing leftward means moving X back and widening by the same amount, so the
				// graph itself stays at Pivot.
				result.X -= deltaWidth;
				result.Width += deltaWidth;
				result.Height += deltaHeight;

				return result;
			}
		}

		/// <summary>
		/// Lays out the component bounds around the graph and places the parameters beside it.
		/// </summary>
		protected override void Layout()
		{
			// Bounds wrap the content with room for the input parameter column on the left and the
			// output column on the right, each with a 7-pixel gap, plus 12 pixels above and below.
			RectangleF content = this.ContentRect;
			PointF topLeft = new PointF(content.Left - Owner.Params.InputWidth - 7f, content.Top - 12f);
			PointF bottomRight = new PointF(content.Right + Owner.Params.OutputWidth + 7f, content.Bottom + 12f);
			this.Bounds = new RectangleF(topLeft, new SizeF(bottomRight.X - topLeft.X, bottomRight.Y - topLeft.Y));
			// Runs after Bounds are set, so the sizing helper works from the final layout. The
			// parameters are then placed against the content rectangle rather than the full
			// bounds.
			this.sizeInfo.SyncLayout(this);
			LayoutInputParams(Owner, content);
			LayoutOutputParams(Owner, content);
		}

		#endregion

		#region Rendering

		/// <summary>
		/// Obtains fitting spacing for vertices on the axis.
		/// </summary>
		/// <param name="spanSize">Span between two consequent vertices. Note that they are all colored differently too.</param>
		/// <param name="domainRange">Dimension domain range.</param>
		/// <param name="mappedSize">Dimension screen size.</param>
		private static float GetSpan(float spanSize, double domainRange, float mappedSize)
		{
			// span is in domain space; so we transform it back from mapped space.
			double span = domainRange * spanSize / mappedSize;
			// Turns a target pixel spacing into a domain step, rounds that step to 1, 5 or 10
			// times a power of ten, and converts the result back to pixels.
			double normSpan = span;

			int exp = 0; // factor: normSpan * 10^exp = span
			// Scales normSpan into [1, 10] while exp counts the powers of ten removed. Example: a
			// 1-unit domain over 300 pixels with a 20-pixel target gives span 0.0667, normSpan
			// 6.67 and exp -2.
			while (normSpan > 10.0)
			{
				normSpan /= 10.0;
				++exp;
			}
			while (normSpan < 1.0)
			{
				normSpan *= 10.0;
				--exp;
			}

			// normalize normSpan, which lies in [1.0, 10.0) to meaningful values (1, 5, 10)
			if (Math.Abs(5.0 - normSpan) <= 5.0 * 0.5)
			{
				// Values from 2.5 to 7.5 become 5. In the example, 6.67 becomes 5, a step of 0.05
				// domain units, which maps back to 15 pixels.
				normSpan = 5.0;
			}
			else
			{
				// Below 2.5 the value becomes 1 and above 7.5 it becomes 10. Over 200 pixels, span
				// is 0.1, normSpan is 1 with exp -1, it stays 1, and the spacing is exactly 20
				// pixels.
				normSpan = normSpan < 5.0 ? 1 : 10;
			}

			// scale, powered up & transformed back to mapped space.
			return (float)(normSpan * Math.Pow(10.0, exp) * spanSize / span);
		}
        
		/// <summary>
		/// Renders the attributes of VRayGraphComponent component (graph display and focus).
		/// </summary>
		/// <param name="canvas">The canvas which is rendered on.</param>
		/// <param name="graphics">Graphics canvas (agh, it's not really a canvas, but oh well, that's how it goes).</param>
		/// <param name="channel">The rendering layer.</param>
		protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
		{
			// the RenderObject layer is actually for the wires, which render after our component. Besides, if we
			// draw inside the RenderObject layer, we destroy the drag preview bounding rectangle (unless the mouse
			// has moved outside of our bounds, at which point it gets redrawn).
			if (channel != GH_CanvasChannel.Wires)
			{
				// Every channel except Wires gets the standard component drawing. The graph is
				// painted only in the Wires pass.
				base.Render(canvas, graphics, channel);
				return;
			}

			// fire the message color based on our errors or warnings (default is no coloring, just like a regular component)
			var fireLevel = GH_Palette.Normal;
			// Only warnings and errors change the palette. Other message levels keep the normal
			// colour.
			switch (this.Owner.RuntimeMessageLevel)
			{
				case GH_RuntimeMessageLevel.Warning:
					fireLevel = GH_Palette.Warning;
					break;
				case GH_RuntimeMessageLevel.Error:
					fireLevel = GH_Palette.Error;
					break;
			}

			// give us a rectangle!
			this.RenderComponentCapsule(canvas, graphics);

			// get our component and go to the rendering of the graph
			var grComp = Owner as VRayGraphComponent;
			// Without the expected owner type there is no curve or domain to draw, so only the
			// component capsule is shown.
			if (grComp == null)
				return;
			
			var graphSize = this.GraphRect;

			// outer frame (simple square that resizes when we resize the graph drawing area).
			using (var capsule = GH_Capsule.CreateCapsule(graphSize, fireLevel, 0, 0))
			{
				// The inner frame follows the owner's selection, locked and hidden states, just
				// like the main capsule.
				capsule.Render(graphics, Selected, Owner.Locked, Owner.Hidden);
			}

			// While dragging, the domain captured at drag start is used, so the grid does not
			// shift mid-drag.
			var domain = this.dragInfo.IsDragging ? this.dragInfo.activeDomain : grComp.Domain;

			// if domain is invalid, we don't draw anything else
			if (!domain.IsValid)
			{
				return;
			}

			// Calculate grid spacing.
			float spanU = GetSpan(20.0f, domain.U.Length, graphSize.Width);
			// Grid cells aim for about 20 pixels on each axis, rounded by GetSpan to a readable
			// domain step.
			float spanV = GetSpan(20.0f, domain.V.Length, graphSize.Height);

			// 1. render the grid.
			// 1.1. thin
			for (int x = 0; x * spanU < graphSize.Width; ++x)
			{
				// Every fifth line is left for the thick pass below, so thin and thick lines are
				// never drawn on the same position.
				if (x % 5 == 0)
					continue; // we do thick frame here.

				float xSup = graphSize.Left + x * spanU;
				graphics.DrawLine(Pens.LightGray, xSup, graphSize.Top, xSup, graphSize.Bottom);
			}
			for (int y = 0; y * spanV < graphSize.Height; ++y)
			{
				if (y % 5 == 0)
					continue; // we do thick frame here.

				float ySup = graphSize.Top + y * spanV;
				graphics.DrawLine(Pens.LightGray, graphSize.Left, ySup, graphSize.Right, ySup);
			}
			// 1.2. thick
			for (int x = 0; x * spanU < graphSize.Width; x += 5)
			{
				float xSup = graphSize.Left + x * spanU;
				graphics.DrawLine(Pens.Gray, xSup, graphSize.Top, xSup, graphSize.Bottom);
			}
			for (int y = 0; y * spanV < graphSize.Height; y += 5)
			{
				float ySup = graphSize.Top + y * spanV;
				graphics.DrawLine(Pens.Gray, graphSize.Left, ySup, graphSize.Right, ySup);
			}
			// The border is drawn after the grid so the grid lines do not cover it.
			graphics.DrawRectangle(Pens.Black, graphSize.Left, graphSize.Top, graphSize.Width, graphSize.Height);

			// 2. transform after this point.
			var transform = this.dragInfo.IsDragging ? this.dragInfo.activeTransform : DomainTransform.Construct(domain, graphSize);

			// 2.1. vslice lines
			var rVSlPen = new Pen(Color.OrangeRed, 2f);
			// Each sample X becomes a red vertical line across the full graph height. It is drawn
			// only when it lies between the X of the first knot and the last knot.
			foreach (double x in grComp.Xs)
			{
				// Skip if not in graph range
				if (x < grComp.curve.points[0].X || x > grComp.curve.points[grComp.curve.points.Length - 1].X)
					continue;

				float xTransform = transform.DomainToScreen(x);
				graphics.DrawLine(rVSlPen, xTransform, graphSize.Top, xTransform, graphSize.Bottom);
			}

			// 2.2. curve and knots
			Pen rKnotPen = new Pen(Color.Black, 2f);
			Pen rTangPen = new Pen(Color.Black, 1.5f);
			Brush rFillBrush = new SolidBrush(GH_CapsuleRenderEngine.GetImpliedStyle(fireLevel, this).Fill);
			SizeF knotSize = new SizeF(6f, 6f);
			// Every point is mapped to screen once, and the result is reused by the curve,
			// tangent-line and hotspot passes.
			PointF[] pVertices = new PointF[grComp.curve.points.Length];
			for (int b = 0; b < grComp.curve.points.Length; ++b)
			{
				// NOTE: DomainTransform moves compound point's vector, returning it on screen.
				pVertices[b] = transform.DomainToScreen(grComp.curve.points[b]);
			}

			// Each segment uses a knot, two tangent points and the next knot, stepping by three.
			// This expects points.Length to be a multiple of three plus one; for example, 7 points
			// give segments 0–3 and 3–6.
			for (int i = 0; i < pVertices.Length - 1; i += 3)
			{
				graphics.DrawBezier(rKnotPen, pVertices[i], pVertices[i + 1], pVertices[i + 2], pVertices[i + 3]);
			}

			// Draw tangent connections.
			for (int b = 0; b < grComp.curve.points.Length; ++b)
			{
				// Tangent lines are drawn only from knots. The point before and the point after
				// each knot are joined to it, so every tangent point gets exactly one line.
				if (b % 3 == 0)
				{// Place a small connection from each tangent point to its knot. Doesn't draw outside graph bounds.
					// This test excludes only the first knot, which has nothing before it. The
					// last knot is excluded by the following check.
					if (b - 1 > 0)
					{
						graphics.DrawLine(Pens.DarkRed, pVertices[b - 1], pVertices[b]);
					}
					if (b + 1 < grComp.curve.points.Length)
					{
						graphics.DrawLine(Pens.DarkRed, pVertices[b], pVertices[b + 1]);
					}
				}
			}

			// Draw hotspots.
			for (int b = 0; b < grComp.curve.points.Length; ++b)
			{
				// WHITEBOX: The knotSize/2 offset can be done in DomainTransform, but that will affect a lot of stuff.
				RectangleF knotRect = new RectangleF(pVertices[b], knotSize);
				// RectangleF starts at its top-left corner, so the 6×6 box is shifted by half its
				// size to centre the marker on the point.
				knotRect.Offset(-knotSize.Width / 2f, -knotSize.Height / 2f);
				graphics.FillEllipse(rFillBrush, knotRect);
				// Knots get a 2-pixel outline and tangent points a 1.5-pixel one, both filled with
				// the capsule fill colour for the current message level.
				graphics.DrawEllipse(b % 3 == 0 ? rKnotPen : rTangPen, knotRect);
			}

			// 3. text
			var savedTransform = graphics.Transform;
			// Far alignment with centred line alignment makes each label end at its anchor and sit
			// vertically centred on it.
			var format = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center };

			// Partition U line.
			for (float x = graphSize.Left; x < graphSize.Right + 5 * spanU; x += 5 * spanU)
			{
				// The last step overshoots the right edge, so it is pulled back to label the right
				// border exactly. The next increment then ends the loop.
				if (x > graphSize.Right)
				{
					x = graphSize.Right;
				}

				graphics.DrawLine(Pens.Black, x, graphSize.Bottom, x, graphSize.Bottom + 5.0f);
				// Moving the origin just below the tick and rotating by 270 degrees turns the text
				// upward. With Far alignment the text ends at the tick and extends downward, into
				// the space ContentRect reserved.
				graphics.TranslateTransform(x, graphSize.Bottom + 7.0f);
				graphics.RotateTransform(270f);
				// The label shows the domain value under the tick, read back through the same
				// transform used to draw the curve.
				graphics.DrawString(
					string.Format("{0:G3}", Math.Round(transform.ScreenToDomain(x), 6)),
					GH_FontServer.Small,
					Brushes.Black,
					0.0f,
					0.0f,
					format);
				// The saved transform is restored after each label, so the next translation starts
				// from the canvas transform rather than the rotated one.
				graphics.Transform = savedTransform;
			}

			// Partition V line.
			for (float y = graphSize.Bottom; y > graphSize.Top - 5 * spanV; y -= 5 * spanV)
			{
				// Mirrors the U loop: the last step is clamped to the top border so that border is
				// always labelled.
				if (y < graphSize.Top)
				{
					y = graphSize.Top;
				}

				graphics.DrawLine(Pens.Black, graphSize.Left, y, graphSize.Left - 5.0f, y);
				// V labels are drawn unrotated and right-aligned, 7 pixels left of the graph.
				graphics.DrawString(
					string.Format("{0:G3}", Math.Round(transform.ScreenToDomain(y, false), 6)),
					GH_FontServer.Small,
					Brushes.Black,
					graphSize.Left - 7.0f,
					y,
					format);
			}

			rVSlPen.Dispose();
			rKnotPen.Dispose();
			rTangPen.Dispose();
			rFillBrush.Dispose();
			format.Dispose();
		}
		
		#endregion

		#region Input Handling

		/// <summary>
		/// Enacts appropriate action when the mouse is pressed.
		/// </summary>
		public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
		{
			// The sizing helper sees every press first. Its response is returned unless a drag
			// starts or a knot is deleted below.
			GH_ObjectResponse ret = this.sizeInfo.RespondToMouseDown(sender, e);

			/*
			 * Possibilities:
			 * 1.  Left press
			 *     1.1 Not dragging currently
			 *         1.1.1 We have hit a valid dragging point.
			 *               Setup for dragging click.
			 *         1.1.2 We haven't hit a valid dragging point.
			 *               Discard.
			 * 
			 * 2.  Right press
			 *     2.1 Not dragging currently, and sizing is inactive.
			 *         2.1.1 We right clicked on an existing point; and we have some modifiers.
			 *               Delete the points the handle (modifiers) and do corresponding stuff.
			 *         2.1.2 We right clicked in the canvas and have no modifiers.
			 *               Pull up context menu as usual.
			 */

			// we don't do this stuff while still resizing.
			if (!this.sizeInfo.IsSizing)
			{
				switch (e.Button)
				{
					case MouseButtons.Left:
						// 1.
						if (!this.dragInfo.IsDragging)
						{
							int cv;
							// 1.1.1
							if (PickPoint(e.CanvasLocation, out cv))
							{
								VRayGraphComponent grComp = this.Owner as VRayGraphComponent;
								VRayGraphCurve curve = grComp.curve;

								// Support "conjoined" tangent selection.
								if (cv % 3 == 0
									&& Control.ModifierKeys.HasFlag(Keys.Control))
								{
									// snap to be "together" with other tangent.
									curve.RemoveTangents(cv);

									// With Ctrl held on a knot, RemoveTangents is called on it and
									// the drag then moves to a neighbouring tangent point. End
									// knots have only one neighbour. An inner knot picks the side
									// the cursor is on; for example, Ctrl-clicking just left of
									// knot 3 drags point 2.
									if (cv == 0)
									{
										++cv;
									}
									else if (cv == curve.points.Length - 1)
									{
										--cv;
									}
									else
									{
										// The side is judged in domain X using a transform built
										// from the current domain and GraphRect, the same mapping
										// PickPoint used.
										Point2d initialLogical = DomainTransform.Construct(grComp.Domain, this.GraphRect).ScreenToDomain(e.CanvasLocation);
										if (initialLogical.X < curve.points[cv].X)
										{
											--cv;
										}
										else
										{
											++cv;
										}
									}
								}

								UVInterval domain = grComp.Domain;
								DomainTransform tran = DomainTransform.Construct(domain, this.GraphRect);
								// The transform built here is stored and reused by Render and
								// DragOnScreen for the whole drag.
								this.dragInfo.StartDragging(curve, cv, domain, tran, e.CanvasLocation);

								// Update cursor style
								sender.Cursor = Cursors.Cross;
								// Capture keeps mouse move and up events coming to this block
								// until RespondToMouseUp releases them.
								ret = GH_ObjectResponse.Capture;
							}
						}
						break;
					case MouseButtons.Right:
						// 2.1
						VRayGraphCurve cur = (this.Owner as VRayGraphComponent).curve;

						int purgeCV;
						// 2.1.1
						if (Control.ModifierKeys.HasFlag(Keys.Control)
							&& PickPoint(e.CanvasLocation, out purgeCV)
							&& purgeCV % 3 == 0 && purgeCV != 0 && purgeCV != cur.points.Length - 1)
						{
							// Deleting a knot also removes its two tangent points, and only inner
							// knots qualify, so both ends of the curve remain. Indices go from
							// highest to lowest so the earlier ones do not shift. Example: with 10
							// points, deleting knot 3 drops points 4, 3 and 2, leaving 7 points.
							List<Point2d> vertices = new List<Point2d>(cur.points);
							vertices.RemoveAt(purgeCV + 1);
							vertices.RemoveAt(purgeCV);
							vertices.RemoveAt(purgeCV - 1);
							cur.points = vertices.ToArray();

							// Redraw
							sender.Invalidate();
							ret = GH_ObjectResponse.Handled;
						}
						else
						{
							// 2.1.2
							ContextMenuStrip menu = new ContextMenuStrip();
							// Any other right press opens a new menu filled with the owner's own
							// items at the cursor.
							Owner.AppendMenuItems(menu);
							menu.Closed += (s, a) => sender.BeginInvoke((Action)menu.Dispose);

							menu.Show(sender.PointToScreen(e.ControlLocation));
						}
						break;
				}
			}

			// The base handler always runs, whatever was handled above.
			base.RespondToMouseDown(sender, e);
			return ret;
		}

		/// <summary>
		/// Enacts appropriate action when the mouse is moved.
		/// </summary>
		public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
		{
			GH_ObjectResponse ret;

			// dragging has priority over resizing
			if (this.dragInfo.IsDragging)
			{
				// Any non-zero offset from the press location counts as movement, so a press
				// without motion leaves the point where it was.
				if (this.dragInfo.initialCanvasLocation.X - e.CanvasLocation.X != 0.0f
					|| this.dragInfo.initialCanvasLocation.Y - e.CanvasLocation.Y != 0.0f)
				{ // && mouse has moved.
					// Ctrl turns on tangent symmetry and Shift turns on snapping.
					this.dragInfo.DragOnScreen(
						e.CanvasLocation, 
						Control.ModifierKeys.HasFlag(Keys.Control),
						Control.ModifierKeys.HasFlag(Keys.Shift));
					sender.Invalidate();
				}

				// Capture is returned on every move during a drag, even when the cursor has not
				// moved, so the drag keeps receiving events.
				ret = GH_ObjectResponse.Capture;
			}
			else // dragging after this point.
			{
				ret = this.sizeInfo.RespondToMouseMove(sender, e);

				// resizing next
				float dx, dy, dw, dh;
				// The size and pivot are both adjusted by the deltas Diff reports. ExpireLayout
				// then makes Layout rebuild the bounds around the new GraphRect.
				if (this.sizeInfo.IsSizing
					&& this.sizeInfo.Diff(this, out dx, out dy, out dw, out dh))
				{
					// support sizing
					this.Size = new SizeF(this.Size.Width + dw, this.Size.Height + dh);
					this.Pivot = new PointF(this.Pivot.X + dx, this.Pivot.Y + dy);
					
					// resize & redraw.
					this.ExpireLayout();
					sender.Invalidate();
				}
			}

			/* cursor changing, depending on graph point select */
			int cvs;
			// Hovering over a point while neither dragging nor resizing shows a cross cursor and
			// reports Handled, replacing the response chosen above.
			if (!this.dragInfo.IsDragging
				&& !this.sizeInfo.IsSizing
				&& this.PickPoint(e.CanvasLocation, out cvs))
			{
				sender.Cursor = Cursors.Cross;
				ret = GH_ObjectResponse.Handled;
			}

			base.RespondToMouseMove(sender, e);
			return ret;
		}

		/// <summary>
		/// Enacts appropriate action when the mouse is released.
		/// </summary>
		public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
		{
			GH_ObjectResponse ret;
			if (this.dragInfo.IsDragging)
			{
				// Ending a drag returns Release so the canvas stops routing events here. Otherwise
				// the sizing helper decides the response.
				this.dragInfo.StopDragging();
				ret = GH_ObjectResponse.Release;
			}
			else
			{
				ret = this.sizeInfo.RespondToMouseUp(sender, e);
			}

            // Redraws in both cases so the final point position and the hidden tip show at once.
            sender.Invalidate();
			base.RespondToMouseUp(sender, e);

			return ret;
		}

		/// <summary>
		/// Enacts appropriate action when the mouse is double-clicked.
		/// In this component, we check if the mouse has double-clicked in the graph depiction. If that happens, we pop
		/// up a modal dialog in wihch we can enter exact coordinates for the selected point.
		/// Otherwise, if the click is on the curve, a point is added there.
		/// </summary>
		public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
		{
			base.RespondToMouseDown(sender, e);

			// only for left-button double-clicks
			if (e.Button != MouseButtons.Left)
			{
				return GH_ObjectResponse.Ignore;
			}

			int cv;
			// Check if we are double-clicking on a known point
			if (this.PickPoint(e.CanvasLocation, out cv))
			{
				VRayGraphCurve cur = (this.Owner as VRayGraphComponent).curve;
				VRayGraphPointForm modForm = new VRayGraphPointForm();

				// The X field is limited to the range AllowedRange reports for this point, with
				// the Ctrl state passed through. No limits are set for Y here.
				Interval clamps = cur.AllowedRange(cv, Control.ModifierKeys.HasFlag(Keys.Control));
				modForm.textInput1.Value = cur.points[cv].X;
				modForm.textInput1.MinValue = clamps.T0;
				modForm.textInput1.MaxValue = clamps.T1;

				modForm.textInput2.Value = cur.points[cv].Y;

				if (modForm.ShowDialog(Instances.DocumentEditor) == DialogResult.OK)
				{
					// On OK the point is moved without symmetry, whichever keys are held.
					cur.MovePoint(cv, new Point2d(modForm.textInput1.Value, modForm.textInput2.Value), false);
					sender.Invalidate();
				}
				modForm.Dispose();
			}
			// Otherwise, un curve click event, where we add a point.
			else
			{
				var comp = this.Owner as VRayGraphComponent;
				var rTran = DomainTransform.Construct(comp.Domain, this.GraphRect);

				// The click is converted to domain space so each segment can be evaluated at the
				// click's X.
				var dPt = rTran.ScreenToDomain(e.CanvasLocation);
				for (int i = 0; i < comp.curve.points.Length - 1; i += 3)
				{
					// Segments whose Bezier3 result is invalid for this X are skipped.
					Point2d cPt = VRayGraphCurve.Bezier3(comp.curve.points, i, dPt.X);
					if (!cPt.IsValid)
						continue;

					PointF sPt = rTran.DomainToScreen(cPt);
					// distSq holds the plain distance in pixels, since the square root is taken,
					// and is compared directly with PointHotRadius.
					double distSq = Math.Sqrt(Math.Pow(sPt.X - e.CanvasX, 2.0) + Math.Pow(sPt.Y - e.CanvasY, 2.0));

					if (distSq > PointHotRadius)
						continue;

					// The first segment whose curve point lies within PointHotRadius of the click
					// gets the new point. The last argument is true unless Ctrl is held.
					comp.curve.AddPoint(i, cPt, !Control.ModifierKeys.HasFlag(Keys.Control));
					sender.Invalidate();

					return GH_ObjectResponse.Handled;
				}
			}

			// Double-clicks that hit neither a point nor the curve are still reported as handled.
			return GH_ObjectResponse.Handled;
		}

		/// <summary>
		/// Helper function which finds whether the cursor is sufficiently close to the graph vertex.
		/// </summary>
		/// <param name="cursorLocation">Cursor location in canvas space.</param>
		/// <param name="cv">Graph point hit, or -1.</param>
		/// <returns>True if we found a point which is under cursor (in <paramref name="cv"/>.</returns>
		private bool PickPoint(PointF cursorLocation, out int cv)
		{
			// cv starts at -1 so every false return leaves it outside the valid range.
			cv = -1;

			var grRect = this.GraphRect;
			var grClip = this.GraphRect;
			// The hit area is the graph rectangle grown by 3 pixels on each side, so points on the
			// border can be picked from just outside it.
			grClip.Inflate(3.0f, 3.0f);

			// if we are outside of the clip zone, forget it.
			VRayGraphComponent comp;
			if (!grClip.Contains(cursorLocation) || (comp = this.Owner as VRayGraphComponent) == null)
			{
				return false;
			}

			var domain = comp.Domain;
			if (!domain.IsValid)
				return false;

			// Picking always builds a fresh transform from the component's current domain and
			// GraphRect, not the one stored for a drag.
			var transform = DomainTransform.Construct(domain, grRect);
			// Search it in here
			for (int i = 0; i < comp.curve.points.Length; i += 3)
			{
				// Knots are searched first, so a knot wins over a tangent point that overlaps it.
				// Within each pass, the first point within PointHotRadius in index order wins, not
				// the nearest one.
				PointF pt = transform.DomainToScreen(comp.curve.points[i]);
				if (Math.Sqrt(
					Math.Pow(cursorLocation.X - pt.X, 2.0) + 
					Math.Pow(cursorLocation.Y - pt.Y, 2.0)) > PointHotRadius)
				{
					continue;
				}

				cv = i;
				return true;
			}

			// If found nothing in knots, search tangent points.
			for (int i = 0; i < comp.curve.points.Length; ++i)
			{
				if (i % 3 == 0)
					continue;

				PointF pt = transform.DomainToScreen(comp.curve.points[i]);
				if (Math.Sqrt(
					Math.Pow(cursorLocation.X - pt.X, 2.0) +
					Math.Pow(cursorLocation.Y - pt.Y, 2.0)) > PointHotRadius)
				{
					continue; // was a miss.
				}

				cv = i;
				return true;
			}

			// None found.
			return false;
		}

        #endregion

		#endregion
    }
}
