/*
 * Gives the menu, toolbar and status images as static properties. Each read calls Blank, so it
 * builds a new 16 by 16 bitmap and never returns a cached one.
 */
using System.Drawing;

namespace TorreNex.Properties
{
	/// <summary>
	/// The menu, toolbar and status images. Blank placeholders: the original images are not part
	/// of this copy.
	/// </summary>
	internal class Resources
	{
		/// <summary>
		/// Each call returns a separate Bitmap, so whoever reads a property owns that object and
		/// must dispose it.
		/// </summary>
		static Bitmap Blank() { return new Bitmap(16, 16); }

		internal static Bitmap folder { get { return Blank(); } }
		internal static Bitmap flickr { get { return Blank(); } }
		internal static Bitmap photobucket { get { return Blank(); } }
		internal static Bitmap disk { get { return Blank(); } }
		internal static Bitmap printer { get { return Blank(); } }
		internal static Bitmap help { get { return Blank(); } }
		internal static Bitmap _15 { get { return Blank(); } }
		internal static Bitmap _01 { get { return Blank(); } }
		internal static Bitmap _21 { get { return Blank(); } }
		internal static Bitmap plus { get { return Blank(); } }
		internal static Bitmap minus { get { return Blank(); } }
		internal static Bitmap camera { get { return Blank(); } }
		internal static Bitmap mosaic { get { return Blank(); } }
		internal static Bitmap DOWNLOAD_00 { get { return Blank(); } }
	}
}
