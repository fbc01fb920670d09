/*
 * Keyed SQLite row holding a name, description text and image bytes.
 */
using SQLite;

namespace BeldeZo.Data
{
    public class Facility
    {
		[PrimaryKey]
		public int Id { get; set; }

		public string Name { get; set; }

		public string Description { get; set; }

		public byte[] Image { get; set; }
    }
}
