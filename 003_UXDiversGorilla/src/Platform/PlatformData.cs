/*
 * Device and display facts about the Android host, registered as the IHostDevice dependency and
 * also read statically when the player reports itself. Initialize stores the Android context.
 * ScreenResolution reads display metrics from it, and through ScreenResolution so do
 * PlatformScreenType and the instance properties, so reading any of them before Initialize throws.
 */
using System;
using Xamarin.Forms;
using Android.App;
using Android.Content;
using Android.Views;

[assembly: Dependency(typeof(UXDivers.Gorilla.Platform.PlatformData))]
namespace UXDivers.Gorilla.Platform
{
	class PlatformData: IHostDevice
	{
		public HostPlatform PlatformType {
			get {
				return HostPlatform.Android;
			}
		}

		public HostResolution PlatformScreenResolution {
			get {
				return ScreenResolution;
			}
		}

		public string PlatformImagePostfix {
			get {
				return PlatformScreenType;
			}
		}

		internal static void Initialize(Context context)
		{
			Context = context;
		}

		static Context Context;

		public static string PlatformName = "Android";

		/// <summary>
		/// The device model, ie "Xiaomi Mi3"
		/// </summary>
		/// <value>The device model.</value>
		public static string DeviceModel {
			get {
				string deviceModel = "UNKNOWN MODEL";
				try {
					
					// The model is prefixed with the manufacturer unless it already starts with
					// it. An empty model keeps the UNKNOWN MODEL text.
					if (!String.IsNullOrEmpty(Android.OS.Build.Model)) {
						// If it is HTC one, showing HTC is not necessary
						if (Android.OS.Build.Model.StartsWith(Android.OS.Build.Manufacturer)) {
							deviceModel = Android.OS.Build.Model;
						} else {
							deviceModel = string.Format(@"{0} {1}", Android.OS.Build.Manufacturer, Android.OS.Build.Model);
						}
					}
				} catch (Exception ex) {
					Logger.LogError(ex, "Can't get DeviceModel information");
				}

				return deviceModel;
			}
		}

		/// <summary>
		/// The device name, i.e., User Device
		/// </summary>
		/// <value>The device model.</value>
		public static string DeviceName {
			get {
				string deviceName = "UNKNOWN NAME";
				try {
					// Returns Model as it is, which may be empty. The fallback text applies only
					// if reading it throws.
					deviceName = Android.OS.Build.Model;
				} catch (Exception ex) {
					Logger.LogError(ex, "Can't get device name information");
				}

				return deviceName;
			}
		}

		public static string OsVersion {
			get {
				return Android.OS.Build.VERSION.Release;
			}
		}
			

		public static HostResolution ScreenResolution {
			get {
				// Density is relative to 160 dpi. A density of 1.5 gives 240, which falls in High,
				// and 2.0 gives 320, which falls in XHigh.
				var dpi = (int)(Context.Resources.DisplayMetrics.Density * 160f); // Int is always better than float for comparission

				if (dpi < 160) {
					return HostResolution.Low;
				} else if (dpi < 240) {
					return HostResolution.Mid;
				} else if (dpi < 320) {
					return HostResolution.High;
				} else if (dpi < 480) {
					return HostResolution.XHigh;
				} else if (dpi < 640) {
					return HostResolution.XxHigh;
				}
				return HostResolution.XxxHigh;
			}
		}

		public static string PlatformScreenType {
			get {
				// Maps each bucket to the matching Android resource qualifier suffix. The default
				// branch covers any value outside the six buckets.
				switch (ScreenResolution) {
					case HostResolution.Low:
						return "ldpi";
					case HostResolution.Mid:
						return "mdpi";
					case HostResolution.High:
						return "hdpi";
					case HostResolution.XHigh:
						return "xhdpi";
					case HostResolution.XxHigh:
						return "xxhdpi";
					case HostResolution.XxxHigh:
						return "xxxhdpi";
					default:
						return "mdpi";
				}
			}
		}
			
	}
}
