/*
 * Possible kinds of SDK use in a build, chosen by SdkUsageHelper.Initialize.
 */
namespace UXDivers.Gorilla.Platform
{
	internal enum SdkUsage
	{
		Unknown,
		Player,
		PlayerModified,
		Store,
		Sdk,
	}
}
