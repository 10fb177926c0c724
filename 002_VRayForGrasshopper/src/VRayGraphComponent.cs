/*
 * Maps each input number through an editable chain of cubic Bezier segments and outputs the
 * curve's Y at that X. VRayGraphCurve owns the points and raises Changed on every edit.
 * VRayGraphComponent subscribes to Changed so that any edit triggers a new solution. While
 * solving, the component records each input X, and its menu item then inserts knots at those X
 * values. The points are saved as a flat X,Y array and read back the same way. VRayGraphPointForm
 * is a small OK/Cancel dialog with two text inputs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;

using GH_IO.Serialization;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;

using Rhino.Geometry;

using VRayForGrasshopper.Param;

namespace VRayForGrasshopper
{
	/// <summary>
	/// Stores all segments in one flat array. Indices that are multiples of 3 are knots on the
	/// curve, and the two points between neighbouring knots are their handles, so n segments use
	/// 3n+1 points.
	/// </summary>
	public class VRayGraphCurve
	{
		/// <summary>
		/// Replaced directly by AddPoint and by the component's Read. Solution and the component's
		/// key-frame search step by 3 and expect knots sorted by X.
		/// </summary>
		public Point2d[] points;
		
		public event EventHandler Changed;

		#region Initialization

		public VRayGraphCurve()
		{
			points = new Point2d[4];
			points[0].X = 0.0; points[0].Y = 0.0;
			points[1].X = 0.25; points[1].Y = 0.1;
			points[2].X = 0.75; points[2].Y = 0.9;
			points[3].X = 1.0; points[3].Y = 1.0;
		}

		#endregion

		/// <summary>
		/// Returns the X range a point may move within, or Interval.Unset for an out-of-range
		/// index. Example with the default points and cv = 3: r0 = |1−0.25| = 0.75, r2 = |0.75−0| =
		/// 0.75, and r1 and r3 are infinite, so the range is [0.25, ∞).
		/// </summary>
		public Interval AllowedRange(int cv, bool sym = false)
		{
			var index = points.Length - 1;

			if (cv < 0 || cv > index)
				return Interval.Unset;

			var f = points[cv].X;
			// For a knot, each side is limited by the nearer of two distances: the distance to the
			// handle two steps away, and the width of the neighbouring handle span. On the first
			// or last knot, the missing side is infinite.
			if (cv % 3 == 0)
			{
				var first = (cv == 0);
				var last = (cv == index);
				var r0 = first ? double.PositiveInfinity : Math.Abs(f - points[cv - 2].X);
				var r1 = last ? double.PositiveInfinity : Math.Abs(f - points[cv + 2].X);
				var r2 = first ? double.PositiveInfinity : Math.Abs(points[cv - 1].X - points[cv - 3].X);
				var r3 = last ? double.PositiveInfinity : Math.Abs(points[cv + 1].X - points[cv + 3].X);

				return new Interval(f - Math.Min(r0, r2), f + Math.Min(r1, r3));
			}

			// A handle just before a knot is limited to lie between the segment's start knot
			// (cv−2) and its end knot (cv+1). With the default points, cv = 2 gives [0, 1].
			if ((cv % 3) == 2)
			{
				var r0 = Math.Abs(f - points[cv - 2].X);
				var r1 = Math.Abs(f - points[cv + 1].X);
				var re = new Interval(f - r0, f + r1);

				// When sym is set, the partner handle lands at 2·knot − X. The lower bound is
				// raised so that the partner does not pass the next segment's end knot (cv+4).
				if (sym && cv < index - 1)
					re.T0 = Math.Max(re.T0, points[cv + 1].X - Math.Abs(points[cv + 1].X - points[cv + 4].X));

				return re;
			}

			// A handle just after a knot is limited to lie between that knot (cv−1) and the
			// segment's end knot (cv+2).
			if ((cv % 3) == 1)
			{
				var r0 = Math.Abs(f - points[cv + 2].X);
				var r1 = Math.Abs(f - points[cv - 1].X);
				var re = new Interval(f - r1, f + r0);

				// When sym is set, the partner handle cv−2 is kept from passing left of the
				// previous knot (cv−4).
				if (sym && cv > 1)
					re.T1 = Math.Min(re.T1, points[cv - 1].X + Math.Abs(points[cv - 1].X - points[cv - 4].X));

				return re;
			}

			return Interval.Unset;
		}

		/// <summary>
		/// Only X is clamped to AllowedRange; Y is free. Moving a knot drags both of its handles by
		/// the same offset, so the tangent shape is kept.
		/// </summary>
		public void MovePoint(int cv, Point2d loc0, bool symmetricCV = false)
		{
			Interval r = AllowedRange(cv, symmetricCV);

			// Limit the point location
			var loc = loc0;
			loc.X = Math.Max(loc.X, r.T0);
			loc.X = Math.Min(loc.X, r.T1);

			if (cv % 3 == 0)
			{
				// Knot point	
				var offset = loc - points[cv];

				if (cv > 0)
					points[cv - 1] += offset;

				if (cv < points.Length - 1)
					points[cv + 1] += offset;

				points[cv] = loc;
			}
			else
			{
				points[cv] = loc;

				// The partner handle is reflected through the shared knot. For example, a knot at
				// (1,1) and a moved handle at (0.8,0.9) put the partner at (1.2,1.1). The first
				// and last handles have no partner.
				if (symmetricCV && cv > 1 && cv < points.Length - 2)
				{
					var index = ((cv % 3) == 2) ? 1 : -1;
					points[cv + 2 * index] = loc + (points[cv + index] - loc) * 2.0;
				}
			}

			Changed?.Invoke(this, new EventArgs());
		}

		/// <summary>
		/// Splits the segment that starts at knot cv, with X clamped into that segment. The three
		/// inserted copies go after the old handle cv+1. This leaves the new knot at cv+3 with its
		/// handles on either side, and the old handle cv+2 becomes cv+5, next to its own knot.
		/// </summary>
		public void AddPoint(int cv, Point2d newPoint, bool tangnets = true)
		{
			if (cv < 0 || cv > points.Length - 1)
				return;

			// Limit the point location
			newPoint.X = Math.Max(newPoint.X, points[cv].X);
			newPoint.X = Math.Min(newPoint.X, points[cv + 3].X);

			// Insert new knot point and tangents
			var pl = new List<Point2d>(points);
			pl.Insert((cv + 2), newPoint);
			pl.Insert((cv + 3), newPoint);
			pl.Insert((cv + 4), newPoint);
			points = pl.ToArray();

			cv += 3;

			// When tangnets is false, both new handles stay on the knot, which gives a corner.
			if (tangnets)
			{
				// Corrects neighbor control points if they intersect new knot point
				if (points[cv - 2].X > newPoint.X)
				{
					// An old handle that now lies past the new knot is pulled along its line
					// toward its own knot until its X matches. For example, with a knot at X 0, a
					// handle at X 0.75 and a new knot at X 0.5, k = 0.667.
					var k = (newPoint.X - points[cv - 3].X) / (points[cv - 2].X - points[cv - 3].X);
					points[cv - 2] = points[cv - 3] + (points[cv - 2] - points[cv - 3]) * k;
				}

				if (points[cv + 2].X < newPoint.X)
				{
					var k = (newPoint.X - points[cv + 3].X) / (points[cv + 2].X - points[cv + 3].X);
					points[cv + 2] = points[cv + 3] + (points[cv + 2] - points[cv + 3]) * k;
				}

				Vector2d v0 = points[cv - 2] - newPoint;
				Vector2d v1 = points[cv + 2] - newPoint;
				// The chosen half-vector puts both new handles on one line through the knot. They
				// point half-way toward cv−2, or half-way toward cv+2 on the other side.
				Vector2d tang = (Math.Abs(v0.X) < Math.Abs(v1.X)) ? v0 * 0.5 : v1 * -0.5;

				points[cv - 1] = newPoint + tang;
				points[cv + 1] = newPoint - tang;
			}

			Changed?.Invoke(this, new EventArgs());
		}

		/// <summary>
		/// Collapses a knot's handles onto the knot. Changed is raised only when a handle actually
		/// moved.
		/// </summary>
		public void RemoveTangents(int cv)
		{
			if (cv < 0 || cv > points.Length - 1 || cv % 3 != 0)
				return;

			bool changed = false;
			if (cv > 1 && !VRayGlobal.Near(points[cv], points[cv - 1]))
			{
				points[cv - 1] = points[cv];
				changed = true;
			}

			if (cv < points.Length - 1 && !VRayGlobal.Near(points[cv], points[cv + 1]))
			{
				points[cv + 1] = points[cv];
				changed = true;
			}

			if (changed && Changed != null)
				Changed(this, new EventArgs());
		}

		/// <summary>
		/// Maps a handle index to the knot it belongs to: 4 gives 3 and 5 gives 6. A knot maps to
		/// itself.
		/// </summary>
		public int GetKnotPoint(int point)
		{
			if ((point % 3) == 1 && point >= 1)
				return point - 1;

			if ((point % 3) == 2 && point <= points.Length - 2)
				return point + 1;

			return point;
		}

		/// <summary>
		/// Returns the handle on the other side of the same knot: 4 gives 2 and 5 gives 7. The end
		/// handles 1 and Length−2 return themselves.
		/// </summary>
		public int GetSymTangentPoint(int point)
		{
			if (point == 1 || point == points.Length - 2)
				return point;

			return (point + (((point % 3) == 1) ? -2 : 2));
		}

		/// <summary>
		/// Clamps x to the first and last knots, walks the segments until one spans x, and solves
		/// it. The result is NaN only if no spanning segment yields a valid point.
		/// </summary>
		public double Solution(double x)
		{
			if (x < points[0].X) x = points[0].X;
			if (x > points[points.Length - 1].X) x = points[points.Length - 1].X;

			for (int i = 0; i < points.Length - 1; i += 3)
			{
				if (x < points[i].X)
					break;

				if (x <= points[i + 3].X)
				{
					Point2d value = Bezier3(points, i, x);
					if (value.IsValid)
						return value.Y;
				}
			}

			return double.NaN;
		}

		#region Static

		/// <summary>
		/// Solves the X coordinates as a cubic in t, a·t³+b·t²+c·t+(x0−x) = 0. It takes the first
		/// real root in [0,1], with a small tolerance at the ends, and then evaluates the Bernstein
		/// weights at that t. For the default curve, x = 0 makes d = 0, so t = 0 and y = 0.
		/// </summary>
		public static Point2d Bezier3(Point2d[] points, int index, double x)
		{
			var a = -1.0 * points[index].X + 3.0 * points[index + 1].X - 3.0 * points[index + 2].X + points[index + 3].X;
			var b = 3.0 * points[index].X - 6.0 * points[index + 1].X + 3.0 * points[index + 2].X;
			var c = -3.0 * points[index].X + 3.0 * points[index + 1].X;
			var d = 1.0 * points[index].X - x;

			var t = double.NaN;
			var roots = CubicEquationSolver.Solve(a, b, c, d);
			foreach (var r in roots)
			{
				if (!VRayGlobal.NearZero(r.Imaginary))
					continue;

				if (VRayGlobal.NearLeft(r.Real, 0.0) || VRayGlobal.NearRight(r.Real, 1.0) || (r.Real >= 0.0 && r.Real <= 1.0))
				{
					t = r.Real;
					break;
				}
			}

			// Unset is what Solution's IsValid check rejects.
			if (double.IsNaN(t))
				return Point2d.Unset;

			// Calculate point from 3 degree Bezier
			a = Math.Pow(1.0 - t, 3.0);
			b = 3.0 * t * Math.Pow(1.0 - t, 2.0);
			c = 3.0 * t * t * (1.0 - t);
			d = t * t * t;
			return new Point2d(a * points[index].X + b * points[index + 1].X + c * points[index + 2].X + d * points[index + 3].X,
				a * points[index].Y + b * points[index + 1].Y + c * points[index + 2].Y + d * points[index + 3].Y);
		}

		#endregion
	}
	
	/// <summary>
	/// Takes one number in and gives one number out. Each solve evaluates the curve and records the
	/// input for the Add Key menu item.
	/// </summary>
	public class VRayGraphComponent : VRayComponent
	{
		public VRayGraphCurve curve;
		/// <summary>
		/// Holds the inputs from the current solution. It is reset on iteration 0, and the menu
		/// item is enabled only when it is non-empty.
		/// </summary>
		public List<double> Xs;

		public VRayGraphComponent() : base("Graph", "Render", "{6B30C365-2690-4D61-B2CA-8EC5F2118665}", Resource.Graph, GH_Exposure.secondary)
		{
			curve = new VRayGraphCurve();
			// Every curve edit expires the solution, so the outputs are recomputed.
			curve.Changed += C_Changed;

			Xs = new List<double>();
		}

		void C_Changed(object sender, EventArgs e)
		{
			ExpireSolution(true);
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
		}

		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			pManager.AddNumberParameter("", "", "", GH_ParamAccess.item);
			// The number is registered before the base inputs, so it is input 0, matching Inputs.X
			// and GetData(0).
			base.RegisterInputParams(pManager);
		}

		public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
		{
			base.AppendAdditionalMenuItems(menu);
			Menu_AppendItem(menu, Resource.Graph_Menu_AddKey, AddKeyFrame, (Xs.Count > 0));
		}

		/// <summary>
		/// For each recorded x, this keeps the last knot left of x. It skips x when a knot is
		/// already near it, or when x lies left of the first knot. Ctrl held inserts a corner knot.
		/// Example: knots at 0 and 1 with x = 0.5 give index 0.
		/// </summary>
		void AddKeyFrame(object sender, EventArgs ea)
		{
			foreach (var val in Xs)
			{
				int index = -1;
				for (int i = 0; i < curve.points.Length; i += 3)
				{
					if (VRayGlobal.Near(curve.points[i].X, val))
					{
						index = -1;
						break;
					}
					else if (curve.points[i].X > val)
					{
						break;
					}
					else
					{
						index = i;
					}
				}

				if (index >= 0 && index < curve.points.Length - 1)
				{
					// Y is taken from the current curve before insertion, so the new knot lies on
					// the existing shape.
					curve.AddPoint(index, new Point2d(val, curve.Solution(val)), !System.Windows.Forms.Control.ModifierKeys.HasFlag(System.Windows.Forms.Keys.Control));
				}
			}
		}

		public override void CreateAttributes()
		{
			m_attributes = new VRayGraphAttributes(this);
		}

		/// <summary>
		/// Returns the bounding box of all points, handles included. An axis of zero width is
		/// widened by 1 on each side, so all Y = 0.5 gives [−0.5, 1.5].
		/// </summary>
		public UVInterval Domain
		{ 
			get
			{
				Interval dx = Interval.Unset,
					dy = Interval.Unset;

				if (curve.points.Length > 0)
				{
					var c0 = curve.points[0];
					dx = new Interval(c0.X, c0.X);
					dy = new Interval(c0.Y, c0.Y);
				}
				
				foreach (var m in curve.points)
				{
					dx.Grow(m.X);
					dy.Grow(m.Y);
				}

				if (dx.Length == 0)
				{
					dx = new Interval(dx.Min - 1.0, dx.Max + 1.0);
				}

				if (dy.Length == 0)
				{
					dy = new Interval(dy.Min - 1.0, dy.Max + 1.0);
				}

				return new UVInterval(dx, dy);
			}
		}
		
		protected override void SolveInstance(IGH_DataAccess DA)
		{
			if (DA.Iteration == 0)
			{
				Xs = new List<double>();
			}
			
			double x = 0.0;
			if (!DA.GetData(0, ref x))
			{
				DA.AbortComponentSolution();
				return;
			}

			DA.SetData(0, curve.Solution(x));
			hashMatrix[0].Add(x.GetHashCode());

			Xs.Add(x);
		}

		internal enum Inputs
		{
			X = 0
		}

		/// <summary>
		/// Points are flattened as X,Y pairs, so four points become eight doubles.
		/// </summary>
		public override bool Write(GH_IWriter writer)
		{
			var c = new List<double>();
			foreach (var p in curve.points)
			{
				c.Add(p.X); c.Add(p.Y);
			}

			writer.SetDoubleArray("Curve", c.ToArray());
			writer.SetDrawingSizeF("Size", (Attributes as VRayGraphAttributes).Size);
			return base.Write(writer);
		}

		public override bool Read(GH_IReader reader)
		{
			var arr = reader.GetDoubleArray("Curve");
			(Attributes as VRayGraphAttributes).Size = reader.GetDrawingSizeF("Size");

			// Fewer than eight values means fewer than four points, which is too few for one
			// segment, so the default curve is used instead.
			if (arr.Length < 8)
			{
				curve.points = new VRayGraphCurve().points;
			}
			else
			{
				curve.points = new Point2d[arr.Length / 2];
				for (int i = 0; i < arr.Length; i += 2)
				{
					curve.points[i / 2].X = arr[i];
					curve.points[i / 2].Y = arr[i + 1];
				}
			}

			return base.Read(reader);
		}
	}

	/// <summary>
	/// A fixed-size dialog. The AcceptButton and CancelButton settings let Enter and Esc close it
	/// with OK or Cancel.
	/// </summary>
	public class VRayGraphPointForm : System.Windows.Forms.Form
	{
		public TextInput textInput1;
		public TextInput textInput2;

		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;

		public VRayGraphPointForm() : base()
		{
			textInput1 = new TextInput();
			textInput2 = new TextInput();

			SuspendLayout();

			textInput1.Location = new System.Drawing.Point(30, 12);
			textInput1.Size = new System.Drawing.Size(281, 20);
			textInput1.TabIndex = 0;
			textInput2.Location = new System.Drawing.Point(30, 38);
			textInput2.Size = new System.Drawing.Size(281, 20);
			textInput2.TabIndex = 1;

			Controls.Add(textInput1);
			Controls.Add(textInput2);
			ResumeLayout();

			InitializeComponent();
		}
		#region Windows Form Designer generated code

		private void VRayGraphPointForm_Load(object sender, EventArgs e)
		{
			// Builds the window icon from the bitmap's handle.
			var hIcon = Resource.VRay.GetHicon();
			using (var icon = System.Drawing.Icon.FromHandle(hIcon))
				Icon = (System.Drawing.Icon)icon.Clone();
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				DestroyIcon(hIcon);
		}

		[DllImport("user32.dll")]
		private static extern bool DestroyIcon(IntPtr handle);

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();

			var button1 = new System.Windows.Forms.Button();
			var button2 = new System.Windows.Forms.Button();

			var resources = new System.ComponentModel.ComponentResourceManager(typeof(VRayGraphPointForm));

			this.SuspendLayout();

			// 
			// button1
			// 
			button1.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(button1, "button1");
			button1.Name = "button1";
			button1.UseVisualStyleBackColor = true;

			// 
			// button2
			// 
			button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(button2, "button2");
			button2.Name = "button2";
			button2.UseVisualStyleBackColor = true;

			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";

			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";

			// 
			// VRayGraphPointForm
			// 
			this.AcceptButton = button1;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = button2;
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(button2);
			this.Controls.Add(button1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "VRayGraphPointForm";
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler(this.VRayGraphPointForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}

	/// <summary>
	/// Carries a material name, which cannot be changed after construction.
	/// </summary>
	public class SceneMaterialChangedEventArgs : EventArgs
	{
		public SceneMaterialChangedEventArgs(string materialName)
		{
			MaterialName = materialName;
		}

		public string MaterialName { get; private set; }
	}
}
