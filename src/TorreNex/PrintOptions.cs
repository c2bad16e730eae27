/*
 * Lets the user pick one of four ways to place the target bitmap on the page, with a preview. The
 * layout number that Selected returns is loaded from the "PrintLayout" setting on opening. It is
 * written back through RegistryUtils on every radio change, which also repaints the preview.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace TorreNex
{
	/// <summary>
	/// Chooses how the target is laid on the page, with a preview of the page. The choice is
	/// remembered in the "PrintLayout" setting.
	/// </summary>
	class PrintOptions : Form
	{
		private GroupBox groupLayout;
		private RadioButton radioFit;
		private RadioButton radioStretch;
		private RadioButton radioRotateFit;
		private RadioButton radioRotateCrop;
		private Panel panelPreview;
		private Button buttonPrint;
		private Button buttonCancel;

		private Bitmap target;
		private Rectangle pageBounds;

		/// <summary>
		/// 1 fit, 2 fill the page, 3 turned and fit, 4 turned and fill.
		/// </summary>
		internal int Selected
		{
			get { return radioFit.Checked ? 1 : radioStretch.Checked ? 2 : radioRotateFit.Checked ? 3 : 4; }
		}

		internal PrintOptions(PrintDocument printDoc, Bitmap master, Bitmap target)
		{
			this.target = target;
			this.pageBounds = printDoc.DefaultPageSettings.Bounds;
			InitializeComponent();
			// Values other than 2 to 4, including the default 1, select fit. Checking a radio here
			// already raises CheckedChanged, which writes the setting back.
			switch (BuildOptions.ReadInt("PrintLayout", 1))
			{
				case 2: radioStretch.Checked = true; break;
				case 3: radioRotateFit.Checked = true; break;
				case 4: radioRotateCrop.Checked = true; break;
				default: radioFit.Checked = true; break;
			}
		}

		private void radio_CheckedChanged(object sender, EventArgs e)
		{
			RegistryUtils.Write("PrintLayout", Selected.ToString());
			panelPreview.Invalidate();
		}

		private void panelPreview_Paint(object sender, PaintEventArgs e)
		{
			Rectangle area = panelPreview.ClientRectangle;
			area.Inflate(-4, -4);
			Rectangle page = Utils.ScaleToFit(pageBounds.Size, area);
			e.Graphics.FillRectangle(Brushes.White, page);
			e.Graphics.SetClip(page);
			bool turned = Selected > 2;
			Size size = turned ? new Size(target.Height, target.Width) : target.Size;
			// Turned layouts swap width and height first. Odd layouts fit the whole bitmap inside
			// the page, and even ones use ScaleToFitOver, with the clip above keeping any overhang
			// off the preview.
			Rectangle rect = Selected % 2 == 1 ? Utils.ScaleToFit(size, page) : Utils.ScaleToFitOver(size, page);
			// The three points are where the bitmap's upper-left, upper-right and lower-left
			// corners land, turning it a quarter turn clockwise inside rect.
			if (turned)
				e.Graphics.DrawImage(target, new Point[] { new Point(rect.Right, rect.Y), new Point(rect.Right, rect.Bottom), new Point(rect.X, rect.Y) });
			else
				e.Graphics.DrawImage(target, rect);
			// DrawRectangle puts the right and bottom edges at page.Right and page.Bottom, just
			// outside the clip.
			e.Graphics.ResetClip();
			e.Graphics.DrawRectangle(Pens.Black, page);
		}

		private void InitializeComponent()
		{
			this.groupLayout = new GroupBox();
			this.radioFit = new RadioButton();
			this.radioStretch = new RadioButton();
			this.radioRotateFit = new RadioButton();
			this.radioRotateCrop = new RadioButton();
			this.panelPreview = new Panel();
			this.buttonPrint = new Button();
			this.buttonCancel = new Button();
			this.groupLayout.SuspendLayout();
			this.SuspendLayout();

			this.radioFit.Location = new Point(12, 20);
			this.radioFit.Size = new Size(180, 20);
			this.radioFit.TabIndex = 0;
			this.radioFit.Text = Resource.Fit;
			this.radioFit.CheckedChanged += new EventHandler(this.radio_CheckedChanged);

			this.radioStretch.Location = new Point(12, 44);
			this.radioStretch.Size = new Size(180, 20);
			this.radioStretch.TabIndex = 1;
			this.radioStretch.Text = Resource.Stretch;
			this.radioStretch.CheckedChanged += new EventHandler(this.radio_CheckedChanged);

			this.radioRotateFit.Location = new Point(12, 68);
			this.radioRotateFit.Size = new Size(180, 20);
			this.radioRotateFit.TabIndex = 2;
			this.radioRotateFit.Text = Resource.RotateAndFit;
			this.radioRotateFit.CheckedChanged += new EventHandler(this.radio_CheckedChanged);

			this.radioRotateCrop.Location = new Point(12, 92);
			this.radioRotateCrop.Size = new Size(180, 20);
			this.radioRotateCrop.TabIndex = 3;
			this.radioRotateCrop.Text = Resource.RotateAndCrop;
			this.radioRotateCrop.CheckedChanged += new EventHandler(this.radio_CheckedChanged);

			this.groupLayout.Controls.Add(this.radioFit);
			this.groupLayout.Controls.Add(this.radioStretch);
			this.groupLayout.Controls.Add(this.radioRotateFit);
			this.groupLayout.Controls.Add(this.radioRotateCrop);
			this.groupLayout.Location = new Point(12, 12);
			this.groupLayout.Size = new Size(200, 150);
			this.groupLayout.TabIndex = 0;
			this.groupLayout.TabStop = false;
			this.groupLayout.Text = Resource.ChooseLayout;

			this.panelPreview.BackColor = SystemColors.ControlDark;
			this.panelPreview.Location = new Point(222, 12);
			this.panelPreview.Size = new Size(150, 150);
			this.panelPreview.Paint += new PaintEventHandler(this.panelPreview_Paint);

			this.buttonPrint.DialogResult = DialogResult.OK;
			this.buttonPrint.Location = new Point(216, 174);
			this.buttonPrint.Size = new Size(75, 23);
			this.buttonPrint.TabIndex = 1;
			this.buttonPrint.Text = Resource.Print;

			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(297, 174);
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = Resource.Cancel;

			this.AcceptButton = this.buttonPrint;
			this.CancelButton = this.buttonCancel;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(384, 209);
			this.Controls.Add(this.groupLayout);
			this.Controls.Add(this.panelPreview);
			this.Controls.Add(this.buttonPrint);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = Resource.PrintOptions;
			this.groupLayout.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
