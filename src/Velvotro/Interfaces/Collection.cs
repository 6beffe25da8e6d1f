/*
 * Plain data for a named icon collection: identity, revision, timestamps, flags, link and its
 * icons.
 */
using System;


namespace Velvotro.Interfaces
{

	public class Collection
	{
		public string Id { get; set; }

		public string OriginID { get; set; }

		public int Revision { get; set; }

		public DateTimeOffset Created { get; set; }

		public DateTimeOffset Modified { get; set; }

		public string Name { get; set; }

		public bool IsDefault { get; set; }

		public bool IsRecentlyDownloaded { get; set; }

		public bool Purchased { get; set; }

		public string Link { get; set; }

		public Icon[] Icons { get; set; }

		public override string ToString()
		{
			// ToString yields just the name, so list controls show it; a null Name formats as an
			// empty string.
			return string.Format("{0}", Name);
		}
	}

}
