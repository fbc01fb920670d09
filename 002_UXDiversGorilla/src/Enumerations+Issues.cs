namespace UXDivers.Gorilla
{
    /// <summary>
    /// Possible reasons for backend incompatibility.
    /// </summary>
    public enum IncompatibilityReason
    {
        /// <summary>
        /// The reason of the incompatibility is because the server version does not match
        /// the current version of the player.
        /// </summary>
        Version,
        /// <summary>
        /// The reported player version is not valid.
        /// </summary>
        Error,
        /// <summary>
        /// Some of the features required by the server are not currently supported by the player.
        /// </summary>
        Feature
    }

	/// <summary>
	/// Issue types
	/// </summary>
	public enum IssueType
	{
		Errors,
		Warnings
	}
}
