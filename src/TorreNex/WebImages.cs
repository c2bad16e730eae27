/*
 * Downloads images from Flickr and Photobucket into the project's thumbnail list on worker
 * threads. GetFlickrImages and GetPhotobucketImages show an options dialog, keep it in a static
 * field, create a Progress dialog shared with the main form, and start one of the Get...Files
 * methods on a new thread. Each of those methods reads the static options, pages through search
 * results, fetches each image with getWebImage(Thumb), adds it with thumbs.SelectAdd, and ends by
 * saving the project and calling ThreadFinished. CheckPresent and GetWebImages fetch again the
 * files of an existing project that are missing on disk. Because the fields are static, they hold
 * the state of whichever run started last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using Photobucket;

namespace TorreNex
{
    class WebImages
    {
        /// <summary>
        /// Assigned on the UI thread before the worker thread starts; the workers only read them.
        /// </summary>
        static FlickrOptions flickrOptions = null;
        static PhotobucketOptions photobucketOptions = null;
        /// <summary>
        /// Collects the URLs that getWebImage(Thumb) failed to fetch, each followed by a newline.
        /// GetWebImages shows this list in its warning and then empties it.
        /// </summary>
        static string failedImages = string.Empty;
        /// <summary>
        /// Also stored on TorreNex.instance.progressDialog, so the worker and the main form use the
        /// same dialog.
        /// </summary>
        static Progress progressDialog = null;

        /// <summary>
        /// Worker thread body for a keyword search, or for recent photos when no keywords are
        /// given. It needs flickrOptions and progressDialog to be set before it starts.
        /// </summary>
        static void GetFlickrKeyWordFiles()
        {
            try
            {
                MessageBoxManager.Localize();
                FlickrNet.Photos foundPhotos = null;

                progressDialog.ShowProgress(0, Resource.InfoConnectingFlickr, Resource.InfoConnecting);
                FlickrNet.Flickr flickr = new FlickrNet.Flickr(flickrOptions.ApiKey);
                FlickrNet.PhotoSearchOptions options = new FlickrNet.PhotoSearchOptions(null, flickrOptions.KeyWords);
                // Requests at most 500 photos per page; for example, a Count of 1200 asks for 500
                // each time, and the loop ends once 1200 new images have been added.
                options.PerPage = Math.Min(500, flickrOptions.Count);

                int imagesLoaded = 0;
                // remaining drops only when a new image downloads successfully, so skipped
                // duplicates, private photos and failed downloads all cause further pages to be
                // requested.
                for (int remaining = flickrOptions.Count, page = 0; remaining > 0; page++)
                {
                    // The first request uses page 0, and each pass of the loop moves to the next
                    // page.
                    options.Page = page;

                    try
                    {
                        // With empty keywords the recent-photos call is used instead, with the
                        // same page size and page number.
                        if (!string.IsNullOrEmpty(flickrOptions.KeyWords))
                        {
                            progressDialog.ShowProgress(1, Resource.InfoConnected,
                                    string.Format(Resource.SearchingFlickrFor, flickrOptions.KeyWords));
                            foundPhotos = flickr.PhotosSearch(options);
                        }
                        else
                        {
                            progressDialog.ShowProgress(1, Resource.InfoConnected, Resource.SearchingFlickrForRecent);
                            foundPhotos = flickr.PhotosGetRecent(options.PerPage, page);
                        }
                    }
                    catch (Exception ex)
                    {
                        // If a search fails on any page, the whole run ends: the UI is released
                        // and the error is shown, but SaveProject is skipped for images added on
                        // earlier pages.
                        TorreNex.instance.ThreadFinished(null, 0);

                        TorreNex.ShowMessage(ex.Message, Resource.TorreNex,
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    // An empty page ends the paging. If nothing has been loaded yet, a warning is
                    // shown and the method returns without saving; otherwise it goes on to the
                    // save below.
                    if (foundPhotos.PhotoCollection.Length == 0)
                    {
                        remaining = 0;
                        if (imagesLoaded == 0)
                        {
                            TorreNex.instance.ThreadFinished(null, 0);

                            TorreNex.ShowMessage(string.Format(Resource.NoImagesWithTags, flickrOptions.KeyWords),
                                Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }
                    }

                    foreach (FlickrNet.Photo photo in foundPhotos.PhotoCollection)
                    {
                        try
                        {
                            string url = string.Empty;
                            // ImageSize picks the URL variant: 1 gives the thumbnail, 3 medium, 4
                            // large, and any other value the small size.
                            switch (flickrOptions.ImageSize)
                            {
                                case 1:
                                    url = photo.ThumbnailUrl;
                                    break;
                                default: //2
                                    url = photo.SmallUrl;
                                    break;
                                case 3: //m
                                    url = photo.MediumUrl;
                                    break;
                                case 4: // l
                                    url = photo.LargeUrl;
                                    break;
                            }
                            // A URL that is already in the project is reported and skipped, and
                            // does not count toward remaining.
                            if (TorreNex.instance.thumbs.Contains(url))
                            {
                                progressDialog.ShowProgress(imagesLoaded, Resource.InfoConnected, string.Format(Resource.ImageExists, url));
                                continue;
                            }
                            Thumb thumb = new Thumb(url, photo.WebUrl, photo.Title);
                            if (getWebImage(thumb))
                            {
                                // The postfix increment passes the old value to the progress bar,
                                // while the format argument sees the new value; for the first
                                // download the bar shows 0 and the text shows 1.
                                progressDialog.ShowProgress(imagesLoaded++, Resource.InfoConnected, string.Format(Resource.Downloading, imagesLoaded, url));
                                remaining--;

                                // When SelectAdd refuses the thumb, remaining is set to 0, which
                                // ends both this loop and the paging loop.
                                if (!TorreNex.instance.thumbs.SelectAdd(thumb))
                                {
                                    remaining = 0;
                                    break;
                                }
                                // The UI refresh is marshalled to the main form's thread because
                                // this code runs on the worker.
                                TorreNex.instance.Invoke((EventHandler)delegate(object sender, EventArgs e)
                                {
                                    TorreNex.instance.UpdateUiState();
                                });
                            }
                            // Stops partway through a page once the requested count has been
                            // reached.
                            if (remaining <= 0) break;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                // After paging ends the project is saved and the UI released; the summary appears
                // only if at least one image was downloaded.
                TorreNex.instance.SaveProject(null);
                TorreNex.instance.ThreadFinished(null, 0);
                if (imagesLoaded > 0)
                    TorreNex.ShowMessage(string.Format(Resource.FlickrImagesLoaded, imagesLoaded),
                                Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex) when (!(ex is ThreadAbortException))
            {
                // A failure not reported above ends the run with its message.
                TorreNex.instance.ThreadFinished(null, 0);
                TorreNex.ShowMessage(ex.Message, Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        /// <summary>
        /// Worker thread body that downloads one Flickr user's photos. It first resolves the text
        /// the user typed into a user id, then pages through results the same way as the keyword
        /// search.
        /// </summary>
        static void GetFlickrUserFiles()
        {
            try
            {
                MessageBoxManager.Localize();
                FlickrNet.FoundUser foundUser = null;

                progressDialog.ShowProgress(0, Resource.InfoConnectingFlickr, Resource.InfoConnecting);
                FlickrNet.Flickr flickr = new FlickrNet.Flickr(flickrOptions.ApiKey);
                progressDialog.ShowProgress(0, Resource.InfoConnected,
                        string.Format(Resource.SearchingFlickr4User, flickrOptions.User));
                try
                {
                    // Tries the text as an email, then as a username, then as a profile URL. Each
                    // failure is swallowed so the next form can be tried, and the first non-null
                    // result is used.
                    foundUser = flickr.PeopleFindByEmail(flickrOptions.User);
                }
                catch (Exception) { }
                if (foundUser == null)
                {
                    try
                    {
                        foundUser = flickr.PeopleFindByUsername(flickrOptions.User);
                    }
                    catch (Exception) { }
                }
                if (foundUser == null)
                {
                    try
                    {
                        foundUser = flickr.UrlsLookupUser(flickrOptions.User);
                    }
                    catch (Exception) { }
                }
                if (foundUser == null)
                {
                    TorreNex.instance.ThreadFinished(null, 0);

                    TorreNex.ShowMessage(string.Format(Resource.UserNotFound, flickrOptions.User),
                            Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                // Searches by the resolved user id only, with no keywords.
                FlickrNet.PhotoSearchOptions options = new FlickrNet.PhotoSearchOptions(foundUser.UserId);
                options.PerPage = Math.Min(500, flickrOptions.Count);

                int imagesLoaded = 0;
                for (int remaining = flickrOptions.Count, page = 0; remaining > 0; page++)
                {
                    options.Page = page;

                    // A failure here is not caught per page; it goes to the outer catch, which
                    // shows the error without saving.
                    FlickrNet.Photos foundPhotos = flickr.PhotosSearch(options);

                    // An empty page ends the paging with no warning; if nothing was loaded, the
                    // run saves and ends without a summary.
                    if (foundPhotos.PhotoCollection.Length == 0) remaining = 0;

                    foreach (FlickrNet.Photo photo in foundPhotos.PhotoCollection)
                    {
                        try
                        {
                            string url = string.Empty;
                            switch (flickrOptions.ImageSize)
                            {
                                case 1:
                                    url = photo.ThumbnailUrl;
                                    break;
                                default: //2
                                    url = photo.SmallUrl;
                                    break;
                                case 3: //m
                                    url = photo.MediumUrl;
                                    break;
                                case 4: // l
                                    url = photo.LargeUrl;
                                    break;
                            }
                            if (TorreNex.instance.thumbs.Contains(url))
                            {
                                progressDialog.ShowProgress(imagesLoaded, Resource.InfoConnected, string.Format(Resource.ImageExists, url));
                                continue;
                            }
                            Thumb thumb = new Thumb(url, photo.WebUrl, photo.Title);
                            if (getWebImage(thumb))
                            {
                                progressDialog.ShowProgress(imagesLoaded++, Resource.InfoConnected, string.Format(Resource.Downloading, imagesLoaded, url));
                                remaining--;

                                if (!TorreNex.instance.thumbs.SelectAdd(thumb))
                                {
                                    remaining = 0;
                                    break;
                                }
                                TorreNex.instance.Invoke((EventHandler)delegate(object sender, EventArgs e)
                                {
                                    TorreNex.instance.UpdateUiState();
                                });
                            }
                            if (remaining <= 0) break;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                TorreNex.instance.SaveProject(null);
                TorreNex.instance.ThreadFinished(null, 0);
                if (imagesLoaded > 0)
                    TorreNex.ShowMessage(string.Format(Resource.FlickrImagesLoaded, imagesLoaded),
                                Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex) when (!(ex is ThreadAbortException))
            {
                // A failure not reported above ends the run with its message.
                TorreNex.instance.ThreadFinished(null, 0);
                TorreNex.ShowMessage(ex.Message, Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Worker thread body that downloads the public photos of one Flickr group pool.
        /// </summary>
        static void GetFlickrGroupFiles()
        {
            try
            {
                MessageBoxManager.Localize();

                progressDialog.ShowProgress(0, Resource.InfoConnectingFlickr, Resource.InfoConnecting);
                FlickrNet.Flickr flickr = new FlickrNet.Flickr(flickrOptions.ApiKey);
                progressDialog.ShowProgress(0, Resource.InfoConnected,
                    string.Format(Resource.SearchingFlickr4Group, flickrOptions.Group));
                string foundId = null;
                try
                {
                    // The text is first tried as a group id: if GroupsGetInfo succeeds it is used
                    // as it stands, otherwise it is resolved with UrlsLookupGroup.
                    flickr.GroupsGetInfo(flickrOptions.Group);
                    foundId = flickrOptions.Group;
                }
                catch (Exception) { }
                if (foundId == null)
                {
                    try
                    {
                        foundId = flickr.UrlsLookupGroup(flickrOptions.Group);
                    }
                    catch (Exception) { }
                }
                if (foundId == null)
                {
                    TorreNex.instance.ThreadFinished(null, 0);

                    TorreNex.ShowMessage(string.Format(Resource.GroupNotFound, flickrOptions.Group),
                            Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                int imagesLoaded = 0;
                for (int remaining = flickrOptions.Count, page = 0; remaining > 0; page++)
                {
                    // The page size is min(remaining, 500) and shrinks as images arrive; for
                    // example, with a Count of 700, page 0 asks for 500, and if all 500 are added,
                    // page 1 asks for 200.
                    FlickrNet.Photos foundPhotos = flickr.GroupPoolGetPhotos(foundId, Math.Min(remaining, 500), page);

                    if (foundPhotos.PhotoCollection.Length == 0) remaining = 0;

                    foreach (FlickrNet.Photo photo in foundPhotos.PhotoCollection)
                    {
                        try
                        {
                            // Photos whose IsPublic is 0 are skipped and do not count toward
                            // remaining.
                            if (photo.IsPublic == 0) continue;

                            string url = string.Empty;
                            switch (flickrOptions.ImageSize)
                            {
                                case 1:
                                    url = photo.ThumbnailUrl;
                                    break;
                                default: //2
                                    url = photo.SmallUrl;
                                    break;
                                case 3: //m
                                    url = photo.MediumUrl;
                                    break;
                                case 4: // l
                                    url = photo.LargeUrl;
                                    break;
                            }
                            if (TorreNex.instance.thumbs.Contains(url))
                            {
                                progressDialog.ShowProgress(imagesLoaded, Resource.InfoConnected, string.Format(Resource.ImageExists, url));
                                continue;
                            }

                            Thumb thumb = new Thumb(url, photo.WebUrl, photo.Title);
                            if (getWebImage(thumb))
                            {
                                progressDialog.ShowProgress(imagesLoaded++, Resource.InfoConnected, 
                                        string.Format(Resource.Downloading, imagesLoaded, url));
                                remaining--;

                                if (!TorreNex.instance.thumbs.SelectAdd(thumb))
                                {
                                    remaining = 0;
                                    break;
                                }
                                TorreNex.instance.Invoke((EventHandler)delegate(object sender, EventArgs e)
                                {
                                    TorreNex.instance.UpdateUiState();
                                });
                            }
                            if (remaining <= 0) break;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                TorreNex.instance.SaveProject(null);
                TorreNex.instance.ThreadFinished(null, 0);
                if (imagesLoaded > 0)
                    TorreNex.ShowMessage(string.Format(Resource.FlickrImagesLoaded, imagesLoaded),
                                Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex) when (!(ex is ThreadAbortException))
            {
                // A failure not reported above ends the run with its message.
                TorreNex.instance.ThreadFinished(null, 0);
                TorreNex.ShowMessage(ex.Message, Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Worker thread body for a Photobucket keyword search, which requests pages of up to 100
        /// photos starting at page 1.
        /// </summary>
        static void GetPhotobucketKeyWordFiles()
        {
            try
            {
                MessageBoxManager.Localize();

                progressDialog.ShowProgress(0, Resource.InfoConnectingPhotobucket, Resource.InfoConnecting);
                Photobucket.Photobucket photobucket = new Photobucket.Photobucket(photobucketOptions.ApiKey, photobucketOptions.SecretKey);

                int imagesLoaded = 0, page = 1, imagesReturned = 0;
                for (int remaining = photobucketOptions.Count; remaining > 0; )
                {
                    // For example, a Count of 250 asks for 100, then 100, then 50.
                    int getCount = Math.Min(100, remaining);

                    progressDialog.ShowProgress(imagesLoaded, Resource.InfoConnected, 
                            string.Format(Resource.SearchingPhotoBFor, photobucketOptions.KeyWords));
                    List<Photobucket.Photobucket.Photo> photos = photobucket.SearchKeywordFiles(photobucketOptions.KeyWords,
                        photobucketOptions.ImageSize, getCount, page);
                    page++;

                    // A null result, or an empty first page, shows the no-images warning and
                    // returns without saving. An empty later page passes this check and ends the
                    // paging through the short-page test below.
                    if (photos == null || (photos.Count == 0 && imagesLoaded == 0))
                    {
                        TorreNex.instance.ThreadFinished(null, 0);

                        TorreNex.ShowMessage(string.Format(Resource.NoImagesWithKeyword, photobucketOptions.KeyWords),
                            Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }

                    foreach (Photobucket.Photobucket.Photo photo in photos)
                    {
                        try
                        {
                            // Every returned photo is counted before it is fetched, and the photo
                            // object itself is formatted into the message.
                            progressDialog.ShowProgress(imagesLoaded++, Resource.InfoConnected, string.Format(Resource.Downloading, imagesLoaded, photo));

                            Thumb thumb = new Thumb(photo.url, photo.WebUrl, photo.title);
                            // The download result is ignored, so the thumb is added even when its
                            // fetch fails.
                            getWebImage(thumb);

                            // A refused SelectAdd leaves only this page; the outer loop keeps
                            // requesting pages while remaining is positive.
                            if (!TorreNex.instance.thumbs.SelectAdd(thumb))
                            {
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one photo is shown to the user and the loop moves on to
                            // the next photo.
                            TorreNex.ShowMessage(ex.Message, Resource.TorreNex,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    // imagesReturned counts every photo the service returned, and this is the
                    // number shown in the summary.
                    imagesReturned += photos.Count;
                    // A page shorter than requested means there are no more results; otherwise the
                    // requested count is subtracted. For example, with 250 wanted, a second page
                    // returning 80 of 100 ends the paging.
                    if (getCount > photos.Count) remaining = 0;
                    else remaining -= getCount;
                }
                TorreNex.instance.SaveProject(null);
                TorreNex.instance.ThreadFinished(null, 0);
                if (imagesReturned > 0)
                    TorreNex.ShowMessage(string.Format(Resource.PhotoBIMagesLoaded, imagesReturned),
                                Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex) when (!(ex is ThreadAbortException))
            {
                // A failure not reported above ends the run with its message.
                TorreNex.instance.ThreadFinished(null, 0);
                TorreNex.ShowMessage(ex.Message, Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        /// <summary>
        /// Worker thread body that loads one Photobucket user's album in a single request, with no
        /// paging.
        /// </summary>
        static void GetPhotobucketUserFiles()
        {
            try
            {
                MessageBoxManager.Localize();

                progressDialog.ShowProgress(0, Resource.InfoConnectingPhotobucket, Resource.InfoConnecting);
                Photobucket.Photobucket photobucket = new Photobucket.Photobucket(photobucketOptions.ApiKey, photobucketOptions.SecretKey);

                int imagesLoaded = 0;

                progressDialog.ShowProgress(imagesLoaded, Resource.InfoConnected, 
                        string.Format(Resource.SearchingPhotoBFor, photobucketOptions.User));
                List<Photobucket.Photobucket.Photo> photos = photobucket.SearchAlbum( photobucketOptions.User,
                    photobucketOptions.ImageSize);
                
                // imagesLoaded is still 0 here, so any null or empty album shows the
                // user-not-found warning.
                if (photos == null || (photos.Count == 0 && imagesLoaded == 0))
                {
                    TorreNex.instance.ThreadFinished(null, 0);

                    TorreNex.ShowMessage(string.Format(Resource.UserNotFound, photobucketOptions.User),
                        Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                int imagesAdded = 0;
                // Takes at most Count photos from the album in order; for example, with an album
                // of 40 and a Count of 25, only the first 25 are used.
                for (int i=0; i<Math.Min(photobucketOptions.Count, photos.Count); i++)
                {
                    Photobucket.Photobucket.Photo photo = photos[i];

                    try
                    {
                        progressDialog.ShowProgress(imagesLoaded++, Resource.InfoConnected, string.Format(Resource.Downloading, imagesLoaded, photo));

                        Thumb thumb = new Thumb(photo.url, photo.WebUrl, photo.title);
                        // The result is ignored, so a photo whose download failed is still added.
                        getWebImage(thumb);

                        if (!TorreNex.instance.thumbs.SelectAdd(thumb))
                        {
                            break;
                        }
                        // Counts the thumbs that SelectAdd accepted, including those whose
                        // download failed.
                        imagesAdded++;
                    }
                    catch (Exception ex)
                    {
                        TorreNex.ShowMessage(ex.Message, Resource.TorreNex,
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                TorreNex.instance.SaveProject(null);
                TorreNex.instance.ThreadFinished(null, 0);
                // The summary is shown whenever the album had photos, even when imagesAdded is 0.
                if (photos.Count > 0)
                    TorreNex.ShowMessage(string.Format(Resource.PhotoBIMagesLoaded, imagesAdded),
                                Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex) when (!(ex is ThreadAbortException))
            {
                // A failure not reported above ends the run with its message.
                TorreNex.instance.ThreadFinished(null, 0);
                TorreNex.ShowMessage(ex.Message, Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }


        /// <summary>
        /// Thread entry that takes a Queue&lt;Thumb&gt; and empties it, fetching each thumb and
        /// requesting a sidebar repaint after each one. Any exception ends the loop silently; this
        /// includes an argument that is not a queue, because queue is then null.
        /// </summary>
        internal static void getWebImage(Object data)
        {
            try
            {
                Queue<Thumb> queue = data as Queue<Thumb>;
                while (queue.Count > 0)
                {
                    Thumb thumb = queue.Dequeue();
                    getWebImage(thumb);
                    TorreNex.instance.SideBar.Invalidate();
                }
            }
            catch { }
            finally
            {
                // The status label's Tag works as an int counter; it is decremented on the UI
                // thread, never goes below 0, and the label's image is cleared when it reaches 0.
                TorreNex.instance.Invoke((EventHandler)delegate(Object o, EventArgs e)
                {
                    int count = (int)TorreNex.instance.toolStripStatusLabel1.Tag;
                    if (count > 0)
                    {
                        count--;
                        if (count == 0)
                        {
                            TorreNex.instance.toolStripStatusLabel1.Image = null;
                        }
                    }
                    TorreNex.instance.toolStripStatusLabel1.Tag = count;
                });
            }
        }

        /// <summary>
        /// Returns true at once if the file thumb.name already exists. Otherwise it downloads
        /// thumb.url, records the image size, and saves the image as JPEG to thumb.name, returning
        /// false on any failure.
        /// </summary>
        internal static bool getWebImage(Thumb thumb)
        {
            if (!File.Exists(thumb.name))
            {
                System.Net.WebResponse WebResp = null;
                Stream webStream = null;
                try
                {
                    // Create a Web Request using the URL supplied
                    System.Net.HttpWebRequest WebReq = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(thumb.url);
                    // Initialize a response by sending the request to the host  
                    WebResp = WebReq.GetResponse();
                    // A response whose final URI differs from the requested URL, such as after a
                    // redirect, is treated as a failed download.
                    if (thumb.url != WebResp.ResponseUri.AbsoluteUri) throw new Exception();
                    // Get the data stream from Web response  
                    webStream = WebResp.GetResponseStream();
                    // Create an image using the stream
                    using (System.Drawing.Image img = System.Drawing.Image.FromStream(webStream))
                    {
                        // Creates the target folder when it does not exist yet.
                        if (!Directory.Exists(Path.GetDirectoryName(thumb.name)))
                            Directory.CreateDirectory(Path.GetDirectoryName(thumb.name));

                        thumb.size = img.Size;
                        // The image is always saved as JPEG, whatever its source format.
                        img.Save(thumb.name, ImageFormat.Jpeg);
                    }
                }
                catch (Exception )
                {
                    // The URL is added to the failure list for GetWebImages' warning, and false
                    // tells the caller that no image was stored.
                    failedImages += thumb.url + "\n";
                    return false;
                }
                finally
                {
                    // The response and the stream are closed on both the success path and the
                    // failure path.
                    if (WebResp != null) WebResp.Close();
                    if (webStream != null) webStream.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Menu handler that runs on the UI thread; nothing happens if the options dialog is
        /// cancelled.
        /// </summary>
        internal static void GetFlickrImages(object sender, EventArgs e)
        {
            flickrOptions = new FlickrOptions();
            if (DialogResult.OK == flickrOptions.ShowDialog())
            {
                Thread thread = null;
                // Option 1 means keywords, 2 a user, and any other value a group.
                switch (flickrOptions.Option)
                {
                    case 1: // FlickrKeyWords
                        thread = new Thread(GetFlickrKeyWordFiles);
                        break;
                    case 2: // FlickrUser
                        thread = new Thread(GetFlickrUserFiles);
                        break;
                    default: // FlickrGroup
                        thread = new Thread(GetFlickrGroupFiles);
                        break;
                }
                TorreNex.instance.progressDialog = progressDialog = new 
                                Progress(thread, Resource.DownloadingFlickr);
                progressDialog.PreviewVisible = false;
                // The bar's maximum matches the requested image count.
                progressDialog.progressBar.Maximum = flickrOptions.Count;
                progressDialog.progressBar.Value = 0;
                progressDialog.Show();
                // The thread starts only after the dialog is created and shown, so progressDialog
                // is already set when the worker reads it.
                thread.Start();
                TorreNex.instance.Invoke((EventHandler)delegate(object c, EventArgs d) { TorreNex.instance.UpdateUiState(); });
            }
        }

        /// <summary>
        /// Photobucket counterpart of GetFlickrImages: option 1 runs the keyword search, and any
        /// other value the user album.
        /// </summary>
        internal static void GetPhotobucketImages(object sender, EventArgs e)
        {
            photobucketOptions = new PhotobucketOptions();
            if (DialogResult.OK == photobucketOptions.ShowDialog())
            {
                Thread thread = null;
                switch (photobucketOptions.Option)
                {
                    case 1: // KeyWords
                        thread = new Thread(GetPhotobucketKeyWordFiles);
                        break;
                    default: // User
                        thread = new Thread(GetPhotobucketUserFiles);
                        break;
                }
                TorreNex.instance.progressDialog = progressDialog = new 
                                Progress(thread, Resource.DownloadingPhotoB);
                progressDialog.PreviewVisible = false;
                progressDialog.progressBar.Maximum = photobucketOptions.Count;
                progressDialog.progressBar.Value = 0;
                progressDialog.Show();
                thread.Start();
                TorreNex.instance.Invoke((EventHandler)delegate(object c, EventArgs d) { TorreNex.instance.UpdateUiState(); });
            }
        }

        /// <summary>
        /// Returns true when no file needs downloading or the user declines. Returns false after
        /// starting a background download of the missing files.
        /// </summary>
        internal static bool CheckPresent()
        {
            int count = 0;
            foreach (Thumb thumb in TorreNex.instance.thumbs)
            {
                if (!File.Exists(thumb.name) && !string.IsNullOrEmpty(thumb.url)
                        && thumb.url.StartsWith("http://"))
                    count++;
            }
            if (count > 0 && DialogResult.Yes ==
                    MessageBox.Show(Resource.ImagesMissingDownload, Resource.TorreNex,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question))
            {
                Thread thread = new Thread(GetWebImages);
                // This Progress is given no thread, unlike the dialogs created for Flickr and
                // Photobucket.
                TorreNex.instance.progressDialog = progressDialog = new 
                                Progress(null, Resource.DownloadingWeb);
                progressDialog.PreviewVisible = false;
                progressDialog.progressBar.Maximum = count;
                progressDialog.progressBar.Value = 0;
                progressDialog.Show();
                thread.Start();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Worker thread body started by CheckPresent; it fetches every thumb whose file is missing
        /// and whose URL is non-empty.
        /// </summary>
        internal static void GetWebImages()
        {
            bool result = true;
            // An InvalidOperationException, which standard collections raise when changed during
            // enumeration, restarts the scan with count and result reset. Files fetched earlier
            // now exist and are skipped. Any other exception stops the scan.
            while (true)
            {
                int count = 0;
                result = true;
                TorreNex.instance.Invoke((EventHandler)delegate(object sender, EventArgs e) { TorreNex.instance.UpdateUiState(); });
                try
                {
                    foreach (Thumb thumb in TorreNex.instance.thumbs)
                    {
                        if (!File.Exists(thumb.name) && !string.IsNullOrEmpty(thumb.url))
                        {
                            count++;
                            progressDialog.ShowProgress(count, Resource.InfoConnected, string.Format(Resource.Downloading, count, thumb.url));
                            // The &= keeps result false after any single failure while the scan
                            // continues.
                            result &= getWebImage(thumb);
                        }
                    }
                    break;
                }
                catch (System.InvalidOperationException )
                {
                    continue;
                }
                catch (Exception ) { break; }
            }
            // The dialog is closed and both references cleared on the UI thread.
            TorreNex.instance.Invoke((EventHandler)delegate(object sender, EventArgs e)
            {
                progressDialog.Close();
                TorreNex.instance.progressDialog = progressDialog = null;
                TorreNex.instance.UpdateUiState();
            });
            // The warning appends the list of URLs that failed to download.
            if (!result)
                TorreNex.ShowMessage(Resource.ErrorFailedToDownload + failedImages,
                            Resource.TorreNex, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            // Cleared so the next run's warning lists only its own failures.
            failedImages = string.Empty;
        }

    }

}
