/*
 * Edits a three-axis interval through six numeric boxes and raises IntervalChanged only when the
 * user commits an edit. Any box's ValueChanged sets a shared dirty flag. While the flag is set,
 * pressing Return or End in a box, or leaving a box, fires the event with the interval rebuilt
 * from all six boxes. Writing the Interval property fills the boxes and clears the flag, so
 * programmatic updates never count as edits.
 */
using System;
using System.Windows.Forms;

namespace VRayForGrasshopper {
	public partial class GH_Interval3DPicker : UserControl {
		public delegate void IntervalChangedEventHandler(GH_Interval3DPicker sender, UVWInterval @int);
		public event IntervalChangedEventHandler IntervalChanged;

		public GH_Interval3DPicker() {
			Load += new EventHandler(GH_Interval3DPicker_Load);
			InitializeComponent();
		}

		public UVWInterval Interval {
			// Min and max are taken exactly as typed and are never reordered, so a box pair such
			// as 5 and 2 yields an interval running from 5 to 2.
			get { return new UVWInterval(new Rhino.Geometry.Interval(Convert.ToDouble(numUMin.Value), Convert.ToDouble(numUMax.Value)), new Rhino.Geometry.Interval(Convert.ToDouble(numVMin.Value), Convert.ToDouble(numVMax.Value)), new Rhino.Geometry.Interval(Convert.ToDouble(numWMin.Value), Convert.ToDouble(numWMax.Value))); }
			set {
				// An invalid interval zeroes every box. Out-of-range values make NumericUpDown
				// throw ArgumentOutOfRangeException.
				if (!(value.IsValid)) {
					numUMin.Value = 0;
					numUMax.Value = 0;
					numVMin.Value = 0;
					numVMax.Value = 0;
					numWMin.Value = 0;
					numWMax.Value = 0;
				} else {
					numUMin.Value = Convert.ToDecimal(value.U.Min);
					numUMax.Value = Convert.ToDecimal(value.U.Max);
					numVMin.Value = Convert.ToDecimal(value.V.Min);
					numVMax.Value = Convert.ToDecimal(value.V.Max);
					numWMin.Value = Convert.ToDecimal(value.W.Min);
					numWMax.Value = Convert.ToDecimal(value.W.Max);
				}
				// This must come after the six assignments, because each assignment raises
				// ValueChanged and sets the flag again.
				m_intervalexpired = false;
			}
		}

		/// <summary>
		/// The flag is cleared only by the Interval setter. Firing the event leaves it set.
		/// </summary>
		private bool m_intervalexpired = false;

		private void GH_Interval3DPicker_Load(object sender, EventArgs e) {
			foreach (Control ctrl in this.Controls) {
				Label label = ctrl as Label;
				if (label != null) { label.UseCompatibleTextRendering = false; }
			}
		}

		private void NumBox_ValueChanged(object sender, EventArgs e) {
			m_intervalexpired = true;
		}

		private void NumBox_KeyDown(object sender, KeyEventArgs e) {
			if (!(m_intervalexpired)) { return; }
			Keys key = e.KeyCode;
			if (key == Keys.Return || key == Keys.End) { OnIntervalChanged(); }
		}

		private void NumBox_Enter(object sender, EventArgs e) {
			// Raises GotFocus on the picker itself, so the host sees focus when any inner box is
			// entered.
			this.InvokeGotFocus(this, e);
		}

		private void NumBox_Leave(object sender, EventArgs e) {
			if (!(m_intervalexpired)) { return; }
			OnIntervalChanged();
		}

		/// <summary>
		/// Reads Interval fresh from the boxes at call time.
		/// </summary>
		public void OnIntervalChanged() {
			if (IntervalChanged != null) { IntervalChanged(this, Interval); }
		}
	}
}
