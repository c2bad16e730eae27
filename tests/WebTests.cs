/*
 * Drives the Flickr and Photobucket import dialogs through their menu handlers, as a user would,
 * and checks the closing message, the order of photo ids in the library and the pixel size of each
 * cached file. Load, wrapped by Flickr and Photobucket, fills a dialog and waits for the download.
 * AssertInCache and Build then inspect the results or build a mosaic or collage from them. The
 * last test calls the web clients and the licence check directly, without the main form.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace TorreNex.Tests
{
	/// <summary>
	/// Controls of a dialog by field name, as a user reaches them.
	/// </summary>
	static class WebUi
	{
		public static T Ctl<T>(object form, string name)
		{
			return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		/// <summary>
		/// The photo ids of the library's web images (their addresses end in ID_S.jpg).
		/// </summary>
		public static string Ids(App app)
		{
			// The id is the file name up to its first underscore, so an address ending in
			// "7_s.jpg" gives "7".
			return string.Join(",", app.Ui(() => app.Form.thumbs.Select(t => Path.GetFileName(t.url).Split('_')[0]).ToArray()));
		}
	}

	/// <summary>
	/// File > Image library > Load from Flickr and Load from Photobucket against the stand-in
	/// server, and the server's answers through the program's own clients.
	/// </summary>
	[Collection("App")]
	public class WebTests
	{
		readonly App app = App.Get();
		/// <summary>
		/// Index 0 is an empty placeholder, so a test's option number 1 to 3 picks its radio button
		/// and text box directly.
		/// </summary>
		static readonly string[] flickrOption = { "", "radioButtonFIBT", "radioButtonGUI", "radioButtonGGI" }, flickrBox = { "", "textKeyWords", "textBoxUser", "textBoxGroup" };
		static readonly string[] size = { "", "radioButtonThumbnail", "radioButtonSmall", "radioButtonMedium", "radioButtonLarge" };
		/// <summary>
		/// The expected longest side for each size index in size: 2 (small) gives 240, and index 0
		/// gives 0, which AssertInCache reads as the photo's own size.
		/// </summary>
		static readonly int[] longest = { 0, 100, 240, 500, 1024 };

		/// <summary>
		/// Opens the dialog with its menu handler, fills it in as a user would, presses OK and
		/// returns the message the download ends with.
		/// </summary>
		string Load<T>(string handler, string option, string box, string text, int count, int imageSize) where T : Form
		{
			int before;
			// Counted under the same lock the other readers of Messages take, so that only
			// messages added after this point end the wait.
			lock (app.Messages) before = app.Messages.Count;
			app.Click(handler, false);
			T dialog = app.FindForm<T>();
			app.Ui(() =>
			{
				// The search kind is chosen before its text box is filled; the count box has the
				// same field name in both dialogs.
				WebUi.Ctl<RadioButton>(dialog, option).Checked = true;
				WebUi.Ctl<TextBox>(dialog, box).Text = text;
				WebUi.Ctl<TextBox>(dialog, "textBoxFlickrImages").Text = count.ToString();
				WebUi.Ctl<RadioButton>(dialog, size[imageSize]).Checked = true;
				WebUi.Ctl<Button>(dialog, "button1").PerformClick();
			});
			// A new message alone isn't enough: the progress dialog must also be gone, so the
			// download has fully ended before the library is read.
			Assert.True(app.WaitFor(() => app.Messages.Count > before && app.Form.progressDialog == null, 120));
			return app.LastMessage;
		}

		string Flickr(int option, string text, int count, int imageSize)
		{
			return Load<FlickrOptions>("fromFlickrToolStripMenuItem_Click", flickrOption[option], flickrBox[option], text, count, imageSize);
		}

		string Photobucket(bool keywords, string text, int count, int imageSize)
		{
			return Load<PhotobucketOptions>("loadFromPhotobucketToolStripMenuItem_Click", keywords ? "radioButtonFIBT" : "radioButtonGUI",
				keywords ? "textKeyWords" : "textBoxUser", text, count, imageSize);
		}

		/// <summary>
		/// Every library image is in the cache with the longest side of its size (0: the photo's
		/// own size, 64 + 8 i pixels wide for the fixture's photo i).
		/// </summary>
		void AssertInCache(int side)
		{
			foreach (Thumb t in app.Ui(() => app.Form.thumbs.ToArray()))
			{
				Assert.StartsWith(Utils.CachePath, t.name);
				// Disposing the image releases the cached file, which Image.FromFile keeps open.
				using (Image image = Image.FromFile(t.name))
					Assert.Equal(side > 0 ? side : 56 + 8 * int.Parse(Path.GetFileName(t.url).Split('_')[0]), Math.Max(image.Width, image.Height));
			}
		}

		/// <summary>
		/// Builds with the menu handler and its options dialog (tiles or sizes set by set) and
		/// returns the addresses the target's map was drawn from.
		/// </summary>
		string[] Build<T>(string handler, Action<T> set) where T : Form
		{
			// A fresh 160×120 master is loaded for every build.
			app.Ui(() => app.Form.LoadMasterImage(App.MakeImage(Path.Combine(app.Home, "web-master.jpg"), 160, 120, Color.Orange)));
			app.Click(handler, false);
			T dialog = app.FindForm<T>();
			app.Ui(() =>
			{
				// Set before the caller's action runs, so that action may still change it.
				WebUi.Ctl<CheckBox>(dialog, "checkReuse").Checked = true;
				set(dialog);
				dialog.AcceptButton.PerformClick();
			});
			// Waits until the build has produced a non-empty map, not just until the dialog has
			// closed.
			Assert.True(app.WaitFor(() => app.Form.progressDialog == null && app.Form.imageMapList != null && app.Form.imageMapList.Count > 0, 120));
			return app.Ui(() => app.Form.imageMapList.Select(m => m.UrlOrFileName).Distinct().ToArray());
		}

		[Fact]
		public void FlickrKeywordsDownloadIntoTheCacheShowInTheLibraryAndBuildAMosaic()
		{
			app.Reset();
			// Option 1 with size index 2 asks for small photos, which is why the cache is checked
			// against 240.
			Assert.Equal(string.Format(Resource.FlickrImagesLoaded, 4), Flickr(1, "red", 4, 2));
			Assert.Equal("1,3,5,7", WebUi.Ids(app));
			Assert.EndsWith("_s.jpg", app.Ui(() => app.Form.thumbs[0].url));
			AssertInCache(240);
			Assert.Equal(4, app.Ui(() => app.Form.SideBar.Items.Count));
			string[] used = Build<BuildOptions>("buildToolStripMenuItem_Click", d =>
			{
				WebUi.Ctl<NumericUpDown>(d, "numericX").Value = 4;
				WebUi.Ctl<NumericUpDown>(d, "numericY").Value = 3;
			});
			// Passes when every address the map used is one of the library's addresses.
			Assert.Subset(app.Ui(() => app.Form.thumbs.Select(t => t.url).ToList()).ToHashSet(), used.ToHashSet());
		}

		[Theory]
		[InlineData(2, "bob@example.com", 1, "2,4,6,8,10")]
		[InlineData(2, "alice", 3, "1,3,5,7,9,11")]
		[InlineData(2, "http://www.flickr.com/people/bob/", 2, "2,4,6,8,10")]
		[InlineData(3, "9@N01", 4, "1,2,3,4,5,6")]
		[InlineData(3, "https://www.flickr.com/groups/warm/", 2, "1,2,3,4,5,6")]
		[InlineData(1, "", 1, "11,10,9")]
		public void FlickrLoadsAUsersAGroupsOrTheRecentPublicPhotosInTheChosenSize(int option, string text, int imageSize, string ids)
		{
			app.Reset();
			// The recent-photos search takes 3; the other searches ask for 20 so that their whole
			// result loads.
			int count = option == 1 ? 3 : 20;
			Assert.Equal(string.Format(Resource.FlickrImagesLoaded, ids.Split(',').Length), Flickr(option, text, count, imageSize));
			Assert.Equal(ids, WebUi.Ids(app));
			AssertInCache(longest[imageSize]);
		}

		[Fact]
		public void FlickrSkipsPhotosAlreadyInTheLibraryAndReadsFurtherPages()
		{
			app.Reset();
			// The first load brings ids 1 and 3; the second skips those and must go on to later
			// pages to bring 5 and 7.
			Flickr(1, "red", 2, 1);
			Assert.Equal(string.Format(Resource.FlickrImagesLoaded, 2), Flickr(1, "red", 2, 1));
			Assert.Equal("1,3,5,7", WebUi.Ids(app));
		}

		[Theory]
		[InlineData(2, "nobody", null)]
		[InlineData(3, "77@N01", null)]
		[InlineData(1, "unicorn", null)]
		[InlineData(1, "red", "wrong-key")]
		public void FlickrSaysWhatWentWrongAndLoadsNothing(int option, string text, string key)
		{
			app.Reset();
			// A refused key is reported in the server's own words rather than through a resource
			// string.
			string expected = key != null ? "Invalid API Key (Key not found)"
				: string.Format(option == 1 ? Resource.NoImagesWithTags : option == 2 ? Resource.UserNotFound : Resource.GroupNotFound, text);
			if (key != null) RegistryUtils.Write("FlickrAPIKey", key);
			try
			{
				Assert.Equal(expected, Flickr(option, text, 5, 1));
			}
			finally
			{
				// Restored even when the assertion fails, so later tests use the configured key.
				RegistryUtils.Write("FlickrAPIKey", "flickr-key");
			}
			// A failed search must leave the library empty.
			Assert.Equal(0, app.Ui(() => app.Form.thumbs.Count));
		}

		[Fact]
		public void PhotobucketKeywordsShowInTheLibraryAndBuildACollage()
		{
			app.Reset();
			// Size index 1 is the thumbnail size, so the cache is checked against 100.
			Assert.Equal(string.Format(Resource.PhotoBIMagesLoaded, 3), Photobucket(true, "red", 3, 1));
			Assert.Equal("1,3,5", WebUi.Ids(app));
			AssertInCache(100);
			string[] used = Build<BuildOptionsCollage>("collageToolStripMenuItem_Click", d => WebUi.Ctl<NumericUpDown>(d, "numericMaxSize").Value = 60);
			Assert.Subset(app.Ui(() => app.Form.thumbs.Select(t => t.url).ToList()).ToHashSet(), used.ToHashSet());
		}

		[Theory]
		[InlineData(false, "bob", null, "2,4,6")]
		[InlineData(false, "zed", null, "")]
		[InlineData(true, "unicorn", null, "")]
		[InlineData(true, "red", "wrong-secret", "")]
		public void PhotobucketLoadsAUsersAlbumOrSaysWhatWentWrong(bool keywords, string text, string secret, string ids)
		{
			app.Reset();
			// Each successful case loads exactly 3 photos, the count asked for below.
			string expected = ids != "" ? string.Format(Resource.PhotoBIMagesLoaded, 3) : string.Format(keywords ? Resource.NoImagesWithKeyword : Resource.UserNotFound, text);
			if (secret != null) RegistryUtils.Write("PhotobucketSecretKey", secret);
			try
			{
				Assert.Equal(expected, Photobucket(keywords, text, 3, 4));
			}
			finally
			{
				// Restored even when the assertion fails, so later tests use the configured
				// secret.
				RegistryUtils.Write("PhotobucketSecretKey", "pb-secret");
			}
			Assert.Equal(ids, WebUi.Ids(app));
			// With an empty library this checks nothing; for a user's album each file keeps its
			// own size.
			AssertInCache(0);
		}

		[Fact]
		public void StandInServerPagesRefusesAndServesThePhotosOfItsFolder()
		{
			FlickrNet.Flickr flickr = new FlickrNet.Flickr("flickr-key");
			FlickrNet.PhotoSearchOptions search = new FlickrNet.PhotoSearchOptions(null, "red") { PerPage = 4, Page = 2 };
			Assert.Equal(new[] { "Photo 8", "Photo 10" }, flickr.PhotosSearch(search).PhotoCollection.Select(p => p.Title));
			// With 4 per page the third page is empty, which tells a pager to stop.
			search.Page = 3;
			Assert.Empty(flickr.PhotosSearch(search).PhotoCollection);
			// The last photo of the fixture is private: never in a search.
			Assert.DoesNotContain("Photo 11", flickr.PhotosSearch(new FlickrNet.PhotoSearchOptions(null, "blue")).PhotoCollection.Select(p => p.Title));
			// A bad Flickr key throws, whereas the Photobucket client below returns null.
			Assert.Throws<FlickrNet.FlickrException>(() => new FlickrNet.Flickr("bad").PhotosGetRecent(5, 1));

			Photobucket.Photobucket pb = new Photobucket.Photobucket("pb-key", "pb-secret");
			// Pages of 4 yield 4, 2 and then 0 items, so six photos match "red".
			Assert.Equal(new[] { 4, 2, 0 }, new[] { 1, 2, 3 }.Select(n => pb.SearchKeywordFiles("red", 1, 4, n).Count));
			Assert.Null(new Photobucket.Photobucket("pb-key", "bad").SearchKeywordFiles("red", 1, 4, 1));
			Assert.Null(new Photobucket.Photobucket("bad", "pb-secret").SearchAlbum("bob", 1));

			// A key in the wrong form is refused.
			Assert.False(TrialDialog.Register("NOT-A-KEY"));

			// A photo's page shows its image, which a drop of that page downloads.
			FlickrNet.Photo photo = flickr.PhotosGetRecent(1, 1).PhotoCollection[0];
			string page = new WebClient().DownloadString(photo.WebUrl);
			Assert.Contains("<img src=\"" + photo.MediumUrl + "\"", page);
			Thumb thumb = new Thumb(photo.MediumUrl, photo.WebUrl, photo.Title);
			// The cached copy is deleted first, so getWebImage has to download the photo again.
			File.Delete(thumb.name);
			Assert.True(WebImages.getWebImage(thumb));
			// The medium size is 500 on its longest side, the same as size index 3 in longest.
			Assert.Equal(500, Math.Max(thumb.size.Width, thumb.size.Height));
		}
	}
}
