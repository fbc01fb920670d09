/*
 * Tests the SDK's entry points and connection flows by driving the example through SdkHost against
 * its preview server. Extra PreviewServer processes on their own free ports (another folder, an
 * empty one, an old version, one without the SDK feature) are made in using blocks so they are
 * killed when each block ends. Most tests end with SdkHost.Previewed, which leaves the shared
 * player connected to the main server showing Hello.xaml. StartAgain starts a second host process
 * in the same working directory to see what a fresh start does with the stored application
 * properties. Null checks on the public entry points are tested before any flow.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using UXDivers.Gorilla;
using UXDivers.Gorilla.Droid;
using UXDivers.Gorilla.Platform;
using Xamarin.Forms;
using Xunit;

namespace Sdk.Tests
{
	/// <summary>The SDK's jobs, driven through the example under the host stand-in against the preview server stand-in.</summary>
	public class SdkJobTests
	{
		static PreviewServer Server { get { return SdkHost.Server; } }

		[Fact]
		public void CreateApplicationShowsTheConnectionPageAndConnectsTheConfiguredServer()
		{
			// A null application is rejected at once.
			Assert.Throws<ArgumentNullException>(() => Player.CreateApplication(null));

			// SdkHost paused the server while taking this screen, so it is always the connection
			// page.
			var screen = SdkHost.FirstScreen;
			Assert.StartsWith("== ConnectPage", screen);
			Assert.Contains("label: Version 0.9.1.2", screen);
			// The entry is prefilled with the configured server's host and port.
			Assert.Contains("entry: " + Server.Authority, screen);
			Assert.Equal(SdkUsage.Sdk, SdkUsageHelper.Usage);

			SdkHost.Previewed();
			// After connecting, the server's address is stored in the application properties as a
			// Uri.
			Assert.Equal(new Uri(Server.Address), Application.Current.Properties[Config.LastConnectedServerAddressKey]);

			// Connected by hand to another server before sleep, the next start, with the same
			// configured server, connects to that one.
			var folder = Directory.CreateDirectory(SdkHost.Folder + "-other").FullName;
			// Other.xaml exists only on the second server, so its label shows which server is
			// connected.
			File.WriteAllText(Path.Combine(folder, "Other.xaml"), SdkHost.Page("<Label Text=\"From the other server\" />"));
			// "--name other" sets the server's name, as other tests also do.
			using (var other = new PreviewServer(folder, "--name other"))
			{
				SdkHost.ConnectTo(other.Authority);
				SdkHost.WaitFor("label: From the other server");
				SdkHost.Do("sleep");
				SdkHost.Do("resume");
				// The new process shares the working directory set by SdkHost, so it reads the
				// same stored properties while still being configured for the main server.
				screen = StartAgain("label: From the other server");
				// Its connection page is prefilled with the other server, and its preview comes
				// from there.
				Assert.Contains("entry: " + other.Authority, screen);
				Assert.Contains("label: From the other server", screen);
				// Returns to the main server before the other one is disposed.
				SdkHost.Previewed();
			}
		}

		/// <summary>Starts the example again as its own process in the same folder, until it shows the text.</summary>
		static string StartAgain(string text)
		{
			// AndroidHost.dll and Preview.dll are expected beside the test assembly.
			var bin = AppContext.BaseDirectory;
			// The host runs under dotnet and gets the example's assembly as its argument.
			var info = new ProcessStartInfo("dotnet", string.Format("\"{0}\" \"{1}\"", Path.Combine(bin, "AndroidHost.dll"), Path.Combine(bin, "Preview.dll")))
			{
				// Standard input is redirected so the loop can send lines to the host and finally
				// "quit".
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				UseShellExecute = false
			};
			// Output arrives on another thread, so every read and write of the builder takes its
			// lock.
			var output = new StringBuilder();
			using (var process = Process.Start(info))
			{
				// At the end of the stream Data is null, and AppendLine(null) adds only a line
				// break.
				process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
				process.BeginOutputReadLine();
				Func<string> printed = () => { lock (output) return output.ToString(); };
				// Polls every 500 ms for up to 30 seconds and sends an empty line each round; on
				// timeout the output is still returned and the caller's assertions fail.
				for (var deadline = DateTime.UtcNow.AddSeconds(30); !printed().Contains(text) && DateTime.UtcNow < deadline; Thread.Sleep(500))
					process.StandardInput.WriteLine();
				process.StandardInput.WriteLine("quit");
				// Waits at most 10 seconds for the process to end after "quit".
				process.WaitForExit(10000);
				return printed();
			}
		}

		[Fact]
		public void UseApplicationAndUseConnectorRunTheSameFlowOverTheCallersObjects()
		{
			var app = Android.Host.Application;
			var context = new Android.Content.Context();
			// Each public entry point rejects a null for each of its two arguments.
			Assert.Throws<ArgumentNullException>(() => Player.UseApplication(null, context));
			Assert.Throws<ArgumentNullException>(() => Player.UseApplication(app, null));
			Assert.Throws<ArgumentNullException>(() => Player.UseConnector(null, context));
			Assert.Throws<ArgumentNullException>(() => Player.UseConnector(new DefaultConnectorProbe(), null));

			SdkHost.Previewed();
			// The player is disconnected first, so the flow under test makes its own connection.
			Android.Host.Invoke(() => Coordinator.Instance.Disconnect(false));
			Application used = null;
			// Runs on the host's UI thread with a config for the main server; the app is returned
			// unchanged and gets a ConnectPage as MainPage.
			Android.Host.Invoke(() => used = Player.UseApplication(app, context, new Config(new Uri(Server.Address))));
			Assert.Same(app, used);
			Assert.IsType<ConnectPage>(app.MainPage);
			// The same flow then connects by itself and shows the preview.
			SdkHost.WaitFor("label: Hello from XAML");
		}

		/// <summary>
		/// An IAppConnector whose members do nothing, used only as the non-null connector in
		/// UseConnector's null-context check.
		/// </summary>
		class DefaultConnectorProbe : IAppConnector
		{
			public void PresentConnectionPage() { }
			public void PresentStatusPage(bool userRequested) { }
			public void PresentErrorPage(string message, Exception exception) { }
			public void PresentErrorPage(Exception exception) { }
			public void Show(Page page, Action<Exception> onCompleted) { }
			public Page GetCurrentPage() { return null; }
		}

		[Fact]
		public void ConnectionPageConnectsDisconnectsAndShowsWhatWentWrong()
		{
			SdkHost.Previewed();
			// Events may be raised on another thread, so the list is locked.
			var statuses = new List<BackendStatus>();
			EventHandler<CommunicationStatusChangedEventArgs> record = (s, e) => { lock (statuses) statuses.Add(e.NewStatus); };

			// Connected to a server with nothing to preview, the page's Disconnect button
			// disconnects and its Connect button connects again.
			using (var idle = new PreviewServer(Directory.CreateDirectory(SdkHost.Folder + "-empty").FullName))
			{
				// The empty folder gives a server with nothing to preview, so a connected player
				// shows the waiting text.
				SdkHost.ConnectTo(idle.Authority);
				var connected = SdkHost.WaitFor("Waiting for a XAML file to preview.");
				Screen.Tap(connected, "button: Disconnect");
				Screen.Tap(SdkHost.WaitFor("button: Connect"), "button: Connect");
				SdkHost.WaitFor("Waiting for a XAML file to preview.");
			}

			// FreePort releases its port right away, so nothing listens there and the connection
			// is refused.
			var screen = SdkHost.ConnectTo("127.0.0.1:" + SdkHost.FreePort());
			screen = SdkHost.WaitFor("The connection was refused.");
			screen = Screen.Tap(screen, "button: Disconnect");
			Assert.Contains("button: Connect", screen);
			// Typing with no text clears the entry, and connecting to an empty address cannot be
			// resolved.
			screen = Screen.Tap(SdkHost.Do("type " + Screen.Line(screen, "entry:")), "button: Connect");
			Assert.Contains("Can't resolve the server address", screen);

			// An unresolvable address is reported, and the player disconnects by itself; the new
			// connection page offers to connect again.
			var errors = new List<CommunicationErrorEventArgs>();
			// Errors may be raised on another thread, so the list is locked.
			EventHandler<CommunicationErrorEventArgs> recordError = (s, e) => { lock (errors) errors.Add(e); };
			Coordinator.Instance.CommunicationError += recordError;
			// The .invalid top-level domain is reserved never to resolve, so this address always
			// fails resolution.
			screen = SdkHost.Do("type " + Screen.Line(screen, "entry:") + " unknown-host.invalid:9014");
			Screen.Tap(screen, "button: Connect");
			// Waits for both the error event and the new connection page, since either can come
			// first.
			screen = SdkHost.WaitFor(s => errors.Count > 0 && s.Contains("button: Connect"));
			Coordinator.Instance.CommunicationError -= recordError;
			Assert.True(errors[0].IsResolutionError);

			// Subscribed only around the final connect, so exactly that connection's statuses are
			// recorded.
			Coordinator.Instance.CommunicationStatusChanged += record;
			try
			{
				screen = SdkHost.Do("type " + Screen.Line(screen, "entry:") + " " + Server.Authority);
				Screen.Tap(screen, "button: Connect");
				SdkHost.WaitFor("label: Hello from XAML");
			}
			finally
			{
				Coordinator.Instance.CommunicationStatusChanged -= record;
			}
			// The player was disconnected, so the recorded list starts at Polling and ends at
			// Connected.
			Assert.Equal(new[] { BackendStatus.Polling, BackendStatus.Handshake, BackendStatus.Connected }, statuses);
		}

		[Fact]
		public void HandshakeReportsThePlayerAndRefusesIncompatibleServers()
		{
			SdkHost.Previewed();
			// During the handshake the player sends its platform, device, density, SDK version
			// with usage, and assemblies, which the server prints.
			Assert.Contains("player information: Android 10, Host stand-in, xhdpi, sdk 0.9.1.2 (Sdk), assemblies Xamarin.Forms.Core, System.Private.CoreLib",
				Server.WaitForOutput("player information"));

			// This server claims version 0.0.1, so the player refuses it.
			using (var old = new PreviewServer(SdkHost.Folder, "--server-version 0.0.1 --name old"))
			{
				SdkHost.ConnectTo(old.Authority);
				// The refusal names the server's version and name, and the player stays on the
				// connection page.
				var screen = SdkHost.WaitFor("Incompatible server version 0.0.1 (old)");
				Assert.StartsWith("== ConnectPage", screen);
				// AutoConnect is turned off so the player does not retry the refused server.
				Assert.False(Coordinator.Instance.Config.AutoConnect);
			}
			// "--no-sdk" makes the server deny the SDK feature, which the player reports.
			using (var closed = new PreviewServer(SdkHost.Folder, "--no-sdk --name closed"))
			{
				SdkHost.ConnectTo(closed.Authority);
				SdkHost.WaitFor("SDK feature is not available.");
			}
			SdkHost.Previewed();
		}

		[Fact]
		public void PreviewFollowsTheSavedFileItsSampleDataAndOptions()
		{
			SdkHost.Previewed();
			// "Ada" comes from Hello.json's binding context.
			Assert.Contains("label: Ada", SdkHost.Do(""));
			try
			{
				SdkHost.Write("Hello.xaml", SdkHost.Page("<Label Text=\"Hello from XAML\" /><Label Text=\"{Binding Name}\" /><Button Text=\"New\" />"));
				SdkHost.WaitFor("button: New");
				// Changing only the sample data rebinds the shown page.
				SdkHost.Write("Hello.json", "{\"bindingContext\": {\"Name\": \"Grace\"}}");
				SdkHost.WaitFor("label: Grace");
				// The options file makes the player wrap the page in a NavigationPage.
				SdkHost.Write("Hello.options.json", "{\"withinNavigationPage\": true}");
				Assert.StartsWith("== NavigationPage > ContentPage", SdkHost.WaitFor("== NavigationPage"));

				// A ContentView root is shown inside a ContentPage, and saving another file makes
				// it the target.
				SdkHost.Write("Other.xaml", SdkHost.Page("<Label Text=\"Other page\" />", "ContentView"));
				Assert.StartsWith("== ContentPage", SdkHost.WaitFor("label: Other page"));
				Assert.Equal("Other.xaml", Coordinator.Instance.TargetName);
			}
			finally
			{
				// Options and Other.xaml are deleted and the Hello files rewritten, even if an
				// assertion failed.
				System.IO.File.Delete(System.IO.Path.Combine(SdkHost.Folder, "Hello.options.json"));
				System.IO.File.Delete(System.IO.Path.Combine(SdkHost.Folder, "Other.xaml"));
				SdkHost.Write("Hello.json", "{\"bindingContext\": {\"Name\": \"Ada\"}}");
				SdkHost.Write("Hello.xaml", SdkHost.Page("<Label Text=\"Hello from XAML\" /><Label Text=\"{Binding Name}\" />"));
			}
			// Waits until the page is no longer wrapped and the added button is gone.
			SdkHost.WaitFor(s => s.StartsWith("== ContentPage") && s.Contains("Hello from XAML") && !s.Contains("New"));
		}
	}
}
