/*
 * Fetches JSON text from a web service and turns it into objects, naming each resource after the
 * requested type. PerformRequest sends one request and returns the body or null; the Retrieve
 * methods build paths from typeof(T).Name, hand the text to Utilities for parsing, and turn any
 * exception into a logged warning with a null or default result, so callers must treat null as
 * failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;

using BeldeZo.Core;

namespace BeldeZo.IO
{
	public class WebService
	{
		#region Properties

		public string RootUri { get; private set; }

        #endregion


        #region Constructor

        /// <summary>
        /// rootPath is prefixed to every query by plain string concatenation, so it must end with
        /// whatever separator the paths need.
        /// </summary>
        public WebService(string rootPath)
        {
            RootUri = rootPath;
        }

		#endregion

        #region Methods

        public string PerformRequest(string query, 
                                     string contentType = "application/json", 
                                     string method = "GET")
        {
            // Example: a RootUri ending in "/api/" plus query "News/5" requests a path ending in
            // "/api/News/5".
            WebRequest request = WebRequest.Create(new Uri(RootUri + query));
            // Timeout is in milliseconds, so the response is awaited for at most 2.5 seconds
            // before GetResponse throws.
            request.Timeout = 2500;
            request.ContentType = contentType;
            request.Method = method;

            using(HttpWebResponse response = request.GetResponse() as HttpWebResponse)
            {
                // GetResponse normally throws WebException for error codes such as 404 or 500, so
                // this branch sees other non-200 codes such as 204.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    Console.Out.WriteLine("Error fetching data. Server returned status code: {0}", response.StatusCode);
                    return null;
                }
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), true))
                {
                    string content = reader.ReadToEnd();
                    // An empty or whitespace body is reported as null, like a failed status.
                    if(String.IsNullOrWhiteSpace(content))
                    {
                        return null;
                    }
                    return content;
                }
            }
        }

        public List<T> RetrieveList<T>() where T:new()
        {
            List<T> objectList = null;

            try
            {
                // The type name is the whole resource path: RetrieveList<News>() requests RootUri
                // + "News".
                string resultstring = PerformRequest(typeof(T).Name, "application/json", "GET");
                if(resultstring != null)
                {
                    objectList = Utilities.JsonToList<T>(resultstring);
                }
            }
            catch (Exception ex)
            {
                // Timeouts, network errors and parse exceptions all end here and leave objectList
                // null.
                Trace.TraceWarning("Warning: Cannot obtain data from web service: {0}", ex.ToString());
            }
            return objectList;
        }

        public List<T> RetrieveList<T>(object pk) where T:new()
        {
            List<T> objectList = null;

            try
            {
                // A null pk throws inside the try, so it also yields null; pk 5 with T = Unit
                // gives path "Unit/5".
                string resultstring = PerformRequest(typeof(T).Name + "/" + pk.ToString(),"application/json" ,"GET");
                if (resultstring != null)
                {
                    objectList = Utilities.JsonToList<T>(resultstring);
                }


            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Warning: Cannot obtain data from web service: {0}", ex.ToString());
            }
            return objectList;
        }

        public List<T> RetrieveList<T>(int limit, int offset) where T:new()
        {
            List<T> objectList = null;

            try
			{
				// limit 10 and offset 20 with T = News give "News/parameters?limit=10&offset=20".
				string answer = PerformRequest (typeof(T).Name + String.Format ("/parameters?limit={0}&offset={1}", limit, offset));
				objectList =  Utilities.JsonToList<T>(answer);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Warning: Cannot obtain data from web service: {0}", ex.ToString());
            }
            return objectList;
        }

        public T RetrieveSingle<T>(object pk) where T: new()
        {
            // default(T) is null for reference types; callers get it on any failure.
            T returnObj = default(T);
            try
            {
                returnObj = Utilities.JsonToObject<T>(PerformRequest(typeof(T).Name +"/"+pk.ToString()));
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Warning: Cannot obtain data from web service: {0}", ex.ToString());
            }
            return returnObj;
        }

        public T RetrieveSingle<T>(object pk, string properties) where T: new()
        {
            T returnObj = default(T);

            try
            {
                // properties goes into the query string as given: pk 7 and "Name,Image" give
                // "Unit/7/fields?names=Name,Image".
                returnObj = Utilities.JsonToObject<T>(PerformRequest(typeof(T).Name + "/" + pk.ToString() + "/fields?names=" + properties));
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Warning: Cannot obtain data from web service: {0}", ex.ToString());
            }
            return returnObj;
        }

		#endregion

	}
}
