// Stand-in replacement of the FlickrNet library: the results and options of the Flickr calls this program makes.
using System;
using System.Xml;

namespace FlickrNet
{
	/// <summary>
	/// One page of photos.
	/// </summary>
	public class Photos
	{
		public Photo[] PhotoCollection;
	}

	/// <summary>
	/// A photo element of an answer. The addresses come from the url_t, url_s, url_m and url_l
	/// extras (empty when missing); WebUrl is the photo's page, photos/OWNER/ID/ beside the
	/// service's services/rest/ address.
	/// </summary>
	public class Photo
	{
		public string Title, ThumbnailUrl, SmallUrl, MediumUrl, LargeUrl, WebUrl;
		public int IsPublic;

		internal Photo(XmlElement photo, Uri service)
		{
			Title = photo.GetAttribute("title");
			int.TryParse(photo.GetAttribute("ispublic"), out IsPublic);
			ThumbnailUrl = photo.GetAttribute("url_t");
			SmallUrl = photo.GetAttribute("url_s");
			MediumUrl = photo.GetAttribute("url_m");
			LargeUrl = photo.GetAttribute("url_l");
			WebUrl = new Uri(service, "../../photos/" + photo.GetAttribute("owner") + "/" + photo.GetAttribute("id") + "/").AbsoluteUri;
		}
	}

	/// <summary>
	/// flickr.photos.search parameters: a null UserId or Tags is not sent.
	/// </summary>
	public class PhotoSearchOptions
	{
		public string UserId, Tags;
		public int PerPage = 100, Page;

		public PhotoSearchOptions(string userId)
		{
			UserId = userId;
		}

		public PhotoSearchOptions(string userId, string tags) : this(userId)
		{
			Tags = tags;
		}
	}

	public class FoundUser
	{
		public string UserId;

		internal FoundUser(XmlElement user)
		{
			UserId = user.GetAttribute("id");
		}
	}
}
