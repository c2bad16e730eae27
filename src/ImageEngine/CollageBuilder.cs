/*
 * Builds a collage in three phases and renders it. Phase 1 loads each library file that exists,
 * shrinks it so its longest side is SampleSize pixels, and keeps its pixels locked for comparing.
 * Phase 2 runs Steps passes with a shrinking tile size. Each pass lays a jittered grid of cells,
 * scores every available image against every cell on a master copy scaled by the same factor, and
 * appends the best pairs to imageMapList in the chosen arrange order. Phase 3, Redraw, which can
 * also run alone, draws the master, then each tile tinted, then the master again partly
 * transparent. Dispose hands the last bitmap and phase to the done callback.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using TorreNex;

namespace ImageEngine
{
	/// <summary>
	/// Builds a collage: in Steps passes, from CollageMaxThumbSize down, library images are turned,
	/// tinted and placed on a jittered grid where their colours best match the master. Colours are
	/// compared on copies whose longest side is SampleSize pixels. Redraw renders the map, collage
	/// or auto-arranged, with the master under and over it.
	/// </summary>
	internal class CollageBuilder : IDisposable
	{
		/// <summary>
		/// Every comparison sample has this longest side, and it is also the smallest tile size in
		/// a pass, so q = SampleSize / size never exceeds 1.
		/// </summary>
		const int SampleSize = 8;
		/// <summary>
		/// Cell pitch as a fraction of tile size: with size 100 the cells sit about 80 pixels
		/// apart, so neighbouring tiles overlap.
		/// </summary>
		const float CellSpacing = 0.8f;

		Progress.ProgressMonitor progressMonitor;
		internal event Progress.ProgressMonitor ProgressMonitor {
			// The synchronized accessors lock the builder while combining or removing handlers, so
			// two threads subscribing at once don't lose a handler.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add {
				progressMonitor = (Progress.ProgressMonitor)System.Delegate.Combine(progressMonitor, value);
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove {
				progressMonitor = (Progress.ProgressMonitor)System.Delegate.Remove(progressMonitor, value);
			}
		}

		/// <summary>
		/// State read by Dispose: the callback and bitmap from the last build, and the phase
		/// reached, which Redraw sets to 3.
		/// </summary>
		DoneCallbackHandler _doneCallBack = null;
		Bitmap _returnBitmap;
		int phase = 1;

		/// <summary>
		/// Reports the bitmap built (or null) and the phase reached: 1 preparing, 2 arranging,
		/// 3 final render.
		/// </summary>
		public void Dispose()
		{
			// An exception from the callback is swallowed, so Dispose never throws.
			try
			{
				if (_doneCallBack != null) _doneCallBack(_returnBitmap, phase);
			}
			catch {}
		}

		/// <summary>
		/// Returns null without a callback when master is null. The new map entries are appended to
		/// imageMapList without clearing it.
		/// </summary>
		internal Bitmap BuildFilteredImage(Bitmap master, Bitmap target, BuildParams buildParams, Thumbs thumbs, ImageMapList imageMapList, DoneCallbackHandler doneCallBack)
		{
			if (master == null)
				return null;
			_doneCallBack = doneCallBack;
			_returnBitmap = null;
			phase = 1;
			int width = buildParams.TargetWidth;
			int height = buildParams.TargetHeight;
			List<ThumbLookup> library = new List<ThumbLookup>();
			try
			{
				SetMaximum(thumbs.Count);
				for (int i = 0; i < thumbs.Count; i++)
				{
					Report(i + 1, thumbs.Count, Resource.Phase1of3Preparing);
					if (!File.Exists(thumbs[i].name))
						continue;
					ThumbLookup lookup = new ThumbLookup();
					try
					{
						using (Image image = Image.FromFile(thumbs[i].name))
						{
							lookup.rw = image.Width;
							lookup.rh = image.Height;
							// A 640×480 file gives k = 8 / 640 = 0.0125, so its sample is 8×6.
							float k = SampleSize / Math.Max(lookup.rw, lookup.rh);
							lookup.bitmap = Scale(image, (int)Math.Ceiling(lookup.rw * k), (int)Math.Ceiling(lookup.rh * k));
						}
					}
					catch
					{
						// An unreadable file is skipped like a missing one, and its lookup is
						// never added.
						continue;
					}
					// The pixels stay locked until the finally below, so Measure can read them
					// through Scan0 in every pass.
					lookup.pix = lookup.bitmap.LockBits(new Rectangle(0, 0, lookup.bitmap.Width, lookup.bitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
					lookup.name = thumbs[i].UrlOrFileName;
					lookup.title = thumbs[i].title;
					lookup.site = thumbs[i].site;
					lookup.available = true;
					library.Add(lookup);
				}
				// With nothing loaded, the finally still runs and Redraw is never reached.
				if (library.Count == 0)
					throw new Exception(Resource.ErrorCantBuildColLibEmpty);

				phase = 2;
				// The new target is published now, so a redraw after an interrupted build finds the
				// map and the target at the same size.
				if (target == null || target.Width != width || target.Height != height)
					target = new Bitmap(width, height);
				TorreNex.TorreNex.instance.targetBitmap = target;
				// The fixed seed gives the same jitter and angles on every build from the same
				// inputs.
				Random random = new Random(1);
				imageMapList.TopX = width / 2;
				imageMapList.TopY = height / 2;
				// Indexed by buildParams.Arrange; entry 4 is the pyramid order.
				Comparison<ImageMapInfo>[] orders = { imageMapList.SortRight, imageMapList.SortLeft, imageMapList.Compare, imageMapList.SortDown, imageMapList.ComparePyramid };
				int steps = Math.Max(1, buildParams.Steps);
				int n = library.Count;
				int left = n;
				SetMaximum(steps * n);
				for (int step = 0; step < steps && left > 0; step++)
				{
					// CollageMaxThumbSize 200 with Steps 4 gives passes of 200, 150, 100 and 50;
					// any result below SampleSize is raised to it.
					float size = Math.Max(SampleSize, buildParams.CollageMaxThumbSize * (steps - step) / (float)steps);
					float q = SampleSize / size;
					// Width 1000 and size 100 give cols = ceil(1000 / 80) = 13.
					int cols = (int)Math.Ceiling(width / (size * CellSpacing));
					int rows = (int)Math.Ceiling(height / (size * CellSpacing));
					int cells = cols * rows;
					PointF[] centres = new PointF[cells];
					// Each centre falls in the middle half of its cell, 0.25 to 0.75 of a cell
					// across and down.
					for (int c = 0; c < cells; c++)
						centres[c] = new PointF((c % cols + 0.25f + (float)random.NextDouble() / 2) * width / cols,
							(c / cols + 0.25f + (float)random.NextDouble() / 2) * height / rows);

					List<ErrorNode> picks = new List<ErrorNode>();
					ErrorList[] byCell = new ErrorList[cells];
					for (int c = 0; c < cells; c++)
						byCell[c] = new ErrorList();
					// The master is scaled by q, so one SampleSize sample covers one tile of size
					// pixels.
					using (Bitmap small = Scale(master, (int)Math.Ceiling(width * q), (int)Math.Ceiling(height * q)))
					{
						BitmapData data = small.LockBits(new Rectangle(0, 0, small.Width, small.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
						for (int i = 0; i < n; i++)
						{
							Report(step * n + i + 1, steps * n, Resource.Phase2of3Arranging);
							if (!library[i].available)
								continue;
							ErrorList byImage = new ErrorList();
							for (int c = 0; c < cells; c++)
							{
								// The centre is moved into the coordinates of the scaled master.
								ColorRGBI error = Measure(library[i].pix, data, centres[c].X * q, centres[c].Y * q);
								// With reuse the errors are gathered per cell, keyed by image;
								// without it, per image, keyed by cell.
								if (buildParams.ReuseImages)
									byCell[c].Accumulate(error, i);
								else
									byImage.Accumulate(error, c);
							}
							foreach (ErrorNode node in byImage)
								picks.Add(new ErrorNode(node.error, i * cells + node.index));
						}
						small.UnlockBits(data);
					}
					if (buildParams.ReuseImages)
					{
						// With reuse each cell gives one candidate, the first entry of its list,
						// and these stay in cell order.
						for (int c = 0; c < cells; c++)
							picks.Add(new ErrorNode(byCell[c][0].error, byCell[c][0].index * cells + c));
					}
					else
						picks.Sort(delegate(ErrorNode a, ErrorNode b) { return a.error.Sum.CompareTo(b.error.Sum); });

					// Without reuse, the images left are shared out evenly over the remaining steps.
					int quota = buildParams.ReuseImages ? cells : Math.Min(cells, (left + steps - step - 1) / (steps - step));
					bool[] taken = new bool[cells];
					ImageMapList placed = new ImageMapList();
					foreach (ErrorNode node in picks)
					{
						ThumbLookup lookup = library[node.index / cells];
						int c = node.index % cells;
						// The quota is checked before the skips, so the pass ends as soon as quota
						// tiles are placed.
						if (placed.Count >= quota)
							break;
						// A cell takes one tile per pass, and without reuse an image placed
						// earlier is passed over.
						if (taken[c] || !lookup.available)
							continue;
						taken[c] = true;
						if (!buildParams.ReuseImages)
						{
							lookup.available = false;
							left--;
						}
						placed.Add(Place(lookup, node.error, centres[c], size, random, buildParams));
					}
					// The sort sets the drawing order, and Redraw paints later entries on top.
					placed.Sort(orders[buildParams.Arrange]);
					// The pyramid's top, the entry nearest TopX/TopY, is drawn last.
					if (buildParams.Arrange == 4)
						placed.Reverse();
					imageMapList.AddRange(placed);
				}
			}
			finally
			{
				// Every sample is unlocked and released, even on abort or the empty-library
				// exception.
				foreach (ThumbLookup lookup in library)
					lookup.Dispose();
			}

			// No clip is given, so the whole target is repainted; target is passed by ref because
			// a resize replaces it.
			_returnBitmap = Redraw(ref master, ref target, imageMapList, buildParams, null);
			return _returnBitmap;
		}

		/// <summary>
		/// Corners of a size-long image turned about centre, clockwise from its top-left. The tint
		/// is the mean colour offset to the master, scaled by AdjustHue percent.
		/// </summary>
		ImageMapInfo Place(ThumbLookup lookup, ColorRGBI error, PointF centre, float size, Random random, BuildParams buildParams)
		{
			// k makes the longest side equal size; w and h are half the tile's width and height.
			float k = size / Math.Max(lookup.rw, lookup.rh);
			float w = lookup.rw * k / 2;
			float h = lookup.rh * k / 2;
			// A uniform angle between MinAngle and MaxAngle, converted from degrees to radians.
			double angle = (buildParams.MinAngle + random.NextDouble() * (buildParams.MaxAngle - buildParams.MinAngle)) * Math.PI / 180;
			float cos = (float)Math.Cos(angle);
			float sin = (float)Math.Sin(angle);
			PointF[] corners = { new PointF(-w, -h), new PointF(w, -h), new PointF(w, h), new PointF(-w, h) };
			for (int i = 0; i < 4; i++)
				corners[i] = new PointF(centre.X + corners[i].X * cos - corners[i].Y * sin, centre.Y + corners[i].X * sin + corners[i].Y * cos);

			// AdjustHue 50 halves each channel offset, and 0 leaves the tile untinted.
			error.Normalize();
			error.R = error.R * buildParams.AdjustHue / 100;
			error.G = error.G * buildParams.AdjustHue / 100;
			error.B = error.B * buildParams.AdjustHue / 100;

			// This lookup holds only the placed size and corners, with no bitmap.
			ThumbLookup placed = new ThumbLookup();
			placed.name = lookup.name;
			placed.title = lookup.title;
			placed.site = lookup.site;
			placed.rw = w * 2;
			placed.rh = h * 2;
			placed.points = corners;
			return new ImageMapInfo(lookup.name, lookup.site, lookup.title, corners, placed, error);
		}

		/// <summary>
		/// Compares an image sample with the master sample centred on (x, y); master pixels past
		/// an edge repeat the edge, so every spot counts the same number of pixels.
		/// </summary>
		unsafe ColorRGBI Measure(BitmapData image, BitmapData master, float x, float y)
		{
			ColorRGBI error = new ColorRGBI();
			// The top-left of a sample-sized window centred on (x, y).
			int left = (int)(x - image.Width / 2f);
			int top = (int)(y - image.Height / 2f);
			for (int j = 0; j < image.Height; j++)
			{
				ColorBGRA* pix = (ColorBGRA*)((byte*)image.Scan0 + j * image.Stride);
				// The row index is clamped into the master, so rows past the top or bottom repeat
				// the edge row.
				ColorBGRA* row = (ColorBGRA*)((byte*)master.Scan0 + Math.Min(Math.Max(top + j, 0), master.Height - 1) * master.Stride);
				for (int i = 0; i < image.Width; i++)
					error.Accumulate(row[Math.Min(Math.Max(left + i, 0), master.Width - 1)].c, pix[i].c);
			}
			return error;
		}

		static Bitmap Scale(Image image, int width, int height)
		{
			// At least 1×1, so a request that rounds to zero still gives a bitmap.
			Bitmap bitmap = new Bitmap(Math.Max(1, width), Math.Max(1, height), PixelFormat.Format32bppArgb);
			using (Graphics graph = Graphics.FromImage(bitmap))
			using (ImageAttributes attributes = new ImageAttributes())
			{
				graph.PixelOffsetMode = PixelOffsetMode.HighQuality;
				graph.InterpolationMode = InterpolationMode.HighQualityBicubic;
				// Flipped tiling keeps bicubic scaling from blending the edge pixels with
				// transparency outside the source.
				attributes.SetWrapMode(WrapMode.TileFlipXY);
				graph.DrawImage(image, new Rectangle(0, 0, bitmap.Width, bitmap.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
			}
			return bitmap;
		}

		/// <summary>
		/// Renders every entry from its file into its four points, over the master and under it at
		/// Transparency; master may be null. A TargetWidth or TargetHeight other than the target's
		/// scales the map and renders into a new bitmap; -1 keeps the size. With clip, only its
		/// bounding box is repainted.
		/// </summary>
		public Bitmap Redraw(ref Bitmap master, ref Bitmap target, ImageMapList imageMapList, BuildParams buildParams, PointF[] clip)
		{
			Dictionary<string, Bitmap> images = new Dictionary<string, Bitmap>();
			try
			{
				phase = 3;
				// -1 is replaced by the target's own size and written back into buildParams.
				if (buildParams.TargetWidth == -1)
					buildParams.TargetWidth = target.Width;
				if (buildParams.TargetHeight == -1)
					buildParams.TargetHeight = target.Height;
				if (buildParams.TargetWidth != target.Width || buildParams.TargetHeight != target.Height)
				{
					// A 1000-wide target with TargetWidth 500 scales the map by 0.5 before drawing
					// into a new 500-wide bitmap.
					imageMapList.Resize(buildParams.TargetWidth / (float)target.Width, buildParams.TargetHeight / (float)target.Height);
					target = new Bitmap(buildParams.TargetWidth, buildParams.TargetHeight);
				}

				RectangleF area = clip == null ? new RectangleF(0, 0, target.Width, target.Height) : Utils.BoundingRectF(clip);
				// Each file is loaded once, scaled to the largest size any of its entries needs.
				Dictionary<string, SizeF> sizes = new Dictionary<string, SizeF>();
				foreach (ImageMapInfo info in imageMapList)
				{
					SizeF size;
					// The first entry for a file finds no size, and the empty size it gets loses
					// to any real side in Max.
					sizes.TryGetValue(info.UrlOrFileName, out size);
					// Sides 0-1 and 0-3 give the tile's unrotated width and height.
					sizes[info.UrlOrFileName] = new SizeF(Math.Max(size.Width, Distance(info.points[0], info.points[1])), Math.Max(size.Height, Distance(info.points[0], info.points[3])));
				}

				SetMaximum(imageMapList.Count);
				lock (target)
				using (Graphics graph = Graphics.FromImage(target))
				{
					graph.SmoothingMode = SmoothingMode.HighQuality;
					graph.PixelOffsetMode = PixelOffsetMode.HighQuality;
					graph.InterpolationMode = InterpolationMode.HighQualityBicubic;
					if (clip != null)
						graph.Clip = new Region(area);
					if (master != null)
						graph.DrawImage(master, 0, 0, target.Width, target.Height);

					int count = 0;
					foreach (ImageMapInfo info in imageMapList)
					{
						Report(++count, imageMapList.Count, Resource.Phase3of3finalRender);
						// With clip, any tile whose bounding box misses the area is skipped.
						if (clip != null && !Utils.RectsCross(area, Utils.BoundingRectF(info.points)))
							continue;
						Bitmap image;
						if (!images.TryGetValue(info.UrlOrFileName, out image))
						{
							try
							{
								using (Image file = Image.FromFile(Utils.UrlToFilename(info.UrlOrFileName)))
									image = Scale(file, (int)Math.Ceiling(sizes[info.UrlOrFileName].Width), (int)Math.Ceiling(sizes[info.UrlOrFileName].Height));
							}
							catch
							{
							}
							// A failed load is stored as null, so each file is tried only once per
							// redraw.
							images[info.UrlOrFileName] = image;
						}
						if (image == null)
							continue;
						using (Bitmap tinted = Tint(image, info.error))
							graph.DrawImage(tinted, new PointF[] { info.points[0], info.points[1], info.points[3] }, new RectangleF(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
					}

					if (master != null)
						using (ImageAttributes attributes = new ImageAttributes())
						{
							ColorMatrix matrix = new ColorMatrix();
							// Alpha scale for the top layer of master: Transparency 0 covers the
							// tiles completely, 255 hides it, and 128 draws it at about half
							// strength.
							matrix.Matrix33 = (255 - buildParams.Transparency) / 255f;
							attributes.SetColorMatrix(matrix);
							graph.DrawImage(master, new Rectangle(0, 0, target.Width, target.Height), 0, 0, master.Width, master.Height, GraphicsUnit.Pixel, attributes);
						}
				}
			}
			catch (Exception ex) when (!(ex is ThreadAbortException))
			{
				TorreNex.TorreNex.ShowMessage(ex.Message, Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				// The scaled file images are released even after an error.
				foreach (Bitmap image in images.Values)
					if (image != null)
						image.Dispose();
			}
			return target;
		}

		static float Distance(PointF a, PointF b)
		{
			return (float)Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
		}

		/// <summary>
		/// A copy of image with the tint added to each pixel and clamped. A ColorMatrix
		/// translation would do the same under GDI+, but libgdiplus wraps results below 0.
		/// </summary>
		internal static unsafe Bitmap Tint(Bitmap image, ColorRGBI tint)
		{
			// Tinting a copy keeps the cached image unchanged for other tiles that use the same
			// file.
			Bitmap tinted = new Bitmap(image);
			BitmapData data = tinted.LockBits(new Rectangle(0, 0, tinted.Width, tinted.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
			for (int j = 0; j < data.Height; j++)
			{
				ColorBGRA* pix = (ColorBGRA*)((byte*)data.Scan0 + j * data.Stride);
				for (int i = 0; i < data.Width; i++, pix++)
				{
					// A channel of 250 with a tint of 20 is clamped to 255, and 10 with -30 to 0.
					pix->c.R = (byte)Math.Max(0, Math.Min(255, pix->c.R + tint.R));
					pix->c.G = (byte)Math.Max(0, Math.Min(255, pix->c.G + tint.G));
					pix->c.B = (byte)Math.Max(0, Math.Min(255, pix->c.B + tint.B));
				}
			}
			tinted.UnlockBits(data);
			return tinted;
		}

		void SetMaximum(int maximum)
		{
			if (progressMonitor == null)
				return;
			// Calling the monitor with 0 returns the dialog, and Invoke sets the bar's Maximum on
			// the dialog's thread.
			Progress progress = progressMonitor(0, string.Empty, string.Empty);
			progress.Invoke((EventHandler)delegate { progress.progressBar.Maximum = maximum; });
		}

		void Report(int value, int maximum, string phaseText)
		{
			if (progressMonitor != null)
				progressMonitor(value, phaseText, string.Format(Resource.ProcessingOutOf, value, maximum));
		}
	}
}
