/*
 * Keeps a list of placed images, each with four corner points, a source, site, title, a colour
 * error and an optional list of best matches; the list rescales corners, finds a thumbnail and
 * orders entries by their first corner. BuildParams holds build settings, either defaults or
 * clamped XML attribute values. ColorRGBI sums channel differences between pixel pairs, and
 * ErrorList keeps the ten lowest totals in ascending order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ImageEngine
{
	class ImageMapList : List<ImageMapInfo>
	{
		/// <summary>
		/// Reference point for ComparePyramid; set it before sorting with that method.
		/// </summary>
		internal int TopX, TopY;
		/// <summary>
		/// Multiplies all four corners of each entry by the factors and truncates toward zero, e.g.
		/// X 10.6 with scaleX 2 becomes 21; each entry's error list is dropped as well.
		/// </summary>
		internal void Resize(float scaleX, float scaleY)
		{
			for (int i=0; i<Count; i++)
			{
				ImageMapInfo info = this[i];
				info.errors = null;
				for (int j=0; j<4; j++)
				{
					info.points[j].X = (int)(scaleX * info.points[j].X);
					info.points[j].Y = (int)(scaleY * info.points[j].Y);
				}
			}
		}

		internal bool ContainsThumb(ThumbLookup thumb)
		{
			foreach (ImageMapInfo info in this)
			{
				if (info.thumbLookup == thumb)
					return true;
			}
			return false;
		}

		internal void ReleaseErrorLists()
		{
			foreach (ImageMapInfo info in this)
			{
				if (info.errors != null)
				{
					info.errors = null;
				}
			}
		}

		/// <summary>
		/// Orders by first corner, Y ascending then X ascending; the float difference is truncated
		/// to int, so corners less than one unit apart, e.g. Y 5.2 and 5.9, compare as equal.
		/// </summary>
		internal int Compare(ImageMapInfo i1, ImageMapInfo i2)
		{
			if (i1 == null || i2 == null)
				return -1;
			else if (i1.points[0].Y == i2.points[0].Y)
				return ((int)(i1.points[0].X - i2.points[0].X));
			else
				return ((int)(i1.points[0].Y - i2.points[0].Y));
		}

		internal int SortDown(ImageMapInfo i1, ImageMapInfo i2)
		{
			if (i1 == null || i2 == null)
				return -1;
			else if (i1.points[0].Y == i2.points[0].Y)
				return ((int)(i2.points[0].X - i1.points[0].X));
			else
				return ((int)(i2.points[0].Y - i1.points[0].Y));
		}

		/// <summary>
		/// X descending, then Y descending.
		/// </summary>
		internal int SortLeft(ImageMapInfo i1, ImageMapInfo i2)
		{
			if (i1 == null || i2 == null)
				return -1;
			else if (i1.points[0].X == i2.points[0].X)
				return ((int)(i2.points[0].Y - i1.points[0].Y));
			else
				return ((int)(i2.points[0].X - i1.points[0].X));
		}

		/// <summary>
		/// X ascending, then Y ascending.
		/// </summary>
		internal int SortRight(ImageMapInfo i1, ImageMapInfo i2)
		{
			if (i1 == null || i2 == null)
				return -1;
			else if (i1.points[0].X == i2.points[0].X)
				return ((int)(i1.points[0].Y - i2.points[0].Y));
			else
				return ((int)(i1.points[0].X - i2.points[0].X));		
		}

		/// <summary>
		/// Orders by Manhattan distance of the first corner from (TopX, TopY), nearest first: with
		/// top at (0,0), a corner at (1,1) scores 2 and sorts before one at (3,4), which scores 7.
		/// </summary>
		internal int ComparePyramid(ImageMapInfo i1, ImageMapInfo i2)
		{
			if (i1 == null || i2 == null)
				return -1;
			else
				return (int) (Math.Abs(i1.points[0].X - TopX) + Math.Abs(i1.points[0].Y - TopY))
					-  (int)(Math.Abs(i2.points[0].X - TopX) + Math.Abs(i2.points[0].Y - TopY));
		}
	}

	class ImageMapInfo
	{
		internal string UrlOrFileName;
		internal string title, site;
		internal PointF[] points;
		internal ThumbLookup thumbLookup;
		internal ColorRGBI error;
		internal ErrorList errors;

		internal ImageMapInfo(string UrlOrFileName, string site, string title, PointF[] points, ThumbLookup thumbLookup, ColorRGBI error)
		{
			this.UrlOrFileName = UrlOrFileName;
			this.title = title;
			this.site = site;
			this.points = points;
			this.thumbLookup = thumbLookup;
			this.error = error;
		}

		internal ImageMapInfo(string UrlOrFileName, string site, string title, PointF[] points, ThumbLookup thumbLookup, ErrorList errors, ColorRGBI error)
		{
			this.UrlOrFileName = UrlOrFileName;
			this.title = title;
			this.site = site;
			this.points = points;
			this.thumbLookup = thumbLookup;
			this.errors = errors;
			this.error = error;
		}
	}
	
	class BuildParams
	{
		public string Action;

		public int MinAngle;

		public int MaxAngle;

		public int Rotations;

		public int Size;

		public int AdjustHue;

		public int Transparency;

		public bool ReuseImages;

		public int CollageMaxThumbSize;

		public int TargetWidth;

		public int TargetHeight;

		public int Steps;

		public int Arrange;

		public RenderingEngines RenderingEngine;

		public enum RenderingEngines
		{
			Mosaic,
			Collage
		}

		public BuildParams()
		{
            this.Action = "Collage";
			this.MinAngle = -36;
			this.MaxAngle = 36;
			this.Rotations = 6;
			this.Size = 6;
			this.AdjustHue = 100;
			this.Transparency = 200;
			this.ReuseImages = false;
			this.RenderingEngine = RenderingEngines.Mosaic;
			this.TargetWidth = 1600;
			this.TargetHeight = 1200;

		}
		/// <summary>
		/// A missing or non-numeric attribute leaves its field 0, since TryParse writes 0 on
		/// failure, and skips its range step; fields not read here keep 0 or false.
		/// </summary>
		public BuildParams(System.Xml.XPath.XPathNavigator node)
		{
			this.Action = node.GetAttribute("Action", string.Empty);
			
			// Shifts the angle by a full turn: -36 gives 324 - 360 = -36, while 30 gives 390 % 360
			// - 360 = -330.
			if (Int32.TryParse(node.GetAttribute("MinAngle", string.Empty), out this.MinAngle))
				this.MinAngle = (this.MinAngle + 360) % 360 - 360;
			
			if (Int32.TryParse(node.GetAttribute("MaxAngle", string.Empty), out this.MaxAngle))
				this.MaxAngle = this.MaxAngle % 360;
			
			// 1 through 36
			if (Int32.TryParse(node.GetAttribute("Rotations", string.Empty), out this.Rotations))
				this.Rotations = System.Math.Max(1, System.Math.Min(36, this.Rotations));
			
			// 1 through 100
			if (Int32.TryParse(node.GetAttribute("SizeRatio", string.Empty), out this.Size))
				this.Size = System.Math.Min(100, System.Math.Max(1, this.Size));
			
			// 1 through 100
			if (Int32.TryParse(node.GetAttribute("AdjustHue", string.Empty), out this.AdjustHue))
				this.AdjustHue = System.Math.Min(100, System.Math.Max(1, this.AdjustHue));
			
			bool.TryParse(node.GetAttribute("ReuseImages", string.Empty), out this.ReuseImages);
		}
	}

	internal struct ColorRGBI
	{
		/// <summary>
		/// RE, GE and BE sum absolute differences of squared channel values; R, G and B sum signed
		/// differences until Normalize averages them.
		/// </summary>
		internal long RE, GE, BE;
		internal long R, G, B;
		internal int Count;

		public ColorRGBI(int v)
		{
			R = G = B = RE = GE = BE = Count = v;
		}
		internal void Clear()
		{
			R = G = B = RE = GE = BE = Count = 0;
		}
		internal long Sum
		{
			get
			{
				return (Math.Abs(RE) + Math.Abs(GE) + Math.Abs(BE));
			}
		}

		/// <summary>
		/// Mean of the three squared-difference totals per pair, e.g. RE 30, GE 20, BE 10 over
		/// Count 3 gives 20; with no pairs it returns Int32.MaxValue.
		/// </summary>
		internal long Average
		{
			get
			{
				if (Count>0)
					return (Math.Abs(RE) + Math.Abs(GE) + Math.Abs(BE))/Count;
				return Int32.MaxValue;
			}
		}

		internal ColorRGBI Clone()
		{
			ColorRGBI c = new ColorRGBI();
			c.R = R;
			c.G = G;
			c.B = B;
			c.RE = RE;
			c.GE = GE;
			c.BE = BE;
			c.Count = Count;
			return c;
		}

		internal void Accumulate(ColorBGR c1, ColorBGR c2)
		{
			RE += Math.Abs(c1.R*c1.R - c2.R*c2.R);
			GE += Math.Abs(c1.G*c1.G - c2.G*c2.G);
			BE += Math.Abs(c1.B*c1.B - c2.B*c2.B);
			R += c1.R - c2.R;
			G += c1.G - c2.G;
			B += c1.B - c2.B;
			Count ++;
		}

		/// <summary>
		/// Turns the signed sums R, G and B into per-pair averages and resets Count to 0, so
		/// Average afterwards returns Int32.MaxValue; RE, GE and BE are left as they are.
		/// </summary>
		internal void Normalize()
		{
			if (Count>0)
			{
				R /= Count;
				G /= Count;
				B /= Count;
				Count = 0;
			}
		}
	}

	class ErrorNode
	{
		public ColorRGBI error;
		public int index;
		public ErrorNode(ColorRGBI error, int idx)
		{
			this.error = error;
			this.index = idx;
		}
	}
	
	class ErrorList : List<ErrorNode>
	{
		readonly int MaxLength = 10;
		/// <summary>
		/// Keeps nodes sorted by error.Sum ascending and at most MaxLength long; a new node goes
		/// before the first larger Sum, so with Sums 5 and 9 a 7 lands between them, and one larger
		/// than all is appended only while room remains.
		/// </summary>
		public void Accumulate(ColorRGBI error, int idx)
		{
			if (Count==0)
			{
				Add(new ErrorNode(error, idx));
				return;
			}
			for (int i=0; i<Count; i++)
			{
				if (this[i].error.Sum>error.Sum)
				{
					Insert(i, new ErrorNode(error, idx));
					Trim();
					return;
				}
			}
			if (Count<MaxLength)
				Add(new ErrorNode(error, idx));
		}

		private void Trim()
		{
			if (Count > MaxLength)
				Remove(this[Count - 1]);
		}
	}
}
