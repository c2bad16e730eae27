using System;
using System.Xml;
using System.Xml.Serialization;

namespace FlickrNet
{
	/// <summary>
	/// Collection of Licent Types. Used in the <see cref="Flickr.PhotosLicensesGetInfo"/> method.
	/// </summary>
	[Serializable()]
	public class Licenses
	{
		/// <summary>
		/// Array of License objects.
		/// </summary>
		[XmlElement("license", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public License[] LicenseCollection;
	}

	/// <summary>
	/// Defines a Flickr's License.
	/// </summary>
	[Serializable()]
	public class License
	{
		/// <summary>
		/// The ID number of the licnese.
		/// </summary>
		[XmlAttribute("id", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public int LicenseId;

		/// <summary>
		/// The name of the license.
		/// </summary>
		[XmlAttribute("name", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string LicenseName;

		/// <summary>
		/// The URL of the license.
		/// </summary>
		[XmlAttribute("url", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string LicenseUrl;
	}
}
