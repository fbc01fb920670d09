namespace UXDivers.Gorilla
{
	/// <summary>
	/// The protocol version that the player reports to the server.
	/// </summary>
	public static class SdkProtocolSupport
	{
		public const string SdkVersion = AssemblyGlobal.VersionBase;
	}

	/// <summary>
	/// Discovery messages: the request the player broadcasts, and the backend port that a reply
	/// gives when it names none.
	/// </summary>
	public static class NetworkMessages
	{
		public const string DiscoveryRequest = "xaml-preview-discovery-request";

		public const int BackendPort = 9014;
	}
}
