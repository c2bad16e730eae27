using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ImageEngine;
using Xunit;

namespace TorreNex.Tests
{
	/// <summary>
	/// The target view after a build: the tile under the mouse in both view modes, its
	/// menu's Erase and Use different, Master and Target; and Resize.
	/// </summary>
	[Collection("App")]
	public class TargetViewTests
	{
		readonly App app = App.Get();

		TorreNexPictureBox Box { get { return app.Field<TorreNexPictureBox>("pictureBox1"); } }

		/// <summary>
		/// Moves the mouse over the view to where the image point p is shown, then at once (before
		/// the real pointer's events can move the highlight) right-clicks there or runs a menu
		/// handler. Returns the highlighted tile, and whether the menu opened with Use different enabled.
		/// </summary>
		Tuple<ImageMapInfo, bool[]> Hover(PointF p, string then = null)
		{
			TorreNexPictureBox box = Box;
			ContextMenuStrip menu = app.Field<ContextMenuStrip>("contextMenuTarget");
			return app.Ui(() =>
			{
				float scale = 1;
				PointF offset = PointF.Empty;
				if (box.SizeMode == PictureBoxSizeMode.Zoom)
				{
					scale = Math.Min((float)box.ClientSize.Width / box.Image.Width, (float)box.ClientSize.Height / box.Image.Height);
					offset = new PointF((box.ClientSize.Width - box.Image.Width * scale) / 2, (box.ClientSize.Height - box.Image.Height * scale) / 2);
				}
				Point at = new Point((int)(offset.X + p.X * scale), (int)(offset.Y + p.Y * scale));
				typeof(Control).GetMethod("OnMouseMove", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new MouseEventArgs(MouseButtons.None, 0, at.X, at.Y, 0) });
				ImageMapInfo seen = box.highlight;
				bool[] state = null;
				if (then == "menu")
				{
					// The message a right click sends; the view opens its menu from it.
					Point screen = box.PointToScreen(at);
					Message m = Message.Create(box.Handle, 0x7B, box.Handle, (IntPtr)((screen.Y << 16) | (screen.X & 0xFFFF)));
					typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { m });
					state = new[] { menu.Visible, menu.Items[1].Enabled };
					menu.Close();
				}
				else if (then != null)
					typeof(TorreNex).GetMethod(then, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(app.Form, new object[] { app.Form, EventArgs.Empty });
				return Tuple.Create(seen, state);
			});
		}

		ImageMapInfo TileAt(PointF p)
		{
			return app.Form.imageMapList.Single(i => i.points[0].X <= p.X && p.X < i.points[2].X && i.points[0].Y <= p.Y && p.Y < i.points[2].Y);
		}

		Color TargetAt(PointF p)
		{
			return app.Ui(() => app.Form.targetBitmap.GetPixel((int)p.X, (int)p.Y));
		}

		[Fact]
		public void TileUnderTheMouseIsHighlightedInBothViewsAndItsMenuErasesOrSwapsIt()
		{
			Lib.Load(app, Lib.Image("grey-200", 200, 150, Color.Gray), Lib.Plain(12));
			// With ReuseImages every tile holds the best match, and Use different must still change it.
			Lib.Mosaic(app, 4, 3, 200, true);
			PointF erased = new PointF(75, 75), swapped = new PointF(125, 75);
			for (int mode = 0; mode < 2; mode++)
			{
				app.Click("toolBestFit_Click");
				var seen = Hover(swapped, "menu");
				Assert.Same(TileAt(swapped), seen.Item1);
				Assert.Equal(new[] { true, true }, seen.Item2);
				app.Click("toolSourceBitmap_Click");
				seen = Hover(swapped, "menu");
				Assert.Null(seen.Item1);
				Assert.False(seen.Item2[0]);
				app.Click("toolTargetBitmap_Click");
			}
			Assert.Same(TileAt(erased), Hover(erased, "menuErase_Click").Item1);
			Assert.Equal(11, app.Form.imageMapList.Count);
			Assert.DoesNotContain(app.Form.imageMapList, i => i.points[0] == new PointF(50, 50));
			Assert.True(Lib.Near(TargetAt(erased), Color.Gray), TargetAt(erased).ToString());
			Lib.MapMatchesPicture(app, Box.Image);
			string before = TileAt(swapped).UrlOrFileName;
			Hover(swapped, "menuSubstitute_Click");
			Assert.NotEqual(before, TileAt(swapped).UrlOrFileName);
			Assert.Equal(11, app.Form.imageMapList.Count);
		}

		[Fact]
		public void AutoArrangedTilesCanBeErasedButNotSwapped()
		{
			Lib.Load(app, Lib.Image("grey-200", 200, 150, Color.Gray), Lib.Plain(6));
			Lib.Arrange(app, true, 2, 300);
			ImageMapInfo tile = app.Form.imageMapList[4];
			PointF c = Lib.Centre(tile);
			var seen = Hover(c, "menu");
			Assert.Same(tile, seen.Item1);
			Assert.Equal(new[] { true, false }, seen.Item2);
			Hover(c, "menuErase_Click");
			Assert.Equal(5, app.Form.imageMapList.Count);
			// The master, stretched over the target, shows where the image was.
			Assert.True(Lib.Near(TargetAt(c), Color.Gray), TargetAt(c).ToString());
			Lib.MapMatchesPicture(app, Box.Image);
		}

		[Fact]
		public void ResizeRendersTheTargetAgainAtTheNewSizeKeepingItsShape()
		{
			Lib.Load(app, Lib.Image("grey-200", 200, 150, Color.Gray), Lib.Image("rgb", 300, 100, Color.Red, Color.Lime, Color.Blue), Lib.Plain(1)[0]);
			Lib.Mosaic(app, 2, 1, 200);
			// A trial copy can't resize; the button's handler is what it runs once licensed.
			Assert.False(app.Ui(() => app.Field<ToolStripButton>("toolStripResize").Enabled));
			app.Click("toolStripResize_Click", false);
			ResizeDialog d = app.FindForm<ResizeDialog>();
			Assert.Equal(new[] { 200, 150 }, app.Ui(() => new[] { d.Width, d.Height }));
			app.Ui(() => Lib.Ctl<TextBox>(d, "textBoxWidth").Text = "480");
			Assert.Equal(360, app.Ui(() => d.Height));
			Bitmap before = app.Form.targetBitmap;
			app.Ui(() => Lib.Ctl<Button>(d, "buttonOK").PerformClick());
			Assert.True(app.WaitFor(() => app.Form.targetBitmap != before && app.Form.progressDialog == null, 60));
			Assert.Equal(new Size(480, 360), app.Form.targetBitmap.Size);
			Assert.Equal(480, app.Form.imageMapList.Max(i => i.points[2].X), 0);
			Lib.MapMatchesPicture(app, app.Form.targetBitmap);
			// The images are cut to their tiles as when built: the wide one shows its middle band only.
			ImageMapInfo wide = app.Form.imageMapList.Single(i => i.UrlOrFileName.EndsWith("rgb.png"));
			Assert.True(Lib.Near(TargetAt(new PointF(wide.points[0].X + 10, 180)), Color.Lime, 30));
		}
	}
}
