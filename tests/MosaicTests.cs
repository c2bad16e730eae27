using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using ImageEngine;
using Xunit;

namespace TorreNex.Tests
{
	/// <summary>
	/// Libraries of plain colours and builds through the menus, as a user makes them.
	/// </summary>
	static class Lib
	{
		// Every channel well away from 0 and 255, so the small tint of AdjustHue 1 can't wrap.
		public static readonly Color[] Colors = Enumerable.Range(0, 12).Select(i => Color.FromArgb(40 + 15 * i, 215 - 15 * i, 40 + 45 * (i % 4))).ToArray();
		static readonly string dir = Path.Combine(App.Get().Home, "lib");

		public static T Ctl<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(o);
		}

		/// <summary>
		/// A PNG of vertical bands of the given colours.
		/// </summary>
		public static string Image(string name, int w, int h, params Color[] bands)
		{
			Directory.CreateDirectory(dir);
			string file = Path.Combine(dir, name + ".png");
			using (Bitmap b = new Bitmap(w, h))
			{
				using (Graphics g = Graphics.FromImage(b))
					for (int i = 0; i < bands.Length; i++)
						using (Brush brush = new SolidBrush(bands[i])) g.FillRectangle(brush, w * i / bands.Length, 0, w / bands.Length + 1, h);
				b.Save(file, ImageFormat.Png);
			}
			return file;
		}

		/// <summary>
		/// Black over white, the white from row split down.
		/// </summary>
		public static string Split(string name, int w, int h, int split)
		{
			Directory.CreateDirectory(dir);
			string file = Path.Combine(dir, name + ".png");
			using (Bitmap b = new Bitmap(w, h))
			{
				using (Graphics g = Graphics.FromImage(b))
				{
					g.Clear(Color.White);
					g.FillRectangle(Brushes.Black, 0, 0, w, split);
				}
				b.Save(file, ImageFormat.Png);
			}
			return file;
		}

		/// <summary>
		/// An empty library, then the master and the images, as the menus load them.
		/// </summary>
		public static void Load(App app, string master, params string[] files)
		{
			app.Reset();
			lock (app.Messages) app.Messages.Clear();
			app.Ui(() =>
			{
				app.Form.LoadMasterImage(master);
				foreach (string f in files) app.Form.thumbs.Add(new Thumb(f, "", Path.GetFileName(f)));
				app.Form.UpdateUiState();
			});
		}

		public static string[] Plain(int count)
		{
			return Enumerable.Range(0, count).Select(i => Image("c" + i, 40 + 10 * (i % 3), 40, Colors[i])).ToArray();
		}

		/// <summary>
		/// Render > Photo mosaic with these options (Opacity 0: the master is not laid over).
		/// </summary>
		public static void Mosaic(App app, int x, int y, int width, bool reuse = false, Crop crop = Crop.Crop, bool wait = true)
		{
			app.Click("buildToolStripMenuItem_Click", false);
			BuildOptions d = app.FindForm<BuildOptions>();
			Bitmap before = app.Form.targetBitmap;
			app.Ui(() =>
			{
				Ctl<NumericUpDown>(d, "numericX").Value = x;
				Ctl<NumericUpDown>(d, "numericY").Value = y;
				Ctl<CheckBox>(d, "checkReuse").Checked = reuse;
				Ctl<NumericUpDown>(d, "numericHue").Value = 1;
				Ctl<NumericUpDown>(d, "numericOpacity").Value = 0;
				Ctl<NumericUpDown>(d, "numericWidth").Value = width;
				Ctl<RadioButton>(d, crop == Crop.Crop ? "radioCrop" : "radioStretch").Checked = true;
				Ctl<Button>(d, "buttonOK").PerformClick();
			});
			// The build has begun once the target is replaced; it is done when its dialog closes.
			Assert.True(app.WaitFor(() => app.Form.targetBitmap != before && (!wait || app.Form.progressDialog == null), 120));
		}

		/// <summary>
		/// Render > Auto arrange with count rows or columns and the driving side's length.
		/// </summary>
		public static void Arrange(App app, bool rows, int count, int length)
		{
			app.Click("autoArrangeToolStripMenuItem_Click", false);
			AutoArrange d = app.FindForm<AutoArrange>();
			Assert.True(app.WaitFor(() => d.ImageLookups.Count == app.Form.thumbs.Count));
			Bitmap before = app.Form.targetBitmap;
			app.Ui(() =>
			{
				Ctl<RadioButton>(d, rows ? "radioButtonRowMatrix" : "radioButtonColumnMatrix").Checked = true;
				Ctl<TextBox>(d, rows ? "textNumRows" : "textNumColumns").Text = count.ToString();
				Ctl<TextBox>(d, rows ? "textBoxWidth" : "textBoxHeight").Text = length.ToString();
				Ctl<Button>(d, "buttonOK").PerformClick();
			});
			Assert.True(app.WaitFor(() => app.Form.targetBitmap != before && app.Form.progressDialog == null, 120));
		}

