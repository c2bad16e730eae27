/*
 * Builds a photo mosaic by comparing each tile of a source bitmap with a shared cache of library
 * thumbnails and drawing the best match into a target bitmap. BuildMosaic locks the source pixels
 * and fills the static thumbLookups cache through getThumbs. It then visits the tiles in an order
 * produced by shifting and XOR-ing an index; for each tile, FindBestMatch gives per-thumb error
 * sums, ThumbLookups.SelectBest makes the choice, and the placement is recorded in an
 * ImageMapList. Redraw repaints the target from that map, can rescale it, and lays the source
 * translucently on top, while Substitute uses the same map to swap a single tile. The phase field
 * tracks how far a build got, and Dispose reports it through the done callback together with the
 * result.
 */
#pragma warning disable 0246, 0108, 1574, 0219, 0169, 0414
namespace ImageEngine {
    using System;
    using System.Windows.Forms;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Drawing.Drawing2D;
    using System.IO;
    using System.Security.Cryptography;
    using System.Management;
    
    
    internal partial class MosaicBuilder : System.IDisposable {
        
        /// <summary>
        /// Runs whether or not BuildMosaic finished. If an exception left sourceBits locked, the
        /// source is unlocked here first. The done callback then receives _returnBitmap, which
        /// stays null until a Redraw result is stored, and the phase reached. Every exception,
        /// including one thrown by the callback, is swallowed.
        /// </summary>
        public void Dispose() {
            try {
                if ((this._sourceBitmap != null)) {
                    try {
                        if ((this.sourceBits != null)) {
                            this._sourceBitmap.UnlockBits(this.sourceBits);
                            // Clearing sourceBits keeps a second Dispose from unlocking the same
                            // bits again.
                            this.sourceBits = null;
                        }
                    }
                    catch {
                    }
                }
                if ((this._doneCallBack != null)) {
                    this._doneCallBack(this._returnBitmap, this.phase);
                }
            }
            catch (System.Exception ex) {
            }
        }
        /// <summary>
        /// This field and lastCrop hold the thumb size and crop of this instance's last cache
        /// build, and getThumbs compares against them. They start at 0 by 0 and NotSet, so a new
        /// builder rebuilds the shared cache on its first BuildMosaic unless it asks for exactly
        /// that size and crop.
        /// </summary>
        System.Drawing.SizeF lastThumbSize = new System.Drawing.SizeF();
        

        ImageEngine.Crop lastCrop = Crop.NotSet;

        /// <summary>
        /// Every MosaicBuilder instance shares this cache. getThumbs replaces it, and Substitute,
        /// Redraw and DrawImage read it, so they work on the thumbs from the last build by any
        /// builder.
        /// </summary>
        static ImageEngine.MosaicBuilder.ThumbLookups thumbLookups = null;
        /// <summary>
        /// BuildMosaic indexes this table by numBits, which is one more than the bit length of the
        /// tile count. The tile loop XORs the chosen mask into the index whenever a set low bit is
        /// shifted out.
        /// </summary>
        private static long[] seqMasks = new long[] {
                0L,
                0L,
                0x3L,
                0x6L,
                0xCL,
                20L,
                0x30L,
                0x60L,
                0xB8L,
                0x110L,
                0x240L,
                0x500L,
                0xCA0L,
                0x1B00L,
                0x3500L,
                0x6000L,
                0xB400L,
                0x12000L,
                0x20400L,
                0x72000L,
                0x90000L,
                0x140000L,
                0x300000L,
                0x600000L,
                0xD80000L,
                0x1200000L,
                0x3880000L,
                0x7200000L,
                0x9000000L,
                0x14000000L,
                0x32800000L,
                0x48000000L,
                0xA3000000L};
        
        /// <summary>
        /// Locked pixel data of the source while BuildMosaic arranges tiles or Substitute searches.
        /// FindBestMatch and the measuring DrawImage read the source through it, so it must be
        /// locked when they run.
        /// </summary>
        private System.Drawing.Imaging.BitmapData sourceBits;
        
        DoneCallbackHandler _doneCallBack = null;

        private System.Drawing.Bitmap _sourceBitmap;
        /// <summary>
        /// Build stage handed to the done callback: 1 while thumbs are prepared, 2 while tiles are
        /// arranged, 3 once the final render has started.
        /// </summary>
        private int phase = 1;
        private System.Drawing.Bitmap _returnBitmap;
        
        /// <summary>
        /// List of thumbs that also keeps the crop mode they were made with, so thumbs that
        /// DrawImage reloads later get the same crop. Each entry's available flag drives the
        /// no-reuse rule in SelectBest.
        /// </summary>
        internal class ThumbLookups : System.Collections.Generic.List<ThumbLookup>
        {

            internal Crop crop;

            private ThumbLookups()
            {
            }

            public ThumbLookups(Crop crop)
            {
                this.crop = crop;
            }

