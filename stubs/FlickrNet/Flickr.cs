// Stand-in replacement of the FlickrNet library: only the Flickr calls this program makes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;
using TorreNex;

namespace FlickrNet
{
	/// <summary>
	/// Calls the Flickr REST methods at the address in the FlickrServiceUrl setting and reads their
	/// XML answers. A failed answer throws FlickrException with the service's message.
	/// </summary>
	public class Flickr
	{
		string apiKey;

		public Flickr(string apiKey)
		{
			this.apiKey = apiKey;
		}

		public Photos PhotosSearch(PhotoSearchOptions options)
		{
			return GetPhotos("flickr.photos.search", options.PerPage, options.Page, "user_id", options.UserId, "tags", options.Tags);
		}

		public Photos PhotosGetRecent(int perPage, int page)
		{
			return GetPhotos("flickr.photos.getRecent", perPage, page);
		}

		public FoundUser PeopleFindByEmail(string emailAddress)
		{
			return new FoundUser(Call("flickr.people.findByEmail", "find_email", emailAddress)["user"]);
		}

		public FoundUser PeopleFindByUsername(string username)
		{
			return new FoundUser(Call("flickr.people.findByUsername", "username", username)["user"]);
		}

		public FoundUser UrlsLookupUser(string url)
		{
			return new FoundUser(Call("flickr.urls.lookupUser", "url", url)["user"]);
		}

		public void GroupsGetInfo(string groupId)
		{
			Call("flickr.groups.getInfo", "group_id", groupId);
		}

		public string UrlsLookupGroup(string url)
		{
			return Call("flickr.urls.lookupGroup", "url", url)["group"].GetAttribute("id");
		}

		public Photos GroupPoolGetPhotos(string groupId, int perPage, int page)
		{
			return GetPhotos("flickr.groups.pools.getPhotos", perPage, page, "group_id", groupId);
		}

		Photos GetPhotos(string method, int perPage, int page, params string[] args)
		{
			List<string> all = new List<string>(args) { "per_page", perPage.ToString(), "page", page.ToString(), "extras", "url_t,url_s,url_m,url_l" };
			Uri service = new Uri(RegistryUtils.Read("FlickrServiceUrl"));
			List<Photo> photos = new List<Photo>();
			foreach (XmlElement photo in Call(method, all.ToArray()).SelectNodes("photos/photo"))
				photos.Add(new Photo(photo, service));
			Photos result = new Photos();
			result.PhotoCollection = photos.ToArray();
			return result;
		}

		/// <summary>
		/// Sends method, api_key and the name/value pairs in args (null values left out) and
		/// returns the rsp element of a successful answer.
		/// </summary>
		XmlElement Call(string method, params string[] args)
		{
			string url = RegistryUtils.Read("FlickrServiceUrl") + "?method=" + method + "&api_key=" + Uri.EscapeDataString(apiKey);
			for (int i = 0; i < args.Length; i += 2)
				if (args[i + 1] != null)
					url += "&" + args[i] + "=" + Uri.EscapeDataString(args[i + 1]);
			XmlDocument doc = new XmlDocument();
			using (WebClient client = new WebClient())
			using (Stream stream = client.OpenRead(url))
				doc.Load(stream);
			XmlElement rsp = doc.DocumentElement;
			if (rsp.GetAttribute("stat") != "ok")
			{
				XmlElement err = rsp["err"];
				throw new FlickrException(err == null ? rsp.OuterXml : err.GetAttribute("msg"));
			}
			return rsp;
		}
	}
}
