using System;

namespace UXDivers.Gorilla
{
	/// <summary>
	/// Exceptions that need to be reported (in paid versions as well) and suggest a bug in Gorilla
	/// </summary>
	public class GorillaCriticalException : Exception
	{
		public GorillaCriticalException(string message) : base(message)
		{
		}

		/// <summary>
		/// Elevates the if critical.
		/// </summary>
		/// <param name="ex">Ex.</param>
		public static void ElevateIfCritical(Exception ex)
		{
			if (ex is GorillaCriticalException)
				DeviceExtensions.InvokeOnMainThread(() =>
				{
					throw ex;
				});
		}
	}

	static class ExceptionExtensions
	{
		/// <summary>
		/// Lets callers write ex.ElevateIfCritical().
		/// </summary>
		public static void ElevateIfCritical(this Exception ex)
		{
			GorillaCriticalException.ElevateIfCritical(ex);
		}
	}
}
