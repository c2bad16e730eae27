using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace TorreNex.Tests
{
	/// <summary>
	/// The program as a user starts it, once per test run (the test command gives it a fresh home
	/// for its settings and cache): the stand-in server on a free port with a few photos, the main window on its own
	/// UI thread, past the trial notice. Message boxes are answered as a user would.
	/// </summary>
	class App
	{
		static App app;
		public static App Get() { lock (typeof(App)) return app ?? (app = new App()); }

		public TorreNex Form;
		public StandInServer.Server Server;
		public int Port;
		public string Home, Photos;
		readonly Queue<string> answers = new Queue<string>();
		public readonly List<string> Messages = new List<string>();

		App()
		{
			Home = Path.Combine(Path.GetTempPath(), "torrenex-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Home);
			Photos = MakePhotos(Path.Combine(Home, "photos"), 12);
			Port = FreePort();
			Server = new StandInServer.Server(Photos, Port, "flickr-key", "pb-key", "pb-secret");
			Server.Start();
			string url = "http://127.0.0.1:" + Port + "/";
			RegistryUtils.Write("LicenceServerUrl", url + "licence/");
			RegistryUtils.Write("FlickrServiceUrl", url + "flickr/services/rest/");
			RegistryUtils.Write("PhotobucketServiceUrl", url + "photobucket/");
			RegistryUtils.Write("FlickrAPIKey", "flickr-key");
			RegistryUtils.Write("PhotobucketAPIKey", "pb-key");
			RegistryUtils.Write("PhotobucketSecretKey", "pb-secret");
			ManualResetEvent ready = new ManualResetEvent(false);
			Thread ui = new Thread(delegate ()
			{
				System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
				timer.Interval = 100;
				timer.Tick += delegate { AnswerDialogs(); };
				timer.Start();
				Form = new TorreNex();
				Form.Shown += delegate { ready.Set(); };
				Application.Run(Form);
			});
			ui.SetApartmentState(ApartmentState.STA);
			ui.IsBackground = true;
			ui.Start();
			if (!ready.WaitOne(60000))
				throw new TimeoutException("The main window did not open.");
		}

		/// <summary>
		/// Goes on with the trial at the notice, and answers the next message box with the
		/// button queued by Answer (OK when none), recording its text.
		/// </summary>
		void AnswerDialogs()
		{
			if (TrialDialog.instance != null && TrialDialog.instance.Visible && TrialDialog.instance.buttonContinue.Enabled && !TrialDialog.instance.panelReg.Visible)
				TrialDialog.instance.buttonContinue.PerformClick();
			List<Form> forms = new List<Form>();
			try { foreach (Form form in Application.OpenForms) forms.Add(form); }
			catch (InvalidOperationException) { return; } // a window opened on another thread meanwhile
			foreach (Form form in forms)
			{
				if (form.GetType().Name != "MessageBoxForm" || !form.Visible)
					continue;
				string answer;
				lock (answers) answer = answers.Count > 0 ? answers.Dequeue() : "OK";
				string text = "";
				foreach (Control c in AllControls(form))
					if (!(c is Button) && !string.IsNullOrEmpty(c.Text)) text += c.Text;
				FieldInfo f = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
				if (f != null) text = (string)f.GetValue(form);
				lock (Messages) Messages.Add(text);
				form.DialogResult = (DialogResult)Enum.Parse(typeof(DialogResult), answer);
				return;
			}
		}

		static IEnumerable<Control> AllControls(Control parent)
		{
			foreach (Control c in parent.Controls)
			{
				yield return c;
				foreach (Control d in AllControls(c)) yield return d;
			}
		}

		public void Answer(params string[] buttons)
		{
			lock (answers) foreach (string b in buttons) answers.Enqueue(b);
		}

		public string LastMessage { get { lock (Messages) return Messages.Count > 0 ? Messages[Messages.Count - 1] : null; } }

		/// <summary>
		/// Runs f on the UI thread, as a menu click would.
		/// </summary>
		public T Ui<T>(Func<T> f) { return (T)Form.Invoke(f); }
		public void Ui(Action a) { Form.Invoke(a); }

		/// <summary>
		/// Calls one of the main window's event handlers on the UI thread, as its menu item does.
		/// BeginInvoke lets a handler that opens a modal dialog run while the test goes on.
		/// </summary>
		public void Click(string handler, bool wait = true)
		{
			MethodInfo m = typeof(TorreNex).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
			Action a = delegate { m.Invoke(Form, new object[] { Form, EventArgs.Empty }); };
			if (wait) Form.Invoke(a); else Form.BeginInvoke(a);
		}

		/// <summary>
		/// The open window of type T, once a handler has shown it.
		/// </summary>
		public T FindForm<T>() where T : Form
		{
			T found = null;
			WaitFor(delegate
			{
				foreach (Form f in Application.OpenForms)
					if (f is T && f.Visible) found = (T)f;
				return found != null;
			});
			return found;
		}

		public T Field<T>(string name)
		{
			return Ui(() => (T)typeof(TorreNex).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(Form));
		}

		/// <summary>
		/// Waits until cond holds, checking it on the UI thread.
		/// </summary>
		public bool WaitFor(Func<bool> cond, int seconds = 60)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (DateTime.Now < end)
			{
				if (Ui(cond)) return true;
				Thread.Sleep(100);
			}
			return false;
		}

		/// <summary>
		/// Empties the library and the target, and answers nothing queued, before a test.
		/// </summary>
		public void Reset()
		{
			lock (answers) answers.Clear();
			WaitFor(() => Form.progressDialog == null);
			Ui(() => { Form.thumbs.Clear(); Form.thumbs.RebuildSideBar(); Form.imageMapList = null; Form.UpdateUiState(); });
		}

		/// <summary>
		/// A folder of count small photos of different colours, with the stand-in's catalogue.
		/// </summary>
		public static string MakePhotos(string folder, int count)
		{
			Directory.CreateDirectory(folder);
			string catalog = "<catalog><user id=\"1@N01\" name=\"alice\" email=\"alice@example.com\" profile=\"/people/alice/\" />"
				+ "<user id=\"2@N01\" name=\"bob\" email=\"bob@example.com\" profile=\"/people/bob/\" />"
				+ "<group id=\"9@N01\" name=\"Warm\" address=\"/groups/warm/\" />";
			for (int i = 0; i < count; i++)
				catalog += "<photo id=\"" + (i + 1) + "\" file=\"photo" + i + ".jpg\" title=\"Photo " + i + "\" tags=\"" + (i % 2 == 0 ? "red" : "blue")
					+ "\" owner=\"" + (i % 2 + 1) + "@N01\" groups=\"" + (i < count / 2 ? "9@N01" : "") + "\" public=\"" + (i == count - 1 ? 0 : 1) + "\" />";
			File.WriteAllText(Path.Combine(folder, "catalog.xml"), catalog + "</catalog>");
			for (int i = 0; i < count; i++)
				using (Bitmap b = new Bitmap(64 + 8 * i, 48 + 4 * i))
				{
					using (Graphics g = Graphics.FromImage(b))
					{
						g.Clear(Color.FromArgb(20 * i % 256, 255 - 20 * i % 256, 60 + 15 * i % 196));
						g.FillEllipse(Brushes.White, 8, 8, 16, 16);
					}
					b.Save(Path.Combine(folder, "photo" + i + ".jpg"), ImageFormat.Jpeg);
				}
			return folder;
		}

		public static string MakeImage(string file, int width, int height, Color color)
		{
			using (Bitmap b = new Bitmap(width, height))
			{
				using (Graphics g = Graphics.FromImage(b))
				{
					g.Clear(color);
					g.FillRectangle(Brushes.Black, 0, 0, width / 2, height / 2);
				}
				b.Save(file, ImageFormat.Jpeg);
			}
			return file;
		}

		static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}
	}
}
