/*
 * Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android): Forms.Init and the
 * activity that loads an Application. No renderer is rebuilt; Host shows the pages as text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	public static class Forms
	{
		public static void Init(Android.Content.Context activity, Android.OS.Bundle bundle)
		{
			LoadReferences(activity.GetType().Assembly);
			Device.PlatformServices = new HostPlatformServices();
			Device.Info = new HostDeviceInfo(activity.Resources.DisplayMetrics.Density);
			Device.SetIdiom(TargetIdiom.Phone);
			DependencyService.Register<ISystemResourcesProvider, HostSystemResources>();
			DependencyService.Register<IDeserializer, HostDeserializer>();
		}

		/// <summary>
		/// Loads the app's referenced assemblies, so that DependencyService finds their
		/// [assembly: Dependency] registrations as the platform does.
		/// </summary>
		static void LoadReferences(Assembly assembly)
		{
			foreach (var name in assembly.GetReferencedAssemblies())
			{
				if (AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == name.Name))
					continue;
				try
				{
					LoadReferences(Assembly.Load(name));
				}
				catch (IOException)
				{
				}
			}
		}
	}

	class HostSystemResources : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources()
		{
			// Gives an empty dictionary, so Device.Styles keys find nothing, unlike the Android
			// platform, which fills in those styles.
			return new ResourceDictionary();
		}
	}

	/// <summary>
	/// Application.Properties, kept in the app's own folder (where part 001 keeps data.db): each
	/// value stored with its type and its type's invariant text.
	/// </summary>
	class HostDeserializer : IDeserializer
	{
		static string FileName { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "properties.json"); } }

		public Task<IDictionary<string, object>> DeserializePropertiesAsync()
		{
			IDictionary<string, object> properties = new Dictionary<string, object>();
			if (File.Exists(FileName))
				foreach (var stored in JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FileName)))
					properties[stored.Key] = TypeDescriptor.GetConverter(Type.GetType(stored.Value[0])).ConvertFromInvariantString(stored.Value[1]);
			return Task.FromResult(properties);
		}

		public Task SerializePropertiesAsync(IDictionary<string, object> properties)
		{
			File.WriteAllText(FileName, JsonSerializer.Serialize(properties.Where(p => p.Value != null).ToDictionary(p => p.Key,
				p => new[] { p.Value.GetType().AssemblyQualifiedName, TypeDescriptor.GetConverter(p.Value).ConvertToInvariantString(p.Value) })));
			return Task.CompletedTask;
		}
	}

	class HostDeviceInfo : DeviceInfo
	{
		readonly double density;

		public HostDeviceInfo(double density)
		{
			this.density = density;
		}

		/// <summary>
		/// The screen is always 360 by 640 units times the density, e.g. 720 by 1280 pixels at the
		/// default density 2, unlike a real device, which reports its own display.
		/// </summary>
		public override Size PixelScreenSize { get { return new Size(360 * density, 640 * density); } }
		public override Size ScaledScreenSize { get { return new Size(360, 640); } }
		public override double ScalingFactor { get { return density; } }
	}

	/// <summary>Animation ticks, sent on the UI thread every 16 ms while animations run.</summary>
	class HostTicker : Ticker
	{
		Timer timer;

		protected override void EnableTimer()
		{
			timer = new Timer(_ => global::Android.Host.Post(() => SendSignals()), null, 16, 16);
		}

		protected override void DisableTimer()
		{
			timer?.Dispose();
			timer = null;
		}
	}

	/// <summary>The app's own files (Forms' image cache): a folder under the temporary folder.</summary>
	class HostStorage : IIsolatedStorageFile
	{
		static readonly string root = Path.Combine(Path.GetTempPath(), "android-host-storage");

		static string Full(string path)
		{
			return Path.Combine(root, path);
		}

		public Task CreateDirectoryAsync(string path)
		{
			Directory.CreateDirectory(Full(path));
			return Task.CompletedTask;
		}

		public Task<bool> GetDirectoryExistsAsync(string path)
		{
			return Task.FromResult(Directory.Exists(Full(path)));
		}

		public Task<bool> GetFileExistsAsync(string path)
		{
			return Task.FromResult(File.Exists(Full(path)));
		}

		public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
		{
			return Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
		}

		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
		{
			return OpenFileAsync(path, mode, access, FileShare.Read);
		}

		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
		{
			return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
		}
	}

	class HostPlatformServices : IPlatformServices
	{
		static readonly System.Net.Http.HttpClient http = new System.Net.Http.HttpClient();

		public bool IsInvokeRequired { get { return !global::Android.Host.IsUIThread; } }

		/// <summary>
		/// Always Light here, whereas Android reports Dark when night mode is on.
		/// </summary>
		public OSAppTheme RequestedTheme { get { return OSAppTheme.Light; } }

		public string RuntimePlatform { get { return Device.Android; } }

		public void BeginInvokeOnMainThread(Action action)
		{
			global::Android.Host.Post(action);
		}

		public Ticker CreateTicker()
		{
			return new HostTicker();
		}

		public Assembly[] GetAssemblies()
		{
			return AppDomain.CurrentDomain.GetAssemblies();
		}

		public string GetHash(string input)
		{
			return GetMD5Hash(input);
		}

		public string GetMD5Hash(string input)
		{
			var hash = MD5.HashData(Encoding.UTF8.GetBytes(input));
			return string.Concat(hash.Select(b => b.ToString("x2")));
		}

		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
		{
			switch (size)
			{
				case NamedSize.Micro: return 10;
				case NamedSize.Small: return 12;
				case NamedSize.Medium: return 16;
				case NamedSize.Large: return 20;
				default: return 14;
			}
		}

		public Color GetNamedColor(string name)
		{
			return Color.Default;
		}

		public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
		{
			return http.GetStreamAsync(uri, cancellationToken);
		}

		public IIsolatedStorageFile GetUserStoreForApplication()
		{
			return new HostStorage();
		}

		public void OpenUriAction(Uri uri)
		{
			global::Android.Host.OpenUri(uri);
		}

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			Timer timer = null;
			timer = new Timer(_ => global::Android.Host.Post(() =>
			{
				if (callback())
					timer.Change(interval, Timeout.InfiniteTimeSpan);
				else
					timer.Dispose();
			}), null, interval, Timeout.InfiniteTimeSpan);
		}

		public void QuitApplication()
		{
			global::Android.Host.Quit();
		}

		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
		{
			// Every native view measures 40 by 40 here, whatever the constraints, unlike Android,
			// which measures the actual view.
			return new SizeRequest(new Size(40, 40));
		}
	}
}

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : global::Android.App.Activity
	{
		bool paused;

		public static int TabLayoutResource { get; set; }

		public static int ToolbarResource { get; set; }

		internal Application Application { get; private set; }

		protected override void OnCreate(global::Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		protected void LoadApplication(Application application)
		{
			if (application == null)
				throw new ArgumentNullException(nameof(application));
			Application.SetCurrentApplication(application);
			Application = application;
			global::Android.Host.Show(this);
			application.SendStart();
		}

		protected override void OnPause()
		{
			paused = true;
			Application?.SendSleep();
			base.OnPause();
		}

		protected override void OnResume()
		{
			base.OnResume();
			if (paused)
				Application?.SendResume();
			paused = false;
		}

		/// <summary>The shown page handles back first; what it leaves finishes the activity.</summary>
		public override void OnBackPressed()
		{
			var page = global::Android.Host.VisiblePage(Application, false);
			if (page != null && page.SendBackButtonPressed())
				return;
			base.OnBackPressed();
		}
	}
}