		/// <summary>
		/// Runs a while holding o's lock: a build waits at its next use of that bitmap.
		/// </summary>
		public static void Held(object o, Action a)
		{
			Monitor.Enter(o);
			try { a(); }
			finally { Monitor.Exit(o); }
		}

		public static PointF Centre(ImageMapInfo i)
		{
			return new PointF((i.points[0].X + i.points[2].X) / 2, (i.points[0].Y + i.points[2].Y) / 2);
		}

		/// <summary>
		/// The colour of a library file at its centre.
		/// </summary>
		public static Color Of(string file)
		{
			using (Bitmap b = new Bitmap(file)) return b.GetPixel(b.Width / 2, b.Height / 2);
		}

		public static bool Near(Color a, Color b, int tolerance = 8)
		{
			return Math.Abs(a.R - b.R) <= tolerance && Math.Abs(a.G - b.G) <= tolerance && Math.Abs(a.B - b.B) <= tolerance;
		}

		/// <summary>
		/// Each map entry's image is what the picture shows at the entry's centre.
		/// </summary>
		public static void MapMatchesPicture(App app, Image picture)
		{
			Bitmap copy = app.Ui(() => new Bitmap(picture));
			foreach (ImageMapInfo i in app.Form.imageMapList)
			{
				PointF c = Centre(i);
				Color seen = copy.GetPixel((int)c.X, (int)c.Y), want = Of(i.UrlOrFileName);
				Assert.True(Near(seen, want), i.UrlOrFileName + " at " + c + ": " + seen + " drawn, " + want + " expected");
			}
		}
	}

	/// <summary>
	/// Render > Photo mosaic with the progress dialog, missing web images fetched before a
	/// build, Render > Auto arrange, and the rules they rest on.
	/// </summary>
	[Collection("App")]
	public class MosaicTests
	{
		readonly App app = App.Get();

		[Fact]
		public void MosaicIsBuiltWithProgressShownAndItsMapCoversEveryTile()
		{
			Lib.Load(app, Lib.Image("master", 150, 90, Color.Red, Color.Green, Color.Blue), Lib.Plain(12));
			// The worker starts by locking the master, so the dialog stays up while it is held.
			Lib.Held(app.Form.masterBitmap, () =>
			{
				Lib.Mosaic(app, 5, 3, 300, wait: false);
				Assert.NotNull(app.Ui(() => app.Form.progressDialog));
			});
			Assert.True(app.WaitFor(() => app.Form.progressDialog == null, 120));
			Bitmap target = app.Form.targetBitmap;
			Assert.Equal(new Size(300, 180), target.Size);
			Assert.True(app.Ui(() => app.Field<TorreNexPictureBox>("pictureBox1").isTarget));
			// 15 tiles: the scattered walk skips 16..31 and still places each tile once.
			var cells = app.Form.imageMapList.Select(i => new Point((int)Math.Round(i.points[0].X / 60), (int)Math.Round(i.points[0].Y / 60))).Distinct();
			Assert.Equal(15, cells.Count(p => p.X < 5 && p.Y < 3));
			Assert.Equal(15, app.Form.imageMapList.Count);
			Lib.MapMatchesPicture(app, target);
		}

		[Fact]
		public void TileWalkReachesEveryTileForEveryCountTheDialogAllows()
		{
			long[] masks = (long[])typeof(MosaicBuilder).GetField("seqMasks", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			// BuildMosaic takes the mask one above the tile count's bit length; up to 1000 x 1000 tiles.
			for (int bits = 2; bits <= 21; bits++)
			{
				int index = 1, steps = 0, mask = (int)masks[bits];
				do
				{
					index = (index & 1) != 0 ? (index >> 1) ^ mask : index >> 1;
					steps++;
				}
				while (index != 1 && steps < 1 << bits);
				Assert.True(steps == (1 << bits) - 1, bits + " bits: " + steps + " steps");
			}
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void ReuseImagesPutsTheBestMatchEverywhereElseEachImageOnce(bool reuse)
		{
			string[] lib = Lib.Plain(12);
			Lib.Load(app, Lib.Image("master-c0", 120, 90, Lib.Colors[0]), lib);
			Lib.Mosaic(app, 4, 3, 120, reuse);
			string[] used = app.Form.imageMapList.Select(i => i.UrlOrFileName).ToArray();
			Assert.Equal(12, used.Length);
			if (reuse)
				Assert.All(used, u => Assert.Equal(lib[0], u));
			else
				Assert.Equal(12, used.Distinct().Count());
		}

		[Theory]
		[InlineData(false, "Lime", "Lime")]
		[InlineData(true, "Red", "Blue")]
		public void CropFillsTheTileWithTheMiddleStretchShowsTheWhole(bool stretch, string left, string right)
		{
			Lib.Load(app, Lib.Image("grey", 100, 100, Color.Gray), Lib.Image("rgb", 300, 100, Color.Red, Color.Lime, Color.Blue));
			Lib.Mosaic(app, 1, 1, 100, false, stretch ? Crop.Scale : Crop.Crop);
			Bitmap t = app.Ui(() => new Bitmap(app.Form.targetBitmap));
			Color l = t.GetPixel(15, 50), r = t.GetPixel(85, 50);
			Assert.True(Lib.Near(l, Color.FromName(left), 30) && Lib.Near(r, Color.FromName(right), 30), l + " " + r);
		}

		/// <summary>
		/// Ten tiles of 11 x 101 pixels across a 100 x 100 master: the last one is cut short by a
		/// pixel and is matched on its own rows all the same, so the image split where the master
		/// is wins over one split five rows higher.
		/// </summary>
		[Fact]
		public void ATileCutShortByTheEdgeIsMatchedRowByRow()
		{
			string exact = Lib.Split("split50", 11, 101, 50);
			Lib.Load(app, Lib.Split("master-split", 100, 100, 50), exact, Lib.Split("split45", 11, 101, 45));
			Lib.Mosaic(app, 10, 1, 100, true, Crop.Scale);
			Assert.Equal(10, app.Form.imageMapList.Count);
			Assert.All(app.Form.imageMapList, i => Assert.Equal(exact, i.UrlOrFileName));
		}

		[Fact]
		public void StopNowInPhaseTwoOffersARedrawOfThePlacedTilesAndShowMeShowsTheTarget()
		{
			Color grey = Color.FromArgb(128, 128, 128);
			Lib.Load(app, Lib.Image("grey-big", 1000, 750, grey), Lib.Plain(12));
			Lib.Mosaic(app, 250, 150, 1000, wait: false);
			Progress p = app.Ui(() => app.Form.progressDialog);
			Bitmap target = app.Form.targetBitmap;
			TorreNexPictureBox box = app.Field<TorreNexPictureBox>("pictureBox1");
			// Holding the target holds the build at its next tile, as a slow build would wait.
			Lib.Held(target, () => Assert.True(app.WaitFor(() => Lib.Ctl<Label>(p, "labelTime").Text.Contains(Resource.EstimatedTime))));
			app.Ui(() => Lib.Ctl<Button>(p, "buttonShowMe").PerformClick());
			Assert.True(app.Ui(() => box.isTarget));
			app.Click("toolSourceBitmap_Click");
			Assert.True(app.WaitFor(() => app.Form.imageMapList.Count > 0));
			app.Answer("Yes");
			Lib.Held(target, () => app.Ui(() => Lib.Ctl<Button>(p, "buttonStop").PerformClick()));
			Assert.True(app.WaitFor(() => app.Form.progressDialog == null && app.Messages.Contains(Resource.TerminateOrRedraw), 60), app.LastMessage);
			Assert.True(app.WaitFor(() => box.isTarget, 60));
			ImageMapInfo[] placed = app.Form.imageMapList.ToArray();
			Assert.InRange(placed.Length, 1, 250 * 150 - 1);
			// 4 x 5 tiles, drawn 5 x 6: a tile's centre is its own; unplaced tiles show the master.
			var colour = placed.Select(i => i.UrlOrFileName).Distinct().ToDictionary(n => n, Lib.Of);
			var at = placed.ToDictionary(i => new Point((int)i.points[0].X, (int)i.points[0].Y), i => colour[i.UrlOrFileName]);
			Bitmap view = app.Ui(() => new Bitmap(box.Image));
			for (int y = 0; y < 750; y += 5)
				for (int x = 0; x < 1000; x += 4)
				{
					Color want, seen = view.GetPixel(x + 2, y + 2);
					if (!at.TryGetValue(new Point(x, y), out want)) want = grey;
					Assert.True(Lib.Near(seen, want), x + "," + y + ": " + seen + " " + want);
				}
		}

		[Fact]
		public void ProgressFromAWorkerDoesNotFloodTheDialogAndShowsTheLatest()
		{
			Progress p = app.Ui(() => { Progress d = new Progress(null, "t"); d.Show(); return d; });
			Thread t = new Thread(() => { for (int i = 1; i <= 200000; i++) p.ShowProgress(i % 100, "phase", "tile " + i); });
			t.Start();
			t.Join();
			// Posting each update would keep the dialog (and Stop now) busy for seconds after the worker.
			Stopwatch answer = Stopwatch.StartNew();
			app.Ui(() => 0);
			Assert.InRange(answer.ElapsedMilliseconds, 0, 5000);
			Assert.True(app.WaitFor(() => Lib.Ctl<Label>(p, "labelText").Text == "tile 200000", 10));
			app.Ui(() => p.Close());
		}

		[Fact]
		public void MissingWebImagesAreOfferedForDownloadBeforeABuild()
		{
			string host = "http://127.0.0.1:" + app.Port + "/photos/";
			string[] urls = { host + "1_s.jpg", host + "2_s.jpg", host + "99_s.jpg" };
			foreach (string u in urls) File.Delete(Utils.UrlToFilename(u));
			Lib.Load(app, Lib.Image("grey", 100, 100, Color.Gray));
			app.Ui(() => { foreach (string u in urls) app.Form.thumbs.Add(new Thumb(u, "", "web")); });
			app.Answer("Yes");
			app.Click("buildToolStripMenuItem_Click", false);
			Assert.True(app.WaitFor(() => app.Form.progressDialog == null && app.LastMessage != null && app.LastMessage.StartsWith(Resource.ErrorFailedToDownload), 60), app.LastMessage);
			Assert.Contains(urls[2], app.LastMessage);
			Assert.True(File.Exists(Utils.UrlToFilename(urls[0])) && File.Exists(Utils.UrlToFilename(urls[1])));
			Assert.Contains(Resource.ImagesMissingDownload, app.Messages);
			Assert.False(app.Ui(() => Application.OpenForms.OfType<BuildOptions>().Any()));
			// One image is still missing: declining goes on to the build dialog.
			app.Answer("No");
			app.Click("buildToolStripMenuItem_Click", false);
			BuildOptions d = app.FindForm<BuildOptions>();
			app.Ui(() => d.Close());
			Assert.Equal(Resource.ImagesMissingDownload, app.LastMessage);
		}

		/// <summary>
		/// One image, in one row or one column, makes the whole target in its own shape.
		/// </summary>
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void AutoArrangeOfOneImageMakesATargetOfItsShape(bool rows)
		{
			string one = Lib.Image("one", 60, 40, Color.Red);
			Lib.Load(app, Lib.Image("grey", 100, 100, Color.Gray), one);
			Lib.Arrange(app, rows, 1, 300);
			Assert.Equal(rows ? new Size(300, 200) : new Size(450, 300), app.Form.targetBitmap.Size);
			Assert.Equal(one, app.Form.imageMapList.Single().UrlOrFileName);
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void AutoArrangeFillsRowsOrColumnsWithTheImagesInTheirShape(bool rows)
		{
			string[] lib = Enumerable.Range(0, 6).Select(i => Lib.Image("a" + i, 40 + 20 * (i % 3), 40 + 10 * (i / 3), Lib.Colors[i])).ToArray();
			Lib.Load(app, Lib.Image("grey", 100, 100, Color.Gray), lib);
			Lib.Arrange(app, rows, 2, 300);
			Bitmap target = app.Form.targetBitmap;
			ImageMapInfo[] map = app.Form.imageMapList.ToArray();
			Assert.Equal(6, map.Length);
			Assert.Equal(300, rows ? target.Width : target.Height);
			foreach (var line in map.GroupBy(i => rows ? i.points[0].Y : i.points[0].X))
			{
				Assert.Equal(3, line.Count());
				// The line's images end to end make the side; across it they share one size.
				Assert.InRange(line.Sum(i => rows ? i.points[2].X - i.points[0].X : i.points[2].Y - i.points[0].Y), 298, 302);
				Assert.Single(line.Select(i => Math.Round(rows ? i.points[2].Y - i.points[0].Y : i.points[2].X - i.points[0].X)).Distinct());
				foreach (ImageMapInfo i in line)
					using (Bitmap b = new Bitmap(i.UrlOrFileName))
						Assert.InRange((i.points[2].X - i.points[0].X) / (i.points[2].Y - i.points[0].Y), b.Width / (float)b.Height - 0.02, b.Width / (float)b.Height + 0.02);
			}
			Lib.MapMatchesPicture(app, target);
		}
	}
}
