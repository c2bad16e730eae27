/*
 * Fills the about box: name, assembly version, legal text, a support link and the registration
 * state read from the trial check.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace TorreNex
{
	/// <summary>
	/// Program name, version, copyright, support address and registration state.
	/// </summary>
	class about : Form
	{
		private Label labelName;
		private Label labelVersion;
		private Label labelCopyright;
		private TextBox textLegal;
		private LinkLabel linkHelp;
		private Label labelRegistered;
		private Button buttonOK;

		internal about()
		{
			InitializeComponent();
			labelVersion.Text = Resource.Version + " " + Assembly.GetExecutingAssembly().GetName().Version;
			// info stays null until TrialDialog.Verify runs; only a verified copy shows its key,
			// any other state the trial notice.
			if (TrialDialog.info != null && TrialDialog.info.verified)
				labelRegistered.Text = Resource.RegisteredTo + " " + TrialDialog.info.key;
			else
				labelRegistered.Text = Resource.ThisIsTrial;
		}

		private void linkHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			System.Diagnostics.Process.Start(Utils.GetDefaultBrowserPath(), "http://photo-app.example/Default.aspx?c=TabSupport&t=mmTabs_TabSupport");
		}

		private void InitializeComponent()
		{
			this.labelName = new Label();
			this.labelVersion = new Label();
			this.labelCopyright = new Label();
			this.textLegal = new TextBox();
			this.linkHelp = new LinkLabel();
			this.labelRegistered = new Label();
			this.buttonOK = new Button();
			this.SuspendLayout();

			this.labelName.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold);
			this.labelName.Location = new Point(12, 12);
			this.labelName.Size = new Size(356, 24);
			this.labelName.Text = Resource.TorreNex;

			this.labelVersion.Location = new Point(12, 40);
			this.labelVersion.Size = new Size(356, 16);

			this.labelCopyright.Location = new Point(12, 60);
			this.labelCopyright.Size = new Size(356, 16);
			this.labelCopyright.Text = "\u00a9 " + Resource.CopyrightYear + ". " + Resource.AllRightsReserved;

			this.textLegal.Location = new Point(12, 82);
			this.textLegal.Multiline = true;
			this.textLegal.ReadOnly = true;
			this.textLegal.ScrollBars = ScrollBars.Vertical;
			this.textLegal.Size = new Size(356, 100);
			this.textLegal.TabStop = false;
			this.textLegal.Text = Resource.CopyrightBlob + " " + Resource.ProductLegalBlob;

			this.linkHelp.Location = new Point(12, 190);
			this.linkHelp.Size = new Size(356, 16);
			this.linkHelp.TabIndex = 1;
			this.linkHelp.Text = Resource.HelpAndSupport;
			this.linkHelp.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkHelp_LinkClicked);

			this.labelRegistered.Location = new Point(12, 212);
			this.labelRegistered.Size = new Size(356, 16);

			this.buttonOK.DialogResult = DialogResult.OK;
			this.buttonOK.Location = new Point(293, 240);
			this.buttonOK.Size = new Size(75, 23);
			this.buttonOK.TabIndex = 0;
			this.buttonOK.Text = Resource.OK;

			this.AcceptButton = this.buttonOK;
			this.CancelButton = this.buttonOK;
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(380, 275);
			this.Controls.Add(this.labelName);
			this.Controls.Add(this.labelVersion);
			this.Controls.Add(this.labelCopyright);
			this.Controls.Add(this.textLegal);
			this.Controls.Add(this.linkHelp);
			this.Controls.Add(this.labelRegistered);
			this.Controls.Add(this.buttonOK);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = Resource.AboutTorreNex.Replace("&", "").TrimEnd('.');
			this.ResumeLayout(false);
		}
	}
}
