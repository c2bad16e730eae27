using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ImageEngine;
using Xunit;

namespace TorreNex.Tests
{
	/// <summary>
	/// What a user does for the collage and export tests: a master and a library, a build through
	/// its dialog, a file named in the save dialog.
	/// </summary>
	static class Steps
	{
		internal static object Field(object o, string name)
		{
			return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		static void Set(Form dlg, string name, object value)
		{
			object c = Field(dlg, name);
			if (c is NumericUpDown) ((NumericUpDown)c).Value = Convert.ToDecimal(value);
			else ((CheckBox)c).Checked = (bool)value;
		}

		/// <summary>
		/// A fresh master of width x height and a library of count photos; the photos' files.
		/// </summary>
		internal static string[] Library(App app, int count, int width, int height)
		{
			app.Reset();
			string dir = Path.Combine(app.Home, Guid.NewGuid().ToString("N"));
			string[] files = Directory.GetFiles(App.MakePhotos(dir, count), "*.jpg");
			string master = App.MakeImage(dir + ".jpg", width, height, Color.SteelBlue);
			app.Ui(() =>
			{
				app.Form.LoadMasterImage(master);
				foreach (string f in files)
					app.Form.thumbs.Add(new Thumb(f, "", Path.GetFileName(f), Size.Empty));
				app.Form.UpdateUiState();
			});
			return files;
		}

		/// <summary>
		/// Opens a build dialog from its menu handler, sets its fields (name, value; an int in
		/// place of a name picks that arrangement), presses OK and waits for the build to end.
		/// </summary>
		internal static void Build<T>(App app, string handler, params object[] fields) where T : Form
		{
			app.Click(handler, false);
			T dlg = app.FindForm<T>();
			app.Ui(() =>
			{
				for (int i = 0; i < fields.Length; i += 2)
					if (fields[i] is int) ((RadioButton[])Field(dlg, "radioArrange"))[(int)fields[i]].Checked = true;
					else Set(dlg, (string)fields[i], fields[i + 1]);
				((Button)Field(dlg, "buttonOK")).PerformClick();
			});
			Assert.True(app.WaitFor(() => app.Form.progressDialog == null && app.Form.imageMapList != null, 120));
			// The dialogs remember their values; the next test starts from the defaults.
			RegistryUtils.Write("ReuseImages", "0");
			RegistryUtils.Write("AdjustHue", "100");
			RegistryUtils.Write("Opacity", "55");
		}

		internal static void Collage(App app, int arrange, int min, int max, bool reuse, int opacity = 55, int hue = 100)
		{
			Build<BuildOptionsCollage>(app, "collageToolStripMenuItem_Click", "numericMaxSize", 80, "numericMin", min, "numericMax", max,
				"checkReuse", reuse, "numericHue", hue, "numericOpacity", opacity, "numericSteps", 2, arrange, null);
		}

		/// <summary>
		/// A new empty folder where the save dialog opens: Mono's dialog hangs when Save is
		/// pressed while it is still making thumbnails of the images in its folder.
		/// </summary>
		internal static string NewFolder(App app)
		{
			string dir = Path.Combine(app.Home, Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			RegistryUtils.Write("LastDirectory", dir);
			return dir;
		}

		/// <summary>
		/// Names the file in the open save dialog and presses its Save button.
		/// </summary>
		internal static void SaveFile(App app, string path)
		{
			Form dlg = null;
			Assert.True(app.WaitFor(() => (dlg = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.GetType().Name == "DialogForm")) != null));
			// Its thumbnail maker is stopped first, as in LibraryTests: pressing Save while it runs can hang.
			foreach (ListView view in All(dlg).OfType<ListView>())
			{
				FieldInfo field = view.GetType().GetField("thumbCreator", BindingFlags.NonPublic | BindingFlags.Instance);
				object maker = field == null ? null : field.GetValue(view);
				if (maker != null) maker.GetType().GetMethod("Stop").Invoke(maker, null);
			}
			app.Ui(() =>
			{
				All(dlg).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
				All(dlg).OfType<Button>().First(b => b.Text.Replace("&", "") == "Save").PerformClick();
			});
		}

