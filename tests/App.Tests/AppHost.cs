using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace App.Tests
{
	/// <summary>
	/// Starts part 001 once, as the Android host stand-in starts it (its MainLauncher activity), in a
	/// scratch folder so that data.db starts empty, with the web API stand-in reached through
	/// http_proxy as the README's start command does.
	/// </summary>
	static class AppHost
	{
		static Process api;
		static int port;

		static readonly Lazy<string> first = new Lazy<string>(() =>
		{
			var scratch = Path.Combine(Path.GetTempPath(), "app-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(scratch);
			Environment.CurrentDirectory = scratch;
			StartApi();
			Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
			Environment.SetEnvironmentVariable("no_proxy", "127.0.0.1,localhost");
			AppDomain.CurrentDomain.ProcessExit += (s, e) => StopApi();
			return Android.Host.Start(typeof(BeldeZo.Droid.MainActivity).Assembly);
		});

		public static string FirstScreen { get { return first.Value; } }

		/// <summary>Runs one screen command (tap N, type N TEXT, back, ...) and returns the screen after it.</summary>
		public static string Do(string command)
		{
			_ = first.Value;
			return Android.Host.Execute(command);
		}

		public static string LastUri { get { return Android.Host.OpenedUris.Last(); } }

		/// <summary>Starts the API stand-in, on the port it had before if it ran already.</summary>
		public static void StartApi()
		{
			var info = new ProcessStartInfo("node", Path.Combine(Screen.Root, "stubs", "api-server", "server.js") + " " + port)
			{
				RedirectStandardOutput = true,
				UseShellExecute = false
			};
			api = Process.Start(info);
			var match = Regex.Match(api.StandardOutput.ReadLine() ?? "", @"listening on 127\.0\.0\.1:(\d+)");
			Assert.True(match.Success, "the API stand-in did not start");
			port = int.Parse(match.Groups[1].Value);
			var output = api.StandardOutput;
			System.Threading.Tasks.Task.Run(() => output.ReadToEnd());
		}

		/// <summary>Runs the work while the API stand-in is stopped, and returns its result.</summary>
		public static T WhileTheServiceIsDown<T>(Func<T> work)
		{
			StopApi();
			try
			{
				return work();
			}
			finally
			{
				StartApi();
			}
		}

		public static void StopApi()
		{
			if (api != null && !api.HasExited)
			{
				api.Kill();
				api.WaitForExit();
			}
		}
	}
}
