/*
 * Keyed SQLite row of a titled news item with description, creation time, image and thumbnail
 * bytes.
 */
using System;

using SQLite;

namespace BeldeZo.Data
{
	public class News
	{
        
		[PrimaryKey]
		public int Id { get; set; }

		public string Title { get; set; }

		public string Description { get; set; }

		public DateTime Created { get; set; }

		public byte[] Image { get; set; }

        public byte[] ThumbnailImage { get; set; }
	}
}
