/*
 * Gives the app one shared gateway to its data: reads ask the web service first, fall back to the
 * local database when the service returns null, and write successful results back into the
 * database. The per-type state in dataStatus means whole-list reads use the network only until one
 * succeeds, and later reads come from the database. Single-record reads and partial updates always
 * go to the web service first.
 */
using BeldeZo.IO;
using System;
using System.Collections.Generic;

namespace BeldeZo.Data
{
    public sealed class DataManager
    {
        private static readonly object syncRoot = new object();

        /// <summary>
        /// Volatile so the unlocked null check in Instance sees a fully built object, while the
        /// lock and the second check make sure it is created only once.
        /// </summary>
        private static volatile DataManager instance;

        private Database database;
        private WebService webService;

        /// <summary>
        /// Keyed by typeof(T).Name, so the state is shared by every call for the same simple type
        /// name.
        /// </summary>
        private Dictionary<string, DataState> dataStatus;

        public static DataManager Instance
        {
            get
            {
                if(instance == null)
                {
                    lock(syncRoot)
                    {
                        if(instance == null)
                        {
                            instance = new DataManager("data.db", @"http://api.example:8080/api/");
                        }
                    }
                }

                return instance;
            }
        }

        private DataManager(string databaseName, string webServicePath)
        {
            database = new Database("data.db");
            webService = new WebService(webServicePath);

            dataStatus = new Dictionary<string, DataState>();
        }

        public List<T> RetrieveList<T>() where T : new()
        {
            DataState status = DataState.NotRetrieved;
            string type = typeof(T).Name;

            if(!dataStatus.ContainsKey(type))
            {
                dataStatus.Add(type, status);
            }
            else
            {
                status = dataStatus[type];
            }

            List<T> result = null;

            switch (status)
            {
                case DataState.NotRetrieved:
                    result = webService.RetrieveList<T>();

                    // Only a successful fetch replaces the stored rows and changes the state.
                    // After a failure the state stays NotRetrieved, so the next call tries the
                    // network again.
                    if(result != null)
                    {
                        database.DeleteAllAndInsertList<T>(result);
                        dataStatus[type] = DataState.RetrievedFromWebService;
                    }
                    else
                    {
                        result = database.SelectList<T>();
                    }
                    break;

                case DataState.RetrievedFromWebService:
                    result = database.SelectList<T>();
                    break;

                // Any other state leaves result null.
                default:
                    break;
            }

            return result;
        }

        public List<T> RetrieveList<T>(object pk) where T: new()
        {
            // If the service returns null, the fallback is the whole stored list for T, not
            // filtered by pk.
            List<T> result = webService.RetrieveList<T>(pk);

            if (result == null)
                result = database.SelectList<T>();

            return result;
        }

        public T RetrieveSingle<T>(object pk) where T: new()
        {
            // There is no database fallback here: a failed fetch is returned as it is, and the
            // stored copy is left unchanged.
            T result = webService.RetrieveSingle<T>(pk);

            if (result != null)
                database.UpdateSingle<T>(result);

            return result;
        }

        public T UpdateSingle<T>(T existing, object pk, string properties) where T: new()
        {
            T result = webService.RetrieveSingle<T>(pk, properties);

            if(result != null)
            {
                // properties is a comma-separated list such as "Name,Phone". Each name must match
                // a public writable instance property exactly, because spaces are not trimmed, and
                // names that match nothing are skipped.
                foreach (string property in properties.Split(','))
                {
                    var propertyInfo = existing.GetType().GetProperty(property, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                    
                    if(propertyInfo != null && propertyInfo.CanWrite)
                    {
                        object value = result.GetType().GetProperty(property).GetValue(result, null);
                        propertyInfo.SetValue(existing, value, null);
                    }
                }
                
                // Saves the merged object, so properties that were not listed keep their local
                // values.
                database.UpdateSingle<T>(existing);

                return existing;
            }
            else
            {
                // On a failed fetch, existing is neither changed nor saved.
                return default(T);
            }
        }
    }
}
