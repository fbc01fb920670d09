/*
 * Carries one log entry raised through Logger's NewMessage event: id, level, message, optional
 * exception and the time it was created.
 */
using System;

namespace UXDivers.Gorilla
{
	public class LogEventArgs : EventArgs
	{
		public LogEventArgs(int id, string message, LogLevel level, Exception exception)
		{
			Id = id;
			// Local time taken at construction, not when a handler reads it.
			Timestamp = DateTime.Now;
			Message = message;
			Level = level;
			Exception = exception;
		}

		/// <summary>
		/// Gets the identifier.
		/// </summary>
		/// <value>
		/// The identifier.
		/// </value>
		public int Id { get; private set; }

		public DateTime Timestamp { get; private set; }

		public string Message { get; private set; }

		public LogLevel Level { get; private set; }

		public Exception Exception { get; private set; }
	}
}
