/*
 * Collects a new width and height; while the box is checked, typing in one box rewrites the other
 * from the stored ratio, and OK is enabled only while both read above zero.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TorreNex
{
	/// <summary>
	/// Asks for a new target size. Width and Height hide the form's own; the aspect ratio is that
	/// of the first values assigned and is kept while PreserveAspectRatio is checked.
	/// </summary>
	class ResizeDialog : Form
	{
		private Label labelWidth;
		private TextBox textBoxWidth;
		private Label labelHeight;
		private TextBox textBoxHeight;
		private CheckBox checkBoxAspect;
		private Button buttonOK;
		private Button buttonCancel;

		/// <summary>
		/// Width over Height, set once by the first Assign that leaves both above zero (800 then
		/// 600 gives about 1.333); 0 until then.
		/// </summary>
		private double aspect;
		/// <summary>
		/// Set while code writes a box, so that box's TextChanged leaves the other untouched and
		/// the two don't recompute each other.
		/// </summary>
		private bool sizing;

		internal new int Width
		{
			get { return Parse(textBoxWidth); }
			set { Assign(textBoxWidth, value); }
		}

		internal new int Height
		{
			get { return Parse(textBoxHeight); }
			set { Assign(textBoxHeight, value); }
		}

		internal ResizeDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Non-numeric, zero or negative text reads as 0.
		/// </summary>
		private static int Parse(TextBox textBox)
		{
			int value;
			return int.TryParse(textBox.Text, out value) && value > 0 ? value : 0;
		}

		private void Assign(TextBox textBox, int value)
		{
			sizing = true;
			textBox.Text = value.ToString();
			sizing = false;
			if (aspect == 0 && Width > 0 && Height > 0)
				aspect = (double)Width / Height;
			buttonOK.Enabled = Width > 0 && Height > 0;
		}

		private void textBoxWidth_TextChanged(object sender, EventArgs e)
		{
			if (!sizing && aspect > 0 && checkBoxAspect.Checked && Width > 0)
			{
				sizing = true;
				// With 1.333, typing 400 gives Round(300.0) = 300; a quotient rounding to 0 is
				// raised to 1.
				textBoxHeight.Text = Math.Max(1, (int)Math.Round(Width / aspect)).ToString();
				sizing = false;
			}
			buttonOK.Enabled = Width > 0 && Height > 0;
		}

		private void textBoxHeight_TextChanged(object sender, EventArgs e)
		{
			if (!sizing && aspect > 0 && checkBoxAspect.Checked && Height > 0)
			{
				sizing = true;
				textBoxWidth.Text = Math.Max(1, (int)Math.Round(Height * aspect)).ToString();
				sizing = false;
			}
			buttonOK.Enabled = Width > 0 && Height > 0;
		}

		private void InitializeComponent()
		{
			this.labelWidth = new Label();
			this.textBoxWidth = new TextBox();
			this.labelHeight = new Label();
			this.textBoxHeight = new TextBox();
			this.checkBoxAspect = new CheckBox();
			this.buttonOK = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();

			this.labelWidth.Location = new Point(12, 15);
			this.labelWidth.Size = new Size(90, 13);
			this.labelWidth.Text = Resource.Width;
			this.labelWidth.TextAlign = ContentAlignment.MiddleRight;

			this.textBoxWidth.Location = new Point(108, 12);
			this.textBoxWidth.MaxLength = 5;
			this.textBoxWidth.Size = new Size(70, 20);
			this.textBoxWidth.TabIndex = 0;
			this.textBoxWidth.TextAlign = HorizontalAlignment.Right;
			this.textBoxWidth.TextChanged += new EventHandler(this.textBoxWidth_TextChanged);

			this.labelHeight.Location = new Point(12, 41);
			this.labelHeight.Size = new Size(90, 13);
			this.labelHeight.Text = Resource.Height;
			this.labelHeight.TextAlign = ContentAlignment.MiddleRight;

			this.textBoxHeight.Location = new Point(108, 38);
			this.textBoxHeight.MaxLength = 5;
			this.textBoxHeight.Size = new Size(70, 20);
			this.textBoxHeight.TabIndex = 1;
			this.textBoxHeight.TextAlign = HorizontalAlignment.Right;
			this.textBoxHeight.TextChanged += new EventHandler(this.textBoxHeight_TextChanged);

			this.checkBoxAspect.Checked = true;
			this.checkBoxAspect.Location = new Point(18, 66);
			this.checkBoxAspect.Size = new Size(220, 20);
			this.checkBoxAspect.TabIndex = 2;
			this.checkBoxAspect.Text = Resource.PreserveAspectRatio;

			this.buttonOK.DialogResult = DialogResult.OK;
			this.buttonOK.Location = new Point(82, 96);
			this.buttonOK.Size = new Size(75, 23);
			this.buttonOK.TabIndex = 3;
			this.buttonOK.Text = Resource.OK;

			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(163, 96);
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.TabIndex = 4;
			this.buttonCancel.Text = Resource.Cancel;

			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(250, 131);
			this.Controls.Add(this.labelWidth);
			this.Controls.Add(this.textBoxWidth);
			this.Controls.Add(this.labelHeight);
			this.Controls.Add(this.textBoxHeight);
			this.Controls.Add(this.checkBoxAspect);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = Resource.Resize;
			this.ResumeLayout(false);
		}
	}
}
