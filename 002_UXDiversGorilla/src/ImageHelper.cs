/*
 * Names the embedded logo images (Images/, blank placeholders) for the device's screen
 * resolution: 1x for low and mid, 2x for high and extra high, 3x above.
 */
using Xamarin.Forms;

namespace UXDivers.Gorilla
{
	static class ImageHelper
	{
		public static string GetLogoResourceForCurrentResolution()
		{
			return ResourceName("logo");
		}

		public static string GetLogoSmileResourceForCurrentResolution()
		{
			return ResourceName("logo_smile");
		}

		public static string GetLogoSadResourceForCurrentResolution()
		{
			return ResourceName("logo_sad");
		}

		static string ResourceName(string logo)
		{
			var host = DependencyService.Get<IHostDevice>();
			if (host == null)
			{
				throw new GorillaCriticalException(string.Format(SR.PlatformSpecificServiceNotFound, "PlatformData"));
			}
			var resolution = host.PlatformScreenResolution;
			var scale = resolution <= HostResolution.Mid ? 1 : resolution <= HostResolution.XHigh ? 2 : 3;
			return string.Format("UXDivers.Gorilla.Images.{0}_{1}x.png", logo, scale);
		}
	}
}
