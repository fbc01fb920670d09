/*
 * A unit row kept in SQLite under Id, placed in a tree by ParentId and Order.
 */
using System.Collections.Generic;

using SQLite;

namespace BeldeZo.Data
{
    public class Unit
    {
        [PrimaryKey]
        public int Id { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public int Order { get; set; }

        public int ParentId { get; set; }

        public string Type { get; set; }

        public string Description { get; set; }

        public byte[] Image { get; set; }

        /// <summary>
        /// SQLite does not store this list, so it starts empty after loading and must be filled by
        /// hand.
        /// </summary>
        [Ignore]
        public List<Unit> Children { get; set; } = new List<Unit>();
    }
}
