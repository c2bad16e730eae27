/*
 * Draws a set of image files into one new bitmap and records where each one landed. Build
 * allocates a target bitmap of the requested size, locks it once as 24bpp RGB as a size check,
 * then draws each lookup's file scaled into the rectangle between its first and third corner
 * points and adds a matching ImageMapInfo. Progress goes through the ProgressMonitor event: one
 * first call to get the Progress form and set its maximum, then one call per tile. Build stores
 * the done callback and its result, and Dispose later passes that result to the callback with 3 as
 * its second argument.
 */
using System;
using System.IO;
using System.Drawing; 
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Collections.Generic;

using TorreNex;

namespace ImageEngine
{
    class AutoBuilder : IDisposable
    {
        /// <summary>
        /// Backing delegate for the event below; it stays null until a handler is added, which is
        /// why Build checks it before every call.
        /// </summary>
        private Progress.ProgressMonitor progressMonitor;
        internal event Progress.ProgressMonitor ProgressMonitor {
            // Synchronized accessors lock the instance, so two threads subscribing or
            // unsubscribing at once cannot lose a handler while the delegates are combined.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                progressMonitor = (Progress.ProgressMonitor)System.Delegate.Combine(progressMonitor, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                progressMonitor = (Progress.ProgressMonitor)System.Delegate.Remove(progressMonitor, value);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Set by Build; Dispose calls it only if a Build has run with a non-null callback.
        /// _returnBitmap keeps the last bitmap Build returned successfully and stays null
        /// otherwise.
        /// </summary>
        DoneCallbackHandler _doneCallBack = null;
        Bitmap _returnBitmap;
        public void Dispose()
        {
            try
            {
                // Any exception thrown by the callback is swallowed, so Dispose itself never
                // throws.
                if (_doneCallBack != null) _doneCallBack(_returnBitmap, 3);
            }
            catch{}
        }

        #endregion
        internal class ImageLookups : List<ThumbLookup>
        {
            internal void Release()
            {
                for (int i = 0; i < this.Count; i++)
                {
                    // Only entries that still hold a bitmap are disposed; the entries stay in the
                    // list.
                    if (this[i].bitmap != null) this[i].Dispose();
                }
                // Forces a garbage collection right after the bitmaps are disposed.
                GC.Collect();
            }
        }
        internal Bitmap Build(ImageLookups imageLookups, ref Bitmap targetBitmap, BuildParams buildParams, TorreNex.Thumbs images, ImageMapList imageMapList, DoneCallbackHandler doneCallBack)
        {
            _doneCallBack = doneCallBack;

            if (progressMonitor != null)
            {
                // The first monitor call, with 1 and empty texts, returns the Progress form; its
                // maximum is set through Invoke so the change runs on the thread that owns the
                // form.
                Progress p = progressMonitor(1, string.Empty, string.Empty);
                p.Invoke((System.EventHandler) delegate(object sender, EventArgs e) { p.progressBar.Maximum = imageLookups.Count; });
            }

            try
            {
                // The new bitmap is locked and unlocked over its whole area as a size check: if
                // either the allocation or the lock throws, the catch resets the ref argument to
                // null and the user sees the too-large message.
                targetBitmap = new Bitmap( buildParams.TargetWidth, buildParams.TargetHeight);
                BitmapData bitmapData = targetBitmap.LockBits(new Rectangle(0,0,targetBitmap.Width,targetBitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                targetBitmap.UnlockBits(bitmapData);
            }
            catch {
                if (targetBitmap != null) targetBitmap.Dispose();
                targetBitmap = null;
            }
            if (targetBitmap == null)
            {
                TorreNex.TorreNex.ShowMessage(Resource.Error2LargeImage,
                    Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            // These quality settings apply to every scaled DrawImage in the loop below.
            Graphics graphics = Graphics.FromImage(targetBitmap);
            graphics.SmoothingMode = SmoothingMode.HighQuality;
            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            try
            {
                int count = 0;
                foreach (ThumbLookup thumbLookup in imageLookups)
                {
                    count++;
                    if (progressMonitor != null)
                        progressMonitor(count, Resource.RenderingImages, 
                            string.Format(Resource.ProcessingOutOf, count, imageLookups.Count));

                    // Width and height are the difference between corner 2 and corner 0; for
                    // example, corners (10,20) and (74,68) give a 64×48 rectangle at (10,20).
                    RectangleF rect = new RectangleF(
                        thumbLookup.points[0].X,
                        thumbLookup.points[0].Y,
                        thumbLookup.points[2].X - thumbLookup.points[0].X,
                        thumbLookup.points[2].Y - thumbLookup.points[0].Y);

                    string filename = Utils.UrlToFilename(thumbLookup.name);
                    // The file is opened from disk and disposed as soon as it has been drawn, so
                    // the image is not held for the rest of the loop.
                    using (System.Drawing.Image image = System.Drawing.Image.FromFile(filename))
                    {
                        graphics.DrawImage(image, rect);
                    }

                    // One map entry per drawn tile, in the same order as the lookups, each with a
                    // new ColorRGBI.
                    imageMapList.Add(new ImageMapInfo(thumbLookup.name,
                            thumbLookup.site, thumbLookup.title, thumbLookup.points, thumbLookup, new ColorRGBI()));
                }
            }
            finally
            {
                // The Graphics is released even when a file fails to load. In that case the
                // exception reaches the caller and _returnBitmap is not updated.
                graphics.Dispose();
            }
            // Stored so Dispose can hand this same bitmap to the done callback.
            return _returnBitmap = targetBitmap;
        }
    }
}
