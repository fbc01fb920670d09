using System;
using System.IO;
using System.Linq;

/// <summary>
/// Shared by both test projects: the numbered lines of the Android host stand-in's screen, and the
/// repository's root.
/// </summary>
static class Screen
{
	public static readonly string Root = FindRoot();

	/// <summary>The number of the first line of the screen that contains the text.</summary>
	public static int Line(string screen, string text)
	{
		var line = screen.Split('\n').First(l => l.Contains(text));
		return int.Parse(line.Substring(0, 4).Trim());
	}

	/// <summary>Taps the first line of the screen that contains the text, and returns the screen after it.</summary>
	public static string Tap(string screen, string text)
	{
		return Android.Host.Execute("tap " + Line(screen, text));
	}

	static string FindRoot()
	{
		var dir = new DirectoryInfo(AppContext.BaseDirectory);
		while (!File.Exists(Path.Combine(dir.FullName, "All.sln")))
			dir = dir.Parent;
		return dir.FullName;
	}
}
