namespace UXDivers.Gorilla
{
	/// <summary>
    /// Provides API to request native and platform information.
	/// </summary>
    public interface IHostDevice
	{
		HostPlatform PlatformType { get; }
		HostResolution PlatformScreenResolution { get; }
		string PlatformImagePostfix { get; }
	}
}
