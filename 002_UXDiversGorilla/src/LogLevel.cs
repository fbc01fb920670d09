namespace UXDivers.Gorilla
{
	public enum LogLevel
	{
		/// <summary>
		/// Error log level, only show messages on error.
		/// </summary>
		Error,

		/// <summary>
		/// Information log level, shows general information such as connection, state changes, etc.
		/// </summary>
		Info,

		/// <summary>
		/// Verbose log level, generates a lot of log messages, for debugging purposes only.
		/// </summary>
		Verbose,
	}
}
