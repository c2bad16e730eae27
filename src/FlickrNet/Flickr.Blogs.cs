using System;
using System.Xml.Serialization;

namespace FlickrNet {
	/// <summary>
	/// List of Blogs corresponding to "blogs" flickr element.
	/// </summary>
	[Serializable]
	public class Blogs
	{
		/// <summary>
		/// Each "blog" child element deserializes into one entry of this array.
		/// </summary>
		[XmlElement("blog",Form=System.Xml.Schema.XmlSchemaForm.Unqualified)] public Blog[] BlogCollection;
	}

	#region Blog
	/// <summary>
	/// Blog class holds a single Blog called a "blog" flickr element.
	/// </summary>
	[Serializable]
	public class Blog
	{
		/// <summary>
		/// The ID of the blog.
		/// </summary>
		[XmlAttribute("id",Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]  public string BlogId;
		/// <summary>
		/// The name of the blog.
		/// </summary>
		[XmlAttribute("name",Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]  public string BlogName;
		/// <summary>
		/// The URL of the blog, as detailed by flickr.
		/// </summary>
		[XmlAttribute("url",Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]  public string BlogUrl;
		/// <summary>
		/// Whether the blog needs a password.
		/// </summary>
		[XmlAttribute("needspassword")]  public int NeedsPassword;
		
	}
	#endregion
}
