/*
 * Lays out the picker as an eleven-row, two-column table. Each axis gets a coloured header row
 * spanning both columns, followed by a min row and a max row, and the axis groups are separated by
 * 1-pixel spacer rows. All six numeric boxes are wired to the same four handlers in the other half
 * of the class.
 */
using System;

namespace VRayForGrasshopper {
	partial class GH_Interval3DPicker {
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Holds every label and numeric box. The labels are locals of InitializeComponent and are
		/// reachable only through this panel.
		/// </summary>
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.NumericUpDown numUMin;
		private System.Windows.Forms.NumericUpDown numUMax;
		private System.Windows.Forms.NumericUpDown numWMax;
		private System.Windows.Forms.NumericUpDown numWMin;
		private System.Windows.Forms.NumericUpDown numVMax;
		private System.Windows.Forms.NumericUpDown numVMin;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			System.Windows.Forms.Label lblUDomain = new System.Windows.Forms.Label();
			numUMin = new System.Windows.Forms.NumericUpDown();
			System.Windows.Forms.Label lblUMin = new System.Windows.Forms.Label();
			System.Windows.Forms.Label lblUMax = new System.Windows.Forms.Label();
			System.Windows.Forms.Label lblVDomain = new System.Windows.Forms.Label();
			System.Windows.Forms.Label lblVMin = new System.Windows.Forms.Label();
			System.Windows.Forms.Label lblVMax = new System.Windows.Forms.Label();
			System.Windows.Forms.Label lblWMin = new System.Windows.Forms.Label();
			System.Windows.Forms.Label lblWMax = new System.Windows.Forms.Label();
			System.Windows.Forms.Label lblWDomain = new System.Windows.Forms.Label();
			numWMax = new System.Windows.Forms.NumericUpDown();
			numWMin = new System.Windows.Forms.NumericUpDown();
			numVMax = new System.Windows.Forms.NumericUpDown();
			numVMin = new System.Windows.Forms.NumericUpDown();
			numUMax = new System.Windows.Forms.NumericUpDown();
			tableLayoutPanel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(numWMax)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(numWMin)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(numVMax)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(numVMin)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(numUMin)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(numUMax)).BeginInit();
			this.SuspendLayout();
			// 
			// lblUDomain
			// 
			lblUDomain.AutoSize = true;
			lblUDomain.BackColor = System.Drawing.Color.Maroon;
			tableLayoutPanel1.SetColumnSpan(lblUDomain, 2);
			lblUDomain.Dock = System.Windows.Forms.DockStyle.Fill;
			lblUDomain.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			lblUDomain.ForeColor = System.Drawing.Color.White;
			lblUDomain.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			lblUDomain.Location = new System.Drawing.Point(1, 1);
			lblUDomain.Margin = new System.Windows.Forms.Padding(0);
			lblUDomain.Name = "label1";
			lblUDomain.Size = new System.Drawing.Size(265, 43);
			lblUDomain.TabIndex = 0;
			lblUDomain.Text = @"  U-Domain";
			lblUDomain.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// numUMin
			// 
			numUMin.BorderStyle = System.Windows.Forms.BorderStyle.None;
			numUMin.DecimalPlaces = 4;
			numUMin.Dock = System.Windows.Forms.DockStyle.Fill;
			numUMin.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			numUMin.Location = new System.Drawing.Point(42, 45);
			numUMin.Margin = new System.Windows.Forms.Padding(0);
			numUMin.Maximum = new decimal(new int[] {
            100000000,
            0,
            0,
            0});
			numUMin.Minimum = new decimal(new int[] {
            100000000,
            0,
            0,
            -2147483648});
			numUMin.Name = "numUMin";
			numUMin.Size = new System.Drawing.Size(224, 18);
			numUMin.TabIndex = 4;
			numUMin.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			numUMin.ValueChanged += new System.EventHandler(this.NumBox_ValueChanged);
			numUMin.Enter += new System.EventHandler(this.NumBox_Enter);
			numUMin.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumBox_KeyDown);
			numUMin.Leave += new System.EventHandler(this.NumBox_Leave);
			// 
			// lblUMin
			// 
			lblUMin.AutoSize = true;
			lblUMin.Dock = System.Windows.Forms.DockStyle.Fill;
			lblUMin.Location = new System.Drawing.Point(1, 45);
			lblUMin.Margin = new System.Windows.Forms.Padding(0);
			lblUMin.Name = "label2";
			lblUMin.Size = new System.Drawing.Size(40, 22);
			lblUMin.TabIndex = 3;
			lblUMin.Text = @"min";
			// 
			// lblUMax
			// 
			lblUMax.AutoSize = true;
			lblUMax.Dock = System.Windows.Forms.DockStyle.Fill;
			lblUMax.Location = new System.Drawing.Point(1, 68);
			lblUMax.Margin = new System.Windows.Forms.Padding(0);
			lblUMax.Name = "label3";
			lblUMax.Size = new System.Drawing.Size(40, 22);
			lblUMax.TabIndex = 5;
			lblUMax.Text = @"max";
			// 
			// lblVDomain
			// 
			lblVDomain.AutoSize = true;
			lblVDomain.BackColor = System.Drawing.Color.Green;
			tableLayoutPanel1.SetColumnSpan(lblVDomain, 2);
			lblVDomain.Dock = System.Windows.Forms.DockStyle.Fill;
			lblVDomain.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			lblVDomain.ForeColor = System.Drawing.Color.White;
			lblVDomain.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			lblVDomain.Location = new System.Drawing.Point(1, 93);
			lblVDomain.Margin = new System.Windows.Forms.Padding(0);
			lblVDomain.Name = "label4";
			lblVDomain.Size = new System.Drawing.Size(265, 43);
			lblVDomain.TabIndex = 0;
			lblVDomain.Text = @"  V-Domain";
			lblVDomain.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblVMin
			// 
			lblVMin.AutoSize = true;
			lblVMin.Dock = System.Windows.Forms.DockStyle.Fill;
			lblVMin.Location = new System.Drawing.Point(1, 137);
			lblVMin.Margin = new System.Windows.Forms.Padding(0);
			lblVMin.Name = "label5";
			lblVMin.Size = new System.Drawing.Size(40, 22);
			lblVMin.TabIndex = 7;
			lblVMin.Text = @"min";
			// 
			// lblVMax
			// 
			lblVMax.AutoSize = true;
			lblVMax.Dock = System.Windows.Forms.DockStyle.Fill;
			lblVMax.Location = new System.Drawing.Point(1, 160);
			lblVMax.Margin = new System.Windows.Forms.Padding(0);
			lblVMax.Name = "label6";
			lblVMax.Size = new System.Drawing.Size(40, 22);
			lblVMax.TabIndex = 8;
			lblVMax.Text = @"max";
			// 
			// lblWMin
			// 
			lblWMin.AutoSize = true;
			lblWMin.Dock = System.Windows.Forms.DockStyle.Fill;
			lblWMin.Location = new System.Drawing.Point(1, 229);
			lblWMin.Margin = new System.Windows.Forms.Padding(0);
			lblWMin.Name = "label7";
			lblWMin.Size = new System.Drawing.Size(40, 22);
			lblWMin.TabIndex = 9;
			lblWMin.Text = @"min";
			// 
			// lblWMax
			// 
			lblWMax.AutoSize = true;
			lblWMax.Dock = System.Windows.Forms.DockStyle.Fill;
			lblWMax.Location = new System.Drawing.Point(1, 252);
			lblWMax.Margin = new System.Windows.Forms.Padding(0);
			lblWMax.Name = "label8";
			lblWMax.Size = new System.Drawing.Size(40, 24);
			lblWMax.TabIndex = 10;
			lblWMax.Text = @"max";
			// 
			// lblWDomain
			// 
			lblWDomain.AutoSize = true;
			lblWDomain.BackColor = System.Drawing.Color.RoyalBlue;
			tableLayoutPanel1.SetColumnSpan(lblWDomain, 2);
			lblWDomain.Dock = System.Windows.Forms.DockStyle.Fill;
			lblWDomain.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
			lblWDomain.ForeColor = System.Drawing.Color.White;
			lblWDomain.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			lblWDomain.Location = new System.Drawing.Point(1, 185);
			lblWDomain.Margin = new System.Windows.Forms.Padding(0);
			lblWDomain.Name = "label9";
			lblWDomain.Size = new System.Drawing.Size(265, 43);
			lblWDomain.TabIndex = 11;
			lblWDomain.Text = @"  W-Domain";
			lblWDomain.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tableLayoutPanel1
			// 
			tableLayoutPanel1.CellBorderStyle = System.Windows.Forms.TableLayoutPanelCellBorderStyle.Single;
			tableLayoutPanel1.ColumnCount = 2;
			tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
			tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			tableLayoutPanel1.Controls.Add(numWMax, 1, 10);
			tableLayoutPanel1.Controls.Add(numWMin, 1, 9);
			tableLayoutPanel1.Controls.Add(numVMax, 1, 6);
			tableLayoutPanel1.Controls.Add(numVMin, 1, 5);
			tableLayoutPanel1.Controls.Add(lblWDomain, 0, 8);
			tableLayoutPanel1.Controls.Add(lblWMax, 0, 10);
			tableLayoutPanel1.Controls.Add(lblWMin, 0, 9);
			tableLayoutPanel1.Controls.Add(lblVMax, 0, 6);
			tableLayoutPanel1.Controls.Add(lblVMin, 0, 5);
			tableLayoutPanel1.Controls.Add(numUMin, 1, 1);
			tableLayoutPanel1.Controls.Add(lblUDomain, 0, 0);
			tableLayoutPanel1.Controls.Add(lblUMin, 0, 1);
			tableLayoutPanel1.Controls.Add(lblUMax, 0, 2);
			tableLayoutPanel1.Controls.Add(lblVDomain, 0, 4);
			tableLayoutPanel1.Controls.Add(numUMax, 1, 2);
			tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			tableLayoutPanel1.Name = "tableLayoutPanel1";
			tableLayoutPanel1.RowCount = 11;
			tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
			tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
			tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
			tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 1F));
			tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
			tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
			tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
			tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 1F));
			tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
			tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
			tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 22F));
			tableLayoutPanel1.Size = new System.Drawing.Size(267, 277);
			tableLayoutPanel1.TabIndex = 0;
			// 
			// numWMax
			// 
			numWMax.BorderStyle = System.Windows.Forms.BorderStyle.None;
			numWMax.DecimalPlaces = 4;
			numWMax.Dock = System.Windows.Forms.DockStyle.Fill;
			numWMax.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			numWMax.Location = new System.Drawing.Point(42, 252);
			numWMax.Margin = new System.Windows.Forms.Padding(0);
			numWMax.Maximum = new decimal(new int[] {
            100000000,
            0,
            0,
            0});
			numWMax.Minimum = new decimal(new int[] {
            100000000,
            0,
            0,
            -2147483648});
			numWMax.Name = "numWMax";
			numWMax.Size = new System.Drawing.Size(224, 18);
			numWMax.TabIndex = 15;
			numWMax.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			numWMax.ValueChanged += new System.EventHandler(this.NumBox_ValueChanged);
			numWMax.Enter += new System.EventHandler(this.NumBox_Enter);
			numWMax.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumBox_KeyDown);
			numWMax.Leave += new System.EventHandler(this.NumBox_Leave);
			// 
			// numWMin
			// 
			numWMin.BorderStyle = System.Windows.Forms.BorderStyle.None;
			numWMin.DecimalPlaces = 4;
			numWMin.Dock = System.Windows.Forms.DockStyle.Fill;
			numWMin.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			numWMin.Location = new System.Drawing.Point(42, 229);
			numWMin.Margin = new System.Windows.Forms.Padding(0);
			numWMin.Maximum = new decimal(new int[] {
            100000000,
            0,
            0,
            0});
			numWMin.Minimum = new decimal(new int[] {
            100000000,
            0,
            0,
            -2147483648});
			numWMin.Name = "numWMin";
			numWMin.Size = new System.Drawing.Size(224, 18);
			numWMin.TabIndex = 14;
			numWMin.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			numWMin.ValueChanged += new System.EventHandler(this.NumBox_ValueChanged);
			numWMin.Enter += new System.EventHandler(this.NumBox_Enter);
			numWMin.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumBox_KeyDown);
			numWMin.Leave += new System.EventHandler(this.NumBox_Leave);
			// 
			// numVMax
			// 
			numVMax.BorderStyle = System.Windows.Forms.BorderStyle.None;
			numVMax.DecimalPlaces = 4;
			numVMax.Dock = System.Windows.Forms.DockStyle.Fill;
			numVMax.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			numVMax.Location = new System.Drawing.Point(42, 160);
			numVMax.Margin = new System.Windows.Forms.Padding(0);
			numVMax.Maximum = new decimal(new int[] {
            100000000,
            0,
            0,
            0});
			numVMax.Minimum = new decimal(new int[] {
            100000000,
            0,
            0,
            -2147483648});
			numVMax.Name = "numVMax";
			numVMax.Size = new System.Drawing.Size(224, 18);
			numVMax.TabIndex = 13;
			numVMax.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			numVMax.ValueChanged += new System.EventHandler(this.NumBox_ValueChanged);
			numVMax.Enter += new System.EventHandler(this.NumBox_Enter);
			numVMax.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumBox_KeyDown);
			numVMax.Leave += new System.EventHandler(this.NumBox_Leave);
			// 
			// numVMin
			// 
			numVMin.BorderStyle = System.Windows.Forms.BorderStyle.None;
			numVMin.DecimalPlaces = 4;
			numVMin.Dock = System.Windows.Forms.DockStyle.Fill;
			numVMin.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			numVMin.Location = new System.Drawing.Point(42, 137);
			numVMin.Margin = new System.Windows.Forms.Padding(0);
			numVMin.Maximum = new decimal(new int[] {
            100000000,
            0,
            0,
            0});
			numVMin.Minimum = new decimal(new int[] {
            100000000,
            0,
            0,
            -2147483648});
			numVMin.Name = "numVMin";
			numVMin.Size = new System.Drawing.Size(224, 18);
			numVMin.TabIndex = 12;
			numVMin.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			numVMin.ValueChanged += new System.EventHandler(this.NumBox_ValueChanged);
			numVMin.Enter += new System.EventHandler(this.NumBox_Enter);
			numVMin.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumBox_KeyDown);
			numVMin.Leave += new System.EventHandler(this.NumBox_Leave);
			// 
			// numUMax
			// 
			numUMax.BorderStyle = System.Windows.Forms.BorderStyle.None;
			numUMax.DecimalPlaces = 4;
			numUMax.Dock = System.Windows.Forms.DockStyle.Fill;
			numUMax.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
			numUMax.Location = new System.Drawing.Point(42, 68);
			numUMax.Margin = new System.Windows.Forms.Padding(0);
			numUMax.Maximum = new decimal(new int[] {
            100000000,
            0,
            0,
            0});
			numUMax.Minimum = new decimal(new int[] {
            100000000,
            0,
            0,
            -2147483648});
			numUMax.Name = "numUMax";
			numUMax.Size = new System.Drawing.Size(224, 18);
			numUMax.TabIndex = 6;
			numUMax.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			numUMax.ValueChanged += new System.EventHandler(this.NumBox_ValueChanged);
			numUMax.Enter += new System.EventHandler(this.NumBox_Enter);
			numUMax.KeyDown += new System.Windows.Forms.KeyEventHandler(this.NumBox_KeyDown);
			numUMax.Leave += new System.EventHandler(this.NumBox_Leave);
			// 
			// GH_Interval3DPicker
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(tableLayoutPanel1);
			this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
			this.Name = "GH_Interval3DPicker";
			this.Size = new System.Drawing.Size(267, 277);
			tableLayoutPanel1.ResumeLayout(false);
			tableLayoutPanel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(numWMax)).EndInit();
			((System.ComponentModel.ISupportInitialize)(numWMin)).EndInit();
			((System.ComponentModel.ISupportInitialize)(numVMax)).EndInit();
			((System.ComponentModel.ISupportInitialize)(numVMin)).EndInit();
			((System.ComponentModel.ISupportInitialize)(numUMin)).EndInit();
			((System.ComponentModel.ISupportInitialize)(numUMax)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion
	}
}
