/*
 * Image bytes paired with a link string; declares no primary key.
 */
using SQLite;

namespace BeldeZo.Data
{
	public class Headline
	{

		public byte[] Image { get; set; }

		public string Link { get; set; }

	}
}
