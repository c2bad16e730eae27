using System;
using System.Drawing;
using System.Windows.Forms;
using ImageEngine;

namespace TorreNex
{
	/// <summary>
	/// The view of the master or target. On the target the map tile under the mouse becomes
	/// highlight and is outlined; Erase, Substitute and Redraw act on the target and its map.
	/// </summary>
	class TorreNexPictureBox : PictureBox
	{
		internal bool isTarget = false;
		internal ImageMapInfo highlight = null;

		/// <summary>
		/// View pixels per image pixel and the image's offset in the view; in Zoom mode the
		/// image is scaled to fit and centred.
		/// </summary>
		void GetZoom(out float scale, out PointF offset)
		{
			scale = 1;
			offset = PointF.Empty;
			if (SizeMode == PictureBoxSizeMode.Zoom && Image != null)
			{
				scale = Math.Min((float)ClientSize.Width / Image.Width, (float)ClientSize.Height / Image.Height);
				offset = new PointF((ClientSize.Width - Image.Width * scale) / 2, (ClientSize.Height - Image.Height * scale) / 2);
			}
		}

		internal ImageMapInfo TileAt(Point location)
		{
			ImageMapList list = TorreNex.instance.imageMapList;
			if (!isTarget || list == null || Image == null)
				return null;
			float scale;
			PointF offset;
			GetZoom(out scale, out offset);
			PointF p = new PointF((location.X - offset.X) / scale, (location.Y - offset.Y) / scale);
			// The last drawn tile lies on top.
			for (int i = list.Count - 1; i >= 0; i--)
				if (list[i].points != null && Utils.PointInPolygon(p, list[i].points))
					return list[i];
			return null;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			ImageMapInfo tile = TileAt(e.Location);
			if (tile != highlight)
			{
				highlight = tile;
				Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			base.OnPaint(pe);
			if (highlight == null || !isTarget)
				return;
			float scale;
			PointF offset;
			GetZoom(out scale, out offset);
			PointF[] points = new PointF[highlight.points.Length];
			for (int i = 0; i < points.Length; i++)
				points[i] = new PointF(offset.X + highlight.points[i].X * scale, offset.Y + highlight.points[i].Y * scale);
			using (Pen pen = new Pen(Color.Yellow, 2))
				pe.Graphics.DrawPolygon(pen, points);
		}

		/// <summary>
		/// Takes the highlighted tile out of the map and redraws its area, so the master shows there.
		/// </summary>
		internal void Erase()
		{
			if (highlight == null)
				return;
			ImageMapInfo tile = highlight;
			highlight = null;
			TorreNex.instance.imageMapList.Remove(tile);
			Redraw(tile.points);
		}

		/// <summary>
		/// Replaces the highlighted mosaic tile with the next best match.
		/// </summary>
		internal void Substitute()
		{
			TorreNex main = TorreNex.instance;
			if (highlight == null || main.bParams.RenderingEngine != BuildParams.RenderingEngines.Mosaic)
				return;
			// The tile's own image sits out this one choice, or the best match (with ReuseImages,
			// always the image already there) would come back.
			ThumbLookup own = highlight.thumbLookup;
			bool available = own.available;
			own.available = false;
			using (MosaicBuilder builder = new MosaicBuilder())
				builder.Substitute(main.masterBitmap, main.targetBitmap, main.imageMapList, highlight, main.bParams);
			own.available = available;
			highlight = null;
			main.SetViewArea(main.targetBitmap);
		}

		/// <summary>
		/// Renders the target again from its map with the builder that made it, inside clip
		/// when one is given, and shows it.
		/// </summary>
		internal void Redraw(PointF[] clip)
		{
			TorreNex main = TorreNex.instance;
			if (main.targetBitmap == null || main.imageMapList == null || main.bParams == null)
				return;
			if (main.bParams.RenderingEngine == BuildParams.RenderingEngines.Mosaic)
			{
				using (MosaicBuilder builder = new MosaicBuilder())
					main.targetBitmap = builder.Redraw(ref main.masterBitmap, ref main.targetBitmap, main.imageMapList, main.bParams, clip);
			}
			else
			{
				using (CollageBuilder builder = new CollageBuilder())
					main.targetBitmap = builder.Redraw(ref main.masterBitmap, ref main.targetBitmap, main.imageMapList, main.bParams, clip);
			}
			main.SetViewArea(main.targetBitmap);
		}
	}
}
