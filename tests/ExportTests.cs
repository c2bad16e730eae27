using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace TorreNex.Tests
{
	[Collection("App")]
	public class ExportTests
	{
		/// <summary>
		/// A mosaic of a 600 x 400 master, big enough for more than one deep-zoom tile a level.
		/// </summary>
		static Bitmap Mosaic(App app)
		{
			Steps.Library(app, 12, 600, 400);
			Steps.Build<BuildOptions>(app, "buildToolStripMenuItem_Click", "numericX", 10, "numericY", 8, "checkReuse", true);
			return app.Ui(() => (Bitmap)app.Form.targetBitmap.Clone());
		}

		[Fact]
		public void SaveAsImageWritesTheTargetAsJpeg()
		{
			App app = App.Get();
			Bitmap target = Mosaic(app);
			string file = Path.Combine(Steps.NewFolder(app), "mosaic.jpg");
			app.Click("menuImageSave_Click", false);
			Steps.SaveFile(app, file);
			Assert.True(app.WaitFor(() => File.Exists(file)));
			using (Bitmap saved = new Bitmap(file))
			{
				Assert.Equal(ImageFormat.Jpeg.Guid, saved.RawFormat.Guid);
				Assert.Equal(target.Size, saved.Size);
				for (int y = 20; y < 400; y += 90)
					for (int x = 20; x < 600; x += 90)
						Assert.True(Steps.Near(target.GetPixel(x, y), saved.GetPixel(x, y), 40), x + "," + y);
			}
		}

		/// <summary>
		/// Each HTML kind after a mosaic: the image map lists every tile as an area, the
		/// magnifying glass its glass; the deep-zoom pages come with the pyramid (&lt;name&gt;_files
		/// with &lt;name&gt;.xml and one folder a level, as many tiles as ImagePyramid.countTiles)
		/// and the viewer copied from the program folder; their JSON map lists every tile.
		/// </summary>
		[Theory]
		[InlineData("radioImageMap", null)]
		[InlineData("radioMagnifyingGlass", null)]
		[InlineData("radioSilverlight", "mmdz.xap")]
		[InlineData("radioFlash", "mmoz.swf swfobject.js")]
		[InlineData("radioSeadragon", "")]
		public void SaveAsHtmlWritesThePageAndItsFiles(string kind, string viewer)
		{
			App app = App.Get();
			// The test runner loads the program from a shadow copy, without the files beside it.
			string program = Path.GetDirectoryName(typeof(TorreNex).Assembly.Location);
			foreach (string file in new[] { "mmdz.xap", "mmoz.swf", "swfobject.js" })
				if (!File.Exists(Path.Combine(program, file)))
					File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(program, file));
			Bitmap target = Mosaic(app);
			int tiles = app.Ui(() => app.Form.imageMapList.Count);
			string name = "m" + Guid.NewGuid().ToString("N").Substring(0, 8), dir = Steps.NewFolder(app);
			string page = Steps.SaveHtml(app, kind, Path.Combine(dir, name + ".html"));

			if (viewer == null)
			{
				using (Bitmap jpeg = new Bitmap(Path.Combine(dir, name + ".jpg")))
					Assert.Equal(target.Size, jpeg.Size);
				if (kind == "radioImageMap")
					Assert.Equal(app.Ui(() => app.Form.imageMapList.Select(Steps.Rounded).ToList()), Steps.Areas(page));
				else
					Assert.Contains("class=\"mgscani\"", page);
				return;
			}
			string files = Path.Combine(dir, name + "_files");
			XElement xml = XDocument.Load(Path.Combine(files, name + ".xml")).Root, size = xml.Elements().Single();
			Assert.Equal(target.Width + "x" + target.Height, size.Attribute("Width").Value + "x" + size.Attribute("Height").Value);
			string levels = Path.Combine(files, name + "_files");
			Assert.Equal(Enumerable.Range(0, 11).Select(l => l.ToString()).OrderBy(l => l), Directory.GetDirectories(levels).Select(Path.GetFileName).OrderBy(l => l));
			Assert.Equal(ImagePyramid.countTiles(target), Directory.GetFiles(levels, "*.jpg", SearchOption.AllDirectories).Length);
			Assert.Equal(new[] { "0_0.jpg", "0_1.jpg", "1_0.jpg", "1_1.jpg", "2_0.jpg", "2_1.jpg" }, Directory.GetFiles(Path.Combine(levels, "10")).Select(Path.GetFileName).OrderBy(f => f));

			foreach (string file in viewer.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
				Assert.Equal(File.ReadAllBytes(Path.Combine(program, file)), File.ReadAllBytes(Path.Combine(files, file)));
			if (kind == "radioSeadragon")
				Assert.Contains("\"" + name + "_files/" + name + ".xml\", 600,400, " + xml.Attribute("TileSize").Value + ", " + xml.Attribute("Overlap").Value + ", \"jpg\"", page);
			else
				Assert.Equal(tiles, Regex.Matches(page, "\"coords\":\\[").Count);
		}

		/// <summary>
		/// The magnifying glass sized in percent of the window, under a culture whose decimal mark
		/// is a comma: the page's script still reads the factors as numbers. A size that is no
		/// number is reported, and no preview is offered.
		/// </summary>
		[Fact]
		public void MagnifyingGlassInPercentWritesNumbersInAnyCultureAndReportsABadSize()
		{
			App app = App.Get();
			Mosaic(app);
			// The menu's handler runs in the context of the thread that clicks it.
			System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				string page = Steps.SaveHtml(app, "radioMagnifyingGlass", Path.Combine(Steps.NewFolder(app), "glass.html"), "80%", "50%");
				Assert.Contains("this.w=document.body.clientWidth*0.8;this.h=document.body.clientHeight*0.5;", page);
				Steps.SaveHtml(app, "radioMagnifyingGlass", Path.Combine(Steps.NewFolder(app), "bad.html"), "wide%", "50%", false);
			}
			finally
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		/// <summary>
		/// The print dialog's layouts as printDoc_PrintPage draws them on a page in points (as a
		/// printer's page is not in pixels): 300 x 450 points, a target of four coloured quarters
		/// (Red, Green over Blue, Yellow); rows of samples at 10, 170, 280 and 440 points down,
		/// each at 75 and 225 across, White where the page is bare.
		/// </summary>
		[Theory]
		[InlineData(1, "WW RG BY WW")]
		[InlineData(2, "RG RG BY BY")]
		[InlineData(3, "WW BR YG WW")]
		[InlineData(4, "BR BR YG YG")]
		public void PrintLaysTheTargetOnThePageInEachLayout(int layout, string expected)
		{
			App app = App.Get();
			Bitmap target = new Bitmap(64, 48);
			using (Graphics g = Graphics.FromImage(target))
			{
				g.FillRectangle(Brushes.Red, 0, 0, 32, 24);
				g.FillRectangle(Brushes.Lime, 32, 0, 32, 24);
				g.FillRectangle(Brushes.Blue, 0, 24, 32, 24);
				g.FillRectangle(Brushes.Yellow, 32, 24, 32, 24);
			}
			FieldInfo options = typeof(TorreNex).GetField("printOptions", BindingFlags.NonPublic | BindingFlags.Instance);
			Bitmap page = new Bitmap(400, 600);
			app.Ui(() =>
			{
				Bitmap old = app.Form.targetBitmap;
				PrintOptions dlg = new PrintOptions((PrintDocument)Steps.Field(app.Form, "printDoc"), app.Form.masterBitmap, target);
				((RadioButton)((GroupBox)Steps.Field(dlg, "groupLayout")).Controls[layout - 1]).Checked = true;
				Assert.Equal(layout, dlg.Selected);
				Assert.Equal(layout.ToString(), RegistryUtils.Read("PrintLayout"));
				options.SetValue(app.Form, dlg);
				app.Form.targetBitmap = target;
				using (Graphics g = Graphics.FromImage(page))
				{
					g.Clear(Color.White);
					g.PageUnit = GraphicsUnit.Point;
					Rectangle bounds = new Rectangle(0, 0, 300, 450);
					typeof(TorreNex).GetMethod("printDoc_PrintPage", BindingFlags.NonPublic | BindingFlags.Instance)
						.Invoke(app.Form, new object[] { null, new PrintPageEventArgs(g, bounds, bounds, null) });
				}
				app.Form.targetBitmap = old;
				options.SetValue(app.Form, null);
				dlg.Dispose();
			});
			string seen = "";
			foreach (int y in new[] { 10, 170, 280, 440 })
			{
				foreach (int x in new[] { 75, 225 })
				{
					Color c = page.GetPixel(x * 4 / 3, y * 4 / 3);
					seen += new[] { Color.White, Color.Red, Color.Lime, Color.Blue, Color.Yellow }.Where(k => Steps.Near(k, c, 30)).Select(k => k.Name.Replace("Lime", "Green")[0]).FirstOrDefault();
				}
				seen += " ";
			}
			Assert.Equal(expected, seen.Trim());
		}
	}
}
