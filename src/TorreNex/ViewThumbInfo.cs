/*
 * Shows one library record with a private copy of its image file, lets the user open the record's
 * site, or removes the record and refreshes the side bar, main window state and saved project.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace TorreNex
{
	/// <summary>
	/// Shows one library image with its title, address, size and site; it can visit the site or
	/// take the image out of the library.
	/// </summary>
	class ViewThumbInfo : Form
	{
		private PictureBox pictureBox;
		private Label labelNoImage;
		private Label labelTitle;
		private TextBox textTitle;
		private TextBox textAddress;
		private Label labelSize;
		private TextBox textSite;
		private Button buttonVisit;
		private Button buttonDelete;
		private Button buttonOK;

		private Thumbs thumbs;
		private Thumb thumb;

		internal ViewThumbInfo(Thumbs thumbs, int index)
		{
			this.thumbs = thumbs;
			this.thumb = thumbs[index];
			InitializeComponent();
			// The stored size stands when the file can't be read.
			Size size = thumb.size;
			try
			{
				using (FileStream stream = File.OpenRead(thumb.name))
				using (Image image = Image.FromStream(stream))
				{
					// A copy, so the file and decoded image can close here; OnFormClosed disposes
					// the copy.
					pictureBox.Image = new Bitmap(image);
					size = image.Size;
				}
			}
			catch (Exception)
			{
				// Any read or decode failure swaps in the label that overlays the picture.
				pictureBox.Visible = false;
				labelNoImage.Visible = true;
			}
			textTitle.Text = thumb.title;
			textAddress.Text = thumb.UrlOrFileName;
			labelSize.Text = Resource.Width + " " + size.Width + "   " + Resource.Height + " " + size.Height;
			textSite.Text = thumb.site;
			buttonVisit.Enabled = !string.IsNullOrEmpty(thumb.site);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			if (pictureBox.Image != null)
				pictureBox.Image.Dispose();
			pictureBox.Image = null;
			base.OnFormClosed(e);
		}

		private void buttonVisit_Click(object sender, EventArgs e)
		{
			System.Diagnostics.Process.Start(Utils.GetDefaultBrowserPath(), thumb.site);
		}

		private void buttonDelete_Click(object sender, EventArgs e)
		{
			// The record leaves the list first, so the side bar, UI state and project save all see
			// it gone.
			thumbs.Remove(thumb);
			thumbs.RebuildSideBar();
			TorreNex.instance.UpdateUiState();
			TorreNex.instance.SaveProject(null);
			Close();
		}

		private void InitializeComponent()
		{
			this.pictureBox = new PictureBox();
			this.labelNoImage = new Label();
			this.labelTitle = new Label();
			this.textTitle = new TextBox();
			this.textAddress = new TextBox();
			this.labelSize = new Label();
			this.textSite = new TextBox();
			this.buttonVisit = new Button();
			this.buttonDelete = new Button();
			this.buttonOK = new Button();
			this.SuspendLayout();

			this.pictureBox.BorderStyle = BorderStyle.FixedSingle;
			this.pictureBox.Location = new Point(12, 12);
			this.pictureBox.Size = new Size(240, 240);
			this.pictureBox.SizeMode = PictureBoxSizeMode.Zoom;

			this.labelNoImage.BorderStyle = BorderStyle.FixedSingle;
			this.labelNoImage.Location = new Point(12, 12);
			this.labelNoImage.Size = new Size(240, 240);
			this.labelNoImage.Text = Resource.CantDisplayImage;
			this.labelNoImage.TextAlign = ContentAlignment.MiddleCenter;
			this.labelNoImage.Visible = false;

			this.labelTitle.Location = new Point(264, 12);
			this.labelTitle.Size = new Size(244, 13);
			this.labelTitle.Text = Resource.Title;

			this.textTitle.Location = new Point(264, 28);
			this.textTitle.ReadOnly = true;
			this.textTitle.Size = new Size(244, 20);
			this.textTitle.TabIndex = 1;

			this.textAddress.Location = new Point(264, 58);
			this.textAddress.Multiline = true;
			this.textAddress.ReadOnly = true;
			this.textAddress.Size = new Size(244, 60);
			this.textAddress.TabIndex = 2;

			this.labelSize.Location = new Point(264, 128);
			this.labelSize.Size = new Size(244, 16);

			this.textSite.Location = new Point(264, 152);
			this.textSite.ReadOnly = true;
			this.textSite.Size = new Size(244, 20);
			this.textSite.TabIndex = 3;

			this.buttonVisit.Location = new Point(264, 178);
			this.buttonVisit.Size = new Size(75, 23);
			this.buttonVisit.TabIndex = 4;
			this.buttonVisit.Text = Resource.Visit;
			this.buttonVisit.Click += new EventHandler(this.buttonVisit_Click);

			this.buttonDelete.Location = new Point(12, 264);
			this.buttonDelete.Size = new Size(75, 23);
			this.buttonDelete.TabIndex = 5;
			this.buttonDelete.Text = Resource.Delete;
			this.buttonDelete.Click += new EventHandler(this.buttonDelete_Click);

			this.buttonOK.DialogResult = DialogResult.OK;
			this.buttonOK.Location = new Point(433, 264);
			this.buttonOK.Size = new Size(75, 23);
			this.buttonOK.TabIndex = 0;
			this.buttonOK.Text = Resource.OK;

			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonOK;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(520, 299);
			this.Controls.Add(this.pictureBox);
			this.Controls.Add(this.labelNoImage);
			this.Controls.Add(this.labelTitle);
			this.Controls.Add(this.textTitle);
			this.Controls.Add(this.textAddress);
			this.Controls.Add(this.labelSize);
			this.Controls.Add(this.textSite);
			this.Controls.Add(this.buttonVisit);
			this.Controls.Add(this.buttonDelete);
			this.Controls.Add(this.buttonOK);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = Resource.ImageDetails;
			this.ResumeLayout(false);
		}
	}
}
