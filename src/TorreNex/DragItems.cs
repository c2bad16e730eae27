/*
 * Builds a list of image addresses or file paths from a drag-and-drop payload. HTML data is
 * scanned for img tags, and each source becomes an absolute address tagged with the page address
 * and title; dropped files and folders yield image files found by extension, with one prompt
 * deciding whether folders are walked. A failure ends the scan and returns what was gathered.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace TorreNex
{
	public class DragItem
	{
		public string imageUrl;
		public string siteUrl;
		public string title;

		public DragItem(string imageUrl, string siteUrl, string title)
		{
			this.imageUrl = imageUrl;
			this.siteUrl = siteUrl;
			this.title = title;
		}
	}

	public class DragItems : List<DragItem>
	{
		/// <summary>
		/// Exact, case-sensitive match on imageUrl; used to skip repeated images found in HTML.
		/// </summary>
		private bool Contains (string imgUrl)
		{
			foreach (DragItem di in this)
			{
				if (di.imageUrl == imgUrl)
					return true;
			}
			return false;
		}


		public void Add(string imageUrl)
		{
			base.Add(new DragItem(imageUrl, null, null));
		}

		internal static DragItems Get(object sender, DragEventArgs e)
		{
			DragItems urlCollection = new DragItems();
			const string imgTag = "<img";
			if (e.Data.GetDataPresent(DataFormats.Html))
			{
				try
				{
					const string urlTag = "SourceURL:";
					string html = e.Data.GetData(DataFormats.Html) as string; 
					string url = null;
					string site = null;
					string title = null;
					// The HTML clipboard format carries the page address on a SourceURL: header
					// line; site is that address up to its last slash, e.g. host/dir/page.html
					// gives host/dir.
					int n = html.IndexOf(urlTag);
					if (n>0)
					{
						url = html.Substring(n + urlTag.Length);
						url = url.Substring(0, url.IndexOf("\r\n"));
						int lastSlash = url.LastIndexOf("/");
						if (lastSlash > 0)
							site = url.Substring(0, lastSlash);
					}
					// Takes the whole first match including the tags, which are then stripped in
					// upper or lower case.
					Regex r = new Regex("<TITLE>.*</TITLE>", RegexOptions.ECMAScript | RegexOptions.Compiled| RegexOptions.IgnoreCase| RegexOptions.Multiline);
					Match m = r.Match(html);
					if (m.Success)
						title = m.Groups[0].Value;
					if (!string.IsNullOrEmpty(title))
					{
						title = title.Replace("<TITLE>", string.Empty)
							.Replace("<title>", string.Empty)
							.Replace("</TITLE>", string.Empty)
							.Replace("</title>", string.Empty);
					}

					// Each pass cuts html past the current src=, so the next search starts after
					// this tag; a tag lacking src= or a closing quote throws, and the catch
					// returns the items so far.
					while ((n = html.IndexOf(imgTag, StringComparison.OrdinalIgnoreCase))>0)
					{
						html = html.Substring(n);
						n = html.IndexOf("src=", StringComparison.OrdinalIgnoreCase);
						string src = html = html.Substring(n+4);
						// A quoted value starts with a quote, which is skipped so n lands on the
						// closing quote; an unquoted value ends at the next quote found.
						n = src.IndexOfAny(new char[]{'\'', '\"'});
						if (n==0)
						{
							src = src.Substring(1);
							n = src.IndexOfAny(new char[]{'\'', '\"'});
						}
						src = src.Substring(0, n);
						src = src.Trim(new char[]{'\"', '\'', ' '}); 
						// Relative sources are joined to site, e.g. img/x.jpg becomes
						// host/dir/img/x.jpg.
						if (!src.StartsWith("http://") && !src.StartsWith("https://"))
							src = site + "/" + src;
						src = src.Replace("&amp;", "&");
						// Keeps the last absolute address inside the value, which strips any
						// wrapper address in front of it; a value with none inside is kept whole.
						if ((n=src.LastIndexOf("http://"))>0)
							src = src.Substring(n);
						if (!urlCollection.Contains(src))
							urlCollection.Add(new DragItem(src, url, title));
					}
					return urlCollection;
				}
				catch(Exception)
				{
					return urlCollection;
				}
			}
			else if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				string[] paths = (string[]) e.Data.GetData(DataFormats.FileDrop);
				bool subfoldersAsked = false; bool addDirs=false;
				try
				{
					foreach (string path in paths)
					{
						if(Directory.Exists(path))
						{
							// The prompt appears at most once per drop and its answer applies to
							// every folder in it; answering No skips folders entirely.
							if (!subfoldersAsked)
							{
								subfoldersAsked = true;
								if (DialogResult.Yes == MessageBox.Show(Resource.TraverseSubirectories, Resource.TorreNex, MessageBoxButtons.YesNo, MessageBoxIcon.Question))
									addDirs = true;
							}
							if (addDirs)
								AddDirectories(path, urlCollection);
						}
						else if (IsImageFile(path))
							urlCollection.Add (path);
					}
				}
				catch(Exception ex)
				{
					MessageBox.Show(ex.Message);
					return urlCollection;
				}
			}
			return urlCollection;
		}

		private static bool IsImageFile(string file)
		{
			if (File.Exists (file))
			{
				// Lowercasing the extension makes the check case-insensitive; the path itself keeps
				// its case, which this host's file names need.
				switch (Path.GetExtension(file).ToLower())
				{
					case ".gif":
					case ".jpg":
					case ".png":
					case ".jpeg":
					case ".jpe":
					case ".bmp":
					case ".dib":
					case ".tif":
						return true;
					default:
						return false;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Walks all levels below directory, subfolders before files at each level, adding every
		/// image file; paths here are not checked for duplicates.
		/// </summary>
		private static void AddDirectories(string directory, DragItems fileCollection)
		{
			StringCollection files = new StringCollection();
			files.AddRange(Directory.GetDirectories(directory));
			files.AddRange(Directory.GetFiles(directory));
			foreach (string file in files)
			{
				if(Directory.Exists(file))
				{
					AddDirectories(file, fileCollection);
				}
				else if (IsImageFile(file))
					fileCollection.Add (file);
			}
		}

	}
}