		static IEnumerable<Control> All(Control parent)
		{
			foreach (Control c in parent.Controls)
			{
				yield return c;
				foreach (Control d in All(c)) yield return d;
			}
		}

		/// <summary>
		/// Saves the target as HTML of the kind named by its radio button (and the viewer's size
		/// when given), says No to the preview, and returns the page; when it is not to be saved,
		/// checks that the save ends with another message and returns null.
		/// </summary>
		internal static string SaveHtml(App app, string radio, string path, string width = null, string height = null, bool saved = true)
		{
			int messages = app.Messages.Count;
			app.Answer("No");
			app.Click("menuHTMLSave_Click", false);
			htmlOptions opts = app.FindForm<htmlOptions>();
			app.Ui(() =>
			{
				// The viewer's size applies to the deep zoom checked when the dialog opens.
				Assert.True(((GroupBox)Field(opts, "groupBoxViewer")).Enabled);
				((RadioButton)Field(opts, radio)).Checked = true;
				if (width != null) ((TextBox)Field(opts, "textImageWidth")).Text = width;
				if (height != null) ((TextBox)Field(opts, "textImageHeight")).Text = height;
				((Button)Field(opts, "buttonOK")).PerformClick();
			});
			SaveFile(app, path);
			Assert.True(app.WaitFor(() => app.Messages.Count > messages));
			Assert.Equal(saved, Resource.PreviewInBrowser == app.LastMessage);
			return saved ? File.ReadAllText(path) : null;
		}

		/// <summary>
		/// The numbers of each &lt;area&gt;'s coords, in page order.
		/// </summary>
		internal static int[][] Areas(string page)
		{
			return Regex.Matches(page, "<area [^>]*coords=\"([-0-9,]*)\"").Cast<Match>()
				.Select(m => m.Groups[1].Value.Split(',').Select(int.Parse).ToArray()).ToArray();
		}

		internal static int[] Rounded(ImageMapInfo info)
		{
			return info.points.SelectMany(p => new[] { Convert.ToInt32(p.X), Convert.ToInt32(p.Y) }).ToArray();
		}

		internal static PointF Centre(ImageMapInfo info)
		{
			return new PointF(info.points.Average(p => p.X), info.points.Average(p => p.Y));
		}

		internal static bool Near(Color a, Color b, int tolerance)
		{
			return Math.Abs(a.R - b.R) <= tolerance && Math.Abs(a.G - b.G) <= tolerance && Math.Abs(a.B - b.B) <= tolerance;
		}
	}

	[Collection("App")]
	public class CollageTests
	{
		static double Angle(ImageMapInfo i)
		{
			return Math.Atan2(i.points[1].Y - i.points[0].Y, i.points[1].X - i.points[0].X) * 180 / Math.PI;
		}

		/// <summary>
		/// Each arrangement is built and shown: every tile turned within the angles, each image
		/// once unless reuse is asked, and within each pass (tiles of one size) the drawing order
		/// of the arrangement: left to right, right to left, top to bottom, bottom to top, and
		/// the pyramid's top (nearest the centre) last.
		/// </summary>
		[Theory]
		[InlineData(0, -20, 20, false)]
		[InlineData(1, 30, 45, false)]
		[InlineData(2, 0, 0, true)]
		[InlineData(3, -45, -30, true)]
		[InlineData(4, -20, 20, false)]
		public void CollageIsBuiltInEachArrangementWithItsAnglesAndReuse(int arrange, int min, int max, bool reuse)
		{
			App app = App.Get();
			string[] library = Steps.Library(app, 12, 320, 240);
			Steps.Collage(app, arrange, min, max, reuse);

			List<ImageMapInfo> map = app.Ui(() => app.Form.imageMapList.ToList());
			Assert.Equal(new Size(320, 240), app.Ui(() => app.Form.targetBitmap.Size));
			Assert.True(app.Ui(() => app.Field<TorreNexPictureBox>("pictureBox1").isTarget));
			Assert.All(map, i => Assert.InRange(Angle(i), min - 0.5, max + 0.5));
			Assert.All(map, i => Assert.Contains(i.UrlOrFileName, library));
			int distinct = map.Select(i => i.UrlOrFileName).Distinct().Count();
			if (reuse)
				Assert.True(map.Count > distinct);
			else
				Assert.Equal(new[] { library.Length, library.Length }, new[] { map.Count, distinct });

			Func<ImageMapInfo, float>[] keys = {
				i => i.points[0].X, i => -i.points[0].X, i => i.points[0].Y, i => -i.points[0].Y,
				i => -(Math.Abs(i.points[0].X - 160) + Math.Abs(i.points[0].Y - 120)) };
			foreach (var pass in map.GroupBy(i => Math.Round(Math.Max(i.thumbLookup.rw, i.thumbLookup.rh))))
			{
				float[] order = pass.Select(keys[arrange]).ToArray();
				for (int k = 1; k < order.Length; k++)
					Assert.True(order[k] >= order[k - 1] - 2, "arrangement " + arrange + " out of order at " + k);
			}
		}

