/*
 * Shows the mosaic settings dialog. It fills the controls from registry values, then from a loaded
 * BuildParams, and writes the choices back to the registry when OK is clicked. The width and
 * height boxes are linked, so changing one recomputes the other from the aspect. The static
 * ReadInt, SetValue and KeepAspect helpers are also used by the collage dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TorreNex
{
	/// <summary>
	/// Mosaic settings: tile counts, reuse, hue, opacity, target size (master's aspect kept) and
	/// crop mode. Starts from a loaded BuildParams, else from the remembered settings.
	/// </summary>
	class BuildOptions : Form
	{
		private GroupBox groupTiles;
		private Label labelHorizontal;
		private NumericUpDown numericX;
		private Label labelVertical;
		private NumericUpDown numericY;
		private CheckBox checkReuse;
		private Label labelHue;
		private NumericUpDown numericHue;
		private Label labelOpacity;
		private NumericUpDown numericOpacity;
		private GroupBox groupSize;
		private Label labelWidth;
		private NumericUpDown numericWidth;
		private Label labelHeight;
		private NumericUpDown numericHeight;
		private GroupBox groupCrop;
		private RadioButton radioCrop;
		private RadioButton radioStretch;
		private Button buttonOK;
		private Button buttonCancel;

		internal int XTiles { get { return (int)numericX.Value; } }
		internal int YTiles { get { return (int)numericY.Value; } }
		internal bool ReuseImages { get { return checkReuse.Checked; } }
		internal int AdjustHue { get { return (int)numericHue.Value; } }
		internal int MasterOpacity { get { return (int)numericOpacity.Value; } }
		internal int TargetWidth { get { return (int)numericWidth.Value; } }
		internal int TargetHeight { get { return (int)numericHeight.Value; } }
		/// <summary>
		/// Any state other than Stretch being checked yields Crop, so NotSet is never returned
		/// here.
		/// </summary>
		internal ImageEngine.Crop Crop { get { return radioStretch.Checked ? ImageEngine.Crop.Scale : ImageEngine.Crop.Crop; } }

		internal BuildOptions(Bitmap master, ImageEngine.BuildParams buildParams)
		{
			InitializeComponent();
			SetValue(numericX, ReadInt("XTiles", 40));
			SetValue(numericY, ReadInt("YTiles", 30));
			int width = ReadInt("TargetWidth", master != null ? master.Width : 1600);
			int height = ReadInt("TargetHeight", master != null ? master.Height : 1200);
			checkReuse.Checked = ReadInt("ReuseImages", 0) != 0;
			int hue = ReadInt("AdjustHue", 100);
			int opacity = ReadInt("Opacity", 55);
			if (buildParams != null)
			{
				checkReuse.Checked = buildParams.ReuseImages;
				if (buildParams.AdjustHue > 0)
					hue = buildParams.AdjustHue;
				// Transparency is the inverse of opacity: a loaded Transparency of 100 shows as
				// opacity 155. A Transparency of 0 keeps the remembered opacity.
				if (buildParams.Transparency > 0)
					opacity = 255 - buildParams.Transparency;
				if (buildParams.TargetWidth > 0 && buildParams.TargetHeight > 0)
				{
					width = buildParams.TargetWidth;
					height = buildParams.TargetHeight;
				}
			}
			SetValue(numericHue, hue);
			SetValue(numericOpacity, opacity);
			// The link must be in place before the sizes are set, and height is set last, so it
			// wins. With aspect 4:3, width 1000 and height 600, setting width first forces height
			// to 750, then setting height to 600 brings width back to 800.
			KeepAspect(numericWidth, numericHeight, master != null ? (double)master.Width / master.Height : (double)width / height);
			SetValue(numericWidth, width);
			SetValue(numericHeight, height);
			// Only a saved value equal to Scale checks Stretch; a missing or other value, NotSet
			// included, checks Crop. BuildParams plays no part in this choice.
			radioStretch.Checked = ReadInt("Crop", (int)ImageEngine.Crop.Crop) == (int)ImageEngine.Crop.Scale;
			radioCrop.Checked = !radioStretch.Checked;
		}

		/// <summary>
		/// Returns defaultValue when the registry text does not parse as an int.
		/// </summary>
		internal static int ReadInt(string name, int defaultValue)
		{
			int value;
			return int.TryParse(RegistryUtils.Read(name), out value) ? value : defaultValue;
		}

		/// <summary>
		/// Clamps into Minimum..Maximum first, because assigning NumericUpDown.Value outside that
		/// range throws; for example, a hue of 150 becomes 100.
		/// </summary>
		internal static void SetValue(NumericUpDown numeric, int value)
		{
			numeric.Value = Math.Max(numeric.Minimum, Math.Min(numeric.Maximum, value));
		}

		/// <summary>
		/// Keeps the target size at the given aspect while either side is changed.
		/// </summary>
		internal static void KeepAspect(NumericUpDown width, NumericUpDown height, double aspect)
		{
			// Both handlers share this flag, so the change one makes to the other box does not
			// bounce back. For example, width 1601 at 4:3 sets height to round(1200.75) = 1201,
			// and the height handler then returns at once.
			bool sizing = false;
			width.ValueChanged += delegate
			{
				if (sizing) return;
				sizing = true;
				SetValue(height, (int)Math.Round((double)width.Value / aspect));
				sizing = false;
			};
			height.ValueChanged += delegate
			{
				if (sizing) return;
				sizing = true;
				SetValue(width, (int)Math.Round((double)height.Value * aspect));
				sizing = false;
			};
		}

		/// <summary>
		/// Runs on the OK click before the dialog closes. The opacity is saved as shown, not as
		/// Transparency, and Cancel saves nothing.
		/// </summary>
		private void buttonOK_Click(object sender, EventArgs e)
		{
			RegistryUtils.Write("XTiles", XTiles.ToString());
			RegistryUtils.Write("YTiles", YTiles.ToString());
			RegistryUtils.Write("ReuseImages", ReuseImages ? "1" : "0");
			RegistryUtils.Write("AdjustHue", AdjustHue.ToString());
			RegistryUtils.Write("Opacity", MasterOpacity.ToString());
			RegistryUtils.Write("Crop", ((int)Crop).ToString());
			RegistryUtils.Write("TargetWidth", TargetWidth.ToString());
			RegistryUtils.Write("TargetHeight", TargetHeight.ToString());
		}

		private void InitializeComponent()
		{
			this.groupTiles = new GroupBox();
			this.labelHorizontal = new Label();
			this.numericX = new NumericUpDown();
			this.labelVertical = new Label();
			this.numericY = new NumericUpDown();
			this.checkReuse = new CheckBox();
			this.labelHue = new Label();
			this.numericHue = new NumericUpDown();
			this.labelOpacity = new Label();
			this.numericOpacity = new NumericUpDown();
			this.groupSize = new GroupBox();
			this.labelWidth = new Label();
			this.numericWidth = new NumericUpDown();
			this.labelHeight = new Label();
			this.numericHeight = new NumericUpDown();
			this.groupCrop = new GroupBox();
			this.radioCrop = new RadioButton();
			this.radioStretch = new RadioButton();
			this.buttonOK = new Button();
			this.buttonCancel = new Button();
			this.groupTiles.SuspendLayout();
			this.groupSize.SuspendLayout();
			this.groupCrop.SuspendLayout();
			this.SuspendLayout();

			this.labelHorizontal.Location = new Point(6, 22);
			this.labelHorizontal.Size = new Size(90, 13);
			this.labelHorizontal.Text = Resource.Horizontal;
			this.labelHorizontal.TextAlign = ContentAlignment.MiddleRight;

			this.numericX.Location = new Point(102, 19);
			this.numericX.Minimum = 1;
			this.numericX.Maximum = 1000;
			this.numericX.Size = new Size(60, 20);
			this.numericX.TabIndex = 0;

			this.labelVertical.Location = new Point(176, 22);
			this.labelVertical.Size = new Size(90, 13);
			this.labelVertical.Text = Resource.Vertical;
			this.labelVertical.TextAlign = ContentAlignment.MiddleRight;

			this.numericY.Location = new Point(272, 19);
			this.numericY.Minimum = 1;
			this.numericY.Maximum = 1000;
			this.numericY.Size = new Size(60, 20);
			this.numericY.TabIndex = 1;

			this.groupTiles.Controls.Add(this.labelHorizontal);
			this.groupTiles.Controls.Add(this.numericX);
			this.groupTiles.Controls.Add(this.labelVertical);
			this.groupTiles.Controls.Add(this.numericY);
			this.groupTiles.Location = new Point(12, 12);
			this.groupTiles.Size = new Size(356, 50);
			this.groupTiles.TabIndex = 0;
			this.groupTiles.TabStop = false;
			this.groupTiles.Text = Resource.SelectNumberTiles;

			this.checkReuse.Location = new Point(18, 70);
			this.checkReuse.Size = new Size(350, 20);
			this.checkReuse.TabIndex = 1;
			this.checkReuse.Text = Resource.ResuseImages;

			this.labelHue.Location = new Point(12, 99);
			this.labelHue.Size = new Size(190, 13);
			this.labelHue.Text = Resource.HueAndLightness;
			this.labelHue.TextAlign = ContentAlignment.MiddleRight;

			this.numericHue.Location = new Point(208, 96);
			this.numericHue.Minimum = 1;
			this.numericHue.Maximum = 100;
			this.numericHue.Size = new Size(60, 20);
			this.numericHue.TabIndex = 2;

			this.labelOpacity.Location = new Point(12, 125);
			this.labelOpacity.Size = new Size(190, 13);
			this.labelOpacity.Text = Resource.Opacity;
			this.labelOpacity.TextAlign = ContentAlignment.MiddleRight;

			this.numericOpacity.Location = new Point(208, 122);
			this.numericOpacity.Maximum = 255;
			this.numericOpacity.Size = new Size(60, 20);
			this.numericOpacity.TabIndex = 3;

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
			this.groupSize.Location = new Point(12, 152);
			this.groupSize.Size = new Size(356, 50);
			this.groupSize.TabIndex = 4;
			this.groupSize.TabStop = false;
			this.groupSize.Text = Resource.TargetImageSize;

			this.radioCrop.Location = new Point(12, 18);
			this.radioCrop.Size = new Size(160, 20);
			this.radioCrop.TabIndex = 0;
			this.radioCrop.Text = Resource.Crop;

			this.radioStretch.Location = new Point(182, 18);
			this.radioStretch.Size = new Size(160, 20);
			this.radioStretch.TabIndex = 1;
			this.radioStretch.Text = Resource.Stretch;

			this.groupCrop.Controls.Add(this.radioCrop);
			this.groupCrop.Controls.Add(this.radioStretch);
			this.groupCrop.Location = new Point(12, 210);
			this.groupCrop.Size = new Size(356, 46);
			this.groupCrop.TabIndex = 5;
			this.groupCrop.TabStop = false;
			this.groupCrop.Text = Resource.Crop;

			this.buttonOK.DialogResult = DialogResult.OK;
			this.buttonOK.Location = new Point(212, 268);
			this.buttonOK.Size = new Size(75, 23);
			this.buttonOK.TabIndex = 6;
			this.buttonOK.Text = Resource.OK;
			this.buttonOK.Click += new EventHandler(this.buttonOK_Click);

			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(293, 268);
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.TabIndex = 7;
			this.buttonCancel.Text = Resource.Cancel;

			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(380, 303);
			this.Controls.Add(this.groupTiles);
			this.Controls.Add(this.checkReuse);
			this.Controls.Add(this.labelHue);
			this.Controls.Add(this.numericHue);
			this.Controls.Add(this.labelOpacity);
			this.Controls.Add(this.numericOpacity);
			this.Controls.Add(this.groupSize);
			this.Controls.Add(this.groupCrop);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = Resource.BuildOptions;
			this.groupTiles.ResumeLayout(false);
			this.groupSize.ResumeLayout(false);
			this.groupCrop.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
