/*
 * Holds one snapshot of the device, platform and SDK context, including the loaded assemblies and
 * type names. Each value is set only through the constructor, because every property has a private
 * setter. The SDK usage is kept as a string, not as a SdkUsage value.
 */
namespace UXDivers.Gorilla.Platform
{
	internal class ContextInformation
	{
		public ContextInformation(string platform, string osVersion, string deviceModel, string deviceName,
			string idiom, string screenType, string sdkUsage,
			string sdkVersion, GAssembly[] assemblies, string[] assembliesTypes)
		{
			this.platform = platform;
			this.osVersion = osVersion;
			this.deviceModel = deviceModel;
			this.deviceName = deviceName;
			this.idiom = idiom;
			this.screenType = screenType;
			this.sdkUsage = sdkUsage;
			this.sdkVersion = sdkVersion;
			// The two arrays are stored as passed, not copied, so later changes the caller makes
			// to them show through these properties.
			this.assemblies = assemblies;
			this.assembliesTypes = assembliesTypes;
		}

		public string platform { get; private set; }
		public string osVersion { get; private set; }
		public string deviceModel { get; private set; }
		public string deviceName { get; private set; }
		public string idiom { get; private set; }
		public string screenType { get; private set; }
		public string sdkUsage { get; private set; }
		public string sdkVersion { get; private set; }
		public GAssembly[] assemblies { get; private set; }
		public string[] assembliesTypes { get; private set; }
	}
}
