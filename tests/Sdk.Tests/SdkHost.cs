using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sdk.Tests
{
	/// <summary>
	/// Starts the SDK's example once under the Android host stand-in, connected (PREVIEW_SERVER) to a
	/// preview server stand-in that serves a scratch folder of XAML.
	/// </summary>
	static class SdkHost
	{
		public static readonly string Folder = Path.Combine(Path.GetTempPath(), "preview-tests-" + Guid.NewGuid().ToString("N"));
		public static readonly PreviewServer Server;

		static SdkHost()
		{
			Directory.CreateDirectory(Folder);
			// The app's own folder (Application.Properties), as a device keeps one for each app.
			Environment.CurrentDirectory = Directory.CreateDirectory(Folder + "-app").FullName;
			Write("Hello.xaml", Page("<Label Text=\"Hello from XAML\" /><Label Text=\"{Binding Name}\" />"));
			Write("Hello.json", "{\"bindingContext\": {\"Name\": \"Ada\"}}");
			Server = new PreviewServer(Folder);
			// In .ci/run's network namespaces the example looks for the server named there instead.
			if (Environment.GetEnvironmentVariable("PREVIEW_DISCOVERY_NAME") == null)
				Environment.SetEnvironmentVariable("PREVIEW_SERVER", Server.Address);
			else
				Environment.SetEnvironmentVariable("PREVIEW_SERVER_NAME", Environment.GetEnvironmentVariable("PREVIEW_DISCOVERY_NAME"));
		}

		// The server is paused while the first screen settles, so that it is the connection page
		// however fast the connection would be.
		static readonly Lazy<string> first = new Lazy<string>(() =>
		{
			Server.Signal("STOP");
			try
			{
				return Android.Host.Start(typeof(Preview.MainActivity).Assembly);
			}
			finally
			{
				Server.Signal("CONT");
			}
		});

		public static string FirstScreen { get { return first.Value; } }

		public static string Page(string content, string root = "ContentPage")
		{
			return "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n<" + root + " xmlns=\"http://xamarin.com/schemas/2014/forms\" " +
				"xmlns:x=\"http://schemas.microsoft.com/winfx/2009/xaml\" xmlns:g=\"clr-namespace:UXDivers.Gorilla;assembly=UXDivers.Gorilla\">\n" +
				"<StackLayout>" + content + "</StackLayout>\n</" + root + ">\n";
		}

		/// <summary>Saves a file in the previewed folder, as an editor does.</summary>
		public static void Write(string name, string text)
		{
			File.WriteAllText(Path.Combine(Folder, name), text);
		}

		public static string Do(string command)
		{
			_ = first.Value;
			return Android.Host.Execute(command);
		}

		/// <summary>Reprints the screen until it satisfies the condition or the seconds are over.</summary>
		static string Poll(Func<string, bool> condition, int seconds)
		{
			var screen = Do("");
			for (var deadline = DateTime.UtcNow.AddSeconds(seconds); !condition(screen) && DateTime.UtcNow < deadline; screen = Do(""))
				Thread.Sleep(200);
			return screen;
		}

		/// <summary>Reprints the screen until it satisfies the condition (15 s at most).</summary>
		public static string WaitFor(Func<string, bool> condition)
		{
			var screen = Poll(condition, 15);
			Assert.True(condition(screen), "the screen never got there:\n" + screen);
			return screen;
		}

		public static string WaitFor(string text)
		{
			return WaitFor(s => s.Contains(text));
		}

		/// <summary>Disconnects, then connects from the connection page to the address, as a user does.</summary>
		public static string ConnectTo(string authority)
		{
			_ = FirstScreen;
			Android.Host.Invoke(() => UXDivers.Gorilla.Coordinator.Instance.Disconnect(true));
			var screen = WaitFor("button: Connect");
			screen = Do("type " + Screen.Line(screen, "entry:") + " " + authority);
			return Screen.Tap(screen, "button: Connect");
		}

		/// <summary>Shows the previewed Hello.xaml, connecting to the preview server again if needed.</summary>
		public static string Previewed()
		{
			_ = FirstScreen;
			// A connection on its way shows the preview by itself.
			if (!Poll(s => s.Contains("label: Hello from XAML") || s.Contains("button: Connect"), 5).Contains("label: Hello from XAML"))
				ConnectTo(Server.Authority);
			return WaitFor("label: Hello from XAML");
		}

		public static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

	}

	/// <summary>A preview server stand-in process on a free port of this machine, its output kept.</summary>
	class PreviewServer : IDisposable
	{
		readonly Process process;
		readonly List<string> output = new List<string>();

		public PreviewServer(string folder, string options = "")
		{
			Port = SdkHost.FreePort();
			var info = new ProcessStartInfo("node", string.Format("\"{0}\" \"{1}\" --port {2} --discovery-port 0 {3}",
				Path.Combine(Screen.Root, "stubs", "preview-server", "server.js"), folder, Port, options))
			{
				RedirectStandardOutput = true,
				UseShellExecute = false
			};
			process = Process.Start(info);
			process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
			process.BeginOutputReadLine();
			AppDomain.CurrentDomain.ProcessExit += (s, e) => Dispose();
			WaitForOutput("listening on port");
		}

		public int Port { get; private set; }

		public string Address { get { return "http://127.0.0.1:" + Port; } }

		public string Authority { get { return "127.0.0.1:" + Port; } }

		/// <summary>Waits for a line of the server's output that contains the text, and returns it.</summary>
		public string WaitForOutput(string text)
		{
			for (var deadline = DateTime.UtcNow.AddSeconds(15); DateTime.UtcNow < deadline; Thread.Sleep(100))
			{
				lock (output)
				{
					var line = output.FirstOrDefault(l => l.Contains(text));
					if (line != null)
						return line;
				}
			}
			lock (output)
				Assert.Fail("the preview server never printed '" + text + "':\n" + string.Join("\n", output));
			return null;
		}

		/// <summary>Sends the server's process a signal: STOP pauses it, CONT resumes it.</summary>
		public void Signal(string name)
		{
			using (var kill = Process.Start("kill", "-" + name + " " + process.Id))
				kill.WaitForExit();
		}

		public void Dispose()
		{
			if (!process.HasExited)
				process.Kill();
		}
	}
}
