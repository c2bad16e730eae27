// Stand-in for the Flickr and Photobucket web services and the licence server, for running and testing on this machine.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace StandInServer
{
	/// <summary>
	/// Serves the photos of a folder, described by its catalog.xml, at http://127.0.0.1:PORT/:
	/// /flickr/services/rest/ the Flickr REST methods the program calls; /photobucket/search/TERM
	/// and /photobucket/album/USER the Photobucket calls, signed with OAuth 1.0 HMAC-SHA1;
	/// /licence/register the licence server, which refuses every key; /photos/ID_S.jpg a photo,
	/// S being t, s, m, l (longest side 100, 240, 500, 1024) or o (own size); HTML pages: / every
	/// public photo, /pages/ID.html and /flickr/photos/OWNER/ID/ one photo, a user's profile or a
	/// group's address their public photos.
	/// </summary>
	public class Server
	{
		/// <summary>
		/// Flickr's url_s extra is a 75-pixel square and its url_m a 240-pixel image, but this stub
		/// scales s to 240 and m to 500 on the longest side; t (100), l (1024) and o match Flickr.
		/// </summary>
		static readonly Dictionary<string, int> sizes = new Dictionary<string, int> { { "t", 100 }, { "s", 240 }, { "m", 500 }, { "l", 1024 }, { "o", 0 } };
		string folder, flickrKey, pbKey, pbSecret;
		XElement[] photos, users, groups;
		HttpListener listener = new HttpListener();

		public Server(string photoFolder, int port, string flickrApiKey, string photobucketKey, string photobucketSecret)
		{
			folder = photoFolder;
			flickrKey = flickrApiKey;
			pbKey = photobucketKey;
			pbSecret = photobucketSecret;
			XElement catalog = XElement.Load(Path.Combine(photoFolder, "catalog.xml"));
			photos = catalog.Elements("photo").ToArray();
			users = catalog.Elements("user").ToArray();
			groups = catalog.Elements("group").ToArray();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		}

		public void Start()
		{
			listener.Start();
			Thread thread = new Thread(delegate ()
			{
				try
				{
					while (true)
					{
						HttpListenerContext context = listener.GetContext();
						ThreadPool.QueueUserWorkItem(delegate { Handle(context); });
					}
				}
				catch (Exception) { }
			});
			thread.IsBackground = true;
			thread.Start();
		}

		public void Stop()
		{
			listener.Close();
		}

		void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			HttpListenerResponse response = context.Response;
			try
			{
				string path = request.Url.AbsolutePath, host = "http://" + request.Url.Authority + "/";
				if (path == "/flickr/services/rest/")
					Send(response, 200, Flickr(request.QueryString, host));
				else if (path.StartsWith("/photobucket/"))
					Photobucket(request, response, host);
				else if (path == "/licence/register")
					Send(response, 200, new XElement("licence", new XAttribute("valid", "false")));
				else if (path.StartsWith("/photos/"))
					SendImage(response, path.Substring(8));
				else
					Page(response, path.Trim('/'), host);
			}
			catch (Exception)
			{
				response.StatusCode = 500;
			}
			response.Close();
		}

		XElement Flickr(NameValueCollection query, string host)
		{
			if (query["api_key"] != flickrKey)
				return Fail(100, "Invalid API Key (Key not found)");
			string method = query["method"];
			if (method == "flickr.people.findByEmail" || method == "flickr.people.findByUsername" || method == "flickr.urls.lookupUser")
			{
				XElement user = method == "flickr.people.findByEmail" ? Find(users, "email", query["find_email"])
					: method == "flickr.people.findByUsername" ? Find(users, "name", query["username"]) : Find(users, "profile", PathOf(query["url"]));
				if (user == null)
					return Fail(1, "User not found");
				return Ok(new XElement("user", new XAttribute("id", A(user, "id")), new XAttribute("nsid", A(user, "id")), new XElement("username", A(user, "name"))));
			}
			if (method == "flickr.groups.getInfo" || method == "flickr.urls.lookupGroup" || method == "flickr.groups.pools.getPhotos")
			{
				XElement group = method == "flickr.urls.lookupGroup" ? Find(groups, "address", PathOf(query["url"])) : Find(groups, "id", query["group_id"]);
				if (group == null)
					return Fail(1, "Group not found");
				string id = A(group, "id");
				if (method == "flickr.groups.getInfo")
					return Ok(new XElement("group", new XAttribute("id", id), new XElement("name", A(group, "name"))));
				if (method == "flickr.urls.lookupGroup")
					return Ok(new XElement("group", new XAttribute("id", id), new XElement("groupname", A(group, "name"))));
				return FlickrPhotos(photos.Where(p => Words(p, "groups").Contains(id)), query, host);
			}
			if (method == "flickr.photos.search")
			{
				string userId = query["user_id"], tags = query["tags"];
				if (string.IsNullOrEmpty(userId) && string.IsNullOrEmpty(tags))
					return Fail(3, "Parameterless searches have been disabled. Please use flickr.photos.getRecent instead.");
				if (!string.IsNullOrEmpty(userId) && Find(users, "id", userId) == null)
					return Fail(2, "Unknown user");
				string[] wanted = (tags ?? "").Split(',').Select(Tag).Where(t => t != "").ToArray();
				return FlickrPhotos(Public().Where(p => (string.IsNullOrEmpty(userId) || A(p, "owner") == userId)
					&& (wanted.Length == 0 || Words(p, "tags").Select(Tag).Intersect(wanted).Any())), query, host);
			}
			if (method == "flickr.photos.getRecent")
				return FlickrPhotos(Public().Reverse(), query, host);
			return Fail(112, "Method \"" + method + "\" not found");
		}

		/// <summary>
		/// One page (page from 1, per_page 100 by default, at most 500) with the url_ extras asked for.
		/// </summary>
		XElement FlickrPhotos(IEnumerable<XElement> list, NameValueCollection query, string host)
		{
			XElement[] all = list.ToArray();
			int perPage = Number(query["per_page"], 100, 500), page = Number(query["page"], 1, int.MaxValue);
			string[] extras = (query["extras"] ?? "").Split(',');
			XElement result = new XElement("photos", new XAttribute("page", page), new XAttribute("pages", (all.Length + perPage - 1) / perPage),
				new XAttribute("perpage", perPage), new XAttribute("total", all.Length));
			foreach (XElement p in all.Skip((page - 1) * perPage).Take(perPage))
			{
				XElement photo = new XElement("photo", new XAttribute("id", A(p, "id")), new XAttribute("owner", A(p, "owner")), new XAttribute("title", A(p, "title")),
					new XAttribute("ispublic", A(p, "public") == "0" ? 0 : 1), new XAttribute("isfriend", 0), new XAttribute("isfamily", 0));
				foreach (string size in sizes.Keys)
					if (extras.Contains("url_" + size))
						photo.Add(new XAttribute("url_" + size, ImageUrl(host, p, size)));
				result.Add(photo);
			}
			return Ok(result);
		}

		static XElement Ok(XElement content)
		{
			return new XElement("rsp", new XAttribute("stat", "ok"), content);
		}

		static XElement Fail(int code, string message)
		{
			return new XElement("rsp", new XAttribute("stat", "fail"), new XElement("err", new XAttribute("code", code), new XAttribute("msg", message)));
		}

		void Photobucket(HttpListenerRequest request, HttpListenerResponse response, string host)
		{
			string[] raw = request.RawUrl.Split(new char[] { '?' }, 2);
			List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();
			foreach (string pair in raw.Length > 1 ? raw[1].Split('&') : new string[0])
			{
				string[] nameValue = pair.Split(new char[] { '=' }, 2);
				string name = Uri.UnescapeDataString(nameValue[0]);
				if (name != "oauth_signature")
					parameters.Add(new KeyValuePair<string, string>(Encode(name), Encode(nameValue.Length > 1 ? Uri.UnescapeDataString(nameValue[1]) : "")));
			}
			string normalized = string.Join("&", parameters.OrderBy(p => p.Key, StringComparer.Ordinal).ThenBy(p => p.Value, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
			string signature;
			using (HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(Encode(pbSecret) + "&")))
				signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(request.HttpMethod + "&"
					+ Encode("http://" + request.Url.Authority + string.Join("/", raw[0].Split('/').Select(s => Encode(Uri.UnescapeDataString(s))))) + "&" + Encode(normalized))));
			if (request.QueryString["oauth_consumer_key"] != pbKey || request.QueryString["oauth_signature"] != signature)
			{
				Send(response, 401, PhotobucketAnswer("Exception", new XElement("message", "Authentication failed: unknown consumer key or bad signature"), new XElement("code", 401)));
				return;
			}
			string[] parts = raw[0].Substring(13).Split('/');
			string term = parts.Length == 2 ? Uri.UnescapeDataString(parts[1]) : "";
			if (parts[0] == "album")
			{
				XElement user = Find(users, "name", term);
				if (user == null)
				{
					Send(response, 404, PhotobucketAnswer("Exception", new XElement("message", "User not found"), new XElement("code", 404)));
					return;
				}
				XElement[] album = Public().Where(p => A(p, "owner") == A(user, "id")).ToArray();
				Send(response, 200, PhotobucketAnswer("OK", new XElement("content", new XElement("album", new XAttribute("name", A(user, "name")),
					new XAttribute("photo_count", album.Length), album.Select(p => Media(p, host))))));
			}
			else if (parts[0] == "search")
			{
				string[] words = term.ToLowerInvariant().Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
				XElement[] found = Public().Where(p => Words(p, "tags").Concat(Words(p, "title")).Any(w => words.Contains(w.ToLowerInvariant()))).ToArray();
				int perPage = Number(request.QueryString["perpage"], 20, 100), page = Number(request.QueryString["page"], 1, int.MaxValue);
				Send(response, 200, PhotobucketAnswer("OK", new XElement("content", new XElement("result", new XAttribute("page", page), new XAttribute("perpage", perPage),
					new XAttribute("totalpages", (found.Length + perPage - 1) / perPage), new XAttribute("totalresults", found.Length),
					found.Skip((page - 1) * perPage).Take(perPage).Select(p => Media(p, host))))));
			}
			else
				Send(response, 404, PhotobucketAnswer("Exception", new XElement("message", "Unknown method"), new XElement("code", 404)));
		}

		static XElement PhotobucketAnswer(string status, params XElement[] content)
		{
			return new XElement("response", new XElement("status", status), content, new XElement("format", "xml"), new XElement("method", "GET"));
		}

		XElement Media(XElement photo, string host)
		{
			XElement owner = Find(users, "id", A(photo, "owner"));
			return new XElement("media", new XAttribute("type", "image"), new XAttribute("username", owner == null ? "" : A(owner, "name")),
				new XAttribute("browseurl", host + "pages/" + A(photo, "id") + ".html"), new XElement("url", ImageUrl(host, photo, "o")),
				new XElement("thumb", ImageUrl(host, photo, "t")), new XElement("title", A(photo, "title")), new XElement("description"));
		}

		/// <summary>
		/// name is ID_S.jpg: the photo ID scaled to size S, as JPEG.
		/// </summary>
		void SendImage(HttpListenerResponse response, string name)
		{
			int cut = name.LastIndexOf('_'), max = 0;
			XElement photo = cut > 0 && name.EndsWith(".jpg") ? Find(photos, "id", name.Substring(0, cut)) : null;
			if (photo == null || !sizes.TryGetValue(name.Substring(cut + 1, name.Length - cut - 5), out max))
			{
				Send(response, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
				return;
			}
			using (Image source = Image.FromFile(Path.Combine(folder, A(photo, "file"))))
			{
				// The o size is the catalogue file drawn again and saved as JPEG at its own size,
				// whereas Flickr serves the original upload as it was sent.
				float scale = max == 0 ? 1 : (float)max / Math.Max(source.Width, source.Height);
				using (Bitmap bitmap = new Bitmap(Math.Max(1, (int)Math.Round(source.Width * scale)), Math.Max(1, (int)Math.Round(source.Height * scale))))
				using (MemoryStream stream = new MemoryStream())
				{
					using (Graphics graphics = Graphics.FromImage(bitmap))
					{
						graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
						graphics.DrawImage(source, 0, 0, bitmap.Width, bitmap.Height);
					}
					bitmap.Save(stream, ImageFormat.Jpeg);
					Send(response, 200, "image/jpeg", stream.ToArray());
				}
			}
		}

		void Page(HttpListenerResponse response, string path, string host)
		{
			XElement user = Find(users, "profile", path), group = Find(groups, "address", path);
			XElement photo = path.StartsWith("pages/") || path.StartsWith("flickr/photos/") ? Find(photos, "id", path.Substring(path.LastIndexOf('/') + 1).Replace(".html", "")) : null;
			IEnumerable<XElement> shown = path == "" ? Public() : user != null ? Public().Where(p => A(p, "owner") == A(user, "id"))
				: group != null ? Public().Where(p => Words(p, "groups").Contains(A(group, "id"))) : photo != null ? new XElement[] { photo } : null;
			if (shown == null)
			{
				Send(response, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
				return;
			}
			string title = WebUtility.HtmlEncode(photo != null ? A(photo, "title") : user != null ? A(user, "name") : group != null ? A(group, "name") : "Photos");
			StringBuilder html = new StringBuilder("<html><head><title>" + title + "</title></head><body><h1>" + title + "</h1>\n");
			foreach (XElement p in shown)
				html.Append("<p><a href=\"" + host + "pages/" + A(p, "id") + ".html\"><img src=\"" + ImageUrl(host, p, "m") + "\" alt=\"" + WebUtility.HtmlEncode(A(p, "title")) + "\"></a></p>\n");
			html.Append("</body></html>");
			Send(response, 200, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(html.ToString()));
		}

		IEnumerable<XElement> Public()
		{
			return photos.Where(p => A(p, "public") != "0");
		}

		static string A(XElement element, string name)
		{
			return (string)element.Attribute(name) ?? "";
		}

		static string[] Words(XElement element, string name)
		{
			return A(element, name).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>
		/// A tag as Flickr compares it: lower case letters and digits only.
		/// </summary>
		static string Tag(string tag)
		{
			return new string(tag.ToLowerInvariant().Where(char.IsLetterOrDigit).ToArray());
		}

		/// <summary>
		/// The first element whose attribute equals value, ignoring case and outer slashes.
		/// </summary>
		static XElement Find(XElement[] list, string name, string value)
		{
			value = (value ?? "").Trim('/');
			return value == "" ? null : list.FirstOrDefault(e => string.Equals(A(e, name).Trim('/'), value, StringComparison.OrdinalIgnoreCase));
		}

		static string PathOf(string url)
		{
			Uri uri;
			return url != null && Uri.TryCreate(url.Contains("://") ? url : "http://" + url, UriKind.Absolute, out uri) ? uri.AbsolutePath : null;
		}

		static string ImageUrl(string host, XElement photo, string size)
		{
			return host + "photos/" + A(photo, "id") + "_" + size + ".jpg";
		}

		static int Number(string text, int fallback, int max)
		{
			int n;
			return int.TryParse(text, out n) && n >= 1 ? Math.Min(n, max) : fallback;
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

		static void Send(HttpListenerResponse response, int status, XElement xml)
		{
			Send(response, status, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + xml));
		}

		static void Send(HttpListenerResponse response, int status, string type, byte[] body)
		{
			response.StatusCode = status;
			response.ContentType = type;
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
		}
	}
}
