/*
 * Keyed SQLite row with a numeric type, unit name, order, full name, title, phone, email and
 * thumbnail bytes.
 */
using System;

using SQLite;

namespace BeldeZo.Data
{
    public class Organization
    {

        [PrimaryKey]
        public int Id { get; set; }

        public int Type { get; set; }

        public string UnitName { get; set; }

        /// <summary>
        /// Order is a string here, unlike the numeric Type.
        /// </summary>
        public string Order { get; set; }

        public string FullName { get; set; }

        public string Title { get; set; }

        public string Phone { get; set; }

        public string Email { get; set; }

        public byte[] Thumb { get; set; }
    }
}
