/*
 * Carries four DateTime values: local and UTC now, from an API and a database.
 */
using System;
using SQLite;


namespace BeldeZo.Data
{
	public class Information
	{
		public DateTime ApiDateTimeNow { get; set; }

		public DateTime ApiDateTimeUtcNow { get; set; }

		public DateTime DatabaseDateTimeNow { get; set; }

		public DateTime DatabaseDateTimeUtcNow { get; set; }
	}
}
