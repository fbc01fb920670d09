/*
 * SQLite row pairing a keyed name with a raw byte payload.
 */
using SQLite;

namespace BeldeZo.Data
{
    public class Certificate
    {
        [PrimaryKey]
        public int Id { get; set; }

        public string Name { get; set; }

        public byte[] Data { get; set; }
    }
}
