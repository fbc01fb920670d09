using System;
using System.Diagnostics.CodeAnalysis;

namespace UXDivers.Gorilla
{
	/// <summary>
	/// Logger class, used to write logging messages.
	/// </summary>
	/// <remarks>
	/// User that wants to use logging must subscribe to the NewMessage event.
	/// </remarks>
	public static class Logger
	{
		/// <summary>
		/// Raised when a new log message is available.
		/// </summary>
		public static event EventHandler<LogEventArgs> NewMessage;

		/// <summary>
		/// Get or set the log level.
		/// </summary>
		public static LogLevel LogLevel { get; set; }

		/// <summary>
		/// Log a message.
		/// </summary>
		/// <param name="message">The log message.</param>
		/// <param name="level">The log level.</param>
		/// <param name="exception">The exception.</param>
		/// <remarks>
		/// The message argument can be both null if exception is not null or nonull if exception is null.
		/// </remarks>
		private static void LogMessage(string message, LogLevel level, Exception exception)
		{
			if (NewMessage != null)
			{
				try
				{
					NewMessage(null, new LogEventArgs(NextId, message, level, exception));
				}
				catch (Exception)
				{
					// Do nothing
				}
			}
		}

		/// <summary>
		/// Log a message.
		/// </summary>
		/// <param name="message">The log message.</param>
		/// <param name="level">The log level.</param>
		private static void LogMessage(string message, LogLevel level)
		{
			LogMessage(message, level, null);
		}

		static int _idSeed;
		/// <summary>
		/// Gets the consequential identifier.
		/// Theoretically if we have more than 2^31 log messages, and we
		/// reach the 0 start, and reuse the Id of a "long ago supposedly lost"
		/// log, it won't even matter, because it's probably lost it's usefulness
		/// aka. needs to be disposed.
		/// </summary>
		/// <value>The identifier.</value>
		[SuppressMessage("Microsoft.Correctness", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations", Justification = "Try-catched to avoid critical error spagetti logging scenario")]
		private static int NextId
		{
			get
			{
			    try
			    {
			        return _idSeed++;
			    }
			    catch (Exception)
			    {
			        _idSeed = 0;
			        return _idSeed;
			    }
			}
		}

		/// <summary>
		/// Log a verbose log message.
		/// </summary>
		/// <param name="message">The log message.</param>
		public static void LogVerbose(string message)
		{
			if (LogLevel >= LogLevel.Verbose)
			{
				LogMessage(message, LogLevel.Verbose);
			}
		}

		/// <summary>
		/// Log a verbose log message.
		/// </summary>
		/// <param name="format">The format of the message.</param>
		/// <param name="data">The arguments.</param>
		public static void LogVerbose(string format, params object[] data)
		{
			if (LogLevel >= LogLevel.Verbose)
			{
				LogMessage(string.Format(format, data), LogLevel.Verbose);
			}
		}

		/// <summary>
		/// Log a info log message.
		/// </summary>
		/// <param name="message">The log message.</param>
		public static void LogInfo(string message)
		{
			if (LogLevel >= LogLevel.Info)
			{
				LogMessage(message, LogLevel.Info);
			}
		}

		/// <summary>
		/// Log a info log message.
		/// </summary>
		/// <param name="format">The format of the message.</param>
		/// <param name="data">The arguments.</param>
		public static void LogInfo(string format, params object[] data)
		{
			if (LogLevel >= LogLevel.Info)
			{
				LogMessage(string.Format(format, data), LogLevel.Info);
			}
		}

		/// <summary>
		/// Log an error.
		/// </summary>
		/// <param name="ex">The exception.</param>
		public static void LogError(Exception ex)
		{
			if (LogLevel >= LogLevel.Error)
			{
				LogMessage(null, LogLevel.Error, ex);
			}
		}

		/// <summary>
		/// Log an error.
		/// </summary>
		/// <param name="ex">The exception.</param>
		/// <param name="message">Aditional message arguments.</param>
		public static void LogError(Exception ex, string message)
		{
			if (LogLevel >= LogLevel.Error)
			{
				LogMessage(message, LogLevel.Error, ex);
			}
		}

		/// <summary>
		/// Log an error.
		/// </summary>
		/// <param name="format">The log message.</param>
		/// <param name="data">The message arguments.</param>
		/// <remarks>
		/// This method will NOT log an exception.
		/// </remarks>
		public static void LogError(string format, params object[] data)
		{
			if (LogLevel >= LogLevel.Error)
			{
				LogMessage(string.Format(format, data), LogLevel.Error);
			}
		}
	}
}
