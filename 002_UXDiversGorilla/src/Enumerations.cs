namespace UXDivers.Gorilla
{
	/// <summary>
	/// All the possible enabled platforms where we can run the SDK.
	/// </summary>
	public enum HostPlatform
	{
        /// <summary>
        /// Android host platform.
        /// </summary>
		Android,
        /// <summary>
        /// iOS host platform.
        /// </summary>
        iOS
	}

	/// <summary>
	/// Approximate cross platform screen resolution
	/// </summary>
	public enum HostResolution
	{
		Low,
		Mid,
		High,
        XHigh,
		XxHigh,
		XxxHigh
	}

	/// <summary>
	/// Specifies how the player as to react by the end of an issue has been fixed.
	/// </summary>
	public enum SwitchBackToPageBehavior
	{
		/// <summary>
		/// Return to default, unmodified app when all the error issues are resolved.
		/// </summary>
		ErrorsCleared,

		/// <summary>
		/// Return to default, unmodified app when all the error and warning issues are resolved.
		/// </summary>
		ErrorAndWarningCleared,

		/// <summary>
		/// Stays on the status page after all the issues are resolved. Allows to dismiss manually the status page
		/// and clear all the issues by using Done button.
		/// </summary>
		Never,
	}

	/// <summary>
    /// Sets the behavior on how the player should respond to the arrival of an issue message.
	/// </summary>
	public enum SwitchStatusPageBehavior
	{
		/// <summary>
		/// Switches to Status page only when a new error issue arrives.
		/// </summary>
		OnError,

		/// <summary>
		/// Switches to Status page when a new error or warning issue arrives.
		/// </summary>
		OnErrorOrWarning,

		/// <summary>
		/// Stays in the default/modified app and never switches to the Status page
		/// </summary>
		Never,
	}

    /// <summary>
    /// All possible player visual status found on the screen.
    /// </summary>
    public enum PlayerVisualStatus
    {
        /// <summary>
        /// Unknown page that is not controlled by Gorilla.
        /// </summary>
        Unknown,

        /// <summary>
        /// Connection Screen.
        /// </summary>
        ConnectionPage,

        /// <summary>
        /// Default/Hierarchy inspector page.
        /// </summary>
        Page,

        /// <summary>
        /// Status page including hidden delivered issues.
        /// </summary>
        StatusPage,

        /// <summary>
        /// Status page, after user has tapped Done button and while waiting that all the issues have been fixed to dismiss status page.
        /// </summary>
        StatusPageWaitingIssuesFixes,

        /// <summary>
        /// Error page (only for default Gorilla error reporting).
        /// </summary>
        ErrorPage
    }
}
