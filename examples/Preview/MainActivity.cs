/*
 * The SDK's example: the launcher activity hands the screen to Player.CreateApplication, which
 * shows the connection page and previews what the preview server serves. Settings:
 * PREVIEW_SERVER=http://host:port connects to that server at start; PREVIEW_SERVER_NAME=NAME
 * looks for that server by discovery instead; with neither, the page asks for an address.
 * PREVIEW_LOG=Error|Info|Verbose writes the SDK's log at that level to standard error.
 */
using System;
using Android.App;
using Android.OS;
using UXDivers.Gorilla;
using UXDivers.Gorilla.Droid;

namespace Preview
{
	[Activity(Label = "XAML Preview", MainLauncher = true)]
	public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
	{
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			Xamarin.Forms.Forms.Init(this, bundle);

			LogLevel level;
			if (Enum.TryParse(Environment.GetEnvironmentVariable("PREVIEW_LOG"), out level))
			{
				System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.TextWriterTraceListener(Console.Error));
				LogToDebug.Start(level);
			}

			var address = Environment.GetEnvironmentVariable("PREVIEW_SERVER");
			var name = Environment.GetEnvironmentVariable("PREVIEW_SERVER_NAME");
			var config = address != null ? new Config(new Uri(address)) : name != null ? new Config(name) : new Config();
			LoadApplication(Player.CreateApplication(this, config));
		}
	}
}
