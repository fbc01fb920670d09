using System;

namespace UXDivers.Gorilla
{
	/// <summary>
	/// What the error page shows: a message and the exception's details.
	/// </summary>
	public class ErrorPageViewModel
	{
		public ErrorPageViewModel(string message, Exception exception)
		{
			Message = message ?? exception.Message;
			Details = exception == null ? null : exception.ToString();
		}

		public ErrorPageViewModel(Exception exception)
			: this(exception.Message, exception)
		{
		}

		public string Message { get; private set; }

		public string Details { get; private set; }
	}
}
