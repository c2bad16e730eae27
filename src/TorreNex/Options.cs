/*
 * Edits the Flickr and Photobucket keys kept through RegistryUtils and manages the image cache
 * folder at Utils.CachePath. The constructor loads the three keys and measures the cache. Only OK
 * writes the keys back, trimmed, so Cancel leaves the stored values as they were. The cache
 * buttons open the folder or empty it, and clearing saves the project and measures again.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace TorreNex
{
	/// <summary>
	/// The web service keys, saved on OK, and the image cache: its size, opening and clearing it.
	/// </summary>
	class Options : Form
	{
		private GroupBox groupGeneral;
		private Label labelFlickr;
		private TextBox textFlickr;
		private Label labelPbKey;
		private TextBox textPbKey;
		private Label labelPbSecret;
		private TextBox textPbSecret;
		private GroupBox groupCache;
		private Label labelCacheSize;
		private Button buttonExamine;
		private Button buttonClear;
		private Button buttonOK;
		private Button buttonCancel;

		internal Options()
		{
			InitializeComponent();
			textFlickr.Text = RegistryUtils.Read("FlickrAPIKey");
			textPbKey.Text = RegistryUtils.Read("PhotobucketAPIKey");
			textPbSecret.Text = RegistryUtils.Read("PhotobucketSecretKey");
			ShowCacheSize();
		}

		private void ShowCacheSize()
		{
			long size = 0;
			// Counts files in every subfolder; the folder must exist, or GetFiles throws.
			foreach (string file in Directory.GetFiles(Utils.CachePath, "*", SearchOption.AllDirectories))
				size += new FileInfo(file).Length;
			// Below 1 MB this shows whole kilobytes, truncated: 524288 bytes gives 512 KB, and
			// 3670016 bytes gives 3.5 MB.
			labelCacheSize.Text = Resource.CacheSize + ": " + (size < 1024 * 1024 ? (size / 1024) + " KB" : (size / (1024.0 * 1024)).ToString("0.0") + " MB");
		}

		private void buttonExamine_Click(object sender, EventArgs e)
		{
			// Where no program is registered to open folders, the default browser shows it.
			try
			{
				System.Diagnostics.Process.Start(Utils.CachePath);
			}
			catch (System.ComponentModel.Win32Exception)
			{
				System.Diagnostics.Process.Start(Utils.GetDefaultBrowserPath(), Utils.CachePath);
			}
		}

		private void buttonClear_Click(object sender, EventArgs e)
		{
			// Files still in use stay behind; the rest are removed.
			try
			{
				// Errors are swallowed so the project save and the size refresh below still run.
				Utils.CleanCache();
			}
			catch (Exception)
			{
			}
			TorreNex.instance.SaveProject(null);
			ShowCacheSize();
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			RegistryUtils.Write("FlickrAPIKey", textFlickr.Text.Trim());
			RegistryUtils.Write("PhotobucketAPIKey", textPbKey.Text.Trim());
			RegistryUtils.Write("PhotobucketSecretKey", textPbSecret.Text.Trim());
		}

		private void InitializeComponent()
		{
			this.groupGeneral = new GroupBox();
			this.labelFlickr = new Label();
			this.textFlickr = new TextBox();
			this.labelPbKey = new Label();
			this.textPbKey = new TextBox();
			this.labelPbSecret = new Label();
			this.textPbSecret = new TextBox();
			this.groupCache = new GroupBox();
			this.labelCacheSize = new Label();
			this.buttonExamine = new Button();
			this.buttonClear = new Button();
			this.buttonOK = new Button();
			this.buttonCancel = new Button();
			this.groupGeneral.SuspendLayout();
			this.groupCache.SuspendLayout();
			this.SuspendLayout();

			this.labelFlickr.Location = new Point(6, 22);
			this.labelFlickr.Size = new Size(150, 13);
			this.labelFlickr.Text = Resource.FlickrAPIKey;
			this.labelFlickr.TextAlign = ContentAlignment.MiddleRight;

			this.textFlickr.Location = new Point(162, 19);
			this.textFlickr.Size = new Size(280, 20);
			this.textFlickr.TabIndex = 0;

			this.labelPbKey.Location = new Point(6, 48);
			this.labelPbKey.Size = new Size(150, 13);
			this.labelPbKey.Text = Resource.PhobucketAPIKey;
			this.labelPbKey.TextAlign = ContentAlignment.MiddleRight;

			this.textPbKey.Location = new Point(162, 45);
			this.textPbKey.Size = new Size(280, 20);
			this.textPbKey.TabIndex = 1;

			this.labelPbSecret.Location = new Point(6, 74);
			this.labelPbSecret.Size = new Size(150, 13);
			this.labelPbSecret.Text = Resource.PrivateKey;
			this.labelPbSecret.TextAlign = ContentAlignment.MiddleRight;

			this.textPbSecret.Location = new Point(162, 71);
			this.textPbSecret.Size = new Size(280, 20);
			this.textPbSecret.TabIndex = 2;

			this.groupGeneral.Controls.Add(this.labelFlickr);
			this.groupGeneral.Controls.Add(this.textFlickr);
			this.groupGeneral.Controls.Add(this.labelPbKey);
			this.groupGeneral.Controls.Add(this.textPbKey);
			this.groupGeneral.Controls.Add(this.labelPbSecret);
			this.groupGeneral.Controls.Add(this.textPbSecret);
			this.groupGeneral.Location = new Point(12, 12);
			this.groupGeneral.Size = new Size(456, 102);
			this.groupGeneral.TabIndex = 0;
			this.groupGeneral.TabStop = false;
			this.groupGeneral.Text = Resource.General;

			this.labelCacheSize.Location = new Point(12, 22);
			this.labelCacheSize.Size = new Size(430, 16);

			this.buttonExamine.Location = new Point(12, 44);
			this.buttonExamine.Size = new Size(140, 23);
			this.buttonExamine.TabIndex = 0;
			this.buttonExamine.Text = Resource.ExamineCache;
			this.buttonExamine.Click += new EventHandler(this.buttonExamine_Click);

			this.buttonClear.Location = new Point(160, 44);
			this.buttonClear.Size = new Size(140, 23);
			this.buttonClear.TabIndex = 1;
			this.buttonClear.Text = Resource.ClearCache;
			this.buttonClear.Click += new EventHandler(this.buttonClear_Click);

			this.groupCache.Controls.Add(this.labelCacheSize);
			this.groupCache.Controls.Add(this.buttonExamine);
			this.groupCache.Controls.Add(this.buttonClear);
			this.groupCache.Location = new Point(12, 122);
			this.groupCache.Size = new Size(456, 80);
			this.groupCache.TabIndex = 1;
			this.groupCache.TabStop = false;
			this.groupCache.Text = Resource.Cache;

			this.buttonOK.DialogResult = DialogResult.OK;
			this.buttonOK.Location = new Point(312, 214);
			this.buttonOK.Size = new Size(75, 23);
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = Resource.OK;
			this.buttonOK.Click += new EventHandler(this.buttonOK_Click);

			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new Point(393, 214);
			this.buttonCancel.Size = new Size(75, 23);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = Resource.Cancel;

			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonCancel;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(480, 249);
			this.Controls.Add(this.groupGeneral);
			this.Controls.Add(this.groupCache);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = Resource.Options;
			this.groupGeneral.ResumeLayout(false);
			this.groupCache.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
