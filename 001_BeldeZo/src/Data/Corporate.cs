/*
 * Keyed SQLite row of titled content with access, type and group strings; the class has internal
 * visibility.
 */
using SQLite;

namespace BeldeZo.Data
{
    class Corporate
    {
        [PrimaryKey]
        public int Id { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }

        public string ContentAccess { get; set; }

        public string ContentType { get; set; }

        public string Group { get; set; }
    }
}
