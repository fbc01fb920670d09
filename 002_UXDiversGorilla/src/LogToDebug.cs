/*
 * Forwards Logger messages to the debug output with a fixed prefix.
 */
using System;
using System.Diagnostics;

namespace UXDivers.Gorilla
{
	public static class LogToDebug
	{
		/// <summary>
		/// Sets the global log level and subscribes. Calling Start twice subscribes twice, so each
		/// message is written twice until Stop is called as often.
		/// </summary>
		public static void Start (LogLevel level = LogLevel.Error)
		{
			Logger.LogLevel = level;
			Logger.NewMessage += LogMessage;
		}

		/// <summary>
		/// Stop leaves Logger.LogLevel unchanged.
		/// </summary>
		public static void Stop ()
		{
			Logger.NewMessage -= LogMessage;
		}

		private static void LogMessage (object sender, LogEventArgs e)
		{
			Debug.WriteLine (string.Format ("GorillaSDK: {0}", e.Message ?? e.Exception?.ToString ()));
		}
	}
}
