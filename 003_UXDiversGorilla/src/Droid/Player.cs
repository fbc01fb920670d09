/*
 * Entry points an Android host calls to start the player. Each one checks its arguments, records
 * the calling assembly and the config with SdkUsageHelper, then runs Init, and finally hands off
 * to DefaultAppConnector or Coordinator. Init stores the Android context that PlatformData reads
 * later, so it has to run before the hand-off.
 */
using Xamarin.Forms;
using System;
using UXDivers.Gorilla.Platform;
using Android.Content;
using Android.Util;
using Android.Views;

namespace UXDivers.Gorilla.Droid
{
	public static class Player
	{
		public static Application CreateApplication(Context context, Config config = null)
		{
			if (context == null) {
				throw new ArgumentNullException ("context");
			}

			// GetCallingAssembly is evaluated inside this public method, so it resolves to the
			// host assembly that called CreateApplication.
			SdkUsageHelper.Initialize (System.Reflection.Assembly.GetCallingAssembly (), config);
			Init (context);
			return DefaultAppConnector.CreateApplication (config);
		}

		/// <summary>
		/// Follows the same sequence as CreateApplication, but wraps an Application the host
		/// already built instead of creating one.
		/// </summary>
		public static Application UseApplication(Application app, Context context, Config config = null)
		{
			if (app == null) {
				throw new ArgumentNullException ("app");
			}
			if (context == null) {
				throw new ArgumentNullException ("context");
			}
			SdkUsageHelper.Initialize (System.Reflection.Assembly.GetCallingAssembly (), config);
			Init (context);
			return DefaultAppConnector.UseApplication (app, config);
		}

		/// <summary>
		/// For custom connectors: the connector goes straight to Coordinator and no Application is
		/// returned.
		/// </summary>
		public static void UseConnector(IAppConnector connector, Context context, Config config = null)
		{
			if (connector == null) {
				throw new ArgumentNullException ("connector");
			}
			if (context == null) {
				throw new ArgumentNullException ("context");
			}
			SdkUsageHelper.Initialize (System.Reflection.Assembly.GetCallingAssembly (), config);
			Init (context);
			Coordinator.Initialize (connector, config);
		}

		#region Privates

		/// <summary>
		/// Every public entry point runs this, and the handler is added to UnhandledException but
		/// never removed.
		/// </summary>
		static void Init (Android.Content.Context context)
		{
			var appDomain = AppDomain.CurrentDomain;
			appDomain.UnhandledException += ProcessUnhandledException;

			UXDivers.Gorilla.Platform.PlatformData.Initialize (context);
		}


		static void ProcessUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			UnhandledExceptionReporter.Process (sender, e.ExceptionObject, e.IsTerminating);
		}
		#endregion

	}
}
