using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using TorreNex;

namespace Photobucket
{
	/// <summary>
	/// Client for the Photobucket REST API at the address in the PhotobucketServiceUrl setting.
	/// Requests are GETs signed with OAuth 1.0 HMAC-SHA1; answers are XML. Any failure, an error
	/// answer included, gives null.
	/// </summary>
	class Photobucket
	{
		internal class Photo
		{
			internal string url, WebUrl, title;

			public override string ToString()
			{
				return url;
			}
		}

		string apiKey, secretKey;

		internal Photobucket(string apiKey, string secretKey)
		{
			this.apiKey = apiKey;
			this.secretKey = secretKey;
		}

		/// <summary>
		/// Page page (from 1) of count public photos matching keywords.
		/// </summary>
		internal List<Photo> SearchKeywordFiles(string keywords, int imageSize, int count, int page)
		{
			return Get("search/" + Encode(keywords), imageSize, "page", page.ToString(), "perpage", count.ToString());
		}

		/// <summary>
		/// The photos of user's album.
		/// </summary>
		internal List<Photo> SearchAlbum(string user, int imageSize)
		{
			return Get("album/" + Encode(user), imageSize);
		}

		/// <summary>
		/// Reads every media element of the answer; imageSize 1 takes its thumb address, any
		/// other value its full image address.
		/// </summary>
		List<Photo> Get(string path, int imageSize, params string[] args)
		{
			try
			{
				string url = RegistryUtils.Read("PhotobucketServiceUrl") + path;
				List<KeyValuePair<string, string>> query = new List<KeyValuePair<string, string>>();
				for (int i = 0; i < args.Length; i += 2)
					query.Add(new KeyValuePair<string, string>(args[i], Encode(args[i + 1])));
				query.Add(new KeyValuePair<string, string>("oauth_consumer_key", Encode(apiKey)));
				query.Add(new KeyValuePair<string, string>("oauth_nonce", Guid.NewGuid().ToString("N")));
				query.Add(new KeyValuePair<string, string>("oauth_signature_method", "HMAC-SHA1"));
				query.Add(new KeyValuePair<string, string>("oauth_timestamp", ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString()));
				query.Add(new KeyValuePair<string, string>("oauth_version", "1.0"));
				query.Sort((a, b) => a.Key != b.Key ? string.CompareOrdinal(a.Key, b.Key) : string.CompareOrdinal(a.Value, b.Value));
				string parameters = string.Empty;
				foreach (KeyValuePair<string, string> pair in query)
					parameters += (parameters.Length > 0 ? "&" : "") + pair.Key + "=" + pair.Value;
				string signature;
				using (HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(Encode(secretKey) + "&")))
					signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes("GET&" + Encode(url) + "&" + Encode(parameters))));

				XmlDocument doc = new XmlDocument();
				using (WebClient client = new WebClient())
				using (Stream stream = client.OpenRead(url + "?" + parameters + "&oauth_signature=" + Encode(signature)))
					doc.Load(stream);
				if (doc.SelectSingleNode("/response/status").InnerText != "OK")
					return null;
				List<Photo> photos = new List<Photo>();
				foreach (XmlElement media in doc.SelectNodes("//media"))
				{
					Photo photo = new Photo();
					photo.url = media[imageSize == 1 ? "thumb" : "url"].InnerText;
					photo.WebUrl = media.GetAttribute("browseurl");
					photo.title = media["title"] == null ? null : media["title"].InnerText;
					photos.Add(photo);
				}
				return photos;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// RFC 3986 percent-encoding of the UTF-8 bytes.
		/// </summary>
		static string Encode(string text)
		{
			StringBuilder sb = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(text))
			{
				if ((b >= 'a' && b <= 'z') || (b >= 'A' && b <= 'Z') || (b >= '0' && b <= '9') || b == '-' || b == '.' || b == '_' || b == '~')
					sb.Append((char)b);
				else
					sb.Append('%').Append(b.ToString("X2"));
			}
			return sb.ToString();
		}
	}
}
