using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Globalization;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace TorreNex
{
	/// <summary>
	/// What Verify found: the first-run date kept with the settings, any stored key, and
	/// whether the licence server accepted that key.
	/// </summary>
	class TrialInfo
	{
		internal const int TrialDays = 30;
		internal DateTime firstRun;
		internal string key;
		internal bool verified;

		/// <summary>
		/// A first-run date in the future, or one that can't be read, counts as run out.
		/// </summary>
		internal int DaysLeft
		{
			get { return firstRun > DateTime.Now ? 0 : Math.Max(0, TrialDays - (int)(DateTime.Now - firstRun).TotalDays); }
		}
	}

	/// <summary>
	/// The trial notice and the registration panel. Only the licence server, whose address is
	/// the LicenceServerUrl setting, can make a copy verified.
	/// </summary>
	class TrialDialog : Form
	{
		internal static TrialInfo info = null;
		internal static TrialDialog instance = null;

		internal Panel panelReg;
		internal Button buttonContinue, buttonKey, buttonUnlock;
		internal TextBox textKey;

		internal TrialDialog()
		{
			Text = Resource.TorreNex;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(420, 200);
			AddLabel(this, Resource.ThisIsTrial, 10, 10);
			AddLabel(this, string.Format(Resource.TriaVersionExpiresIn, info.DaysLeft), 10, 34);
			buttonContinue = AddButton(this, Resource.OK, 320, 60);
			buttonContinue.DialogResult = DialogResult.OK;
			buttonContinue.Enabled = info.DaysLeft > 0;
			buttonKey = AddButton(this, Resource.IHaveKey, 10, 60);
			buttonKey.Width = 200;
			buttonKey.Click += delegate { panelReg.Visible = true; };

			panelReg = new Panel();
			panelReg.SetBounds(0, 96, 420, 104);
			panelReg.Visible = false;
			Controls.Add(panelReg);
			AddLabel(panelReg, Resource.EnterKey, 10, 4);
			AddLabel(panelReg, Resource.RegistrationKey, 10, 34).Width = 120;
			textKey = new TextBox();
			textKey.SetBounds(130, 30, 280, 20);
			panelReg.Controls.Add(textKey);
			buttonUnlock = AddButton(panelReg, Resource.Unlock, 320, 64);
			buttonUnlock.Click += new EventHandler(buttonUnlock_Click);
		}

		static Label AddLabel(Control parent, string text, int x, int y)
		{
			Label label = new Label();
			label.SetBounds(x, y, 400, 20);
			label.Text = text;
			parent.Controls.Add(label);
			return label;
		}

		static Button AddButton(Control parent, string text, int x, int y)
		{
			Button button = new Button();
			button.SetBounds(x, y, 90, 26);
			button.Text = text;
			parent.Controls.Add(button);
			return button;
		}

		/// <summary>
		/// Reads the trial information, checks a stored key again, and while the copy is not
		/// verified shows the notice. When the trial has run out, or the notice is closed without
		/// going on, the program ends unless it was registered.
		/// </summary>
		internal static void Verify()
		{
			info = new TrialInfo();
			DateTime firstRun;
			string stored = RegistryUtils.Read("FirstRun");
			if (stored == "")
			{
				firstRun = DateTime.Now;
				RegistryUtils.Write("FirstRun", firstRun.ToString("o", CultureInfo.InvariantCulture));
			}
			else if (!DateTime.TryParse(stored, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out firstRun))
				firstRun = DateTime.MaxValue;
			info.firstRun = firstRun;
			info.key = RegistryUtils.Read("RegistrationKey");
			if (!string.IsNullOrEmpty(info.key))
				info.verified = Register(info.key) == true;
			if (!info.verified)
			{
				instance = new TrialDialog();
				if (instance.ShowDialog() != DialogResult.OK && !info.verified)
					Environment.Exit(0);
			}
		}

		/// <summary>
		/// Sends the key to the licence server: true when it accepts the key, false when it
		/// refuses it, null when it can't be reached.
		/// </summary>
		internal static bool? Register(string key)
		{
			string url = RegistryUtils.Read("LicenceServerUrl");
			if (string.IsNullOrEmpty(url))
				return null;
			try
			{
				using (WebClient client = new WebClient())
				{
					NameValueCollection form = new NameValueCollection();
					form.Add("key", key);
					string answer = Encoding.UTF8.GetString(client.UploadValues(url.TrimEnd('/') + "/register", form));
					System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
					doc.LoadXml(answer);
					return doc.DocumentElement.GetAttribute("valid") == "true";
				}
			}
			catch (WebException)
			{
				return null;
			}
		}

		void buttonUnlock_Click(object sender, EventArgs e)
		{
			bool? result = Register(textKey.Text.Trim());
			if (result == true)
			{
				info.key = textKey.Text.Trim();
				info.verified = true;
				RegistryUtils.Write("RegistrationKey", info.key);
				if (TorreNex.instance != null && TorreNex.instance.unlockMenuItem != null)
					TorreNex.instance.unlockMenuItem.Visible = false;
				MessageBox.Show(Resource.RegistrationSuccess, Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Information);
				DialogResult = DialogResult.OK;
			}
			else if (result == false)
				MessageBox.Show(Resource.RegistrationInvalid, Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Error);
			else
				MessageBox.Show(Resource.UnableToRegister + "\n" + Resource.ConnectToInternet, Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
	}
}
