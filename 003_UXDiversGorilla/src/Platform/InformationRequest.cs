/*
 * Shape of the server's provideInformation message; Json.NET fills it, matching the lowercase
 * property names to the payload's keys.
 */
namespace UXDivers.Gorilla.Platform
{
	class InformationRequest
	{
		public InformationRequest ()
		{
		}

		public string serverVersion { get; set; }

		public string[] compatibleSdkVersions { get; set; }

		public bool ignoreSdkCompatibilityCheck { get; set; }

		public string serverName { get; set; }

		public bool sdk { get; set; }

		public GAssemblySupport[] knownAssemblies { get; set; }

	}
}
