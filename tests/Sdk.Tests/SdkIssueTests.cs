/*
 * Drives the SDK's example through SdkHost to test how issues, failures, server images, logging
 * and sleep show on the printed screen. Most tests start from the previewed Hello.xaml through
 * SdkHost.Previewed, save files into the previewed folder, and poll the screen with WaitFor until
 * it changes. Coordinator.Instance is shared by every test, and the assembly attribute in SdkHost
 * runs tests one at a time. So a test that changes its config, its issues or its connection undoes
 * this in a finally block and waits for Hello.xaml again. Private Coordinator handlers are called
 * through reflection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UXDivers.Gorilla;
using Xamarin.Forms;
using Xunit;

namespace Sdk.Tests
{
	/// <summary>A previewed page that fails when it gets its sample data.</summary>
	public class FailingPage : ContentPage
	{
		/// <summary>
		/// The base call runs first, and the throw comes only once a non-null binding context
		/// arrives, so the page parses and builds and fails only when sample data is applied.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			if (BindingContext != null)
				throw new InvalidOperationException("failing page");
		}
	}

	/// <summary>The SDK's issues, errors, server images, logging and sleep, through the example.</summary>
	public class SdkIssueTests
	{
		/// <summary>
		/// The same XAML SdkHost saves at start, so writing it back restores the original preview.
		/// </summary>
		static readonly string Hello = SdkHost.Page("<Label Text=\"Hello from XAML\" /><Label Text=\"{Binding Name}\" />");

		[Fact]
		public void IssuesSwitchToTheStatusPageWhichOpensThemAndSwitchesBack()
		{
			SdkHost.Previewed();
			// The Label is no longer self-closing and is never closed, so the saved XAML is
			// malformed and the server reports one error.
			SdkHost.Write("Hello.xaml", Hello.Replace("<Label Text=\"Hello from XAML\" />", "<Label Text=\"Hello from XAML\">"));
			// Under the OnError behaviour that the finally block below restores, an error moves
			// the player to the status page inside a NavigationPage.
			var screen = SdkHost.WaitFor("== NavigationPage > StatusPage");
			Assert.Contains("group: Errors (1)", screen);
			// While an error is listed, the status page shows its Show page button disabled.
			Assert.Contains("button: Show page (disabled)", screen);

			// The tap's screen is not used; WaitFor polls until the details page is on the screen.
			var details = Screen.Tap(screen, "cell: XAML:");
			details = SdkHost.WaitFor("== NavigationPage > IssueDetailsPage");
			Assert.Contains("label: " + Path.Combine(SdkHost.Folder, "Hello.xaml"), details);
			// "back" pops the details page and returns to the status page, whose title carries the
			// SDK version.
			Assert.StartsWith("== NavigationPage > StatusPage \"Status - version 0.9.1.2\"", SdkHost.Do("back"));

			// An update that carries no error list switches back too.
			var error = Coordinator.Instance.Errors.Single();
			// The error's serverStartTime and targetId make the update match the failing target,
			// and statusOk with no errors field means nothing is wrong.
			var update = new JObject { ["xaml"] = Hello, ["statusOk"] = true, ["serverStartTime"] = error.serverStartTime, ["targetId"] = error.targetId, ["processedFiles"] = new JArray() };
			// The handler is private, so it is found through reflection and given the message as
			// JSON text, as the server would send it.
			typeof(Coordinator).GetMethod("TargetUpdatedMessageHandler", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Coordinator.Instance, new object[] { update.ToString() });
			SdkHost.WaitFor("label: Hello from XAML");

			SdkHost.Write("Hello.xaml", Hello);
			SdkHost.WaitFor("label: Hello from XAML");

			// This is the live config, so the change affects the next update and must be undone in
			// finally even if an assertion fails.
			var config = Coordinator.Instance.Config;
			config.SwitchToStatusPageBehavior = SwitchStatusPageBehavior.Never;
			try
			{
				SdkHost.Write("Hello.xaml", Hello.Replace("<Label Text=\"Hello from XAML\" />", "<Label Text=\"Hello from XAML\">"));
				// The condition reads the error count rather than the screen, because with Never
				// the screen is expected to stay on the preview.
				SdkHost.WaitFor(s => Coordinator.Instance.Errors.Count == 1);
				Assert.Contains("label: Hello from XAML", SdkHost.Do(""));
			}
			finally
			{
				config.SwitchToStatusPageBehavior = SwitchStatusPageBehavior.OnError;
				SdkHost.Write("Hello.xaml", Hello);
			}
			// Waiting until the list is empty keeps the next steps from seeing the error from the
			// Never block.
			SdkHost.WaitFor(s => Coordinator.Instance.Errors.Count == 0);

			// The update is requested on the host's UI thread; with no errors the status page
			// shows "No issues." and an enabled Show page.
			Android.Host.Invoke(() => Coordinator.Instance.RequestStatusUpdate());
			screen = SdkHost.WaitFor("label: No issues.");
			Screen.Tap(screen, "button: Show page");
			SdkHost.WaitFor("label: Hello from XAML");
		}

		[Fact]
		public void FailuresShowTheErrorPageAndReportsReachTheServer()
		{
			SdkHost.Previewed();
			try
			{
				// The root is FailingPage from this assembly, and the file is still Hello.xaml, so
				// Hello.json's binding context is applied and makes the page throw.
				SdkHost.Write("Hello.xaml", "<local:FailingPage xmlns=\"http://xamarin.com/schemas/2014/forms\" " +
					"xmlns:local=\"clr-namespace:Sdk.Tests;assembly=Sdk.Tests\"><Label Text=\"fails\" /></local:FailingPage>");
				var screen = SdkHost.WaitFor("== ErrorPage");
				Assert.Contains("label: Error while reading the sample data.", screen);
				// The exception is also reported to the server, which prints it on an "exception
				// report" line carrying the exception's message.
				Assert.Contains("failing page", SdkHost.Server.WaitForOutput("exception report"));
			}
			finally
			{
				SdkHost.Write("Hello.xaml", Hello);
			}
			// Waiting for "Ada" checks that sample data binds again after the failure.
			SdkHost.WaitFor("label: Ada");

			// A failure on the main thread ends a wait for it.
			Assert.True(Task.Run(() => DeviceExtensions.InvokeOnMainThreadWaitting(() => throw new InvalidOperationException("on the main thread"))).Wait(5000));

			// A report made while no server is connected is sent when the next connection closes.
			Android.Host.Invoke(() => Coordinator.Instance.Disconnect(true));
			// Waiting for the Connect button makes sure the disconnect has finished before the
			// report is made offline.
			SdkHost.WaitFor("button: Connect");
			// Wait blocks until the report call returns, so the report is queued before the next
			// connection opens.
			UnhandledExceptionReporter.ReportException("kept while offline", new InvalidOperationException("offline")).Wait();
			SdkHost.Previewed();
			Android.Host.Invoke(() => Coordinator.Instance.Disconnect(true));
			// The server's line for the report also carries the exception's message.
			Assert.Contains("offline", SdkHost.Server.WaitForOutput("kept while offline"));
			// Reconnects so later tests find the preview connected.
			SdkHost.Previewed();
		}

		[Fact]
		public void ServerImagesFollowTheImageNameAndLocalizeGivesItsText()
		{
			SdkHost.Previewed();
			// The byte counts 3 and 5 let the screen, which prints image sizes, tell the two files
			// apart.
			var images = Path.Combine(SdkHost.Folder, "images");
			Directory.CreateDirectory(images);
			File.WriteAllBytes(Path.Combine(images, "icon.png"), new byte[] { 1, 2, 3 });
			File.WriteAllBytes(Path.Combine(images, "other.png"), new byte[] { 1, 2, 3, 4, 5 });
			// Image requests go under this path, which carries Android, xhdpi and the Shared
			// project named by ImageProject in the XAML.
			var image = "/image/Android/xhdpi/Shared/";
			try
			{
				// The sample data is saved before the XAML, so it is already there when Img.xaml
				// first shows.
				SdkHost.Write("Img.json", "{\"bindingContext\": {\"Icon\": \"icon.png\"}}");
				// Localize shows its text as written, which the test waits for; ImageDownloader
				// loads ImageName from the server using ImageProject.
				SdkHost.Write("Img.xaml", SdkHost.Page("<Label Text=\"{g:Localize Localized text}\" />" +
					"<Image g:ImageProperties.ImageName=\"{Binding Icon}\" g:ImageProperties.ImageProject=\"Shared\">" +
					"<Image.Behaviors><g:ImageDownloader /></Image.Behaviors></Image>"));
				var screen = SdkHost.WaitFor("label: Localized text");
				Assert.Contains("image: " + SdkHost.Server.Address + image + "icon.png (3 bytes)", screen);
				// The server logs the request, and "-> found" shows it served the file.
				Assert.Contains("-> found", SdkHost.Server.WaitForOutput(image + "icon.png"));

				// Only the sample data changes, yet the image follows the new name.
				SdkHost.Write("Img.json", "{\"bindingContext\": {\"Icon\": \"other.png\"}}");
				SdkHost.WaitFor("image: " + SdkHost.Server.Address + image + "other.png (5 bytes)");
				// A full URL as the name is used as it stands, not placed under the image path.
				SdkHost.Write("Img.json", "{\"bindingContext\": {\"Icon\": \"" + SdkHost.Server.Address + "/image/x/y/z/icon.png\"}}");
				SdkHost.WaitFor("image: " + SdkHost.Server.Address + "/image/x/y/z/icon.png (3 bytes)");
			}
			finally
			{
				// Removing Img.xaml and saving Hello.xaml again makes Hello.xaml the target again.
				File.Delete(Path.Combine(SdkHost.Folder, "Img.xaml"));
				SdkHost.Write("Hello.xaml", Hello);
			}
			// TargetName is checked too, because the Hello label alone would not show which file
			// is the target.
			SdkHost.WaitFor(s => s.Contains("label: Hello from XAML") && Coordinator.Instance.TargetName == "Hello.xaml");
		}

		[Fact]
		public void LoggerWritesAtItsLevelWhileLogToDebugRuns()
		{
			// The listener catches what LogToDebug writes, so the test can compare the exact text.
			var output = new StringWriter();
			var listener = new TextWriterTraceListener(output);
			Trace.Listeners.Add(listener);
			// The level is saved so it can be restored in finally, since this test starts logging
			// at Info.
			var level = Logger.LogLevel;
			try
			{
				LogToDebug.Start(LogLevel.Info);
				Logger.LogInfo("shown {0}", 1);
				Logger.LogVerbose("too detailed");
				LogToDebug.Stop();
				// Verbose is below Info and nothing is written after Stop, so only "shown 1" with
				// the SDK prefix appears.
				Logger.LogInfo("after stop");
				// Flush before reading, so everything written has reached the StringWriter.
				listener.Flush();
				Assert.Equal("GorillaSDK: shown 1" + Environment.NewLine, output.ToString());
			}
			finally
			{
				// Removed in finally so later tests do not write into this StringWriter.
				Trace.Listeners.Remove(listener);
				Logger.LogLevel = level;
			}
		}

		[Fact]
		public void SleepDisconnectsAndWakeUpClearsIt()
		{
			SdkHost.Previewed();
			// "sleep" sends the app to sleep, as a device does.
			var screen = SdkHost.Do("sleep");
			screen = SdkHost.WaitFor("== ConnectPage");
			Assert.True(Coordinator.Instance.IsSleep);
			// Sleep also turns off AutoConnect and leaves the player disconnected.
			Assert.False(Coordinator.Instance.Config.AutoConnect);
			Assert.Equal(BackendStatus.Disconnected, Coordinator.Instance.CommunicationStatus);

			SdkHost.Do("resume");
			Assert.False(Coordinator.Instance.IsSleep);
			// Previewed reconnects by hand if resume leaves the connection page.
			SdkHost.Previewed();
		}
	}
}
