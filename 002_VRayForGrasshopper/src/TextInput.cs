/*
 * A numeric entry box for Grasshopper that holds a double Value bounded by MinValue and MaxValue.
 * Input_Parse and Input_Assign both go through Validate. Text that fails to parse, or falls
 * outside the range, is never stored, and Value keeps its previous number. Input_Supply turns
 * Value back into text, and OnPaint draws that text right-aligned after the base control has
 * painted.
 */
using System.Drawing;
using System.Windows.Forms;

using Grasshopper.GUI;
using Grasshopper.GUI.Base;
using Grasshopper.Kernel;

namespace VRayForGrasshopper
{
    [System.ComponentModel.ToolboxItem(true)]
    [System.ComponentModel.DesignTimeVisible(true)]
    public class TextInput : GH_TextInputBaseControl
    {
		private System.ComponentModel.IContainer components;

		public TextInput()
			: base()
		{
			InitializeComponent();
			// The default range spans every finite double, so until a caller narrows it, only text
			// that fails to parse is rejected.
			this.MinValue = double.MinValue;
			this.MaxValue = double.MaxValue;
			this.Value = 0.0;   
		} // TextInput()


		public double Value { get; set; }

		public double MinValue { get; set; }

		public double MaxValue { get; set; }


		/// <summary>
		/// Regenerates Text that is supposed to be displayed by the control
		/// </summary>
		/// <returns>Text that can be displayed</returns>
		protected override string Input_Supply()
		{
			// ToString uses the current culture, as does double.TryParse in Validate.
			return this.Value.ToString();
		} // Input_Supply()


		/// <summary>
		/// Function that performs validation of current text
		/// </summary>
		/// <param name="text">Current text that is proposed as the control's new value</param>
		/// <param name="value">New value in case when validation result is true</param>
		/// <returns>true in case when validation agreed that the new value is valid, false otherwise</returns>
		private bool Validate(string text, out double value)
		{
			if (!double.TryParse(text, out value))
				return false;
			// Both bounds are inclusive: with MinValue 0 and MaxValue 10, "10" passes, while
			// "10.5" fails at the next check.
			if (value < this.MinValue)
				return false;
			if (value > this.MaxValue)
				return false;
			return true;
		} // Validate()


		/// <summary>
		/// Event for entering new value (i.e. applying current Text entered by user)
		/// </summary>
		/// <param name="text">Text that has been entered</param>
		protected override void Input_Assign(string text)
		{
			// When validation fails, nothing is assigned or reported, so Value keeps its old
			// number.
			if (Validate(text, out double value))
				this.Value = value;
		} // Input_Assign()


		/// <summary>
		/// Event for validation, which is toggled rather often
		/// </summary>
		protected override bool Input_Parse(string text)
		{
			return Validate(text, out double value);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// Far alignment right-aligns the text inside the clip rectangle, and the using block
			// disposes the StringFormat after drawing.
			using(StringFormat stringFormat = new StringFormat { Alignment = StringAlignment.Far })
			{
				e.Graphics.DrawString(
					Input_Supply(),
					GH_FontServer.Standard,
					SystemBrushes.WindowText,
					e.ClipRectangle,
					stringFormat);
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			// components is created in InitializeComponent, so it is null only if disposal runs
			// before the constructor finishes.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
			this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
		}
		#endregion
	} 
}
