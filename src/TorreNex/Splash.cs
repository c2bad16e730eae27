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
			// No scaling on load, which would measure text on the splash thread.
			AutoScaleMode = AutoScaleMode.None;
			BackColor = SystemColors.GradientActiveCaption;
			ClientSize = new Size(360, 160);
			// The name is drawn here, on the main thread, into the background: Mono draws text from
			// only one thread at a time safely, and the splash thread runs beside the main one.
			// Not from Resource: the main thread loads the texts meanwhile.
			BackgroundImage = new Bitmap(ClientSize.Width, ClientSize.Height);
			using (Graphics g = Graphics.FromImage(BackgroundImage))
			using (Font font = new Font(FontFamily.GenericSansSerif, 24, FontStyle.Bold))
			using (StringFormat format = new StringFormat())
			{
				g.Clear(BackColor);
				format.Alignment = format.LineAlignment = StringAlignment.Center;
				g.DrawString(Application.ProductName, font, Brushes.Black, ClientRectangle, format);
			}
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
