/*
 * Static helpers for geometry and file paths. The rectangle helpers fit a size's aspect ratio into
 * or over an area, find the box around four points and test for overlap, and PointInPolygon does
 * an even-odd crossing test. The path helpers compute a relative path, read the default browser
 * from the registry and manage a per-user cache folder. CachePath creates that folder on first
 * read and remembers it, CleanCache deletes it and clears the remembered path, and UrlToFilename
 * maps web URLs to files beneath it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace TorreNex {
    class Utils {
        /// <summary>
        /// Null until CachePath is first read, and again after CleanCache.
        /// </summary>
        private static string cachePath = null;
   
    	/// <summary>
    	/// Returns the largest rectangle with size's aspect ratio that fits inside area, centred on
    	/// the other axis. It uses integer arithmetic, so size needs a nonzero width and height.
    	/// For size 200x100 in area (0,0,100,100), the full-width height is 50, which is below 100,
    	/// so the result is (0,25,100,50).
    	/// </summary>
    	public static Rectangle ScaleToFit(Size size, Rectangle area) {
			Rectangle result = new Rectangle();
			result.Height = area.Width * size.Height / size.Width;
			result.Width = area.Height * size.Width / size.Height;
			if (result.Height < area.Height) {
				result.Width = area.Width;
				result.X = area.X;
				result.Y = area.Y + (area.Height - result.Height) / 2;
			} else {
				result.Height = area.Height;
				result.Y = area.Y;
				result.X = area.X + (area.Width - result.Width) / 2;
			}
			return result;
		}

		/// <summary>
		/// Makes the opposite choice: the smallest rectangle with size's aspect ratio that covers
		/// area, so it may extend past it. For 200x100 into (0,0,100,100), height 50 is not at
		/// least 100, so the height fills the area and the result is (-50,0,200,100).
		/// </summary>
		public static Rectangle ScaleToFitOver(Size size, Rectangle area) {
			Rectangle result = new Rectangle();
			result.Height = area.Width * size.Height / size.Width;
			result.Width = area.Height * size.Width / size.Height;
			if (result.Height >= area.Height) {
				result.Width = area.Width;
				result.X = area.X;
				result.Y = area.Y + (area.Height - result.Height) / 2;
			} else {
				result.Height = area.Height;
				result.Y = area.Y;
				result.X = area.X + (area.Width - result.Width) / 2;
			}
			return result;
		}
    	
    	/// <summary>
    	/// Even-odd test: counts how many polygon edges cross a ray from p toward larger Y, and an
    	/// odd count means inside. Fewer than three vertices always gives false.
    	/// </summary>
    	public static bool PointInPolygon(PointF p, PointF[] poly) {
			PointF p1, p2;
			bool inside = false;
			
			if (poly.Length < 3) {
				return inside;
			}
			
			// Starting from the last vertex makes the first edge the closing edge from the last
			// vertex to the first.
			PointF oldPoint = new PointF(poly[poly.Length-1].X, poly[poly.Length-1].Y);
			
			for (int i=0;i<poly.Length;i++) {
				PointF newPoint = new PointF(poly[i].X, poly[i].Y);
				
				// p1 is the edge end with the smaller X, so p2.X - p1.X is positive whenever the
				// test below passes.
				if (newPoint.X > oldPoint.X) {
					p1 = oldPoint;
					p2 = newPoint;
				} else {
					p1 = newPoint;
					p2 = oldPoint;
				}
					
				// The first test holds when p.X lies in the half-open span between the edge's two
				// X values, so vertical edges never count and a vertex shared by two edges is
				// counted once. The second test compares slopes by cross-multiplying instead of
				// dividing, and is true when the edge lies at a larger Y than p at p.X.
				if (((newPoint.X < (p.X)) == ((p.X) <= oldPoint.X))
					&& ((p.Y - p1.Y) * (p2.X - p1.X)
						< (p2.Y - p1.Y) * (p.X - p1.X)))
				{
					inside = !inside;
				}
				
				oldPoint = newPoint;
			}
			
			return inside;
		}
		
		/// <summary>
		/// Only the first four points are read, so the array needs at least four and any further
		/// points are ignored.
		/// </summary>
		public static Rectangle BoundingRect(PointF[] points) {
			float left = int.MaxValue;
			float top = int.MaxValue;
			float right = int.MinValue;
			float bottom = int.MinValue;
			
			for (int i=0;i<4;i++) {
				PointF p = points[i];
				if (left > p.X)
					left = p.X;
				if (top > p.Y)
					top = p.Y;
				if (right < p.X)
					right = p.X;
				if (bottom < p.Y)
					bottom = p.Y;
			}
			
			// Position and size are each truncated toward zero: X values 1.7 and 5.2 give X 1 and
			// width (int)3.5 = 3.
			return new Rectangle((int)left, (int)top, (int)(right - left), (int)(bottom - top));
		}

		/// <summary>
		/// Same four-point bounds, kept as floats with no truncation.
		/// </summary>
		public static RectangleF BoundingRectF(PointF[] points) {
			float left = int.MaxValue;
			float top = int.MaxValue;
			float right = int.MinValue;
			float bottom = int.MinValue;
			
			for (int i=0;i<4;i++) {
				PointF p = points[i];
				if (left > p.X)
					left = p.X;
				if (top > p.Y)
					top = p.Y;
				if (right < p.X)
					right = p.X;
				if (bottom < p.Y)
					bottom = p.Y;
			}
			
			return new RectangleF(left, top, (right - left), (bottom - top));
		}
		
		/// <summary>
		/// True only for overlap of positive area: rectangles that merely share an edge, such as
		/// r1.Right equal to r2.Left, do not cross.
		/// </summary>
		public static bool RectsCross(RectangleF r1, RectangleF r2) {
			if (r1.Left >= r2.Right)
				return false;
			if (r1.Top >= r2.Bottom)
				return false;
			if (r2.Left >= r1.Right)
				return false;
			if (r2.Top >= r1.Bottom)
				return false;
			return true;
		}
    	
    	/// <summary>
    	/// Reads the default value of HKEY_CLASSES_ROOT\htmlfile\shell\open\command and returns the
    	/// text between its first two double quotes, which is the quoted executable path. It
    	/// expects that key to exist and its command to begin with a quoted path.
    	/// </summary>
    	public static string GetDefaultBrowserPath() {
    		string key = @"htmlfile\shell\open\command";
   		    using (Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(key, false))
 		    return ((string)registryKey.GetValue(null, null)).Split('\"')[1];
    	}
    	
    	/// <summary>
		/// Evaluates the path of a file relative to a directory.
		/// </summary>
		/// <param name="mainDirPath">Main directory path representing the relative start path</param>
		/// <param name="absoluteFilePath">Absolute file path which will be turned into a relative path</param>
		/// <returns>The relative path, or the absolute path if both share no common root</returns>
		public static string EvaluateRelativePath(string mainDirPath, string absoluteFilePath) {
			// Separators are trimmed from both ends so that a leading or trailing separator yields
			// no empty part.
			string[] firstPathParts = mainDirPath.Trim(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);
			string[] secondPathParts = absoluteFilePath.Trim(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);
			
			// sameCounter counts the leading parts the two paths share, compared without regard to
			// case.
			int sameCounter = 0;
			for (int i = 0; i < Math.Min(firstPathParts.Length, secondPathParts.Length); i++) {
			    if (!firstPathParts[i].ToLower().Equals(secondPathParts[i].ToLower())) {
			        break;
			    }
			    sameCounter++;
			}
			
			// With no common first part, such as different drives, the absolute path is returned
			// unchanged.
			if (sameCounter == 0) {
			    return absoluteFilePath;
			}
			
			string newPath = string.Empty;
			// Adds one '..' per remaining part of the main directory, joined with '/' whatever the
			// platform separator. For main C:\a\b and file C:\a\c\d.txt on Windows, two parts
			// match, giving '..' and then '../c/d.txt'.
			for (int i = sameCounter; i < firstPathParts.Length; i++) {
			    if (i > sameCounter) {
			        newPath += "/";
			    }
			    newPath += "..";
			}
			// When the main directory is a prefix of the file path, the result starts with '.', as
			// in './c/d.txt'.
			if (newPath.Length == 0) {
			    newPath = ".";
			}
			for (int i = sameCounter; i < secondPathParts.Length; i++) {
			    newPath += "/";
			    newPath += secondPathParts[i];
			}
			return newPath;
		}

		public static string CachePath {
			get {
				if (cachePath==null) {
					// The folder lives under the user's application data and ends with a
					// separator, so callers such as UrlToFilename can append names directly.
					cachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TorreNex") + Path.DirectorySeparatorChar;
					if (!System.IO.Directory.Exists(cachePath))
						System.IO.Directory.CreateDirectory(cachePath );	
				}				
				return cachePath;
			}
		}
		
		public static void CleanCache() {
			// Removes the cache folder and everything in it; the next use of CachePath makes it again.
			System.IO.Directory.Delete(CachePath, true);
			cachePath = null;
		}
		
		/// <summary>
		/// Turns an http or https URL into a path under the cache folder; any other string is
		/// returned unchanged.
		/// </summary>
		public static string UrlToFilename(string name) {
			if (name.StartsWith("http://") || name.StartsWith("https://")) {
				name = name.Substring(name.IndexOf("//") + 2).Replace('/', Path.DirectorySeparatorChar);

				// Query and port characters become underscores, so host\a\b?x=1 becomes
				// host\a\b_x_1.
				name = name.Replace("?", "_").Replace(":", "_").Replace("=", "_").Replace("&", "_");
				// A ".." segment would lead out of the cache folder, so it is renamed like the
				// characters above.
				name = string.Join(Path.DirectorySeparatorChar.ToString(), Array.ConvertAll(name.Split('/', '\\'), s => s == ".." ? "_" : s));
				return CachePath + name;
			}
			else
				return name;
		}
    }
}
