using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace ImageEngine
{
	/// <summary>
	/// How a library image is fitted into a tile: Crop fills the tile and cuts the overflow,
	/// Scale stretches the whole image. NotSet is what a new builder starts with.
	/// </summary>
	internal enum Crop
	{
		NotSet,
		Scale,
		Crop
	}

	/// <summary>
	/// Called when a build or redraw ends, with the target (or null) and the phase it reached.
	/// </summary>
	internal delegate void DoneCallbackHandler(Bitmap bitmap, int phase);

	/// <summary>
	/// Blue, green and red bytes of a pixel, in memory order.
	/// </summary>
	internal struct ColorBGR
	{
		internal byte B, G, R;
	}

	/// <summary>
	/// One Format32bppArgb pixel in memory order: the colour, then alpha.
	/// </summary>
	internal struct ColorBGRA
	{
		internal ColorBGR c;
		internal byte A;
	}

	/// <summary>
	/// A library image as the builders use it: its size in the target (rw, rh), the bitmap
	/// scaled to it with its locked pixels, and its corners once placed.
	/// </summary>
	internal class ThumbLookup : IDisposable
	{
		internal string name, title, site;
		internal float rw, rh;
		internal bool available;
		internal Bitmap bitmap;
		internal BitmapData pix;
		internal PointF[] points;

		public ThumbLookup()
		{
		}

		internal int w { get { return (int)rw; } }
		internal int h { get { return (int)rh; } }

		public void Dispose()
		{
			if (bitmap != null)
			{
				if (pix != null)
				{
					try { bitmap.UnlockBits(pix); }
					catch { }
				}
				bitmap.Dispose();
			}
			pix = null;
			bitmap = null;
		}
	}
}
