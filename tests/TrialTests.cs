using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace TorreNex.Tests
{
	/// <summary>
	/// The trial notice, Help > Unlock against the stand-in licence server, and the trial's limits.
	/// The tests go on with the trial, as a user does.
	/// </summary>
	[Collection("App")]
	public class TrialTests
	{
		readonly App app = App.Get();
		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

		/// <summary>
		/// Verify reads the stored first-run date: none starts the trial and stores today, and a
		/// date in the future or one that can't be read counts as run out.
		/// </summary>
		[Theory]
		[InlineData("", 30)]
		[InlineData("12", 18)]
		[InlineData("31", 0)]
		[InlineData("-2", 0)]
		[InlineData("notadate", 0)]
		public void NoticeCountsTheDaysLeftFromTheFirstRunAndGoesOnOnlyWhileAnyAreLeft(string daysAgo, int left)
		{
			TrialInfo info = TrialDialog.info;
			TrialDialog instance = TrialDialog.instance;
			string firstRun = RegistryUtils.Read("FirstRun");
			int days;
			string stored = int.TryParse(daysAgo, out days) ? DateTime.Now.AddDays(-days).AddMinutes(-1).ToString("o", CultureInfo.InvariantCulture) : daysAgo;
			try
			{
				RegistryUtils.Write("FirstRun", stored);
				bool done = false;
				app.Form.BeginInvoke(new Action(() => { TrialDialog.Verify(); done = true; }));
				// The fixture goes on at a notice whose OK is enabled; a notice without one is
				// left as the program leaves it, and closed here as a registered copy would be.
				Assert.True(app.WaitFor(() => app.Ui(() => TrialDialog.instance != instance && (!TrialDialog.instance.Visible || !TrialDialog.instance.buttonContinue.Enabled))));
				Assert.Equal(new[] { "True", (left > 0).ToString() }, app.Ui(() =>
				{
					TrialDialog notice = TrialDialog.instance;
					string[] seen = { notice.Controls.OfType<Label>().Any(l => l.Text == string.Format(Resource.TriaVersionExpiresIn, left)).ToString(), notice.buttonContinue.Enabled.ToString() };
					TrialDialog.info.verified = true;
					notice.Close();
					return seen;
				}));
				Assert.True(app.WaitFor(() => done));
				string now = RegistryUtils.Read("FirstRun");
				DateTime written;
				Assert.True(stored != "" ? now == stored : DateTime.TryParse(now, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out written) && (DateTime.Now - written).TotalMinutes < 1, now);
			}
			finally
			{
				app.Ui(() => { TrialDialog.info = info; TrialDialog.instance = instance; });
				RegistryUtils.Write("FirstRun", firstRun);
			}
		}

		[Fact]
		public void UnlockSendsTheTypedKeyToTheLicenceServerWhichRefusesIt()
		{
			app.Reset();
			Assert.True(app.Ui(() => app.Form.Visible && app.Form.unlockMenuItem.Available));
			string server = RegistryUtils.Read("LicenceServerUrl");
			TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
			closed.Start();
			string nowhere = "http://127.0.0.1:" + ((IPEndPoint)closed.LocalEndpoint).Port + "/licence/";
			closed.Stop();
			app.Click("unlockMenuItem_Click", false);
			TrialDialog dialog = app.FindForm<TrialDialog>();
			try
			{
				Assert.True(app.Ui(() => dialog.panelReg.Visible));
				foreach (string[] url in new[] { new[] { server, Resource.RegistrationInvalid }, new[] { nowhere, Resource.UnableToRegister + "\n" + Resource.ConnectToInternet } })
				{
					RegistryUtils.Write("LicenceServerUrl", url[0]);
					app.Ui(() => { dialog.textKey.Text = "ABCD-1234-EFGH"; dialog.buttonUnlock.PerformClick(); });
					Assert.Equal(url[1], app.LastMessage);
					Assert.False(TrialDialog.info.verified);
				}
				Assert.Equal("", RegistryUtils.Read("RegistrationKey"));
			}
			finally
			{
				RegistryUtils.Write("LicenceServerUrl", server);
				app.Ui(() => { dialog.Close(); dialog.panelReg.Visible = false; });
			}
			Assert.True(app.Ui(() => app.Form.unlockMenuItem.Available));
		}

		[Fact]
		public void TrialScalesABigMasterStopsTheLibraryAtAHundredAndKeepsResizeOff()
		{
			app.Reset();
			typeof(TorreNex).GetField("limitDialogShown", Any).SetValue(null, false);
			typeof(Thumbs).GetField("limitDialogShown", Any).SetValue(null, false);
			string big = App.MakeImage(Path.Combine(app.Home, "big.jpg"), 2000, 1000, Color.Teal);
			app.Ui(() => app.Form.LoadMasterImage(big));
			Assert.Equal(Resource.TrialInfo, app.LastMessage);
			Assert.Equal(new Size(1024, 512), app.Ui(() => app.Form.masterBitmap.Size));
			Assert.Equal("1024", RegistryUtils.Read("TargetWidth"));

			Func<int> notices = () => { lock (app.Messages) return app.Messages.Count(m => m == Resource.Max100Images); };
			int before = notices();
			bool[] added = app.Ui(() => Enumerable.Range(0, 102).Select(i => app.Form.thumbs.Add(new Thumb(Path.Combine(app.Home, "t" + i + ".jpg"), null, "t" + i))).ToArray());
			Assert.Equal(Enumerable.Range(0, 102).Select(i => i < 100), added);
			Assert.Equal(100, app.Ui(() => app.Form.SideBar.Items.Count));
			Assert.Equal(before + 1, notices());

			// The end of a build: the target is shown and its button enabled, Resize stays off.
			app.Ui(() => app.Form.ThreadFinished(app.Form.targetBitmap = (Bitmap)app.Form.masterBitmap.Clone(), 0));
			Assert.Equal(new[] { true, false }, new[] { "toolTargetBitmap", "toolStripResize" }.Select(b => app.Field<ToolStripButton>(b).Enabled));
			app.Ui(() => app.Form.ReleaseTargetBitmap());
			app.Reset();
		}
	}
}
