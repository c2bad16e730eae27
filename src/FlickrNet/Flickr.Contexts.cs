using System;
using System.Xml.Serialization;
using System.Collections;

namespace FlickrNet {

	/// <summary>
	/// Redefines the context serialization element.
	/// </summary>
	public class Context
	{
		/// <summary>
		/// The total number of photos in the photos set (eg group/pool).
		/// </summary>
		public long Count;
		/// <summary>
		/// The next photo in the photoset (eg group/pool).
		/// </summary>
		public ContextPhoto NextPhoto;
		/// <summary>
		/// The previous photo in the photoset (eg group/pool).
		/// </summary>
		public ContextPhoto PreviousPhoto;

	}

	/// <summary>
	/// Redefines the context serialization element.
	/// </summary>
	[Serializable]
	public class ContextCount
	{
		/// <summary>
		/// The total number of photos in the photos set (eg group/pool).
		/// </summary>
		[XmlText()] public long Count;
	}

	/// <summary>
	/// Redefines the context serialization element.
	/// </summary>
	[Serializable]
	public class ContextPhoto
	{
		/// <summary>
		/// The photo id.
		/// </summary>
		[XmlAttribute("id",Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]  public string PhotoId;
		/// <summary>
		/// The photo secret.
		/// </summary>
		[XmlAttribute("secret",Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]  public string Secret;
		/// <summary>
		/// The title of the photo.
		/// </summary>
		[XmlAttribute("title",Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]  public string Title;
		/// <summary>
		/// The url of the photo.
		/// </summary>
		[XmlAttribute("url",Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]  public string Url;
		/// <summary>
		/// The url of the thumbnail version.
		/// </summary>
		[XmlAttribute("thumb",Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]  public string Thumbnail;
	}

	#region AllContexts
	/// <summary>
	/// Can be used to hold all contexts (groups and photosets) that the photo is in.
	/// </summary>
	public class AllContexts
	{
		private ContextSet[] _sets;
		private ContextGroup[] _groups;

		/// <summary>
		/// All sets (photosets) this photo belongs to.
		/// </summary>
		public ContextSet[] Sets { get { return _sets; }}
		/// <summary>
		/// All groups (pools) this photo belongs to.
		/// </summary>
		public ContextGroup[] Groups { get { return _groups; }}

		internal AllContexts(System.Xml.XmlElement[] elements)
		{
			ArrayList sets = new ArrayList();
			ArrayList groups = new ArrayList();

			foreach(System.Xml.XmlElement elem in elements)
			{
				// Elements other than set or pool are ignored.
				if (elem.Name=="set")
				{
					ContextSet context = new ContextSet();
					// Each set or pool element must have id and title attributes, otherwise
					// reading Value throws.
					context.PhotosetId = elem.Attributes["id"].Value;
					context.Title = elem.Attributes["title"].Value;
					sets.Add( context );
				}
				if (elem.Name=="pool")
				{
					ContextGroup context = new ContextGroup();
					context.GroupId = elem.Attributes["id"].Value;
					context.Title = elem.Attributes["title"].Value;
					groups.Add(context);
				}
			}

			// The lists are copied into arrays sized to fit, so an input with no matches gives
			// empty arrays, not null.
			_sets = new ContextSet[sets.Count];
			sets.CopyTo( _sets );
			_groups = new ContextGroup[groups.Count];
			groups.CopyTo( _groups );
		} 
	}

	/// <summary>
	/// Contains the setid and title for a single photoset in the All Contexts collection.
	/// </summary>
	public class ContextSet
	{
		/// <summary>
		/// The photoset (id) of the set element in the xml.
		/// </summary>
		public string PhotosetId;
		/// <summary>
		/// The title of the set element in the xml.
		/// </summary>
		public string Title;
	}
	
	/// <summary>
	/// Contains the groupid and title for a single group in the All Contexts collection.
	/// </summary>
	public class ContextGroup
	{
		/// <summary>
		/// The group (id) of the pool element in the xml.
		/// </summary>
		public string GroupId;
		/// <summary>
		/// The title of the pool element in the xml.
		/// </summary>
		public string Title;
	}

	#endregion
}
