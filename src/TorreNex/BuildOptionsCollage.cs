/*
 * Shows the collage settings dialog. It reads the remembered values through BuildOptions.ReadInt,
 * lets a loaded BuildParams replace them, clamps each one with BuildOptions.SetValue, and writes
 * them back on OK. Reuse, hue, opacity and target size use the same registry names as the mosaic
 * dialog, so a value saved in either dialog shows up in both. Width and height stay linked to the
 * aspect through BuildOptions.KeepAspect.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TorreNex
{
	/// <summary>
	/// Collage settings. Starts from the remembered settings; a loaded BuildParams overrides the
	/// angles and reuse flag, and its other values when they are not 0.
	/// </summary>
	class BuildOptionsCollage : Form
	{
		private Label labelMaxSize;
		private NumericUpDown numericMaxSize;
		private GroupBox groupRotate;
		private Label labelFrom;
		private NumericUpDown numericMin;
		private Label labelTo;
		private NumericUpDown numericMax;
		private CheckBox checkReuse;
		private Label labelHue;
		private NumericUpDown numericHue;
		private Label labelOpacity;
		private NumericUpDown numericOpacity;
		private Label labelSteps;
		private NumericUpDown numericSteps;
		private GroupBox groupSize;
		private Label labelWidth;
		private NumericUpDown numericWidth;
		private Label labelHeight;
		private NumericUpDown numericHeight;
		private GroupBox groupArrange;
		/// <summary>
		/// Five buttons, built in InitializeComponent; a button's index is the Arrange value that
		/// is saved and read back.
		/// </summary>
		private RadioButton[] radioArrange;
		private Button buttonOK;
		private Button buttonCancel;

		internal int MaxThumbSize { get { return (int)numericMaxSize.Value; } }
		internal int MinAngle { get { return (int)numericMin.Value; } }
		internal int MaxAngle { get { return (int)numericMax.Value; } }
		internal bool ReuseImages { get { return checkReuse.Checked; } }
		internal int AdjustHue { get { return (int)numericHue.Value; } }
		internal int MasterOpacity { get { return (int)numericOpacity.Value; } }
		internal int Steps { get { return (int)numericSteps.Value; } }
		internal int TargetWidth { get { return (int)numericWidth.Value; } }
		internal int TargetHeight { get { return (int)numericHeight.Value; } }
		/// <summary>
		/// Returns the index of the first checked button, or 0 when none is checked.
		/// </summary>
		internal int Arrange
		{
			get
			{
				for (int i = 0; i < radioArrange.Length; i++)
					if (radioArrange[i].Checked)
						return i;
				return 0;
			}
		}

		internal BuildOptionsCollage(Bitmap master, ImageEngine.BuildParams buildParams)
		{
			InitializeComponent();
			int maxSize = BuildOptions.ReadInt("CollageMaxThumbSize", 200);
			int minAngle = BuildOptions.ReadInt("CollageMinAngle", -36);
			int maxAngle = BuildOptions.ReadInt("CollageMaxAngle", 36);
			checkReuse.Checked = BuildOptions.ReadInt("ReuseImages", 0) != 0;
			int hue = BuildOptions.ReadInt("AdjustHue", 100);
			int opacity = BuildOptions.ReadInt("Opacity", 55);
			int steps = BuildOptions.ReadInt("CollageSteps", 3);
			int width = BuildOptions.ReadInt("TargetWidth", master != null ? master.Width : 1600);
			int height = BuildOptions.ReadInt("TargetHeight", master != null ? master.Height : 1200);
			int arrange = BuildOptions.ReadInt("CollageArrange", 0);
			if (buildParams != null)
			{
				minAngle = buildParams.MinAngle;
				maxAngle = buildParams.MaxAngle;
				checkReuse.Checked = buildParams.ReuseImages;
				if (buildParams.CollageMaxThumbSize > 0)
					maxSize = buildParams.CollageMaxThumbSize;
				if (buildParams.AdjustHue > 0)
					hue = buildParams.AdjustHue;
				if (buildParams.Transparency > 0)
					opacity = 255 - buildParams.Transparency;
				if (buildParams.Steps > 0)
					steps = buildParams.Steps;
				// A loaded Arrange of 0 keeps the remembered one: with 2 saved and 0 loaded, the
				// third button is still checked.
				if (buildParams.Arrange > 0)
					arrange = buildParams.Arrange;
				if (buildParams.TargetWidth > 0 && buildParams.TargetHeight > 0)
				{
					width = buildParams.TargetWidth;
					height = buildParams.TargetHeight;
				}
			}
			// Loaded values can lie outside the controls' ranges, so each is clamped: an angle of
			// 400 becomes 360, and a steps count of 0 becomes 1.
			BuildOptions.SetValue(numericMaxSize, maxSize);
			BuildOptions.SetValue(numericMin, minAngle);
			BuildOptions.SetValue(numericMax, maxAngle);
			BuildOptions.SetValue(numericHue, hue);
			BuildOptions.SetValue(numericOpacity, opacity);
			BuildOptions.SetValue(numericSteps, steps);
			// The link is made before the sizes are set. The height, set last, decides, and the
			// width is recomputed from it.
			BuildOptions.KeepAspect(numericWidth, numericHeight, master != null ? (double)master.Width / master.Height : (double)width / height);
			BuildOptions.SetValue(numericWidth, width);
			BuildOptions.SetValue(numericHeight, height);
			// An arrange value outside 0..4 falls back to the first button. Checking one button
			// unchecks the others in its group box.
			radioArrange[arrange >= 0 && arrange < radioArrange.Length ? arrange : 0].Checked = true;
		}


		/// <summary>
		/// Saves the shown values on OK; the dialog then closes through the button's DialogResult,
		/// and Cancel saves nothing.
		/// </summary>
		private void buttonOK_Click(object sender, EventArgs e)
		{
			RegistryUtils.Write("CollageMaxThumbSize", MaxThumbSize.ToString());
			RegistryUtils.Write("CollageMinAngle", MinAngle.ToString());
			RegistryUtils.Write("CollageMaxAngle", MaxAngle.ToString());
			RegistryUtils.Write("ReuseImages", ReuseImages ? "1" : "0");
			RegistryUtils.Write("AdjustHue", AdjustHue.ToString());
			RegistryUtils.Write("Opacity", MasterOpacity.ToString());
			RegistryUtils.Write("CollageSteps", Steps.ToString());
			RegistryUtils.Write("CollageArrange", Arrange.ToString());
			RegistryUtils.Write("TargetWidth", TargetWidth.ToString());
			RegistryUtils.Write("TargetHeight", TargetHeight.ToString());
		}

		/// <summary>
		/// The arrange buttons go two per row: column i % 2 steps 170 pixels, row i / 2 steps 22
		/// pixels, so the fifth button (i = 4) sits at 12, 62.
		/// </summary>
		private void InitializeComponent()
		{
			this.labelMaxSize = new Label();
			this.numericMaxSize = new NumericUpDown();
			this.groupRotate = new GroupBox();
			this.labelFrom = new Label();
			this.numericMin = new NumericUpDown();
			this.labelTo = new Label();
			this.numericMax = new NumericUpDown();
			this.checkReuse = new CheckBox();
			this.labelHue = new Label();
			this.numericHue = new NumericUpDown();
			this.labelOpacity = new Label();
			this.numericOpacity = new NumericUpDown();
			this.labelSteps = new Label();
			this.numericSteps = new NumericUpDown();
			this.groupSize = new GroupBox();
			this.labelWidth = new Label();
			this.numericWidth = new NumericUpDown();
			this.labelHeight = new Label();
			this.numericHeight = new NumericUpDown();
			this.groupArrange = new GroupBox();
			this.radioArrange = new RadioButton[5];
			this.buttonOK = new Button();
			this.buttonCancel = new Button();
			this.groupRotate.SuspendLayout();
			this.groupSize.SuspendLayout();
			this.groupArrange.SuspendLayout();
			this.SuspendLayout();

			this.labelMaxSize.Location = new Point(12, 15);
			this.labelMaxSize.Size = new Size(190, 13);
			this.labelMaxSize.Text = Resource.MaximumSize;
			this.labelMaxSize.TextAlign = ContentAlignment.MiddleRight;

			this.numericMaxSize.Location = new Point(208, 12);
			this.numericMaxSize.Minimum = 8;
			this.numericMaxSize.Maximum = 4000;
			this.numericMaxSize.Size = new Size(60, 20);
			this.numericMaxSize.TabIndex = 0;

			this.labelFrom.Location = new Point(6, 22);
			this.labelFrom.Size = new Size(90, 13);
			this.labelFrom.Text = Resource.From;
			this.labelFrom.TextAlign = ContentAlignment.MiddleRight;

			this.numericMin.Location = new Point(102, 19);
			this.numericMin.Minimum = -360;
			this.numericMin.Maximum = 360;
			this.numericMin.Size = new Size(60, 20);
			this.numericMin.TabIndex = 0;

			this.labelTo.Location = new Point(176, 22);
			this.labelTo.Size = new Size(90, 13);
			this.labelTo.Text = Resource.To;
			this.labelTo.TextAlign = ContentAlignment.MiddleRight;

			this.numericMax.Location = new Point(272, 19);
			this.numericMax.Minimum = -360;
			this.numericMax.Maximum = 360;
			this.numericMax.Size = new Size(60, 20);
			this.numericMax.TabIndex = 1;

			this.groupRotate.Controls.Add(this.labelFrom);
			this.groupRotate.Controls.Add(this.numericMin);
			this.groupRotate.Controls.Add(this.labelTo);
			this.groupRotate.Controls.Add(this.numericMax);
			this.groupRotate.Location = new Point(12, 40);
			this.groupRotate.Size = new Size(356, 50);
			this.groupRotate.TabIndex = 1;
			this.groupRotate.TabStop = false;
			this.groupRotate.Text = Resource.RotateImages;

			this.checkReuse.Location = new Point(18, 98);
			this.checkReuse.Size = new Size(350, 20);
			this.checkReuse.TabIndex = 2;
			this.checkReuse.Text = Resource.ResuseImages;

			this.labelHue.Location = new Point(12, 127);
			this.labelHue.Size = new Size(190, 13);
			this.labelHue.Text = Resource.HueAndLightness;
			this.labelHue.TextAlign = ContentAlignment.MiddleRight;

			this.numericHue.Location = new Point(208, 124);
			this.numericHue.Minimum = 1;
			this.numericHue.Maximum = 100;
			this.numericHue.Size = new Size(60, 20);
			this.numericHue.TabIndex = 3;

			this.labelOpacity.Location = new Point(12, 153);
			this.labelOpacity.Size = new Size(190, 13);
			this.labelOpacity.Text = Resource.Opacity;
			this.labelOpacity.TextAlign = ContentAlignment.MiddleRight;

			this.numericOpacity.Location = new Point(208, 150);
			this.numericOpacity.Maximum = 255;
			this.numericOpacity.Size = new Size(60, 20);
			this.numericOpacity.TabIndex = 4;

			this.labelSteps.Location = new Point(12, 179);
			this.labelSteps.Size = new Size(190, 13);
			this.labelSteps.Text = Resource.Steps;
			this.labelSteps.TextAlign = ContentAlignment.MiddleRight;

			this.numericSteps.Location = new Point(208, 176);
			this.numericSteps.Minimum = 1;
			this.numericSteps.Maximum = 100;
			this.numericSteps.Size = new Size(60, 20);
			this.numericSteps.TabIndex = 5;

			this.labelWidth.Location = new Point(6, 22);
			this.labelWidth.Size = new Size(80, 13);
			this.labelWidth.Text = Resource.Width;
			this.labelWidth.TextAlign = ContentAlignment.MiddleRight;

			this.numericWidth.Location = new Point(92, 19);
			this.numericWidth.Minimum = 1;
			this.numericWidth.Maximum = 30000;
			this.numericWidth.Size = new Size(70, 20);
			this.numericWidth.TabIndex = 0;

			this.labelHeight.Location = new Point(176, 22);
			this.labelHeight.Size = new Size(80, 13);
			this.labelHeight.Text = Resource.Height;
			this.labelHeight.TextAlign = ContentAlignment.MiddleRight;

			this.numericHeight.Location = new Point(262, 19);
			this.numericHeight.Minimum = 1;
			this.numericHeight.Maximum = 30000;
			this.numericHeight.Size = new Size(70, 20);
			this.numericHeight.TabIndex = 1;

			this.groupSize.Controls.Add(this.labelWidth);
			this.groupSize.Controls.Add(this.numericWidth);
			this.groupSize.Controls.Add(this.labelHeight);
			this.groupSize.Controls.Add(this.numericHeight);
			this.groupSize.Location = new Point(12, 206);
			this.groupSize.Size = new Size(356, 50);
			this.groupSize.TabIndex = 6;
			this.groupSize.TabStop = false;
			this.groupSize.Text = Resource.TargetImageSize;

			string[] arrangeTexts = { Resource.LeftToRight, Resource.RightToLeft, Resource.TopToBottom, Resource.BottomToTop, Resource.PyramidStack };
			for (int i = 0; i < this.radioArrange.Length; i++)
			{
				this.radioArrange[i] = new RadioButton();
				this.radioArrange[i].Location = new Point(12 + i % 2 * 170, 18 + i / 2 * 22);
				this.radioArrange[i].Size = new Size(160, 20);
				this.radioArrange[i].TabIndex = i;
				this.radioArrange[i].Text = arrangeTexts[i];
				this.groupArrange.Controls.Add(this.radioArrange[i]);
			}
			this.groupArrange.Location = new Point(12, 264);
			this.groupArrange.Size = new Size(356, 88);
			this.groupArrange.TabIndex = 7;
			this.groupArrange.TabStop = false;
			this.groupArrange.Text = Resource.Arrange;

			this.buttonOK.DialogResult = DialogResult.OK;
			this.buttonOK.Location = new Point(212, 364);
			this.buttonOK.Size = new Size(75, 23);
			this.buttonOK.TabIndex = 8;
			this.buttonOK.Text = Resource.OK;
			this.buttonOK.Click += new EventHandler(this.buttonOK_Click);

			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(293, 364);
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.TabIndex = 9;
			this.buttonCancel.Text = Resource.Cancel;

			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(380, 399);
			this.Controls.Add(this.labelMaxSize);
			this.Controls.Add(this.numericMaxSize);
			this.Controls.Add(this.groupRotate);
			this.Controls.Add(this.checkReuse);
			this.Controls.Add(this.labelHue);
			this.Controls.Add(this.numericHue);
			this.Controls.Add(this.labelOpacity);
			this.Controls.Add(this.numericOpacity);
			this.Controls.Add(this.labelSteps);
			this.Controls.Add(this.numericSteps);
			this.Controls.Add(this.groupSize);
			this.Controls.Add(this.groupArrange);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = Resource.BuildOptions;
			this.groupRotate.ResumeLayout(false);
			this.groupSize.ResumeLayout(false);
			this.groupArrange.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
