/*
 * Tests start-up, the master image and the image library by driving the program's window, its
 * menus and Mono's file dialogs from the test thread. Private handlers and fields are reached by
 * reflection, and work on controls goes through app.Ui or BeginInvoke on the form. Texts puts the
 * language files where the program looks for them and restores the loaded tables afterwards.
 * Dialog fills in and confirms a file dialog that a menu opened, and Popup shows the library's
 * context menu. Results are checked against the library's thumbs, the status bar and the cache
 * project file that Cache reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace TorreNex.Tests
{
	/// <summary>
	/// Start and restart, master image, the image library: images, folders, drops and its menu,
	/// projects and languages.
	/// </summary>
	[Collection("App")]
	public class LibraryTests
	{
		readonly App app = App.Get();
		/// <summary>
		/// Covers public, private, instance and static members, so reflection reaches both the
		/// program's handlers and Mono's internal fields.
		/// </summary>
		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

		/// <summary>
		/// The program reads its texts from Languages next to Application.ExecutablePath, which under
		/// the test host is not the program's folder, so every text is its key and ImageFiles is no
		/// valid file filter. Puts the program's Languages there and lets the texts load as a start
		/// does; the texts of the run are restored after.
		/// </summary>
		static void Texts(Action act)
		{
			// Application.ExecutablePath belongs to the test host, so this is the folder the
			// program will search for language files.
			string dir = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Languages");
			// Files are copied only when the folder is missing, and only then is the folder
			// deleted afterwards; an existing folder is left as it is.
			bool made = !Directory.Exists(dir);
			if (made)
				foreach (string f in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages")))
					File.Copy(f, Path.Combine(Directory.CreateDirectory(dir).FullName, Path.GetFileName(f)));
			// The loaded table and its culture are saved; resource is then set to null so the
			// first text act needs loads the files again.
			Hashtable texts = Resource.resource;
			var culture = Resource.resourceCulture;
			try { Resource.resource = null; act(); }
			finally { Resource.resource = texts; Resource.resourceCulture = culture; if (made) Directory.Delete(dir, true); }
		}

		/// <summary>
		/// Flattens a control tree depth-first, each control before its own children, leaving out c
		/// itself.
		/// </summary>
		static IEnumerable<Control> All(Control c) { return c.Controls.Cast<Control>().SelectMany(d => new[] { d }.Concat(All(d))); }

		/// <summary>
		/// Types name into the open file dialog and presses its Open or Save button, as a user does.
		/// Mono's file view makes its thumbnails on a thread that holds a lock while it waits for the
		/// window's thread, and the dialog takes that lock as it closes; that maker is stopped first,
		/// from this thread.
		/// </summary>
		void Dialog(string name)
		{
			Form d = null;
			object maker = null;
			// Waits for a visible form whose type name ends in DialogForm and whose list view
			// already has its thumbnail maker; both are captured for the steps below.
			Assert.True(app.WaitFor(() => (d = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().FullName.EndsWith("DialogForm"))) != null
				&& (maker = All(d).OfType<ListView>().Select(v => v.GetType().GetField("thumbCreator", Any).GetValue(v)).First()) != null, 20));
			maker.GetType().GetMethod("Stop").Invoke(maker, null);
			app.Ui(() =>
			{
				// The file name entry is the one editable combo box; the Open or Save button sits
				// on the same row and is found by an equal Top.
				ComboBox box = All(d).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown);
				box.Text = name;
				All(d).OfType<Button>().First(b => b.Top == box.Top).PerformClick();
			});
			// Returns only after the dialog has hidden, or fails once the wait runs out.
			Assert.True(app.WaitFor(() => !d.Visible, 20));
		}

		/// <summary>
		/// Clicks a private menu item with BeginInvoke, so the test thread is not held while a
		/// dialog the click opens is shown.
		/// </summary>
		void Menu(string item) { object m = app.Field<object>(item); app.Form.BeginInvoke((Action)(() => m.GetType().GetMethod("PerformClick").Invoke(m, null))); }

		string[] Names() { return app.Ui(() => app.Form.thumbs.Select(t => t.name).ToArray()); }

		/// <summary>
		/// Reads the cache project file in Utils.CachePath; CachedThumbs lists the path attribute
		/// of each Thumb element, in order.
		/// </summary>
		static XElement Cache() { return XElement.Load(Utils.CachePath + "TorreNex.mm.xml"); }

		static string[] CachedThumbs() { return Cache().Elements("Thumb").Select(t => (string)t.Attribute("path")).ToArray(); }

		string Status() { return app.Ui(() => app.Form.toolStripStatusLabel1.Text); }

		/// <summary>
		/// Starts the main window again in this process, as a new start does (the fixture goes on
		/// with the trial at its notice), and returns what f reads from it; the running window stays
		/// the program's.
		/// </summary>
		T Restart<T>(Func<TorreNex, T> f)
		{
			// Building a second TorreNex can set these statics, so the first window, the trial
			// notice and its info are put back whatever f does.
			TorreNex first = TorreNex.instance;
			TrialDialog notice = TrialDialog.instance;
			TrialInfo info = TrialDialog.info;
			try
			{
				return app.Ui(() =>
				{
					TorreNex second = new TorreNex();
					try { return f(second); }
					finally
					{
						// The second window's splash, if it has one, is closed before the window
						// is disposed.
						Splash splash = (Splash)typeof(TorreNex).GetField("splash", Any).GetValue(second);
						if (splash != null) splash.Close();
						second.Dispose();
					}
				});
			}
			finally
			{
				TorreNex.instance = first;
				TrialDialog.instance = notice;
				TrialDialog.info = info;
			}
		}

		[Fact]
		public void RestartBringsBackTheWindowBoundsAndTheCachedProjectAndCountsImages()
		{
			app.Reset();
			string dir = App.MakePhotos(Path.Combine(app.Home, "restart"), 2);
			string master = App.MakeImage(Path.Combine(dir, "master.jpg"), 120, 80, Color.Olive);
			Texts(() =>
			{
				app.Ui(() =>
				{
					app.Form.LoadMasterImage(master);
					foreach (string p in Directory.GetFiles(dir, "photo*")) app.Form.thumbs.Add(new Thumb(p, null, Path.GetFileName(p)));
					app.Form.SaveProject(null);
					app.Form.DesktopBounds = new Rectangle(12, 8, 600, 440);
				});
				// WSize is written after the move; waiting for its "12,8," prefix makes sure the
				// later reads see the new bounds.
				Assert.True(app.WaitFor(() => RegistryUtils.Read("WSize").StartsWith("12,8,"), 10));
				string bounds = RegistryUtils.Read("WSize");
				// The new window must take its bounds from WSize and leave WSize unchanged. Its
				// title must come from the cached master's name, it must count two photos, and it
				// must list the same thumbs.
				string[] seen = Restart(second => new[] { second.DesktopBounds.X + "," + second.DesktopBounds.Y + "," + second.DesktopBounds.Width + "," + second.DesktopBounds.Height,
					RegistryUtils.Read("WSize"), second.Text, second.toolStripStatusLabel1.Text, string.Join("|", second.thumbs.Select(t => t.name)) });
				Assert.Equal(new[] { bounds, bounds, Resource.TorreNex + " - master", string.Format(Resource.CountImages, 2), string.Join("|", Names()) }, seen);
			});
		}

		[Fact]
		public void LoadMasterImageShowsItTitlesTheWindowAndEnablesTheMasterButton()
		{
			app.Reset();
			string file = App.MakeImage(Path.Combine(app.Home, "orange.jpg"), 300, 200, Color.Orange);
			Texts(() =>
			{
				// The New menu's file dialog is answered with the image's full path; the window
				// title then takes the file name without its extension.
				app.Click("newToolStripMenuItem_Click", false);
				Dialog(file);
				Assert.True(app.WaitFor(() => app.Form.Text == Resource.TorreNex + " - orange"));
				Assert.True(app.Field<ToolStripButton>("toolSourceBitmap").Enabled);
				Assert.Equal(new Size(300, 200), app.Ui(() => app.Field<PictureBox>("pictureBox1").Image.Size));
				Assert.Equal(app.Home, RegistryUtils.Read("MasterDirectory"));
				Assert.Equal(file, (string)Cache().Element("Master").Attribute("path"));
			});
		}

		[Fact]
		public void SingleImagesFromTheFileMenuAndTheLibraryMenuWithSeveralChosen()
		{
			app.Reset();
			string dir = App.MakePhotos(Path.Combine(app.Home, "single"), 3);
			// LastDirectory points the dialogs at dir, which lets the first dialog take bare file
			// names.
			RegistryUtils.Write("LastDirectory", dir);
			Texts(() =>
			{
				Menu("imageToolStripMenuItem");
				// Two quoted names choose several files in one dialog.
				Dialog("\"photo0.jpg\" \"photo2.jpg\"");
				Menu("menuItemAddSingleImage");
				Dialog(Path.Combine(dir, "photo1.jpg"));
				// The expected order 0, 2, 1 follows the two menu actions: the File menu's pair
				// first, then the library menu's single image.
				string[] names = new[] { 0, 2, 1 }.Select(i => Path.Combine(dir, "photo" + i + ".jpg")).ToArray();
				Assert.True(app.WaitFor(() => Names().Length == 3));
				Assert.Equal(names, Names());
				Assert.Equal(names.Select(Path.GetFileName), app.Ui(() => app.Form.thumbs.Select(t => t.title).ToArray()));
				Assert.Equal(string.Format(Resource.CountImages, 3), Status());
				Assert.Equal(names, CachedThumbs());
			});
		}

		[Fact]
		public void ImageDirectoriesAreReadRecursivelyFromBothMenus()
		{
			app.Reset();
			// The tree is three levels deep, with extensions in mixed case and a text file that
			// must be skipped.
			string root = Path.Combine(app.Home, "tree"), deep = Path.Combine(root, "sub", "deeper");
			Directory.CreateDirectory(deep);
			string[] images = { App.MakeImage(Path.Combine(root, "A.JPG"), 40, 30, Color.Red), App.MakeImage(Path.Combine(root, "sub", "b.png"), 40, 30, Color.Green),
				App.MakeImage(Path.Combine(deep, "c.bmp"), 40, 30, Color.Blue) };
			File.WriteAllText(Path.Combine(deep, "notes.txt"), "not an image");
			Texts(() =>
			{
				// Each menu only has to open the folder picker, recognised by its
				// SelectImageFolder text; it is closed without a choice.
				foreach (string item in new[] { "imageDirectoryToolStripMenuItem", "menuItemAddImageDirectory" })
				{
					Menu(item);
					Form d = null;
					Assert.True(app.WaitFor(() => (d = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && All(f).Any(c => c.Text == Resource.SelectImageFolder))) != null, 20));
					app.Ui(() => d.Close());
				}
				// What the dialog's OK leads to.
				app.Ui(() => { typeof(TorreNex).GetMethod("getAllThumbs", Any).Invoke(app.Form, new object[] { root }); app.Form.SaveProject(null); });
				// Images come back in folder order: root, then sub, then sub/deeper.
				Assert.Equal(images, Names());
				Assert.Equal(images, CachedThumbs());
				Assert.Equal(string.Format(Resource.CountImages, 3), Status());
			});
		}

		DragEventArgs Drop(DataObject data)
		{
			// The source allows Copy and Link; DragEnter decides the effect, and DragDrop runs
			// only when it accepted Copy, as with a real drag.
			DragEventArgs e = new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy | DragDropEffects.Link, DragDropEffects.None);
			app.Ui(() =>
			{
				typeof(TorreNex).GetMethod("SideBar_DragEnter", Any).Invoke(app.Form, new object[] { app.Form.SideBar, e });
				if (e.Effect == DragDropEffects.Copy)
					typeof(TorreNex).GetMethod("SideBar_DragDrop", Any).Invoke(app.Form, new object[] { app.Form.SideBar, e });
			});
			return e;
		}

		[Theory]
		[InlineData("Yes")]
		[InlineData("No")]
		public void DroppedFilesAndFoldersAddTheImagesAndAskAboutSubfolders(string answer)
		{
			app.Reset();
			string dir = Path.Combine(app.Home, "drop" + answer), sub = Path.Combine(dir, "folder", "inner");
			Directory.CreateDirectory(sub);
			string image = App.MakeImage(Path.Combine(dir, "x.jpg"), 40, 30, Color.Red), text = Path.Combine(dir, "notes.txt");
			File.WriteAllText(text, "not an image");
			string[] inFolder = { App.MakeImage(Path.Combine(sub, "Z.GIF"), 40, 30, Color.Blue), App.MakeImage(Path.Combine(dir, "folder", "y.jpg"), 40, 30, Color.Green) };
			app.Answer(answer);
			// The drop holds an image, a text file and a folder, and the folder raises the
			// subfolder question.
			Drop(new DataObject(DataFormats.FileDrop, new[] { image, text, Path.Combine(dir, "folder") }));
			Assert.Equal(Resource.TraverseSubirectories, app.LastMessage);
			// With Yes the folder's images follow the loose one, Z.GIF from inner before y.jpg;
			// with No nothing from the folder is added.
			string[] added = answer == "Yes" ? new[] { image }.Concat(inFolder).ToArray() : new[] { image };
			Assert.Equal(added, Names());
			Assert.Equal(added, CachedThumbs());
			// A drop with no image adds nothing and leaves no download under way.
			Drop(new DataObject(DataFormats.FileDrop, new[] { text }));
			Assert.Equal(added, Names());
			// Tag is cast to int, so it must hold a number, and it must fall to 0 with the status
			// image cleared.
			Assert.True(app.WaitFor(() => (int)app.Form.toolStripStatusLabel1.Tag == 0 && app.Form.toolStripStatusLabel1.Image == null, 20));
		}

		[Fact]
		public void ADroppedPageAddsItsImagesAndDownloadsThemOnAWorkerThread()
		{
			app.Reset();
			// The index page comes from the local server at app.Port, and a relative image is
			// appended before its closing body tag.
			string host = "http://127.0.0.1:" + app.Port + "/", page = new WebClient().DownloadString(host);
			// As a browser puts a page's selection on the clipboard: a header with the page's address.
			string html = "Version:0.9\r\nStartHTML:00000105\r\nEndHTML:00009999\r\nSourceURL:" + host + "index.html\r\n" + page.Replace("</body>", "<img src='photos/3_s.jpg'></body>");
			// Expected addresses are each double-quoted src in the page, in order, then the
			// appended image made absolute.
			List<string> urls = System.Text.RegularExpressions.Regex.Matches(page, "src=\"([^\"]+)\"").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value).ToList();
			urls.Add(host + "photos/3_s.jpg");
			// Deleting the cached file each Thumb would use forces every image to be downloaded
			// again.
			foreach (string url in urls) File.Delete(new Thumb(url, null, null).name);
			Assert.Equal(DragDropEffects.Copy, Drop(new DataObject(DataFormats.Html, html)).Effect);
			Assert.Equal(urls, app.Ui(() => app.Form.thumbs.Select(t => t.url).ToArray()));
			// Every added thumb takes the same title, and the page address as its site.
			Assert.All(app.Ui(() => app.Form.thumbs.ToArray()), t => Assert.Equal(new[] { "Photos", host + "index.html" }, new[] { t.title, t.site }));
			Assert.Equal(urls, CachedThumbs());
			Assert.True(app.WaitFor(() => app.Form.thumbs.All(t => File.Exists(t.name)) && (int)app.Form.toolStripStatusLabel1.Tag == 0 && app.Form.toolStripStatusLabel1.Image == null, 60));
			// With no page address, a relative image can't be fetched, and the ones after it still
			// come; a secure address is taken as it is.
			string secure = "https://127.0.0.1:" + app.Port + "/photos/5_s.jpg";
			// The first image is relative with no SourceURL and is not checked; only the two after
			// it must follow in order.
			Drop(new DataObject(DataFormats.Html, "<html><body><img src='photos/4_s.jpg'><img src='" + secure + "'><img src='" + host + "photos/6_s.jpg'></body></html>"));
			string[] added = app.Ui(() => app.Form.thumbs.Skip(urls.Count).Select(t => t.url).ToArray());
			Assert.Equal(new[] { secure, host + "photos/6_s.jpg" }, added.Skip(1));
			Assert.True(app.WaitFor(() => File.Exists(app.Form.thumbs.Last().name) && (int)app.Form.toolStripStatusLabel1.Tag == 0, 60));
		}

		/// <summary>
		/// Opens the library's menu with the mouse over item index (-1: below the items), runs
		/// inMenu while it is shown and painted, then closes it. Paint errors fail the test.
		/// </summary>
		void Popup(int index, Action inMenu)
		{
			// The mouse is put over the middle of item index, or 15 pixels below the last item for
			// -1, converted to screen coordinates for Cursor.Position.
			Point at = app.Ui(() =>
			{
				ListBox list = app.Form.SideBar;
				Rectangle r = list.GetItemRectangle(index >= 0 ? index : list.Items.Count - 1);
				Point p = new Point(r.X + r.Width / 2, index >= 0 ? r.Y + r.Height / 2 : r.Bottom + 15);
				Cursor.Position = list.PointToScreen(p);
				return p;
			});
			ContextMenu menu = app.Form.contextMenu;
			// Menu's private Wnd is set while the menu is shown and cleared once it closes, which
			// signals both states.
			FieldInfo wnd = typeof(Menu).GetField("Wnd", Any);
			Exception painting = null;
			// Paint errors on the UI thread arrive as ThreadException; the handler keeps the last
			// one for the final assertion.
			System.Threading.ThreadExceptionEventHandler caught = (s, e) => painting = e.Exception;
			Application.ThreadException += caught;
			try
			{
				// Shown with BeginInvoke so the test thread stays free to wait for the menu
				// window.
				app.Form.BeginInvoke((Action)(() => menu.Show(app.Form.SideBar, at)));
				Assert.True(app.WaitFor(() => wnd.GetValue(menu) != null, 20));
				// Refresh paints the menu at once, so a paint error is raised before inMenu runs.
				app.Ui(() => { ((Control)wnd.GetValue(menu)).Refresh(); inMenu(); });
			}
			finally
			{
				// Closing in finally keeps a failing inMenu from leaving the menu open.
				app.Ui(() => Close(menu));
				Application.ThreadException -= caught;
			}
			Assert.True(app.WaitFor(() => wnd.GetValue(menu) == null, 20));
			Assert.Null(painting);
		}

		/// <summary>
		/// Closes the shown menu as a click on one of its items does before that item's handler runs.
		/// </summary>
		static void Close(Menu menu) { object t = typeof(Menu).GetField("tracker", Any).GetValue(menu); t.GetType().GetMethod("Deactivate", Any).Invoke(t, null); }

		/// <summary>
		/// Makes one 90 x 60 image for each distinct name under app.Home and adds a thumb for every
		/// name, repeats included; returns the paths in order.
		/// </summary>
		string[] MakeThumbs(params string[] names)
		{
			string[] files = names.Select(n => Path.Combine(app.Home, n + ".jpg")).ToArray();
			foreach (string f in files.Distinct()) App.MakeImage(f, 90, 60, Color.Purple);
			app.Ui(() => { foreach (string f in files) app.Form.thumbs.Add(new Thumb(f, null, Path.GetFileName(f))); });
			return files;
		}

		[Fact]
		public void LibraryMenuOffAnImageHidesItsItemsAndItsPreviewOpensTheImageDetails()
		{
			app.Reset();
			string[] files = MakeThumbs("m0", "m1", "m2");
			MenuItem preview = app.Field<MenuItem>("menuItemImage"), removeThis = app.Field<MenuItem>("menuItemRemoveThis"), master = app.Field<MenuItem>("menuItemSetAsMaster");
			// Below the items no image is under the mouse, so preview is hidden and the per-image
			// items are disabled.
			Popup(-1, () => Assert.Equal(new[] { false, false, false }, new[] { preview.Visible, removeThis.Enabled, master.Enabled }));
			Popup(1, () =>
			{
				Assert.Equal(new[] { true, true, true }, new[] { preview.Visible, removeThis.Enabled, master.Enabled });
				Assert.Equal(90, ((Bitmap)app.Form.thumbs[1].temp).Width);
				// The menu is closed first, as a click would close it, and the preview click is
				// queued so Popup can return.
				Close(app.Form.contextMenu);
				app.Form.BeginInvoke((Action)preview.PerformClick);
			});
			ViewThumbInfo details = app.FindForm<ViewThumbInfo>();
			Assert.Equal(files[1], app.Ui(() => ((TextBox)typeof(ViewThumbInfo).GetField("textAddress", Any).GetValue(details)).Text));
			app.Ui(() => details.Close());
		}

		[Fact]
		public void LibraryMenuFindsDuplicatesRemovesSwitchesViewAndSetsTheMasterKeepingTheCacheProject()
		{
			app.Reset();
			// Thumbs are d0, d1, d0, d2, d0: the later d0 entries, at indices 2 and 4, are the
			// duplicates.
			string[] f = MakeThumbs("d0", "d1", "d0", "d2", "d0");
			Texts(() =>
			{
				app.Ui(() => app.Form.SaveProject(null));
				app.Click("menuItemFindDuplicates_Click");
				Assert.Equal(string.Format(Resource.FoundDuplicates, 2), app.LastMessage);
				Assert.Equal(new[] { 2, 4 }, app.Ui(() => app.Form.SideBar.SelectedIndices.Cast<int>().ToArray()));
				// Removing the selected duplicates leaves d0, d1 and d2.
				app.Click("menuItemRemove_Click");
				Assert.Equal(new[] { f[0], f[1], f[3] }, CachedThumbs());

				app.Click("menuViewByDetails_Click");
				Assert.Equal(DrawMode.Normal, app.Ui(() => app.Form.SideBar.DrawMode));
				app.Click("menuViewByThumbnails_Click");
				Assert.Equal(DrawMode.OwnerDrawVariable, app.Ui(() => app.Form.SideBar.DrawMode));

				// Remove this at item 1 drops d1, leaving d0 and d2.
				Popup(1, () => { Close(app.Form.contextMenu); app.Field<MenuItem>("menuItemRemoveThis").PerformClick(); });
				Assert.Equal(new[] { f[0], f[3] }, CachedThumbs());
				app.Answer("Yes");
				// Item 1 is now d2; after Yes to the replace question it becomes the master and
				// gives the window its title.
				Popup(1, () => { Close(app.Form.contextMenu); app.Field<MenuItem>("menuItemSetAsMaster").PerformClick(); });
				Assert.Equal(Resource.ReplaceImage, app.LastMessage);
				Assert.Equal(Resource.TorreNex + " - d2", app.Ui(() => app.Form.Text));
				Assert.Equal(f[3], (string)Cache().Element("Master").Attribute("path"));

				// Remove all answered No keeps both thumbs; answered Yes it empties the library
				// and the cached list.
				app.Answer("No");
				app.Click("menuItemRemoveAll_Click");
				Assert.Equal(2, CachedThumbs().Length);
				app.Answer("Yes");
				app.Click("menuItemRemoveAll_Click");
				Assert.Empty(CachedThumbs());
				Assert.Equal(string.Format(Resource.CountImages, 0), Status());
			});
		}

		[Fact]
		public void ProjectSavedThroughTheDialogGetsItsExtensionAndLoadsBack()
		{
			app.Reset();
			string dir = Directory.CreateDirectory(Path.Combine(app.Home, "projects")).FullName;
			string[] f = MakeThumbs("p0", "p1");
			string master = App.MakeImage(Path.Combine(dir, "pmaster.jpg"), 100, 80, Color.Gray);
			// ProjDirectory points the save dialog at dir, so the bare name "work" is saved there.
			RegistryUtils.Write("ProjDirectory", dir);
			Texts(() =>
			{
				app.Ui(() => app.Form.LoadMasterImage(master));
				app.Click("saveToolStripMenuItem1_Click", false);
				Dialog("work");
				// The dialog gets only "work", and the saved file gains the .mm.xml extension.
				string project = Path.Combine(dir, "work.mm.xml");
				Assert.True(app.WaitFor(() => File.Exists(project)));
				// After Reset and a different master, loading the project brings back its two
				// thumbs and its master, pmaster.
				app.Reset();
				app.Ui(() => app.Form.LoadMasterImage(f[0]));
				app.Click("loadToolStripMenuItem_Click", false);
				Dialog(project);
				Assert.True(app.WaitFor(() => Names().Length == 2));
				Assert.Equal(f, Names());
				Assert.Equal(Resource.TorreNex + " - pmaster", app.Ui(() => app.Form.Text));
				Assert.Equal(f, CachedThumbs());
				Assert.Equal(master, (string)Cache().Element("Master").Attribute("path"));
			});
		}

		[Fact]
		public void LanguagesMenuListsTheFilesAndTheDefaultListedAndSwitchedCulturesLoadTheSameFile()
		{
			string locale = RegistryUtils.Read("Locale");
			Texts(() =>
			{
				string folder = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Languages");
				string german = Path.Combine(folder, "Resource.de.xml");
				// A German file, a copy of the US one, gives the menu a second language; it is
				// deleted in finally.
				File.Copy(Path.Combine(folder, "Resource.en-us.xml"), german, true);
				try
				{
					// The US file's MenuFile text, read straight from the XML, is what every load
					// below must give.
					string file = (string)XElement.Load(Path.Combine(folder, "Resource.en-us.xml")).Elements("data").First(d => (string)d.Attribute("name") == "MenuFile");
					ToolStripMenuItem[] items = Restart(second => ((ToolStripMenuItem)typeof(TorreNex).GetField("languagesToolStripMenuItem", Any).GetValue(second)).DropDownItems.Cast<ToolStripMenuItem>().ToArray());
					// All items but the last are sorted by name, giving de and en-US; the last
					// item's name must be null or empty.
					Assert.Equal(new[] { "de", "en-US", "" }, items.Take(items.Length - 1).Select(i => i.Name).OrderBy(n => n).Concat(new[] { items.Last().Name ?? "" }));
					Assert.Equal(new[] { "en-US" }, items.Where(i => i.Checked).Select(i => i.Name));
					// Loading by en-us and by en-US gives the same text, so a culture name matches
					// the file in either case.
					Assert.Equal(new[] { file, file }, new[] { "en-us", "en-US" }.Select(c => { Assert.True(Resource.Load(c)); return Resource.MenuFile; }));

					app.Answer("No");
					// Choosing en-US asks about a restart; the answer is No, yet the locale is
					// still saved.
					app.Ui(() => Resource.ChangeLanguage(items.First(i => i.Name == "en-US"), EventArgs.Empty));
					Assert.Equal(Resource.ApplicationRestart, app.LastMessage);
					Assert.Equal("en-US", RegistryUtils.Read("Locale"));
					// The next start loads the saved locale on the first text it needs.
					Resource.resource = null;
					Assert.Equal(file, Resource.MenuFile);
					Assert.Equal("en-US", Resource.resourceCulture.Name);
				}
				finally
				{
					File.Delete(german);
					// The locale read at the start is written back.
					RegistryUtils.Write("Locale", locale);
				}
			});
		}
	}
}
