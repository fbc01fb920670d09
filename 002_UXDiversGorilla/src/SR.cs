/*
 * The user-facing strings of the core. Placeholders match the arguments that each caller formats
 * ({0} is Environment.NewLine where a caller passes it first).
 */
namespace UXDivers.Gorilla
{
	/// <summary>
	/// Callers fill the placeholders with string.Format; passing fewer arguments than a string's
	/// highest placeholder index throws FormatException.
	/// </summary>
	static class SR
	{
		/// <summary>
		/// {0} is the service's name, e.g. PlatformData from ImageHelper.
		/// </summary>
		public const string PlatformSpecificServiceNotFound = "The platform service {0} was not found. Initialise the SDK through its platform's Player first.";
		public const string BuildingContextInformationResponseError = "Error while describing the app's assemblies to the server.";
		public const string ConnectCaption = "Connect";
		public const string DisconnectCaption = "Disconnect";
		/// <summary>
		/// With Environment.NewLine as {0}, the text takes two lines.
		/// </summary>
		public const string ConnectedMessage = "Connected.{0}Waiting for a XAML file to preview.";
		public const string HandshakeMessage = "Connected.{0}Exchanging information with the server...";
		public const string DisconnectedMessage = "Disconnected.";
		/// <summary>
		/// {1} follows the break that {0} gives, so callers must pass both.
		/// </summary>
		public const string PollingMessage = "Connecting to{0}{1}...";
		public const string ResolutionError = "Can't resolve the server address{0}{1}";
		public const string ConnectionFailure = "The connection was refused.{0}Check that the server is running and the address is right.";
		/// <summary>
		/// Takes two arguments as well; {1} comes after the break that {0} gives.
		/// </summary>
		public const string GenericCommunicationError = "Communication error.{0}{1}";
		public const string DiscoveryAnyServerMessage = "Looking for servers on the network...";
		public const string DiscoverySpecificServerMessage = "Looking for the server {0} on the network...";
		public const string DiscoveryInvitationMessage = "Discovery is off. Start it to look for servers on the network.";
		/// <summary>
		/// Same text as DiscoveryAnyServerMessage, so both read alike.
		/// </summary>
		public const string DiscoveryMessage = "Looking for servers on the network...";
		public const string TearDownDiscoveryError = "Error while stopping server discovery.";
		public const string VersionString = "Version {0}";
		/// <summary>
		/// {0} goes after the word version in the title; VersionString also takes one argument.
		/// </summary>
		public const string StatusPageTitleWithVersion = "Status - version {0}";
		public const string PageRenderingError = "Error while showing the page.";
		public const string ParseTargetChangedPayloadError = "Error while reading the server's target change.";
		public const string ParseIssuesMessagePayloadError = "Error while reading the server's message.";
		public const string SampleDataDeserializationError = "Error while reading the sample data.";
		public const string PreviewOptionsDeserializationError = "Error while reading the preview options.";
		/// <summary>
		/// Has no placeholder, so it needs no arguments.
		/// </summary>
		public const string XamlCannotRetrieveRootError = "The XAML has no root element.";
		/// <summary>
		/// {0} is shown as the root's namespace.
		/// </summary>
		public const string XamlRootElementWithoutAssembly = "The root element's namespace {0} names no assembly.";
		/// <summary>
		/// {0} is the prefix, shown between single quotes.
		/// </summary>
		public const string UndefinedXmlNamespace = "The XML namespace prefix '{0}' is not declared on the root element.";
		public const string UnknownXmlNamespace = "The XML namespace of prefix '{0}' is not a clr-namespace or a known XAML namespace.";
	}
}