            /// <summary>
            /// Each MosaicThumbLookup still placed in the map has its stored size scaled and its
            /// pixels disposed, so DrawImage later reloads it from file at the new size. Thumbs no
            /// longer in the map are disposed only if they still hold a bitmap, and entries of
            /// other ThumbLookup types are left as they are.
            /// </summary>
            internal void Resize(float scaleX, float scaleY, ImageMapList imageMapList, TorreNex.Progress.ProgressMonitor progressMonitor)
            {
                for (int i = 0; i < this.Count; i++)
                {
                    ImageEngine.MosaicBuilder.MosaicThumbLookup mosaicThumbLookup = base[i] as ImageEngine.MosaicBuilder.MosaicThumbLookup;
                    if (mosaicThumbLookup != null)
                    {
                        if (imageMapList.ContainsThumb(mosaicThumbLookup))
                            mosaicThumbLookup.Resize(scaleX, scaleY, crop);
                        else
                        {
                            if (mosaicThumbLookup.bitmap != null)
                                mosaicThumbLookup.Dispose();
                        }
                    }

                }

                GC.Collect();
            }

            /// <summary>
            /// Marks every thumb free again. This runs after each build, when the cache is reused,
            /// and when SelectBest finds every thumb used.
            /// </summary>
            internal void Reset()
            {
                for (int i = 0; i < this.Count; i++)
                    this[i].available = true;
            }

            /// <summary>
            /// Disposes every thumb's pixels but keeps the entries in the list. DrawImage reloads
            /// from file any thumb whose bitmap is null.
            /// </summary>
            internal void Release()
            {
                for (int i = 0; i < this.Count; i++)
                {
                    ThumbLookup thumbLookup = this[i];
                    thumbLookup.Dispose();
                }
                GC.Collect();
            }


            /// <summary>
            /// With ReuseImages on, the first entry is returned and nothing is marked. Otherwise
            /// the entries are scanned in list order, and the first thumb still available is marked
            /// used and returned. If all are used, every thumb is freed and the first entry is
            /// returned unmarked. Example: with entries for thumbs 4, 7 and 2 and thumb 4 already
            /// used, thumb 7 is chosen and marked. The list must not be empty; FindBestMatch
            /// retries until it has an entry.
            /// </summary>
            internal ErrorNode SelectBest(ErrorList errorList, BuildParams buildParams)
            {
                if (!buildParams.ReuseImages)
                {
                    for (int i = 0; i < errorList.Count; i++)
                    {
                        int index = errorList[i].index;
                        if (this[index].available)
                        {
                            this[index].available = false;
                            return errorList[i];
                        }
                    }
                    Reset();
                }
                return errorList[0];
            }
        }


        /// <summary>
        /// Thumb built from a library image at a requested tile size. Its pixels stay locked as
        /// 32bpp ARGB so FindBestMatch can read them through pix.
        /// </summary>
        internal class MosaicThumbLookup : ThumbLookup
        {
            internal MosaicThumbLookup(System.Drawing.Image image, float width, float height, string url, string site, string title, Crop crop)
            {
                // rw and rh keep the exact float tile size so Resize can scale it and DrawImage
                // can rebuild the thumb. The bitmap itself is one pixel wider and taller than w
                // and h.
                rw = width;
                rh = height;

                int thumbWidth = w+1;
                int thumbHeight = h+1;

                available = true;
                name = url;
                this.title = title;
                this.site = site;
                Rectangle imageRect = new Rectangle(0,0, thumbWidth, thumbHeight);
                Rectangle bitmapRect = new Rectangle(0,0, thumbWidth, thumbHeight);


                // In Crop mode the image is drawn into the rectangle ScaleToFitOver returns, and
                // whatever falls outside the thumb bitmap is clipped. Otherwise the Bitmap(Image,
                // width, height) constructor stretches the whole image to the thumb size.
                if (crop == Crop.Crop)
                {
                    imageRect = TorreNex.Utils.ScaleToFitOver(new Size(image.Width, image.Height), bitmapRect);
                    // The vertical offset becomes two thirds of the one returned, computed as (top
                    // + top) / 3. A top of -30 becomes -20, which moves the image 10 pixels down
                    // and keeps more of its upper part inside the thumb.
                    imageRect = new Rectangle(imageRect.Left, (imageRect.Top + imageRect.Top) / 3, imageRect.Width, imageRect.Height);



                    bitmap = new Bitmap(thumbWidth, thumbHeight);

                    System.Drawing.Graphics graph = System.Drawing.Graphics.FromImage(bitmap);
                    {
                        graph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        graph.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                        graph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                        graph.DrawImage(image, imageRect);
                    }
                    graph.Dispose();

                }
                else
                    bitmap = new Bitmap(image, thumbWidth, thumbHeight);



                // The pixels stay locked for the thumb's whole life. The drawing DrawImage unlocks
                // them only around its GDI+ draw and then locks them again.
                pix = bitmap.LockBits(bitmapRect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            }

            /// <summary>
            /// Scales the stored size, truncating to whole pixels, and drops the pixels so the next
            /// draw reloads the thumb at the new size. Example: rw 33.3 scaled by 2 becomes
            /// (int)66.6 = 66.
            /// </summary>
            internal void Resize(float scaleX, float scaleY, Crop crop)
            {
                rw = (int)(scaleX * rw);
                rh = (int)(scaleY * rh);
                Dispose();
            }
        }

