/*
 * Gives typed SQLite-net access to one database file in the user's personal folder. Every method
 * opens its own connection, creates the table for T if needed, performs one operation and disposes
 * the connection, so calls share no state and need no set-up order.
 */
using System;
using System.Collections.Generic;
using System.IO;

using SQLite;

using BeldeZo.Data;

namespace BeldeZo.IO
{
	public class Database
	{

		#region Properties

		public string RootPath { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Only the path is computed here; no connection is opened until a method runs.
        /// </summary>
        public Database(string databaseName)
		{
			RootPath = Path.Combine(
				Environment.GetFolderPath (Environment.SpecialFolder.Personal), databaseName);
		}

        #endregion

        #region Methods

        public T SelectSingle<T>(object pk) where T:new()
        {
            T obj = default(T);
            using (SQLiteConnection con = new SQLiteConnection(RootPath, true))
            {
                con.CreateTable<T>();
                // Find gives null for reference types when no row has this key.
                obj = con.Find<T>(pk);
            }
            return obj;
        }

        public List<T> SelectList<T>() where T:new()
        {
            List<T> itemList = null;
            using(SQLiteConnection con = new SQLiteConnection(RootPath, true))
			{
				itemList = new List<T>();
				con.CreateTable<T> ();
				using (IEnumerator<T> enumerator = con.Table<T> ().GetEnumerator ())
				{
					while (enumerator.MoveNext ()) {
						T item = enumerator.Current;
						itemList.Add (item);
					}
				}
			}

			return itemList; 
        }

        /// <summary>
        /// Replaces the table's contents: every existing row is deleted before the objects are
        /// inserted, so an empty sequence leaves the table empty.
        /// </summary>
        public void DeleteAllAndInsertList<T>(System.Collections.IEnumerable objects)
        {
            using (SQLiteConnection con = new SQLiteConnection(RootPath, true))
            {
                con.CreateTable<T>();
                con.DeleteAll<T>();
                con.InsertAll(objects, true);
            }
        }

        public void InsertList<T>(System.Collections.IEnumerable objects)
        {
            using (SQLiteConnection con = new SQLiteConnection(RootPath, true))
            {
                con.CreateTable<T>();
                con.InsertAll(objects, true);
            }
        }

        /// <summary>
        /// The row to change is located by obj's primary key; T only chooses which table is
        /// ensured.
        /// </summary>
        public void UpdateSingle<T> (object obj )
        {
            using (SQLiteConnection con = new SQLiteConnection(RootPath, true))
            {
                con.CreateTable<T>();
                con.Update (obj);
            }
        }

		#endregion

	}

}
