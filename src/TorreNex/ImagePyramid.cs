/*
 * Builds a Deep Zoom style tile pyramid from a bitmap and writes it to disk as JPEG tiles plus an
 * XML descriptor, showing progress in a dialog. Save creates the writer, which makes the folders
 * and the descriptor. It then opens a dialog sized by countTiles and runs ProcessPyramid, which
 * goes from full size down to one pixel, cutting each level into overlapping tiles and halving the
 * image for the next level. WriteImage reads the static progressDialog, so tiles can only be
 * written while Save has it open. countTiles repeats ProcessPyramid's level and grid arithmetic,
 * so the bar maximum equals the number of tiles written.
 */
using System;
using System.Text;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace TorreNex
{
    class ImagePyramid
    {
        /// <summary>
        /// Tile edge in pixels before overlap; with OVERLAP each interior tile carries one extra
        /// pixel on each shared side, so a middle tile is 256 pixels wide and the first one 255.
        /// Both values are also written into the XML descriptor.
        /// </summary>
        internal const int TILESIZE = 254;
        internal const int OVERLAP = 1;

        /// <summary>
        /// Set only for the duration of Save; WriteImage reads it through the class, so WriteImage
        /// must only be called while Save is running.
        /// </summary>
        static Progress progressDialog = null;

        /// <summary>
        /// Writes a given Bitmap image to a filename as an image pyramid
        /// </summary>
        /// <param name="image">Source image</param>
        /// <param name="filename">Output filename</param>
        internal static void Save(Bitmap image, string filename)
        {
            // Constructing the writer creates the output folders and writes the descriptor before
            // any dialog is opened.
            IDZFileWriter writer = new IDZFileWriter(image, filename);

            // Open a progress dialog
            TorreNex.instance.progressDialog = progressDialog = new Progress(null, "Saving data");
            // countTiles repeats ProcessPyramid's halving and grid arithmetic, so this maximum
            // equals the number of WriteImage calls and the bar ends full.
            progressDialog.progressBar.Maximum = countTiles(image);
            progressDialog.progressBar.Value = 0;
            progressDialog.Show();

            // A failed save closes the dialog too: while TorreNex.progressDialog is set, the
            // build menus stay disabled.
            try
            {
                ProcessPyramid(image, writer);
            }
            finally
            {
                progressDialog.Close();
                progressDialog = TorreNex.instance.progressDialog = null;
            }
        }

        /// <summary>
        /// Predicts how many tiles ProcessPyramid will write, walking the same levels with the same
        /// halving but touching no pixels. maxLevel is ceil(log2 of the longer side): a 1000-pixel
        /// side gives 10, and halving with rounding up runs 1000, 500, 250, 125, 63, 32, 16, 8, 4,
        /// 2, 1, reaching one pixel on level 0.
        /// </summary>
        internal static int countTiles(Bitmap image)
        {
            int count = 0;
            int maxLevel = (int)Math.Ceiling(Math.Log(Math.Max(image.Width, image.Height), 2));
            int width = image.Width;
            int height = image.Height;

            for (int level = maxLevel; level >= 0; --level)
            {
                decimal tileSizeDec = TILESIZE;

                // A level that fits in one tile counts as a single tile.
                if ((width <= TILESIZE) && (height <= TILESIZE))
                {
                    count++;
                }
                else
                {
                    // Columns are ceil((w + floor(w / 254)) / 254) in decimal arithmetic, and rows
                    // likewise; for w = 1000 that is ceil(1003 / 254) = 4.
                    count += (int)Math.Ceiling((width + (int)Math.Floor(width / tileSizeDec)) / tileSizeDec)
                           * (int)Math.Ceiling((height + (int)Math.Floor(height / tileSizeDec)) / tileSizeDec);
                }
                // (n + 1) / 2 rounds up, matching the size ProcessPyramid gives each smaller
                // bitmap.
                height = (height + 1) / 2;
                width = (width + 1) / 2;
            }
            return count;
        }

        /// <summary>
        /// Processes a pyramid level by level, creating image tiles and saving them via an IDZFileWriter
        /// </summary>
        internal static void ProcessPyramid(Bitmap image, IDZFileWriter writer)
        {
            // Level numbers count down from the full-size image, so the numbered folders run from
            // maxLevel for full resolution to 0 for the one-pixel level.
            int maxLevel = (int)Math.Ceiling(Math.Log(Math.Max(image.Width, image.Height), 2));
            for (int level = maxLevel; level >= 0; --level)
            {
                int width = image.Width;
                int height = image.Height;

                // A level that fits in one tile is written whole as tile 0_0, without copying.
                if (image.Width <= TILESIZE && image.Height <= TILESIZE)
                {
                    writer.WriteImage(image, level, 0, 0);
                }
                else
                {
                    decimal tileSizeDec = TILESIZE;

                    int columns = (int)Math.Ceiling((image.Width + (int)Math.Floor(image.Width / tileSizeDec)) / tileSizeDec);
                    int rows = (int)Math.Ceiling((image.Height + (int)Math.Floor(image.Height / tileSizeDec)) / tileSizeDec);

                    for (int column = 0; column < columns; column++)
                    {
                        // Tiles start every 254 pixels. Every tile after the first starts one
                        // pixel earlier and spans one pixel more, so it overlaps each neighbour by
                        // one pixel. For column 1 this gives x = 253 and a span of 256, covering
                        // pixels 253 to 508.
                        int x = (column * TILESIZE);
                        int spanWidth = TILESIZE + OVERLAP;
                        if (x > 0)
                        {
                            spanWidth++;
                            x--;
                        }
                        for (int row = 0; row < rows; row++)
                        {
                            // Rows get the same one-pixel overlap above and below.
                            int y = (row * TILESIZE);
                            int spanHeight = TILESIZE + OVERLAP;
                            if (y > 0)
                            {
                                spanHeight++;
                                y--;
                            }

                            // Tiles at the right and bottom edges are clipped to the image: for
                            // width 1000, column 3 starts at 761 and keeps 239 of its 256 pixels.
                            int sourceWidth = width - x < spanWidth ? width - x : spanWidth;
                            int sourceHeight = height - y < spanHeight ? height - y : spanHeight;
                            Rectangle sourceRect = new Rectangle(x, y, sourceWidth, sourceHeight);

                            // The region is copied at 1:1 into a 24-bit RGB bitmap, which is
                            // disposed once the writer has saved it.
                            using (Bitmap destinationTile = new Bitmap(sourceWidth, sourceHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
                            {
                                using (Graphics tileGraphics = Graphics.FromImage(destinationTile))
                                    tileGraphics.DrawImage(image,
                                        new Rectangle(0, 0, sourceWidth, sourceHeight), sourceRect, GraphicsUnit.Pixel);
                                writer.WriteImage(destinationTile, level, column, row);
                            }
                        }
                    }
                }

                // The next level is this one halved with rounding up and resampled with
                // high-quality bicubic interpolation. Above 32 pixels wide, the source rectangle
                // begins at column 1.
                height = (height + 1) / 2;
                width = (width + 1) / 2;
                Bitmap tempImage = new Bitmap(width, height);
                Graphics graphics = Graphics.FromImage(tempImage);
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                if (width > 32)
                    graphics.DrawImage(image, new Rectangle(0, 0, width, height), new Rectangle(1, 0, image.Width - 1, image.Height), GraphicsUnit.Pixel);
                else
                    graphics.DrawImage(image, new Rectangle(0, 0, width, height), new Rectangle(0, 0, image.Width, image.Height), GraphicsUnit.Pixel);
                graphics.Dispose();
                // Later iterations tile and scale this smaller bitmap instead of the caller's
                // image, which is kept; each smaller one is freed once the next is made.
                if (level != maxLevel)
                    image.Dispose();
                image = tempImage;
            }
        }

        /// <summary>
        /// Writes the Deep Zoom descriptor once, at construction, and then one JPEG file per tile.
        /// progress counts the tiles written so far and drives the shared dialog.
        /// </summary>
        public class IDZFileWriter
        {
            private string path;
            private ImageCodecInfo jpegCodec = null;
            private int progress = 0;

            /// <summary>
            /// Constructor for IDZFileWriter
            /// </summary>
            /// <param name="bitmap">Top-level bitmap containing the image</param>
            /// <param name="filename">Output filename; the descriptor and tiles are written next to it</param>
            public IDZFileWriter(Bitmap bitmap, string filename)
            {
                string name = Path.GetFileNameWithoutExtension(filename);

                path = Path.Combine(Path.GetDirectoryName(filename), name + "_files");
                Directory.CreateDirectory(path);

                TextWriter descriptor = new StreamWriter(Path.Combine(path, name + ".xml"));
                path = Path.Combine(path, name + "_files");
                Directory.CreateDirectory(path);

                descriptor.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");

                // The descriptor uses the Deep Zoom 2008 schema and records tile size, overlap,
                // jpg format and the full-resolution size of the bitmap passed in.
                descriptor.WriteLine("<Image TileSize=\"" + TILESIZE + "\" Overlap=\"" + OVERLAP + "\" Format=\"jpg\" xmlns=\"http://schemas.microsoft.com/deepzoom/2008\">");
                descriptor.WriteLine("<Size Width=\"" + bitmap.Width + "\" Height=\"" + bitmap.Height + "\" />");
                descriptor.WriteLine("</Image>");

                descriptor.Close();

                // find the JPEG codec, as we'll use it for saving
                ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
                // Takes the first installed encoder whose MIME type is image/jpeg and stops; if
                // none matches, jpegCodec stays null.
                for (int i = 0; i < encoders.Length; i++)
                {
                    ImageCodecInfo encoder = encoders[i];
                    if (encoder.MimeType == "image/jpeg")
                    {
                        jpegCodec = encoder;
                        return;
                    }
                }
            }

            /// <summary>
            /// Stores bitmaps into the appropriate locations
            /// </summary>
            /// <param name="image">(Part of) the image to write to a file</param>
            /// <param name="level">Zoom level of the image to write</param>
            /// <param name="column">Column of the tile to write</param>
            /// <param name="row">Row of the tile to write</param>
            public void WriteImage(Bitmap image, int level, int column, int row)
            {
                // progress is incremented before it is shown, so the first tile reports 1 of the
                // maximum set by Save.
                ImagePyramid.progressDialog.ShowProgress(progress = progress + 1, "Saving Deep Zoom Data", 
                    String.Format(Resource.ProcessingOutOf, progress, ImagePyramid.progressDialog.progressBar.Maximum));

                EncoderParameters encoderParams = new EncoderParameters(1);
                // Every tile is encoded at JPEG quality 80.
                encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 80L);


                // Each level's folder is created on demand; creating an existing directory does
                // nothing.
                string levelPath = Path.Combine(path, level.ToString());
                Directory.CreateDirectory(levelPath);

                // Pumps pending window messages so the progress dialog can repaint while the long
                // tiling loop runs on this thread.
                System.Windows.Forms.Application.DoEvents();

                // Tile files are named column_row.jpg inside the level folder.
                image.Save(Path.Combine(levelPath, column.ToString() + "_" + row.ToString() + ".jpg"), jpegCodec, encoderParams);
            }
        }
    }
}