        internal delegate void LogHandler(string message);
        
        private ImageEngine.MosaicBuilder.LogHandler logHandler;
        
        /// <summary>
        /// The add and remove accessors are synchronized on the builder instance. Handlers receive
        /// status and failure messages from thumb building and matching.
        /// </summary>
        internal event LogHandler Log {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.logHandler = ((ImageEngine.MosaicBuilder.LogHandler)(System.Delegate.Combine(this.logHandler, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.logHandler = ((ImageEngine.MosaicBuilder.LogHandler)(System.Delegate.Remove(this.logHandler, value)));
            }
        }
        
        private TorreNex.Progress.ProgressMonitor progressMonitor;
        
        /// <summary>
        /// The handler returns the progress window. A first call with 1 and empty texts obtains
        /// that window so the bar's maximum can be set through Invoke on its thread; later calls
        /// pass the current count and status texts.
        /// </summary>
        internal event TorreNex.Progress.ProgressMonitor ProgressMonitor {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                this.progressMonitor = ((TorreNex.Progress.ProgressMonitor)(System.Delegate.Combine(this.progressMonitor, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                this.progressMonitor = ((TorreNex.Progress.ProgressMonitor)(System.Delegate.Remove(this.progressMonitor, value)));
            }
        }

        internal MosaicBuilder() {
        }

        // Build MosaicBuilder main function starts at this point ...
        internal System.Drawing.Bitmap BuildMosaic(System.Drawing.Bitmap sourceBitmap, System.Drawing.Bitmap bitmap, int numHorTiles, int numVerTiles, ImageEngine.BuildParams buildParams, string source, TorreNex.Thumbs thumbs, ImageEngine.Crop crop, ImageEngine.ImageMapList imageMapList, DoneCallbackHandler doneCallBack) {

            // Requires positive tile counts and a source at least as large as bitmap, because the
            // source is locked over bitmap's full size. The result is Redraw's output. Null is
            // returned when there is no source or no library entry, and an exception is thrown
            // when no thumb could be loaded.
            System.Drawing.Rectangle imageRect;
            System.Drawing.Graphics graph;
            int xBegin, yBegin;
            float i, j;
            int x, y;
            ErrorList errorList;
            ErrorNode node;
            ColorRGBI matchError;

            if (sourceBitmap == null)
            {
                return null;
            }

            if (thumbs.Count == 0)
            {
                return null;
            }

            _sourceBitmap = sourceBitmap;
            _doneCallBack = doneCallBack;
            _returnBitmap = null;

            // The integer tile size is rounded down and widened by one pixel, so neighbouring
            // tiles overlap instead of leaving gaps. The float size is exact and is used for the
            // map outlines. For a 1000 pixel width and 30 columns, 1000/30 = 33 gives tiles 34
            // wide, while the float width is 33.33.
            System.Drawing.Size ThumbSize = new System.Drawing.Size(bitmap.Width / numHorTiles + 1, bitmap.Height / numVerTiles + 1);
            System.Drawing.SizeF ThumbSizeF = new System.Drawing.SizeF(bitmap.Width / (float)numHorTiles, bitmap.Height / (float)numVerTiles);

            // The source stays locked from here until the tile loop ends. If an exception escapes
            // in between, Dispose unlocks it.
            lock (sourceBitmap)
            {
                sourceBits = sourceBitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            }


            // Rebuilds the shared cache only when the tile size or crop has changed; otherwise it
            // just frees every thumb.
            getThumbs(ThumbSizeF, source, thumbs, crop);
            if (thumbLookups.Count == 0)
            {
                throw new Exception("Can't build mosaic. Image Library is empty.");
            }

            int numTiles = numHorTiles * numVerTiles;

            // numBits ends one above the bit length of numTiles. For 12 tiles, binary 1100, the
            // loop shifts four times, so numBits is 5 and seqMasks[5] is used.
            int index = 1;
            int numBits = 1;
            int nm = numTiles;
            while (nm > 0)
            {
                numBits++;
                nm = nm >> 1;
            }

            int seqMask = (int)seqMasks[numBits];

            int count = 0;
            int wi = bitmap.Width;
            int hi = bitmap.Height;
            // Marks the arranging stage, so a failure from here on reaches the callback as phase
            // 2.
            phase = 2;

            if ((this.progressMonitor != null))
            {
                TorreNex.Progress s = this.progressMonitor(1, string.Empty, string.Empty);
                s.Invoke(new EventHandler(delegate { s.progressBar.Maximum = numTiles; }));
            }


            graph = Graphics.FromImage(bitmap);

            // Each step shifts the index right and XORs in the mask when a 1 bit was shifted out,
            // and the loop stops when the index is 1 again. Indices above numTiles are skipped,
            // and index numTiles stands for tile 0, because the index never reaches 0 while the
            // mask is non-zero. With one tile the mask is 0x3 and the index runs 3, 2, 1: 3 and 2
            // are skipped, and 1 places tile 0.
            do {

                if((index & 1) != 0)
                    index = (index >> 1) ^ seqMask;
                else
                    index = (index >> 1);

                if (index > numTiles)
                    continue;

                count++;

                int tileIndex = (index == numTiles) ? 0 : index;
                
                // Tiles are numbered row by row. With 10 columns, tile 23 is column 3 of row 2.
                int pieceX = tileIndex % numHorTiles;
                int pieceY = tileIndex / numHorTiles;

                // Positions are computed in floats so rounding does not build up along a row. The
                // pixel work uses the truncated x and y, while the map keeps the exact corners.
                i = pieceX * (float)wi / numHorTiles;
                j = pieceY * (float)hi / numVerTiles;

                x = (int)i;
                y = (int)j;

                errorList = FindBestMatch(sourceBitmap, x, y, ThumbSize);
                node = thumbLookups.SelectBest(errorList, buildParams);

                // Measures the chosen thumb's colour offset against the tile and draws it tinted
                // by that offset.
                matchError = DrawImage(bitmap, thumbLookups[node.index], x, y, ThumbSize, graph, buildParams);

                // The entry keeps the thumb, the full error list and the tint, so Redraw and
                // Substitute can repaint the tile without searching again. Its corners run
                // clockwise from the top-left.
                imageMapList.Add(new ImageMapInfo(thumbLookups[node.index].name, thumbLookups[node.index].site, thumbLookups[node.index].title, new System.Drawing.PointF[]{new System.Drawing.PointF(i, j), 
                    new System.Drawing.PointF(i + ThumbSizeF.Width, j), new System.Drawing.PointF(i + ThumbSizeF.Width, j + ThumbSizeF.Height), new System.Drawing.PointF(i, j + ThumbSizeF.Height)}, thumbLookups[node.index], errorList, matchError));

                if ((this.progressMonitor != null))
                {
                    this.progressMonitor(count, "Phase 2 of 3 (Arranging images)", "Processing tile " + count + " of " + numTiles);
                }
            }
            while (index != 1);
            graph.Dispose();

            // Unlocking here and clearing sourceBits keep Dispose from unlocking a second time.
            // Reset frees every thumb so a later Substitute can choose from the whole library.
            sourceBitmap.UnlockBits(sourceBits);
            sourceBits = null;
            thumbLookups.Reset();

            // The sort sets the order in which Redraw paints tiles, and so which tile's pixel ends
            // up in the one-pixel overlaps.
            imageMapList.Sort(new Comparison<ImageMapInfo>(imageMapList.Compare));

            System.GC.Collect();
            // A null clip makes Redraw repaint the whole target from the map and rescale it if
            // buildParams asks for a new size. Its result is also what Dispose passes to the done
            // callback.
            _returnBitmap = Redraw(ref sourceBitmap, ref bitmap, imageMapList, buildParams, null);
            System.GC.Collect();

            return _returnBitmap;
        }
        
        /// <summary>
        /// Sums a colour error between the source area at tileX, tileY and every available thumb,
        /// adding one list entry per thumb. Source and thumb are both read as 4-byte pixels. The
        /// source pointer restarts each row from the stride, while the thumb pointer runs straight
        /// on and skips the columns beyond j; this works because 32bpp rows have no padding. With a
        /// 34 pixel thumb and a tile starting 20 pixels from the right edge, j is 20 and 14 thumb
        /// pixels are skipped per row.
        /// </summary>
        private unsafe ErrorList FindBestMatch(System.Drawing.Bitmap sourceBitmap, int tileX, int tileY, System.Drawing.Size ThumbSize) {
            
            ColorRGBI matchError = new ColorRGBI();
            ErrorList errorList = new ErrorList();

            for (int idx = 0; idx < thumbLookups.Count; idx++) {
                if (!thumbLookups[idx].available)
                    continue;

                matchError.Clear();

                try {
                    ColorBGRA* pix2 = (ColorBGRA*)thumbLookups[idx].pix.Scan0;
                    byte* pix1 = (byte*)sourceBits.Scan0;
                    // Columns past the source's right edge and rows past its bottom edge are not
                    // compared. Tiles on the last row and column are matched only on the part that
                    // lies inside the image; the rest of each thumb row is skipped.
                    int j = Math.Min(ThumbSize.Width, sourceBitmap.Width - tileX);
                    for (int l = 0; l < ThumbSize.Height; l++) {
                        if (l + tileY >= sourceBitmap.Height)
                            continue;
                        ColorBGRA* pix1Tmp = (ColorBGRA*)&pix1[((l + tileY) * sourceBits.Stride) + (tileX * 4)];
                        for (int k = 0; k < j; k++) {
                            matchError.Accumulate(pix1Tmp->c, pix2->c);
                            pix1Tmp++;
                            pix2++;
                        }
                        pix2 += thumbLookups[idx].pix.Width - j;
                    }
                }
                catch (System.Exception _exp) {
                    // A thumb whose read throws is logged and left out of the list instead of
                    // ending the search.
                    if((this.logHandler != null))
                    {
                        this.logHandler(_exp.Message);
                    }
                    continue;
                }
                errorList.Accumulate(matchError, idx);
            }

            // When no thumb was available, all are freed and the search runs again, so SelectBest
            // always receives at least one entry.
            if (errorList.Count == 0) {
                thumbLookups.Reset();
                return FindBestMatch(sourceBitmap, tileX, tileY, ThumbSize);
            }
            return errorList;
        }
        
        /// <summary>
        /// Measures the tile's mean colour offset between source and thumb as FindBestMatch
        /// accumulates it, scales it by AdjustHue percent, draws the thumb tinted by it and returns
        /// it for the map.
        /// </summary>
        private unsafe ColorRGBI DrawImage(System.Drawing.Bitmap bitmap, ThumbLookup thumb, int X, int Y, System.Drawing.Size ThumbSize, System.Drawing.Graphics gx, ImageEngine.BuildParams buildParams) {
            ColorRGBI matchError = new ColorRGBI();
            ColorBGRA* pix2 = (ColorBGRA*)thumb.pix.Scan0;
            byte* pix1 = (byte*)sourceBits.Scan0;
            int j = Math.Min(ThumbSize.Width, _sourceBitmap.Width - X);
            for (int l = 0; l < ThumbSize.Height; l++) {
                if (l + Y >= _sourceBitmap.Height)
                    continue;
                ColorBGRA* pix1Tmp = (ColorBGRA*)&pix1[((l + Y) * sourceBits.Stride) + (X * 4)];
                for (int k = 0; k < j; k++) {
                    matchError.Accumulate(pix1Tmp->c, pix2->c);
                    pix1Tmp++;
                    pix2++;
                }
                pix2 += thumb.pix.Width - j;
            }
            matchError.Normalize();
            // The offset is scaled as a percentage. A normalized red offset of 40 with AdjustHue
            // 50 becomes 40 * 50 / 100 = 20, and AdjustHue 0 leaves the thumb untinted.
            matchError.R = matchError.R * buildParams.AdjustHue / 100;
            matchError.G = matchError.G * buildParams.AdjustHue / 100;
            matchError.B = matchError.B * buildParams.AdjustHue / 100;
            // The build draws at buildParams.Transparency, but Redraw then repaints every tile at
            // 255 under a source overlay, so this alpha only shows until that render.
            DrawImage(bitmap, X, Y, ThumbSize, thumb, matchError, gx, buildParams.Transparency);
            return matchError;
        }

        /// <summary>
        /// Every thumb enters with its pixels locked. They are unlocked for the GDI+ draw and
        /// locked again before returning, so FindBestMatch can keep reading pix.
        /// </summary>
        private void DrawImage(System.Drawing.Bitmap bitmap, int X, int Y, System.Drawing.Size ThumbSize, ThumbLookup thumb, ColorRGBI matchError, System.Drawing.Graphics gx, int transparency)  {

            System.Drawing.Imaging.BitmapData data;
            
            // Locking on the target bitmap serializes draws from any threads that share the same
            // bitmap object.
            lock (bitmap) {
                
                // The thumb is tinted by the stored error, added to each channel and clamped: an R
                // of 51 adds 51 to red. (A colour-matrix translation would do the same on Windows,
                // but libgdiplus wraps results below 0.) Alpha is scaled by transparency / 255, so a
                // value of 255 draws the thumb fully opaque.
                float _alpha = transparency / 255f;
                float[][] Filtrice = 
                {
                    new float[] {1, 0, 0, 0, 0},
                    new float[] {0, 1, 0, 0, 0},
                    new float[] {0, 0, 1, 0, 0},
                    new float[] {0, 0, 0, _alpha, 1},
                    new float[] {0, 0, 0, 0, 1}
                };
                
                ColorMatrix _CM = new ColorMatrix(Filtrice);
                ImageAttributes _attrib = new ImageAttributes();
                _attrib.SetColorMatrix(_CM);
                
                // A thumb with no bitmap is reloaded from its file at rw by rh with the library's
                // crop (a builder made for a Resize or Redraw has no lastCrop of its own), drawn once
                // and disposed again. Only one such reloaded thumb is held at a time.
                bool tmpBitmapJustCreated = (thumb.bitmap == null);

                if (tmpBitmapJustCreated)
                {
                    // The temporary file image can be disposed at the end of the block, because
                    // the MosaicThumbLookup has already drawn it into a bitmap of its own.
                    using(Bitmap tmpBitmap = new Bitmap(TorreNex.Utils.UrlToFilename(thumb.name)))
                    {
                        MosaicThumbLookup tmLookup = new MosaicThumbLookup(tmpBitmap, thumb.rw, thumb.rh, thumb.name, thumb.site, thumb.title, thumbLookups.crop);
                        thumb.bitmap = tmLookup.bitmap;
                        thumb.pix = tmLookup.pix;
                    }

                }

                // The thumb is drawn at its own bitmap size at X, Y, not scaled to ThumbSize.
                System.Drawing.Rectangle rectD = new Rectangle(X, Y, thumb.bitmap.Width, thumb.bitmap.Height);
                // GDI+ cannot draw a bitmap while its bits are locked, so the lock is released for
                // the draw and taken again right after.
                thumb.bitmap.UnlockBits(thumb.pix);
                

                gx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                gx.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                gx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                // The tinted copy is disposed right after drawing. The image attributes only apply
                // the alpha.
                using (Bitmap tinted = CollageBuilder.Tint(thumb.bitmap, matchError))
                    gx.DrawImage(tinted, rectD, 0, 0, thumb.bitmap.Width, thumb.bitmap.Height, GraphicsUnit.Pixel, _attrib);
                _attrib.Dispose();

                thumb.pix = thumb.bitmap.LockBits(new System.Drawing.Rectangle(0, 0, thumb.bitmap.Width, thumb.bitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);

                
                if (tmpBitmapJustCreated)
                {
                    thumb.Dispose();
                }
            }
        }
        
        /// <summary>
        /// Replaces one map entry with a freshly chosen thumb and repaints only its area. Drawing
        /// is clipped to the entry's bounding rectangle: the source and every other tile touching
        /// it are repainted with their stored tint, then the best available thumb for the area is
        /// drawn. The entry is swapped in the map, and with ReuseImages off the new thumb is marked
        /// used. item and its points must be set, since its corners are read directly.
        /// </summary>
        public void Substitute(System.Drawing.Bitmap sourceBitmap, System.Drawing.Bitmap bitmap, ImageEngine.ImageMapList imageMapList, ImageEngine.ImageMapInfo item, ImageEngine.BuildParams buildParams) {
            
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            
            System.Drawing.RectangleF rectBitmap = new System.Drawing.RectangleF(0, 0, bitmap.Width, bitmap.Height);


            lock (sourceBitmap)
            {
                System.Drawing.Graphics graph = System.Drawing.Graphics.FromImage(bitmap);
                {
                    graph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    graph.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                    graph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                    // reset clipping area
                    if ((item != null) && (item.points != null))
                    {
                        rectBitmap = TorreNex.Utils.BoundingRectF(item.points);
                        graph.Clip = new Region(rectBitmap);
                    }

                    // draw source image
                    graph.DrawImage(sourceBitmap, 0, 0);

                    // draw all images taht intersect with clip
                    foreach (ImageMapInfo ii in imageMapList)
                    {
                        System.Drawing.RectangleF rect = TorreNex.Utils.BoundingRectF(ii.points);

                        if ((ii.points != null) && !(TorreNex.Utils.RectsCross(rectBitmap, rect)))
                            continue;

                        // The entry being replaced is still in the list, so it is skipped to keep
                        // its old thumb off the target.
                        if(ii != item)
                            DrawImage(bitmap, (int)rect.X, (int)rect.Y, new Size((int)rect.Width, (int)rect.Height), ii.thumbLookup, ii.error, graph, buildParams.Transparency);
                    }

                    // draw new image
                    int actualX = (int)item.points[0].X;
                    int actualY = (int)item.points[0].Y;

                    // Size comes from the opposite corners, point 0 at the top-left and point 2 at
                    // the bottom-right, as BuildMosaic and Redraw store them.
                    int actualWidth = (int)((item.points [2]).X - (item.points [0]).X);
                    int actualHeight = (int)((item.points [2]).Y - (item.points [0]).Y);

                    Size size = new Size(actualWidth, actualHeight);

                    // The source is locked over its own full size only for the search, because
                    // FindBestMatch reads through sourceBits. It is unlocked before drawing.
                    sourceBits = sourceBitmap.LockBits(new System.Drawing.Rectangle(0, 0, sourceBitmap.Width, sourceBitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);

                    ErrorList errorList = FindBestMatch(sourceBitmap, actualX, actualY, size);
                    ErrorNode errorNode = thumbLookups.SelectBest(errorList, buildParams);

                    sourceBitmap.UnlockBits(sourceBits);

                    ThumbLookup thumb = thumbLookups[errorNode.index];

                    ColorRGBI imageError = errorNode.error.Clone();
                    // The tint is the chosen entry's normalized error, without the AdjustHue
                    // scaling the build applies.
                    imageError.Normalize();

                    DrawImage(bitmap, actualX, actualY, size, thumb, imageError, graph, buildParams.Transparency);

                    // The new entry is appended at the end, not placed in the sorted order
                    // BuildMosaic set up.
                    imageMapList.Remove(item);
                    imageMapList.Add(new ImageMapInfo(thumb.name, thumb.site, thumb.title, new System.Drawing.PointF[]{new System.Drawing.PointF(actualX, actualY),
                        new System.Drawing.PointF(size.Width + actualX, actualY), new System.Drawing.PointF(size.Width + actualX, size.Height + actualY), new System.Drawing.PointF(actualX, size.Height + actualY)}, thumb, imageError));

                    if (!buildParams.ReuseImages)
                        thumb.available = false;
                }
                graph.Dispose();
            }
            // Clearing sourceBits stops Dispose from unlocking the source that was already
            // unlocked above.
            sourceBits = null;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }
        
        /// <summary>
        /// Repaints a target from the map in three layers. The source is drawn stretched over the
        /// target, each tile inside the clip is drawn fully opaque with its stored tint, and the
        /// source is drawn again on top at alpha (255 - Transparency) / 255. If the target size in
        /// buildParams differs, a new target is first made from the source at that size and the map
        /// and thumbs are scaled to it. Any exception is shown in a message box and yields null.
        /// </summary>
        public System.Drawing.Bitmap Redraw(ref System.Drawing.Bitmap sourceBitmap, ref System.Drawing.Bitmap bitmap, ImageEngine.ImageMapList imageMapList, ImageEngine.BuildParams buildParams, System.Drawing.PointF[] regionClip) 
        {
            System.Drawing.Bitmap _returnValue;
        
            try 
            {
                int progress;
                bool scaled;
                Bitmap bitmapTmp;
                int taskCount;

                scaled = false;

                // -1 means keep the current size, and the resolved value is written back into
                // buildParams.
                if (buildParams.TargetWidth == -1)
                    buildParams.TargetWidth = bitmap.Width;
                if (buildParams.TargetHeight == -1)
                    buildParams.TargetHeight = bitmap.Height;

                taskCount = imageMapList.Count;

                progress = 0;

                if ((this.progressMonitor != null))
                {
                    TorreNex.Progress s = this.progressMonitor(1, string.Empty, string.Empty);
                    s.Invoke(new EventHandler(delegate { s.progressBar.Maximum = taskCount; }));
                }

                if ((buildParams.TargetWidth != bitmap.Width) || (buildParams.TargetHeight != bitmap.Height))
                {
                    scaled = true;

                    // Scale factors. A 1000 pixel target redrawn at TargetWidth 3000 gives si = 3,
                    // and every map corner and thumb size is multiplied by it.
                    float si = (float)buildParams.TargetWidth / bitmap.Width;
                    float sj = (float)buildParams.TargetHeight / bitmap.Height;

                    // All cached thumb pixels are dropped before the large target is allocated.
                    // DrawImage reloads each thumb from file at its scaled size.
                    thumbLookups.Release();
                    GC.Collect();
                    GC.Collect();

                    bitmapTmp = null;

                    try
                    {
                        int newW = Convert.ToInt32(bitmap.Width * si);
                        int newH = Convert.ToInt32(bitmap.Height * sj);

                        // We're not supposed to be "halfway freed", but we have no other choice :-( because we need a lot of memory :-)).
                        TorreNex.TorreNex.instance.ReleaseTargetBitmap();
                        
                        // The new target starts as the source stretched to the new size. It also
                        // becomes the application's target bitmap and _returnBitmap.
                        bitmapTmp = new System.Drawing.Bitmap(sourceBitmap, new System.Drawing.Size(newW, newH));
                        System.Drawing.Imaging.BitmapData bitmapTmpData = bitmapTmp.LockBits(new System.Drawing.Rectangle(0, 0, bitmapTmp.Width, bitmapTmp.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                        bitmapTmp.UnlockBits(bitmapTmpData);

                        TorreNex.TorreNex.instance.targetBitmap = this._returnBitmap = bitmapTmp;


                    }
                    catch
                    {
                        if ((bitmapTmp != null))
                        {
                            bitmapTmp.Dispose();
                        }
                        bitmapTmp = null;
                    }

                    // If allocation failed, the user is told the image is too large and the
                    // unscaled target is returned unchanged.
                    if ((bitmapTmp == null))
                    {
                        TorreNex.TorreNex.ShowMessage(TorreNex.Resource.Error2LargeImage, TorreNex.Resource.TorreNex, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        return bitmap;
                    }

                    // bitmap is a ref parameter, so the caller's variable now holds the scaled
                    // target.
                    bitmap = bitmapTmp;
                    GC.Collect();
                    imageMapList.Resize(si, sj);
                    // The map is scaled first because ThumbLookups.Resize asks it which thumbs are
                    // still placed.
                    thumbLookups.Resize(si, sj, imageMapList, this.progressMonitor);
                }

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            
            
                System.Drawing.RectangleF rectBitmap = new System.Drawing.RectangleF(0, 0, bitmap.Width, bitmap.Height);

                lock (sourceBitmap) 
                {
                    // From here on, a failure reaches the done callback as phase 3.
                    phase = 3;
                    System.Drawing.Graphics graph = System.Drawing.Graphics.FromImage(bitmap);

                    graph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    graph.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                    graph.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                    // reset clipping area
                    if (regionClip != null)
                    {
                        rectBitmap = TorreNex.Utils.BoundingRectF(regionClip);
                        graph.Clip = new Region(rectBitmap);
                    }

                    // draw source image
                    graph.DrawImage(sourceBitmap, 0, 0, bitmap.Width, bitmap.Height);

                    // draw all images taht intersect with clip
                    foreach (ImageMapInfo ii in imageMapList)
                    {
                        // Progress counts every entry, including those skipped by the clip, so it
                        // ends at imageMapList.Count.
                        if ((this.progressMonitor != null))
                            this.progressMonitor(++progress, TorreNex.Resource.Phase3of3finalRender, string.Format(TorreNex.Resource.ProcessingOutOf, progress, imageMapList.Count));

                        if ((regionClip != null) && !(TorreNex.Utils.RectsCross(rectBitmap, TorreNex.Utils.BoundingRectF(ii.points))))
                        {
                            continue;
                        }

                        System.Drawing.RectangleF rect = new System.Drawing.RectangleF(ii.points[0].X, ii.points[0].Y, ii.points[2].X - ii.points[0].X, ii.points[2].Y - ii.points[0].Y);
                        // Tiles are drawn at alpha 255 here; the requested transparency comes from
                        // the source overlay drawn afterwards.
                        DrawImage(bitmap, (int)rect.X, (int)rect.Y, new System.Drawing.Size((int)rect.Width, (int)rect.Height), ii.thumbLookup, ii.error, graph, 255);
                    }

                    // add transparency to source image
                    float alpha = (255 - buildParams.Transparency) / 255f;
                    // With Transparency 200 the overlay alpha is 55/255, about 0.22, so the tiles
                    // show through strongly. Transparency 0 covers them with the opaque source,
                    // and 255 leaves them uncovered.
                    float[][]Filtrice = {
                        new float[] {
                                1,
                                0,
                                0,
                                0,
                                0},
                        new float[] {
                                0,
                                1,
                                0,
                                0,
                                0},
                        new float[] {
                                0,
                                0,
                                1,
                                0,
                                0},
                        new float[] {
                                0,
                                0,
                                0,
                                alpha,
                                1},
                        new float[] {
                                0,
                                0,
                                0,
                                0,
                                1}};
            
                    ColorMatrix _CM = new ColorMatrix(Filtrice);
                    ImageAttributes _attrib = new ImageAttributes();
                    _attrib.SetColorMatrix(_CM);

                    // The overlay maps the whole source onto the whole target, so it lines up with
                    // a rescaled target too.
                    graph.DrawImage(sourceBitmap, new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), 0, 0, sourceBitmap.Width, sourceBitmap.Height, GraphicsUnit.Pixel, _attrib);
                    _attrib.Dispose();
                    graph.Dispose();

                }
            
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            
                // After a rescale, the thumbs and the map's error lists are released once the
                // render is done. The scaled thumbs are not kept for later use.
                if (scaled) 
                {
                    thumbLookups.Release();
                    imageMapList.ReleaseErrorLists();
                }



                _returnValue = bitmap;

            }
            catch (System.Exception _ex)
            {
                TorreNex.TorreNex.ShowMessage(_ex.Message);
                _returnValue = null;
            }

            return _returnValue;
        }
        
        /// <summary>
        /// Fills the shared cache with one thumb per readable library file at the given size and
        /// crop. When a cache exists and size and crop match this instance's last build, it only
        /// frees every thumb. Missing or unreadable files are skipped, so the cache can hold fewer
        /// entries than the library; BuildMosaic throws when it ends up empty.
        /// </summary>
        private void getThumbs(System.Drawing.SizeF ThumbSize, string source, TorreNex.Thumbs thumbs, Crop crop) {

            if ((thumbLookups == null) || (lastThumbSize.Width != ThumbSize.Width) || (lastThumbSize.Height != ThumbSize.Height) || (lastCrop != crop)) {
                lastThumbSize.Width = ThumbSize.Width;
                lastThumbSize.Height = ThumbSize.Height;
                lastCrop = crop;

                thumbLookups = new ThumbLookups(crop);

                if((this.logHandler != null))
                {
                    this.logHandler("Building thumbnails.");
                }

                for (int i = 0; i < thumbs.Count; i++) {
                    if (!System.IO.File.Exists(thumbs[i].name))
                        continue;


                    // The reported number is the 0-based library position, so it jumps over
                    // missing files.
                    if ((this.progressMonitor != null))
                        this.progressMonitor(i, "Phase 1 of 3 (Preparing image library)", "Processing image " + i + " out of " + thumbs.Count + " (" + System.IO.Path.GetFileName(thumbs[i].UrlOrFileName) + ")");
                    System.IO.Stream stream = null;
                    System.Drawing.Image bitmap = null;
                    try {
                        stream = System.IO.File.OpenRead(thumbs[i].name);
                        bitmap = System.Drawing.Image.FromStream(stream);
                    }
                    catch {
                        // On a failed load only the stream needs closing, because no image was
                        // created.
                        if (stream != null)
                            stream.Close();
                        continue;
                    }

                    string url = thumbs[i].UrlOrFileName;
                    string title = thumbs[i].title;
                    string site = thumbs[i].site;
                    // The constructor draws the image into a bitmap of its own, so the library
                    // image and its stream can be released right after.
                    MosaicThumbLookup thumbLookup = new MosaicThumbLookup(bitmap, ThumbSize.Width, ThumbSize.Height, url, site, title, crop);
                    // The image reads from its stream until the thumb has been drawn from it.
                    bitmap.Dispose();
                    stream.Close();
                    thumbLookups.Add(thumbLookup);
                    if (!thumbLookup.available && (this.logHandler != null)) {
                        this.logHandler("Failed to create bitmap: " + System.IO.Path.GetFileName(thumbs[i].name));
                    }
                }
                if((this.logHandler != null))
                {
                    this.logHandler("Found " + thumbs.Count + " suitable files");
                }
            }
            else {
                // The cached thumbs are kept and only made available again.
                thumbLookups.Reset();
            }
        }
    }

    // end of file
}
