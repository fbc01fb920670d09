/*
 * Stand-in for the Android API (Mono.Android): only the members that the project's files call.
 * There is one activity at a time, a fixed device description, and one UI thread (Looper.MainLooper)
 * run by Host.
 */
using System;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
		public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
	}

	public class Activity : Android.Content.Context
	{
		public Android.Views.Window Window { get; } = new Android.Views.Window();

		protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) { }

		protected virtual void OnResume() { }

		protected virtual void OnPause() { }

		public virtual void OnBackPressed()
		{
			Finish();
		}

		public void Finish()
		{
			Host.Finish();
		}

		internal void Create(Android.OS.Bundle bundle) { OnCreate(bundle); }
		internal void Resume() { OnResume(); }
		internal void Pause() { OnPause(); }
	}
}

namespace Android.Content
{
	public class Context
	{
		public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();
	}
}

namespace Android.Content.Res
{
	public class Resources
	{
		public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
	}
}

namespace Android.Util
{
	public class DisplayMetrics
	{
		/// <summary>The screen's density; the host reads ANDROID_DENSITY (default 2, xhdpi).</summary>
		public float Density { get; set; } = float.TryParse(Environment.GetEnvironmentVariable("ANDROID_DENSITY"),
			System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : 2f;
	}
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges
	{
		Orientation = 0x80,
		ScreenSize = 0x400
	}

	public enum ScreenOrientation
	{
		Unspecified = -1,
		Landscape = 0,
		Portrait = 1
	}
}

namespace Android.OS
{
	public class Bundle
	{
	}

	public enum BuildVersionCodes
	{
		Lollipop = 21,
		Q = 29
	}

	public static class Build
	{
		public static string Manufacturer = "Host";
		public static string Model = "Host stand-in";

		public static class VERSION
		{
			public static BuildVersionCodes SdkInt = BuildVersionCodes.Q;
			public static string Release = "10";
		}
	}

	public sealed class Looper
	{
		public static Looper MainLooper { get; } = new Looper();

		/// <summary>The looper of the calling thread: only the UI thread has one.</summary>
		public static Looper MyLooper()
		{
			return Host.IsUIThread ? MainLooper : null;
		}
	}
}

namespace Android.Views
{
	[Flags]
	public enum WindowManagerFlags
	{
		Fullscreen = 0x400,
		TurnScreenOn = 0x200000
	}

	public class Window
	{
		public WindowManagerFlags Flags { get; private set; }

		public void AddFlags(WindowManagerFlags flags)
		{
			Flags |= flags;
		}
	}
}

namespace Android.Runtime
{
	public static class ResourceIdManager
	{
		/// <summary>Library resource ids need no update here: there is one resource table.</summary>
		public static void UpdateIdValues()
		{
		}
	}
}
