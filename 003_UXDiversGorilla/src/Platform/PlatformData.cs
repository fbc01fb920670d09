using System;
using Xamarin.Forms;
using Android.App;
using Android.Content;
using Java.Net;
using Android.Views;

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
				var dpi = (int)(Context.Resources.DisplayMetrics.Density * 160f); // Int is always better than float for comparission

				if (dpi < 160) {
					return HostResolution.LDPI;
				} else if (dpi < 240) {
					return HostResolution.MDPI;
				} else if (dpi < 320) {
					return HostResolution.HDPI;
				} else if (dpi < 480) {
					return HostResolution.XHDPI;
				} else if (dpi < 640) {
					return HostResolution.XXHDPI;
				}
				return HostResolution.XXXHDPI;
			}
		}

		public static string PlatformScreenType {
			get {
				switch (ScreenResolution) {
					case HostResolution.LDPI:
						return "ldpi";
					case HostResolution.MDPI:
						return "mdpi";
					case HostResolution.HDPI:
						return "hdpi";
					case HostResolution.XHDPI:
						return "xhdpi";
					case HostResolution.XXHDPI:
						return "xxhdpi";
					case HostResolution.XXXHDPI:
						return "xxxhdpi";
					default:
						return "mdpi";
				}
			}
		}
			
	}
}