		/// <summary>
		/// With the master not laid over and no tint, each tile not covered by a later one shows
		/// its photo, and the master shows off every tile; the tile under the mouse is
		/// highlighted, and the HTML image map holds each tile as its turned polygon.
		/// </summary>
		[Fact]
		public void CollageMapMatchesTheDrawingTheHighlightAndTheImageMap()
		{
			App app = App.Get();
			Steps.Library(app, 12, 320, 240);
			Steps.Collage(app, 0, -30, 30, false, 0, 1);
			List<ImageMapInfo> map = app.Ui(() => app.Form.imageMapList.ToList());
			Bitmap target = app.Ui(() => (Bitmap)app.Form.targetBitmap.Clone());
			Bitmap master = app.Ui(() => (Bitmap)app.Form.masterBitmap.Clone());

			int shown = 0;
			for (int i = 0; i < map.Count; i++)
			{
				PointF c = Steps.Centre(map[i]);
				if (map.Skip(i + 1).Any(later => Utils.PointInPolygon(c, later.points)))
					continue;
				shown++;
				using (Bitmap photo = new Bitmap(map[i].UrlOrFileName))
					Assert.True(Steps.Near(photo.GetPixel(photo.Width / 2, photo.Height / 2), target.GetPixel((int)c.X, (int)c.Y), 24), "tile " + i);
			}
			Assert.True(shown > 0);
			for (int y = 2; y < 240; y += 8)
				for (int x = 2; x < 320; x += 8)
					if (!map.Any(i => Enumerable.Range(0, 9).Any(k => Utils.PointInPolygon(new PointF(x + k % 3 * 3 - 3, y + k / 3 * 3 - 3), i.points))))
						Assert.True(Steps.Near(master.GetPixel(x, y), target.GetPixel(x, y), 24), "master at " + x + "," + y);

			// The mouse over the centre of the tile drawn last, in the view's own scale.
			ImageMapInfo top = map[map.Count - 1];
			TorreNexPictureBox box = app.Field<TorreNexPictureBox>("pictureBox1");
			app.Ui(() =>
			{
				float scale = box.SizeMode == PictureBoxSizeMode.Zoom ? Math.Min(box.ClientSize.Width / 320f, box.ClientSize.Height / 240f) : 1;
				PointF c = Steps.Centre(top);
				int x = (int)((box.ClientSize.Width - (box.SizeMode == PictureBoxSizeMode.Zoom ? 320 * scale : box.ClientSize.Width)) / 2 + c.X * scale);
				int y = (int)((box.ClientSize.Height - (box.SizeMode == PictureBoxSizeMode.Zoom ? 240 * scale : box.ClientSize.Height)) / 2 + c.Y * scale);
				typeof(Control).GetMethod("OnMouseMove", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new MouseEventArgs(MouseButtons.None, 0, x, y, 0) });
			});
			Assert.Same(top, app.Ui(() => box.highlight));

			string page = Steps.SaveHtml(app, "radioImageMap", Path.Combine(Steps.NewFolder(app), "map.html"));
			int[][] areas = Steps.Areas(page);
			Assert.Equal(map.Select(Steps.Rounded), areas);
			Assert.Contains(areas, a => a[1] != a[3] && a[0] != a[6]);
		}

