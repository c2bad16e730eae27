using System;

namespace FlickrNet
{
	/// <summary>
	/// A Flickr specific Exception class.
	/// </summary>		
	[System.Serializable]
	public class FlickrException : Exception
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		internal FlickrException()
			: base()
		{
		}
        /// <summary>
        /// Constructors are internal, so only this assembly can raise this exception, while any
        /// caller can catch it.
        /// </summary>
        internal FlickrException(string message) : base(message)
		{
		}
        internal FlickrException(string message, Exception innerException) : base(message, innerException)
        {
		}
	}
}
