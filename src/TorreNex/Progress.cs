using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace TorreNex
{
	/// <summary>
	/// Progress of a build or download running on a worker thread: the phase, a text, the bar,
	/// elapsed and remaining time. Stop now aborts the worker; Show me shows the target so far.
	/// </summary>
	class Progress : Form
	{
		internal delegate Progress ProgressMonitor(int value, string phase, string text);

		internal ProgressBar progressBar;
		Label labelPhase, labelText, labelTime;
		Button buttonStop, buttonShowMe;
		Thread thread;
		DateTime start = DateTime.Now;
		// The latest update from a worker thread, shown by the timer on the dialog's thread: a
		// worker that posted every update would flood the dialog, which then neither repaints nor
		// takes the Stop now click until the worker ends.
		readonly object pendingLock = new object();
		bool pending;
		int pendingValue;
		string pendingPhase, pendingText;
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

		internal Progress(Thread thread, string title)
		{
			this.thread = thread;
			Text = title;
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(420, 150);
			labelPhase = AddLabel(10);
			labelText = AddLabel(32);
			progressBar = new ProgressBar();
			progressBar.SetBounds(10, 56, 400, 20);
			Controls.Add(progressBar);
			labelTime = AddLabel(82);
			buttonShowMe = AddButton(Resource.ShowMe, 230);
			buttonShowMe.Click += delegate { TorreNex.Preview(); };
			buttonStop = AddButton(Resource.StopNow, 320);
			buttonStop.Visible = thread != null;
			buttonStop.Click += new EventHandler(buttonStop_Click);
			timer.Interval = 100;
			timer.Tick += new EventHandler(timer_Tick);
			timer.Start();
			Disposed += delegate { timer.Dispose(); };
		}

		void timer_Tick(object sender, EventArgs e)
		{
			int value;
			string phase, text;
			lock (pendingLock)
			{
				if (!pending)
					return;
				pending = false;
				value = pendingValue;
				phase = pendingPhase;
				text = pendingText;
				pendingPhase = pendingText = null;
			}
			ShowProgress(value, phase, text);
		}

		Label AddLabel(int y)
		{
			Label label = new Label();
			label.SetBounds(10, y, 400, 20);
			Controls.Add(label);
			return label;
		}

		Button AddButton(string text, int x)
		{
			Button button = new Button();
			button.SetBounds(x, 112, 90, 26);
			button.Text = text;
			Controls.Add(button);
			return button;
		}

		internal bool PreviewVisible
		{
			get { return buttonShowMe.Visible; }
			set { buttonShowMe.Visible = value; }
		}

		void buttonStop_Click(object sender, EventArgs e)
		{
			buttonStop.Enabled = false;
			if (thread != null && thread.IsAlive)
				thread.Abort();
		}

		/// <summary>
		/// Safe from any thread: from a worker the update is kept for the timer, which shows the
		/// latest one on the dialog's thread.
		/// </summary>
		internal Progress ShowProgress(int value, string phase, string text)
		{
			if (InvokeRequired)
			{
				lock (pendingLock)
				{
					pending = true;
					pendingValue = value;
					if (!string.IsNullOrEmpty(phase))
						pendingPhase = phase;
					if (!string.IsNullOrEmpty(text))
						pendingText = text;
				}
				return this;
			}
			if (IsDisposed)
				return this;
			if (!string.IsNullOrEmpty(phase))
				labelPhase.Text = phase;
			if (!string.IsNullOrEmpty(text))
				labelText.Text = text;
			progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, value));
			labelTime.Text = Resource.ElapsedTime + " " + TimeText(DateTime.Now - start, false);
			if (value > 0 && value < progressBar.Maximum)
			{
				TimeSpan remaining = TimeSpan.FromTicks((DateTime.Now - start).Ticks * (progressBar.Maximum - value) / value);
				labelTime.Text += "    " + Resource.EstimatedTime + " " + TimeText(remaining, true);
			}
			return this;
		}

		static string TimeText(TimeSpan time, bool remaining)
		{
			int minutes = (int)time.TotalMinutes;
			if (remaining)
			{
				if (minutes > 1)
					return string.Format(Resource.EstimatedRemaingMinutes, minutes + 1);
				if (minutes == 1)
					return Resource.EstimatedRemaing1Min;
				return string.Format(Resource.EstimatedRemaingSeconds, time.Seconds);
			}
			if (minutes > 1)
				return string.Format(Resource.TimeElapsedMinutesAnd, minutes, time.Seconds);
			if (minutes == 1)
				return string.Format(Resource.TimeElapsedMinuteAnd, minutes, time.Seconds);
			return string.Format(Resource.TimeElapsedSeconds, time.Seconds);
		}
	}
}
