/*
 * Keyed SQLite row of text content, a type label, an order number and thumbnail bytes.
 */
using System;

using SQLite;

namespace BeldeZo.Data
{
    public class Contact
    {
        [PrimaryKey]
        public int Id { get; set; }

        public string Content { get; set; }

        public string Type { get; set; }

        public int Order { get; set; }

        public byte[] Thumb { get; set; }
    }
}
