/*
 * Drives the program's Options, online help, About and image details dialogs through the App
 * helper, then checks what they show, save and open. Clicks and control reads are marshalled with
 * app.Ui, and FindForm picks up each dialog after a menu handler opens it. Browsed watches browser
 * launches by reading only what a log file gains during an action. If no htmlfile class exists,
 * Browsed first registers a logging script as that class's opener. Tests that change registry keys
 * write known values back in finally blocks, and tests that fill the library start with app.Reset.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace TorreNex.Tests
{
	/// <summary>
	/// Help > Options, Help > Online help, "more online" and About, and the library's image
	/// details dialog.
	/// </summary>
	[Collection("App")]
	public class DialogTests
	{
		/// <summary>
		/// Each test works through the object App.Get returns; tests never run in parallel, so no
		/// two drive it at once.
		/// </summary>
		readonly App app = App.Get();

		/// <summary>
		/// Runs act and returns what the default browser was given: the registered stubs/browser.sh
		/// logs each address. Where no browser is registered (a new machine), that script is
		/// registered for the test.
		/// </summary>
		string Browsed(Action act, params string[] wanted)
		{
			// log is where the browser stub appends each address it receives; text holds only the
			// part read after start.
			string log = Path.Combine(Path.GetTempPath(), "torrenex-browser.log"), text = "";
			// Reading starts at the log's current length, which skips addresses from earlier
			// calls: a 120-byte log is read from offset 120 on.
			long start = File.Exists(log) ? new FileInfo(log).Length : 0;
			// The stub is registered only on a machine with no htmlfile class, and only then is
			// the key removed afterwards.
			bool register = Registry.ClassesRoot.OpenSubKey("htmlfile") == null;
			if (register)
			{
				// The stub lies four folders above the test's base directory and is made absolute
				// for the registry command.
				string script = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/browser.sh"));
				// The command's default value quotes both the script and %1, so an address with
				// spaces still reaches the script as one argument.
				Registry.ClassesRoot.CreateSubKey(@"htmlfile\shell\open\command").SetValue("", "\"" + script + "\" \"%1\"");
			}
			try
			{
				act();
				// WaitFor's result is ignored: on a timeout the text read so far is returned, and
				// the caller's Contains assertion reports the failure.
				app.WaitFor(delegate
				{
					// The log may not exist before the first address is written; ReadWrite sharing
					// lets the stub keep appending while it is read.
					if (File.Exists(log))
						using (FileStream f = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
						{
							f.Seek(start, SeekOrigin.Begin);
							text = new StreamReader(f).ReadToEnd();
						}
					// Every wanted string must be present; with none given, the wait ends on the
					// first check.
					return wanted.All(text.Contains);
				}, 20);
				return text;
			}
			finally
			{
				// DeleteSubKeyTree removes the whole htmlfile class, so it runs only when this
				// call created it.
				if (register) Registry.ClassesRoot.DeleteSubKeyTree("htmlfile");
			}
		}

		[Fact]
		public void OptionsSaveTheKeysThatTheFlickrAndPhotobucketDialogsReadBack()
		{
			try
			{
				// The first pass saves three distinct keys; the second saves empty ones, which the
				// dialogs replace with placeholders.
				foreach (string[] keys in new[] { new[] { "f1", "p1", "s1" }, new[] { "", "", "" } })
				{
					app.Click("optionsToolStripMenuItem_Click", false);
					Options options = app.FindForm<Options>();
					app.Ui(() =>
					{
						string[] names = { "textFlickr", "textPbKey", "textPbSecret" };
						// Each text box in names takes the key at the same index, so names and
						// keys must stay in the same order.
						for (int i = 0; i < 3; i++)
							WebUi.Ctl<TextBox>(options, names[i]).Text = keys[i];
						WebUi.Ctl<Button>(options, "buttonOK").PerformClick();
					});
					// Reading only after the dialog is hidden leaves OK's handler time to store
					// the keys before the new dialogs read them.
					Assert.True(app.WaitFor(() => !options.Visible));
					// Fresh Flickr and Photobucket option dialogs are built on the UI thread to
					// read the stored keys, and are disposed before returning.
					string[] read = app.Ui(() =>
					{
						using (FlickrOptions f = new FlickrOptions())
						using (PhotobucketOptions p = new PhotobucketOptions())
							return new[] { f.ApiKey, p.ApiKey, p.SecretKey };
					});
					// Empty keys fall back to the built-in placeholders.
					Assert.Equal(keys[0] != "" ? keys : new[] { "YOUR_FLICKR_API_KEY", "YOUR_PHOTOBUCKET_API_KEY", "YOUR_PHOTOBUCKET_SECRET_KEY" }, read);
				}
			}
			finally
			{
				// Whatever the outcome, fixed keys are written back for the tests that follow.
				RegistryUtils.Write("FlickrAPIKey", "flickr-key");
				RegistryUtils.Write("PhotobucketAPIKey", "pb-key");
				RegistryUtils.Write("PhotobucketSecretKey", "pb-secret");
			}
		}

		[Fact]
		public void OptionsShowExamineAndClearTheCache()
		{
			app.Reset();
			// A folder inside Utils.CachePath gets a 3 MiB file of zeros, enough for the label to
			// read at least 3 MB.
			string file = Path.Combine(Utils.CachePath, "127.0.0.1_1", "big.bin");
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllBytes(file, new byte[3 * 1024 * 1024]);
			app.Click("optionsToolStripMenuItem_Click", false);
			Options options = app.FindForm<Options>();
			Label size = WebUi.Ctl<Label>(options, "labelCacheSize");
			string shown = app.Ui(() => size.Text);
			Assert.StartsWith(Resource.CacheSize + ": ", shown);
			Assert.EndsWith(" MB", shown);
			// Split on spaces and reversed, element 1 is the number before the unit: a label
			// ending in "3.2 MB" yields "3.2", parsed with invariant culture.
			Assert.True(double.Parse(shown.Split(' ').Reverse().ElementAt(1), System.Globalization.CultureInfo.InvariantCulture) >= 3);
			// No file manager here: the folder goes to the default browser.
			if (!File.Exists("/usr/bin/xdg-open"))
				Assert.Contains(Utils.CachePath, Browsed(() => app.Ui(() => WebUi.Ctl<Button>(options, "buttonExamine").PerformClick()), Utils.CachePath));
			// The checks after Clear don't wait, so the deletion, the project save and the label
			// update must all finish inside the click.
			app.Ui(() => WebUi.Ctl<Button>(options, "buttonClear").PerformClick());
			Assert.False(File.Exists(file));
			// The cache project is saved again into the new cache folder.
			Assert.True(File.Exists(Utils.CachePath + "TorreNex.mm.xml"));
			Assert.Equal(Resource.CacheSize + ": 0 KB", app.Ui(() => size.Text));
			app.Ui(() => options.Close());
		}

		[Fact]
		public void OnlineHelpMoreOnlineAndAboutOpenTheRegisteredBrowser()
		{
			string help = "http://photo-app.example/Default.aspx?c=TabSupport&t=mmTabs_TabSupport";
			Assert.Contains(help, Browsed(() => app.Click("helpToolStripMenuItem1_Click"), help));
			// "More online" under Render > Filter packs and under Help > Languages.
			string filters = "http://photo-app.example/Default.aspx?c=TabDownload&t=mmTabs_TabDownload", languages = "http://photo-tiles.example/?c=TabDownload";
			// The private menu strip is read through app.Field so that nested items can be
			// searched.
			MenuStrip menu = app.Field<MenuStrip>("menuStrip1");
			string more = Browsed(() => app.Ui(() =>
			{
				// Every item whose text is MenuMoreOnLine is clicked, at any depth; both addresses
				// must turn up in one log read.
				foreach (ToolStripMenuItem item in Items(menu.Items).Where(i => i.Text == Resource.MenuMoreOnLine).ToList())
					item.PerformClick();
			}), filters, languages);
			Assert.Contains(filters, more);
			Assert.Contains(languages, more);

			// The about box's version label joins Resource.Version with the program assembly's
			// version; an unregistered copy shows the trial text.
			app.Click("aboutToolStripMenuItem_Click", false);
			about about = app.FindForm<about>();
			Assert.Equal(Resource.Version + " " + typeof(TorreNex).Assembly.GetName().Version, app.Ui(() => WebUi.Ctl<Label>(about, "labelVersion").Text));
			Assert.Equal(Resource.ThisIsTrial, app.Ui(() => WebUi.Ctl<Label>(about, "labelRegistered").Text));
			// The link handler is private, so it is invoked by reflection with the about box as
			// sender and event args whose link is null.
			Assert.Contains(help, Browsed(() => app.Ui(() => typeof(about).GetMethod("linkHelp_LinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(about, new object[] { about, new LinkLabelLinkClickedEventArgs(null) })), help));
			app.Ui(() => about.Close());
		}

		/// <summary>
		/// Walks a menu depth-first, yielding each item before its drop-down items; entries that
		/// are not ToolStripMenuItem, such as separators, are skipped.
		/// </summary>
		static System.Collections.Generic.IEnumerable<ToolStripMenuItem> Items(ToolStripItemCollection items)
		{
			foreach (ToolStripMenuItem item in items.OfType<ToolStripMenuItem>())
			{
				yield return item;
				foreach (ToolStripMenuItem sub in Items(item.DropDownItems)) yield return sub;
			}
		}

		/// <summary>
		/// Sets the form's private contextIndex, stored as a short, to choose the thumb, then opens
		/// the details dialog through the menu handler.
		/// </summary>
		ViewThumbInfo Details(int index)
		{
			app.Ui(() => typeof(TorreNex).GetField("contextIndex", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(app.Form, (short)index));
			app.Click("menuItemImage_Click", false);
			return app.FindForm<ViewThumbInfo>();
		}

		[Fact]
		public void ImageDetailsOfALocalAndADownloadedImageVisitAndDelete()
		{
			app.Reset();
			// The library holds a local 90 x 60 image first, then one web image built from a
			// recent Flickr photo.
			string local = App.MakeImage(Path.Combine(app.Home, "details.jpg"), 90, 60, Color.Teal);
			FlickrNet.Photo photo = new FlickrNet.Flickr("flickr-key").PhotosGetRecent(1, 1).PhotoCollection[0];
			Thumb web = new Thumb(photo.SmallUrl, photo.WebUrl, photo.Title);
			// Deleting the thumb's cached file makes the second entry start out not downloaded.
			File.Delete(web.name);
			app.Ui(() => { app.Form.thumbs.Add(new Thumb(local, null, "details.jpg")); app.Form.thumbs.Add(web); });

			ViewThumbInfo dialog = Details(0);
			// A local image shows its path as the address and its size with three spaces between
			// width and height; its Visit button is disabled.
			Assert.Equal(new[] { "details.jpg", local, Resource.Width + " 90   " + Resource.Height + " 60", "False" }, app.Ui(() => new[] { WebUi.Ctl<TextBox>(dialog, "textTitle").Text,
				WebUi.Ctl<TextBox>(dialog, "textAddress").Text, WebUi.Ctl<Label>(dialog, "labelSize").Text, WebUi.Ctl<Button>(dialog, "buttonVisit").Enabled.ToString() }));
			app.Ui(() => dialog.Close());

			// Not downloaded yet: the dialog says it can't show the image.
			dialog = Details(1);
			Assert.True(app.Ui(() => WebUi.Ctl<Label>(dialog, "labelNoImage").Visible));
			app.Ui(() => dialog.Close());
			// getWebImage fetches the image into web.name; after that the dialog shows the title,
			// the image address, the page address and the downloaded size.
			Assert.True(WebImages.getWebImage(web));
			dialog = Details(1);
			Assert.Equal(new[] { photo.Title, photo.SmallUrl, photo.WebUrl, Resource.Width + " " + web.size.Width + "   " + Resource.Height + " " + web.size.Height }, app.Ui(() => new[] { WebUi.Ctl<TextBox>(dialog, "textTitle").Text,
				WebUi.Ctl<TextBox>(dialog, "textAddress").Text, WebUi.Ctl<TextBox>(dialog, "textSite").Text, WebUi.Ctl<Label>(dialog, "labelSize").Text }));
			// Visit sends the photo's page address, not the image address, to the browser.
			Assert.Contains(photo.WebUrl, Browsed(() => app.Ui(() => WebUi.Ctl<Button>(dialog, "buttonVisit").PerformClick()), photo.WebUrl));

			// Delete closes the dialog and removes the web thumb from both the library and the
			// saved cache project; the local one stays.
			app.Ui(() => WebUi.Ctl<Button>(dialog, "buttonDelete").PerformClick());
			Assert.True(app.WaitFor(() => !dialog.Visible));
			Assert.Equal(new[] { local }, app.Ui(() => app.Form.thumbs.Select(t => t.name).ToArray()));
			string project = File.ReadAllText(Utils.CachePath + "TorreNex.mm.xml");
			Assert.DoesNotContain(photo.SmallUrl, project);
			Assert.Contains(local, project);
		}
	}
}
