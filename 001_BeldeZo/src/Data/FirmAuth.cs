/*
 * Pairs an appellation with a name; Content joins them by a newline.
 */
using SQLite;

namespace BeldeZo.Data
{
	public class FirmAuth
	{
		public string Apellation { get; set; }

		public string Name { get; set; }

        [Ignore]
        public string Content { get { return Apellation + "\n" + Name; } }
    }
}