		[Fact]
		public void CollageOfALibraryWithNoReadableImageSaysTheLibraryIsEmpty()
		{
			App app = App.Get();
			Steps.Library(app, 2, 320, 240);
			app.Ui(() =>
			{
				foreach (Thumb t in app.Form.thumbs)
					t.name = t.url = t.name + ".gone";
			});
			int messages = app.Messages.Count;
			Steps.Collage(app, 0, -10, 10, false);
			Assert.True(app.WaitFor(() => app.Messages.Count > messages));
			Assert.Equal(Resource.ErrorCantBuildColLibEmpty, app.LastMessage);
			Assert.Empty(app.Ui(() => app.Form.imageMapList));
			Assert.True(app.Ui(() => app.Field<ToolStripMenuItem>("collageToolStripMenuItem").Enabled));
		}

		/// <summary>
		/// A filter pack is a folder Filters\&lt;name&gt; next to the program with the project
		/// &lt;name&gt;.mm.xml; its menu item (named by the folder, as the main window makes it)
		/// loads the project's library and build options and opens the collage dialog with them.
		/// Without the project it says so.
		/// </summary>
		[Fact]
		public void FilterPackLoadsItsProjectAndBuildsACollage()
		{
			App app = App.Get();
			string[] photos = Steps.Library(app, 4, 320, 240);
			string name = "Pack" + Guid.NewGuid().ToString("N").Substring(0, 8);
			string folder = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Filters", name);
			Directory.CreateDirectory(folder);
			try
			{
				ToolStripMenuItem item = new ToolStripMenuItem(name);
				item.Name = folder;
				MethodInfo execute = typeof(TorreNex).GetMethod("executeFilter", BindingFlags.NonPublic | BindingFlags.Instance);
				int messages = app.Messages.Count;
				app.Ui(() => execute.Invoke(app.Form, new object[] { item, EventArgs.Empty }));
				Assert.True(app.WaitFor(() => app.Messages.Count > messages));
				Assert.Equal(string.Format(Resource.CantLoadFilter, name + ".mm.xml"), app.LastMessage);

				string project = "<Details><Master path=\"\" /><BuildOptions Action=\"Collage\" MinAngle=\"-10\" MaxAngle=\"10\" AdjustHue=\"40\" ReuseImages=\"true\" />";
				foreach (string photo in photos)
				{
					File.Copy(photo, Path.Combine(folder, Path.GetFileName(photo)));
					project += "<Thumb path=\"Filters/" + name + "/" + Path.GetFileName(photo) + "\" title=\"t\" site=\"\" />";
				}
				File.WriteAllText(Path.Combine(folder, name + ".mm.xml"), project + "</Details>");
				app.Form.BeginInvoke((Action)delegate { execute.Invoke(app.Form, new object[] { item, EventArgs.Empty }); });
				BuildOptionsCollage dlg = app.FindForm<BuildOptionsCollage>();
				Assert.Equal(new object[] { -10m, 10m, true, 40m }, app.Ui(() => new object[] {
					((NumericUpDown)Steps.Field(dlg, "numericMin")).Value, ((NumericUpDown)Steps.Field(dlg, "numericMax")).Value,
					((CheckBox)Steps.Field(dlg, "checkReuse")).Checked, ((NumericUpDown)Steps.Field(dlg, "numericHue")).Value }));
				Assert.Equal(photos.Length, app.Ui(() => app.Form.thumbs.Count));
				app.Ui(() => ((Button)Steps.Field(dlg, "buttonOK")).PerformClick());
				Assert.True(app.WaitFor(() => app.Form.progressDialog == null && app.Form.imageMapList != null && app.Form.imageMapList.Count > photos.Length, 120));
				Assert.All(app.Ui(() => app.Form.imageMapList.ToList()), i =>
				{
					Assert.StartsWith("Filters/" + name + "/", i.UrlOrFileName);
					Assert.InRange(Angle(i), -10.5, 10.5);
				});
			}
			finally
			{
				app.Ui(() => app.Form.buildParams = null);
				RegistryUtils.Write("ReuseImages", "0");
				RegistryUtils.Write("AdjustHue", "100");
				Directory.Delete(folder, true);
				if (!Directory.EnumerateFileSystemEntries(Path.GetDirectoryName(folder)).Any())
					Directory.Delete(Path.GetDirectoryName(folder));
			}
		}
	}
}
