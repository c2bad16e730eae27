using System;
using System.Drawing;
using System.Windows.Forms;

namespace TorreNex
{
	/// <summary>
	/// The start-up window. It runs on its own thread, so Close may come from another thread,
	/// and even before the window is shown.
	/// </summary>
	class Splash : Form
	{
		bool closing = false;

		internal Splash()
		{
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.CenterScreen;
			ShowInTaskbar = false;
			BackColor = SystemColors.GradientActiveCaption;
			ClientSize = new Size(360, 160);
			Label label = new Label();
			label.Dock = DockStyle.Fill;
			label.TextAlign = ContentAlignment.MiddleCenter;
			label.Font = new Font(FontFamily.GenericSansSerif, 24, FontStyle.Bold);
			// Not from Resource: the main thread loads the texts meanwhile.
			label.Text = Application.ProductName;
			Controls.Add(label);
		}

		internal new void Close()
		{
			closing = true;
			if (IsHandleCreated)
				BeginInvoke(new MethodInvoker(base.Close));
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			if (closing)
				base.Close();
		}
	}
}
