/*
 * SQLite row holding a keyed description with its creation time.
 */
using System;

using SQLite;

namespace BeldeZo.Data
{
    public class Announcement
    {

		[PrimaryKey]
		public int Id { get;set; }

		public string Description { get; set; }

		public DateTime Created { get; set; }
    }
}
