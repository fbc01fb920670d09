/*
 * Drives a live preview of Xamarin.Forms pages that a server pushes to the app, as one
 * process-wide instance created by Initialize. Connect obtains an IBackend, subscribes to its
 * status, error, known-assembly and incompatible-server events, and registers handlers for the
 * targetChanged, targetUpdated and issuesOccurred messages. Each message is deserialized on the
 * calling thread and then handled on the main thread, where it updates the target fields, merges
 * issues into the shared error and warning lists, builds the page and sample data, and decides
 * whether the app shows the page, the status page or the error page. PlayerStatus records which of
 * these the player last presented.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UXDivers.Gorilla
{
	/// <summary>
	/// Coordinates the preview of Xamarin.Forms pages received from the server.
	/// </summary>
	public class Coordinator
	{
		/// <summary>
		/// Area codes tag where an Issue came from and are stored in Issue.area by CreateIssue.
		/// </summary>
		internal const string AreaXaml = "Xaml";
		const string AreaData = "Data";
		const string AreaGral = "Gral";

		/// <summary>
		/// Scope codes compared against Issue.scope: Req and Player issues belong to one target
		/// update, so they block CanShowCurrentPage and are pruned once a newer target or sample
		/// data arrives; Sol and Ser count as general scope.
		/// </summary>
		const string ScopeRequest = "Req";
		const string ScopeSolution = "Sol";
		const string ScopeServer = "Ser";

		internal const string ScopePlayer = "Player";

		/// <summary>
		/// Drops the type name before the first comma of ContentPage's assembly-qualified name and
		/// trims the rest, leaving the assembly's display name, e.g. "Xamarin.Forms.Core,
		/// Version=..., Culture=neutral, PublicKeyToken=...".
		/// </summary>
		internal static readonly string FormsAssemblyName = typeof (Xamarin.Forms.ContentPage).AssemblyQualifiedName.Substring(typeof(Xamarin.Forms.ContentPage).AssemblyQualifiedName.IndexOf(',') + 1).Trim();

		/// <summary>
		/// Guards only the assignment of _backend in Connect, so two concurrent callers cannot both
		/// obtain a backend.
		/// </summary>
		object _connectLock = new object();
		static Coordinator _instance;
		IAppConnector _app;
		Config _config;
		readonly PageBuilder _pageBuilder;
		readonly IJsonLoader _jsonLoader;

		IBackend _backend;
		Uri _currentServerAddress;
		Uri _baseUri;
		PlayerVisualStatus _playerStatus;
		Page _currentPage;
		object _currentSampleData;
		Options _currentOptions;
		/// <summary>
		/// Accumulated issues across messages; CleanupErrors prunes them and ProcessMessageErrors
		/// adds to them, and both lists are cleared when the backend disconnects.
		/// </summary>
		readonly List<Issue> _errors;
		readonly List<Issue> _warnings;
		/// <summary>
		/// Set by a target change so that the next CleanupErrors call skips the pass that drops
		/// stale-id issues, then reset by that same call.
		/// </summary>
		bool _targetJustChanged;
		string _targetName;
		string _targetPath;
		string _targetProject;

		/// <summary>
		/// Private so that instances come only from Initialize; throws GorillaCriticalException
		/// when no IJsonLoader is registered with DependencyService, since sample data cannot be
		/// loaded without it.
		/// </summary>
		Coordinator(IAppConnector app, Config config)
		{
			_app = app;
			_config = config;
			_pageBuilder = new PageBuilder();
			_jsonLoader = DependencyService.Get<IJsonLoader>();

			if (_jsonLoader == null)
			{
				throw new GorillaCriticalException(string.Format(SR.PlatformSpecificServiceNotFound, "JSONLoader"));
			}

			_errors = new List<Issue>();
			_warnings = new List<Issue>();
			// General-scope issues start out visible.
			GeneralIssuesAreVisible = true;
		}
		

		/// <summary>
		/// Occurs when the object is initialized.
		/// </summary>
		public static event EventHandler Initialized;

		/// <summary>
		/// Occurs when target changes.
		/// </summary>
		public event EventHandler TargetChanged;

		/// <summary>
		/// Occurs when target is updated.
		/// </summary>
		public event EventHandler TargetUpdated;

		/// <summary>
		/// Occurs when target is about to be visually updated.
		/// </summary>
		public event EventHandler<TargetUpdatedEventArgs> BeforeTargetVisualUpdate;

		/// <summary>
		/// Occurs when target became visually updated.
		/// </summary>
		public event EventHandler<TargetUpdatedEventArgs> AfterTargetVisualUpdate;

		/// <summary>
		/// Occurs just before the default connection page is show.
		/// </summary>
		public event EventHandler<EventArgs> BeforeShowConnectionPage;

		/// <summary>
		/// Occurs just after the default connection page is shown.
		/// </summary>
		public event EventHandler<EventArgs> AfterShowConnectionPage;

		/// <summary>
		/// Occurs when issues are occurring while processing target.
		/// </summary>
		public event EventHandler<ProcessingIssuesOccurredEventArgs> ProcessingIssuesOccurred;

		/// <summary>
		/// Occurs when communication status changes.
		/// </summary>
		public event EventHandler<CommunicationStatusChangedEventArgs> CommunicationStatusChanged;

		/// <summary>
		/// Occurs when a communication error occurs.
		/// </summary>
		public event EventHandler<CommunicationErrorEventArgs> CommunicationError;

		/// <summary>
		/// Occurs when the player status changes.
		/// </summary>
		public event EventHandler<PlayerStatusChangedEventArgs> PlayerStatusChanged;

		/// <summary>
		/// Occurs when communication starts with an incompatible version of the server
		/// </summary>
		public event EventHandler<IncompatibleServerEventArgs> IncompatibleServer;

		/// <summary>
		/// Occurs when the app is told to sleep.
		/// </summary>
		public event EventHandler<EventArgs> OnSleep;

		/// <summary>
		/// Occurs when the app is told to stop sleeping.
		/// </summary>
		public event EventHandler<EventArgs> OnWakeUp;

		/// <summary>
		/// Set by Sleep and cleared by WakeUp; neither method reads it.
		/// </summary>
		public bool IsSleep { get; private set; }

		/// <summary>
		/// Initializes the object.
		/// </summary>
		/// <param name="app">App that implements IAppConnector</param>
		/// <param name="config">Config object used to control some aspects of this object's behavior.</param>
		public static void Initialize(IAppConnector app, Config config)
		{
			// A null config falls back to default settings, so later code can read Config without
			// null checks.
			config = config ?? new Config();

			if (_instance == null)
			{
				_instance = new Coordinator(app, config);
			}
			else
			{
				// A second call keeps the existing instance, its backend, issues and current page,
				// and only swaps in the new app and config.
				_instance._app = app;
				_instance._config = config;
			}

			if (Initialized != null)
			{
				// Raised with null event args, before the connection page is presented.
				Initialized(_instance, null);
			}

			_instance.ShowConnectionPage();

			// Auto-connect is skipped in discovery mode, and a null likely address means nothing
			// is attempted; the connection counts as not user-requested.
			if (_instance.Config.AutoConnect && !_instance.Config.DiscoveryMode)
			{
				var likelyAddress = _instance.Config.GetMostLikelyServerAddress();
				if (likelyAddress != null)
				{
					_instance.Connect(likelyAddress, false);
				}
			}

			if (_instance.Config.ServerAddress != null && _instance.Config.RememberLastConnectedServerAddress)
			{
				// Stores the configured address under a key separate from the one Connect writes
				// for the last connected address.
				Application.Current.Properties[Config.LastConfigServerAddressKey] = _instance.Config.ServerAddress;
			}
		}

		/// <summary>
		/// Only Sol and Ser scopes are general; Req, Player and any other string are not.
		/// </summary>
		internal static bool IsGeneralScope(string scope)
		{
			return scope == ScopeSolution || scope == ScopeServer;
		}

		/// <summary>
		/// Gets the singleton instance.
		/// </summary>
		/// <value>The instance.</value>
		public static Coordinator Instance { get { return _instance; } }
		/// <summary>
		/// Gets if the object is initialized.
		/// </summary>
		/// <value>If object is initialized.</value>
		public static bool IsInitialized { get { return _instance != null; } }
		/// <summary>
		/// Determines if general issues are visible.
		/// </summary>
		/// <value><c>true</c> if general issues are visible; otherwise, <c>false</c>.</value>
		public bool GeneralIssuesAreVisible { get; set; }
		/// <summary>
		/// Gets the server URI.
		/// </summary>
		/// <value>The current server address.</value>
		public Uri CurrentServerAddress { get { return _currentServerAddress; } }
		/// <summary>
		/// Gets the base URI for the current target.
		/// </summary>
		/// <value>The base URI.</value>
		public Uri BaseServerUri { get { return _baseUri; } }
		/// <summary>
		/// Gets the name of the target.
		/// </summary>
		/// <value>The name of the target.</value>
		public string TargetName { get { return _targetName; } }
		/// <summary>
		/// Gets the path of the target.
		/// </summary>
		/// <value>The path of the target.</value>
		public string TargetPath { get { return _targetPath; } }
		/// <summary>
		/// Gets the path of the target's project.
		/// </summary>
		/// <value>The path of the target.</value>
		public string TargetProject { get { return _targetProject; } }
		/// <summary>
		/// Gets the errors list.
		/// </summary>
		/// <value>The errors list.</value>
		public List<Issue> Errors { get { return _errors; } }
		/// <summary>
		/// Gets the warnings list.
		/// </summary>
		/// <value>The warnings list.</value>
		public List<Issue> Warnings { get { return _warnings; } }
		/// <summary>
		/// Gets the config object.
		/// </summary>
		/// <value>The config object.</value>
		public Config Config { get { return _config; } }

		/// <summary>
		/// Gets the communication status.
		/// </summary>
		/// <value>The communication status.</value>
		public BackendStatus CommunicationStatus { get { return _backend == null ? BackendStatus.Disconnected : _backend.Status; } }
		/// <summary>
		/// Gets the player's visual status
		/// </summary>
		/// <value>The status.</value>
		public PlayerVisualStatus PlayerStatus
		{
			// Changes are announced only when the value actually differs; ProcessRuntimeException
			// writes the field directly, so entering the error page raises no PlayerStatusChanged.
			get { return _playerStatus; }
			private set
			{
				if (_playerStatus != value)
				{
					var oldValue = _playerStatus;
					_playerStatus = value;
					if (PlayerStatusChanged != null)
					{
						PlayerStatusChanged(this, new PlayerStatusChangedEventArgs(oldValue, value));
					}
				}
			}
		}

		/// <summary>
		/// Connects to the specified server address.
		/// </summary>
		/// <param name="serverAddress">Server address.</param>
		/// <param name="userRequested">If set to <c>true</c> then user requested.</param>
		public bool Connect(Uri serverAddress, bool userRequested)
		{
			// Unlocked check first, then the same check under the lock, so only one caller assigns
			// _backend; returns false while any backend exists, whether it is still connecting or
			// already connected.
			if (_backend != null)
			{
				return false;
			}
			lock (_connectLock)
			{
				if (_backend != null)
				{
					return false;
				}
				_backend = DependencyService.Get<IBackend>();
			}
			if (_backend == null)
			{
				// Fails hard when no platform IBackend is registered, because nothing else can
				// carry the communication.
				throw new GorillaCriticalException(string.Format(SR.PlatformSpecificServiceNotFound, "Backend"));
			}

			// Backend events are subscribed before the possibly blocking Connect call so status
			// changes made during it are seen; BackendStatusChanged removes these subscriptions on
			// disconnect.
			_backend.StatusChanged += BackendStatusChanged;
			_backend.ErrorOccurred += BackendErrorOccurred;
			_backend.KnownAssembliesRequested += BackendKnownAssembliesRequested;
			_backend.IncompatibleServer += IncompatibleServerVersionHandler;

			_currentServerAddress = serverAddress;

			// this call might block for some time
			// we don't care what it returns
			// the communication with the server will be asynchronous and 
			// data will be delivered using the same interface (IBackend) 
			// the status (connecting, disconnected) can be watched
			_backend.Connect(serverAddress, userRequested);

			// Message handlers are registered after Connect returns; each one checks the backend
			// status itself before acting.
			_backend.On<string>("targetChanged", TargetChangedMessageHandler);
			_backend.On<string>("targetUpdated", TargetUpdatedMessageHandler);
			_backend.On<string>("issuesOccurred", IssuesOccurredMessageHandler);

			if (Config.RememberLastConnectedServerAddress)
			{
				Application.Current.Properties[Config.LastConnectedServerAddressKey] = serverAddress;
			}

			_baseUri = new Uri(serverAddress, "/image/");
			return true;
		}

		void IncompatibleServerVersionHandler(object sender, IncompatibleServerEventArgs e)
		{
			// Auto-connect is turned off so the player does not keep reconnecting to the same
			// server; the event is then forwarded with the backend as sender.
			_config.AutoConnect = false;
			Disconnect(false);

			if (IncompatibleServer != null)
			{
				IncompatibleServer(sender, e);
			}
		}

		/// <summary>
		/// Answers the server's request for the assemblies the player knows, as two parallel
		/// arrays: entry i names an assembly and carries its type XML, or null when the server
		/// already has that assembly's types.
		/// </summary>
		void BackendKnownAssembliesRequested(object sender, BackendKnownAssembliesEventArgs e)
		{
			try
			{
				GAssembly[] localAssemblies = null;
				string[] localAssembliesTypes = null;

				var serverKnownAssemblies = e.Assemblies;

				// The response is ordered as the distinct configured assemblies in config order,
				// then the Forms core assembly, then the core library; e.g. [A, Core, A, B] gives
				// A, B, Core, core library.
				var knownAssemblies = Config.KnownAssemblies;
				var coreAssembly = FormsFacts.CoreAssembly;
				for (var i = 0; i < knownAssemblies.Length; i++)
				{
					var assembly = knownAssemblies[i];
					if (assembly == coreAssembly)
					{
						continue;
					}

					var ignore = false;
					// An assembly is skipped when it appeared at an earlier index, so only its
					// first occurrence is sent.
					for (var j = 0; j < i; j++)
					{
						if (assembly == knownAssemblies[j])
						{
							ignore = true;
							break;
						}
					}

					if (ignore)
					{
						continue;
					}
					ProcessKnownAssembly(assembly, false, serverKnownAssemblies, ref localAssemblies,
						ref localAssembliesTypes);
				}

				// Forms core is always sent, with isForms true so that its version is refined from
				// the inspected types.
				ProcessKnownAssembly(coreAssembly, true, serverKnownAssemblies, ref localAssemblies,
					ref localAssembliesTypes);

				// The core library is found as the assembly that defines double.
				var mscorLibAssembly = typeof(double).GetTypeInfo().Assembly;
				ProcessKnownAssembly(mscorLibAssembly, false, serverKnownAssemblies, ref localAssemblies,
					ref localAssembliesTypes);

				// Both arrays can still be null only if nothing was processed, which cannot happen
				// here because the core assemblies are always added.
				e.Respond(localAssemblies, localAssembliesTypes);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Context information request");
				UnhandledExceptionReporter.ReportException(SR.BuildingContextInformationResponseError, ex).Forget();
				ex.ElevateIfCritical();
				// Any failure while building the response stops auto-connect and drops the
				// connection, since the server cannot work without this context.
				_config.AutoConnect = false;
				Disconnect(false);
			}
		}

		/// <summary>
		/// Appends one entry for the assembly to both ref arrays, extracting its type description
		/// only when the server does not already support that name and version.
		/// </summary>
		void ProcessKnownAssembly(Assembly assembly, bool isForms, GAssemblySupport[] serverKnownAssemblies,
			ref GAssembly[] newLocalAssemblies, ref string[] newLocalAssembliesTypes)
		{
			var name = assembly.GetName();
			var version = new GVersion(name.Version);

			var hasTypesForAssembly = HasTypesForAssembly(name, version, serverKnownAssemblies);
			string xml = null;
			if (!hasTypesForAssembly)
			{
				// The image-property heuristic and the data-template restriction apply only when
				// inspecting Forms itself; other assemblies get null for both.
				var isFormsImageProperty = isForms ? (Func<PropertyInfo, bool>)FormsFacts.IsFormsImagePropertyHeuristic : null;
				var getRestriction = isForms ? (Func<Type, PropertyInfo, DataTemplateRestriction>)FormsFacts.GetRestriction : null;

				var state = new InspectorState(isForms, isFormsImageProperty, getRestriction);
				xml = AssemblyInspector.ExtractAssembly(assembly, state, true);

				if (isForms)
				{
					bool obsolete;
					// For Forms the inspected types give a finer version: the last element is the
					// version and the elements before it become tags. E.g. length 3 gives two tags
					// and the third element as version; length 1 gives no tags.
					var specificVersion = state.GetFormsVersion(out obsolete);
					var specificTags = specificVersion.Length == 1 ? null : new string[specificVersion.Length - 1];
					if (specificTags != null)
					{
						Array.Copy(specificVersion, specificTags, specificVersion.Length - 1);
					}
					version = new GVersion(specificVersion[specificVersion.Length - 1], specificTags, obsolete);

					// The server is asked again with the refined version, and if it matches, the
					// extracted XML is dropped so it is not sent.
					hasTypesForAssembly = HasTypesForAssembly(name, version, serverKnownAssemblies);
					if (hasTypesForAssembly)
					{
						xml = null;
					}
				}
			}
			// Both arrays grow by exactly one slot per call, copying the old contents, so their
			// indices always stay aligned.
			if (newLocalAssemblies == null)
			{
				newLocalAssemblies = new GAssembly[1];
				newLocalAssembliesTypes = new string[1];
			}
			else
			{
				var temp1 = new GAssembly[newLocalAssemblies.Length + 1];
				Array.Copy(newLocalAssemblies, temp1, newLocalAssemblies.Length);
				newLocalAssemblies = temp1;

				var temp2 = new string[newLocalAssembliesTypes.Length + 1];
				Array.Copy(newLocalAssembliesTypes, temp2, newLocalAssembliesTypes.Length);
				newLocalAssembliesTypes = temp2;
			}

			// The version recorded is the assembly's own version unless the Forms refinement above
			// replaced it.
			newLocalAssemblies[newLocalAssemblies.Length - 1] = new GAssembly(name.Name, version, name.FullName);
			newLocalAssembliesTypes[newLocalAssembliesTypes.Length - 1] = xml;
		}

		/// <summary>
		/// True when any server entry has exactly the same simple name, compared case-sensitively,
		/// and reports support for the given version; a null server list means nothing is known.
		/// </summary>
		static bool HasTypesForAssembly(AssemblyName assemblyName, GVersion assemblyVersion,
			GAssemblySupport[] serverKnownAssemblies)
		{
			if (serverKnownAssemblies != null)
			{
				for (int i = 0; i < serverKnownAssemblies.Length; i++)
				{
					var knownAssembly = serverKnownAssemblies[i];
					if (knownAssembly.name == assemblyName.Name && knownAssembly.HasVersion(assemblyVersion))
					{
						return true;
					}
				}
			}
			return false;
		}

		void BackendErrorOccurred(object sender, BackendErrorEventArgs e)
		{
			if (CommunicationError != null)
			{
				CommunicationError(this, new CommunicationErrorEventArgs(e));
			}
		}

		/// <summary>
		/// Async void because it is an event handler; exceptions thrown after an await are not seen
		/// by the backend.
		/// </summary>
		async void BackendStatusChanged(object sender, BackendStatusChangedEventArgs e)
		{
			if (e.NewStatus == BackendStatus.Disconnected)
			{
				// Pending exception reports are flushed before the backend is dropped.
				await UnhandledExceptionReporter.CheckForPendingExceptions();

				_backend.ErrorOccurred -= BackendErrorOccurred;
				_backend.StatusChanged -= BackendStatusChanged;
				_backend.KnownAssembliesRequested -= BackendKnownAssembliesRequested;
				_backend.IncompatibleServer -= IncompatibleServerVersionHandler;
				_errors.Clear();
				_warnings.Clear();
				// Clearing _backend is what allows Connect to be called again; on this path
				// CommunicationStatusChanged is not raised for the Disconnected status.
				_backend = null;
				ShowConnectionPage();
				return;
			}

			if (CommunicationStatusChanged != null)
			{
				CommunicationStatusChanged(this, new CommunicationStatusChangedEventArgs(_currentServerAddress, e));
			}
			if (e.NewStatus == BackendStatus.Connected)
			{
				// Once connected, the target the server currently holds is fetched, so the preview
				// does not wait for the next change message.
				await TryLoadingTarget();
			}
		}

		async Task TryLoadingTarget()
		{
			try
			{
				// One combined payload carries both the target identity and its current output.
				var payload = await _backend.Get<CombinedPayload>("/api/target/output");
				if (payload != null)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						ProcessTargetChanged(payload.name, payload.path, payload.project, payload);

						// The update is applied only when errors is present and empty; a null
						// errors array or any reported error leaves only the target change
						// applied.
						if (payload.errors != null && payload.errors.Length == 0)
						{
							ProcessTargetUpdate(payload);
						}
					});
				}
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Try loading target");
				// Any failure in the fetch shows the error page through the single-argument
				// overload, which does not report the exception.
				ProcessRuntimeException(ex);
				ex.ElevateIfCritical();
			}
		}

		void ShowConnectionPage()
		{
			// The status is set before the Before and After events so their handlers already see
			// ConnectionPage.
			PlayerStatus = PlayerVisualStatus.ConnectionPage;

			if (BeforeShowConnectionPage != null)
			{
				BeforeShowConnectionPage(this, null);
			}
			DeviceExtensions.InvokeOnMainThreadWaitting(_app.PresentConnectionPage);
			if (AfterShowConnectionPage != null)
			{
				AfterShowConnectionPage(this, null);
			}
		}

		/// <summary>
		/// Disconnect communication.
		/// </summary>
		/// <param name="userRequested">Indicates if the disconnection was user requested.</param>
		public void Disconnect(bool userRequested)
		{
			// A user-requested disconnect disables auto-connect even when there is nothing left to
			// disconnect.
			if (userRequested)
			{
				_config.AutoConnect = false;
			}

			if (_backend == null || _backend.Status == BackendStatus.Disconnected)
			{
				return;
			}
			// Only asks the backend to disconnect; the cleanup happens later in
			// BackendStatusChanged when the backend reports Disconnected.
			_backend.Disconnect(userRequested);
		}

		/// <summary>
		/// Marks the player asleep and turns auto-connect off for good, since WakeUp does not
		/// restore it, then drops any live connection.
		/// </summary>
		public void Sleep()
		{
			try
			{
				IsSleep = true;
				_config.AutoConnect = false;
				if(_backend == null || _backend.Status == BackendStatus.Disconnected)
				{
					return;
				}

				Disconnect(false);
			}
			finally
			{
				// In finally so that OnSleep is raised on the early return as well as after a
				// disconnect or exception.
				if (OnSleep != null)
				{
					OnSleep(this, null);
				}
			}
		}

		public void WakeUp()
		{
			IsSleep = false;
			if (OnWakeUp != null)
			{
				OnWakeUp(this, null);
			}
		}

		/// <summary>
		/// Returns false without a backend; otherwise returns the backend's own result.
		/// </summary>
		public async Task<bool> ReportError(string jsonReport)
		{
			if (_backend != null)
			{
				return await _backend.ReportError(jsonReport);
			}
			return false;
		}

		public bool CanShowCurrentPage
		{
			get
			{
				// A page blocks only on errors scoped to the request or the player; general-scope
				// errors and all warnings do not prevent showing it.
				return _currentPage != null && !Errors.Any(iss => iss.scope == ScopeRequest || iss.scope == ScopePlayer);
			}
		}

		public void RequestStatusUpdate()
		{
			// Does nothing while a status page is already shown, so repeated requests do not stack
			// pages; the status is set right away, before the queued presentation runs.
			if (PlayerStatus != PlayerVisualStatus.StatusPage && PlayerStatus != PlayerVisualStatus.StatusPageWaitingIssuesFixes)
			{
				Device.BeginInvokeOnMainThread(() => _app.PresentStatusPage(true));
				PlayerStatus = PlayerVisualStatus.StatusPage;
			}
		}

		/// <summary>
		/// Binds the current sample data, optionally wraps the page in a NavigationPage, and asks
		/// the app to show it, moving to Page status only when the app reports success.
		/// </summary>
		public void ShowCurrentPage()
		{
			var pageToShow = _currentPage;
			try
			{
				if (_currentSampleData != null)
				{
					// Without a built page the sample data is bound to whatever page the app shows
					// now.
					var bindingTarget = pageToShow ?? _app.GetCurrentPage();
					if (bindingTarget != null)
						bindingTarget.BindingContext = _currentSampleData;
				}

				if (_currentOptions != null && _currentOptions.withinNavigationPage)
				{
					// The NavigationPage wraps the built page, so bindings applied above remain on
					// the inner page.
					pageToShow = new NavigationPage(_currentPage);
				}

			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Show current page / setup");
				// A failure here is reported as a sample data error and nothing is shown.
				ProcessRuntimeException(SR.SampleDataDeserializationError, ex).Forget();
				ex.ElevateIfCritical();
				return;
			}

			if (BeforeTargetVisualUpdate != null)
			{
				BeforeTargetVisualUpdate(this, new TargetUpdatedEventArgs(pageToShow));
			}

			// The app calls back with an exception or null; on failure the error page is shown and
			// AfterTargetVisualUpdate is not raised.
			_app.Show(pageToShow, ex =>
			{
				if (ex != null)
				{
					ProcessRuntimeException(SR.PageRenderingError, ex).Forget();
					ex.ElevateIfCritical();
					return;
				}
				PlayerStatus = PlayerVisualStatus.Page;

				if (AfterTargetVisualUpdate != null)
				{
					AfterTargetVisualUpdate(this, new TargetUpdatedEventArgs(pageToShow));
				}
			});
		}

		void TargetChangedMessageHandler(string payloadValue)
		{
			// Messages arriving while not connected, or with an empty body, are dropped.
			if (_backend.Status == BackendStatus.Connected)
			{
				if (!string.IsNullOrEmpty(payloadValue))
				{
					try
					{
						var payload = JsonConvert.DeserializeObject<ChangePayload>(payloadValue);
						Device.BeginInvokeOnMainThread(() => {
							ProcessTargetChanged(payload.name, payload.path, payload.project, payload);
						});
					}
					catch (Exception ex)
					{
						// A deserialization failure shows the error page but is not passed to
						// ElevateIfCritical.
						Logger.LogError(ex, "Target update deserialization");
						ProcessRuntimeException(SR.ParseTargetChangedPayloadError, ex).Forget();
					}
				}
			}
		}

		/// <summary>
		/// Records the new target and drops sample data from the previous target so it is not bound
		/// to the new page; _currentPage and _currentOptions are kept.
		/// </summary>
		void ProcessTargetChanged(string name, string path, string project, PayloadBase payload)
		{
			_targetName = name;
			_targetPath = path;
			_targetProject = project;
			_currentSampleData = null;
			try
			{
				// The true flag makes the next CleanupErrors skip the stale-id pass, so the update
				// that follows a change keeps issues the server just sent.
				CleanupErrors(payload, true);

				if (TargetChanged != null)
				{
					TargetChanged(this, null);
				}
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Target update / Process Target");
				ProcessRuntimeException(SR.ParseTargetChangedPayloadError, ex).Forget();
				ex.ElevateIfCritical();
			}
		}

		void IssuesOccurredMessageHandler(string payloadValue)
		{
			if (!string.IsNullOrEmpty(payloadValue))
			{
				try
				{
					var payload = JsonConvert.DeserializeObject<PayloadBase>(payloadValue);
					Device.BeginInvokeOnMainThread(() => { 
						ProcessIssuesOccurred(payload);
					});
				}
				catch (Exception ex)
				{
					Logger.LogError(ex, "Issues occurred deserialization");
					ProcessRuntimeException(SR.ParseIssuesMessagePayloadError, ex).Forget();
				}
			}
		}

		/// <summary>
		/// Merges issues without rebuilding anything, and moves to the waiting status page when the
		/// configured behavior asks for it and no status page is up.
		/// </summary>
		void ProcessIssuesOccurred(PayloadBase payload)
		{
			try
			{
				bool switchToErrorPage;
				bool errorOccurred, warningOccurred;
				ProcessMessageErrors(payload, out switchToErrorPage, out errorOccurred, out warningOccurred);
				if (switchToErrorPage)
				{
					if (PlayerStatus != PlayerVisualStatus.StatusPageWaitingIssuesFixes && PlayerStatus != PlayerVisualStatus.StatusPage)
					{
						Device.BeginInvokeOnMainThread(() => _app.PresentStatusPage(false));
						PlayerStatus = PlayerVisualStatus.StatusPageWaitingIssuesFixes;
					}
				}
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Issues occurred / Processing issues");
				ProcessRuntimeException(SR.ParseTargetChangedPayloadError, ex).Forget();
				ex.ElevateIfCritical();
			}
		}

		void TargetUpdatedMessageHandler(string payloadValue)
		{
			if (_backend.Status == BackendStatus.Connected)
			{
				if (!string.IsNullOrEmpty(payloadValue))
				{
					try 
					{
						var payload = JsonConvert.DeserializeObject<UpdatePayload>(payloadValue);
						Device.BeginInvokeOnMainThread(() => { 
							ProcessTargetUpdate(payload);
						});
					}
					catch (Exception ex)
					{
						Logger.LogError(ex, "Target update deserialization");
						ProcessRuntimeException(SR.ParseIssuesMessagePayloadError, ex).Forget();
						ex.ElevateIfCritical();
					}
				}
			}
		}

		/// <summary>
		/// Applies one update in a fixed order: prune issues, check preconditions, build the page,
		/// load sample data and options, merge issues, raise TargetUpdated, then choose which page
		/// to show.
		/// </summary>
		void ProcessTargetUpdate(UpdatePayload payload)
		{
			try
			{
				CleanupErrors(payload);

				// When a precondition fails, the page is not rebuilt and _currentPage keeps the
				// last page that built.
				var evaluatedPreconditions = EvaluatePreconditions(payload.pre, payload);
				if (evaluatedPreconditions && !string.IsNullOrEmpty(payload.xaml))
				{
					try
					{
						_currentPage = _pageBuilder.BuildXamlPage(payload.xaml, payload);
					}
					catch (Exception ex)
					{
						Logger.LogError(ex, "Target Update / Build XAML Page");
						string summary, message;
						BuildXamlLoadingExceptionHumanReadableMessage(ex, null, out summary, out message);

						// Build failures become Player-scoped errors that are prepended to the
						// payload's own errors, so ProcessMessageErrors below merges them like
						// server issues.
						payload.errors = AddRuntimeError(payload.errors, CreateIssue(summary, message, AreaXaml, ScopePlayer, payload.targetId));
						UnhandledExceptionReporter.ReportException(summary, ex).Forget();
						ex.ElevateIfCritical();
					}
				}

				// Sample data and options change only when the payload flags them, otherwise the
				// previous values stay; an empty string clears them.
				if (payload.dataAffected)
				{
					try
					{
						if (!string.IsNullOrEmpty(payload.data))
						{
							// Only the bindingContext property of the loaded JSON becomes the
							// page's binding context.
							_currentSampleData = _jsonLoader.LoadObjectAndGetProperty(payload.data, "bindingContext");
						}
						else
						{
							_currentSampleData = null;
						}
					}
					catch (Exception ex)
					{
						Logger.LogError(ex, "Target Update / Parsing Sample Data");
						payload.errors = AddRuntimeError(payload.errors, CreateIssue(SR.SampleDataDeserializationError, null, AreaData, ScopePlayer, payload.targetId));
						UnhandledExceptionReporter.ReportException(SR.SampleDataDeserializationError, ex).Forget();
						ex.ElevateIfCritical();
					}
				}
                
				if (payload.optionsAffected)
				{
					try
					{
						if (!string.IsNullOrEmpty(payload.options))
						{
                            _currentOptions = JsonConvert.DeserializeObject<Options>(payload.options);
						}
						else
						{
                            _currentOptions = null;
						}
					}
					catch (Exception ex)
					{
						Logger.LogError(ex, "Target Update / Parsing Options");
						payload.errors = AddRuntimeError(payload.errors, CreateIssue(SR.PreviewOptionsDeserializationError, null, AreaData, ScopePlayer, payload.targetId));
						UnhandledExceptionReporter.ReportException(SR.PreviewOptionsDeserializationError, ex).Forget();
						ex.ElevateIfCritical();
					}
				}

				bool switchToErrorPage;
				bool errorOccurred, warningOccurred;
				ProcessMessageErrors(payload, out switchToErrorPage, out errorOccurred, out warningOccurred);

				if (TargetUpdated != null)
				{
					TargetUpdated(this, null);
				}

				// A status page the user asked for is left alone; updates never switch away from
				// it here.
				if (PlayerStatus == PlayerVisualStatus.StatusPage)
				{
					return;
				}

				// New issues that warrant the status page win over showing the page.
				if (switchToErrorPage)
				{
					if (PlayerStatus != PlayerVisualStatus.StatusPageWaitingIssuesFixes && PlayerStatus != PlayerVisualStatus.StatusPage)
					{
						Device.BeginInvokeOnMainThread(() => _app.PresentStatusPage(false));
						PlayerStatus = PlayerVisualStatus.StatusPageWaitingIssuesFixes;
					}
					return;
				}

				if (PlayerStatus == PlayerVisualStatus.StatusPageWaitingIssuesFixes)
				{
					// From the waiting status page: Never stays there, ErrorsCleared needs
					// statusOk and no errors, ErrorAndWarningCleared needs issuesCount of zero;
					// any other value falls through to show the page.
					switch (Config.SwitchBackToPageBehavior)
					{
						case SwitchBackToPageBehavior.Never:
							return;
						case SwitchBackToPageBehavior.ErrorsCleared:
							if (!payload.statusOk || payload.errors != null && payload.errors.Length > 0)
							{
								return;
							}
							break;
						case SwitchBackToPageBehavior.ErrorAndWarningCleared:
							if (payload.issuesCount > 0)
							{
								return;
							}
							break;
					}
				}

				ShowCurrentPage();
			}
			catch (Exception ex) 
			{
				Logger.LogError(ex, "Target Update / Process Update");
				ProcessRuntimeException(ex);
				ex.ElevateIfCritical();
			}
		}

		/// <summary>
		/// Finds an assembly by simple name, checking Forms core first and then the configured
		/// known assemblies in order; when none matches it adds a Player-scoped issue pointing at
		/// the precondition's file and returns null.
		/// </summary>
		Assembly ResolvePreconditionAssembly(string assemblyName, Precondition precondition, UpdatePayload payload)
		{
			if (assemblyName == FormsFacts.CoreAssembly.GetName().Name)
			{
				return FormsFacts.CoreAssembly;
			}

			foreach (var assembly in Config.KnownAssemblies)
			{
				if (assemblyName == assembly.GetName().Name)
				{
					return assembly;
				}
			}
			
			var summary = string.Format("Failed verifing type precondition. Can't find assembly {0}.", assemblyName);
			var message = string.Format("Failed verifing type precondition. Can't find assembly {0}. Consider adding it to the known assembly list of the Config object passed to gorilla SDK during initialization.", assemblyName);

			payload.errors = AddRuntimeError(payload.errors,
				CreateIssue(summary, message, AreaXaml, ScopePlayer, payload.targetId, precondition.absolutePath));
			return null;
		}

		/// <summary>
		/// Checks each server precondition in order and stops at the first that fails, recording
		/// why in payload.errors; a null array counts as valid.
		/// </summary>
		bool EvaluatePreconditions(Precondition[] preconditions, UpdatePayload payload)
		{
			bool valid = true;

			if (preconditions != null)
			{
				// The loop condition stops at the first invalid precondition, so later ones are
				// not evaluated.
				for (int i = 0; i < preconditions.Length && valid; i++)
				{
					var precondition = preconditions[i];

					// A precondition carrying mustFail is an issue the server already decided; it
					// is added as-is and fails the check.
					if (precondition.mustFail != null)
					{
						payload.errors = AddRuntimeError(payload.errors, precondition.mustFail);
						valid = false;
					}
					else
					{
						try
						{
							Page page = null;
							if (precondition.xaml != null)
							{
								// The precondition's XAML is built so that its resources can
								// supply the object under test.
								page = _pageBuilder.BuildXamlPage(precondition.xaml, payload);
							}

							var typeCheck = precondition.typeCheck;
							if (typeCheck != null)
							{
								Assembly assembly = null;
								TypeInfo type = null;
								try
								{
									assembly = ResolvePreconditionAssembly(typeCheck.assembly, precondition, payload);
									if (assembly != null)
									{
										// Any exception from the type lookup lands in the catch
										// below and is reported as a load failure.
										type = assembly.GetType(precondition.typeCheck.typeName).GetTypeInfo();
									}
									else
									{
										valid = false;
									}
								}
								catch (Exception ex)
								{
									Logger.LogError(ex,"Preconditions / Loading assemblies");
									var summary = string.Format("Failed verifing type precondition. Can't load type {0}.", typeCheck.typeName);
									var message = string.Format("Failed to load type {4}. The reported error: {0} {1}:{2}{0}{3}", Environment.NewLine, ex.GetType().FullName, ex.Message, ex.StackTrace, typeCheck.typeName);
	                                    
									payload.errors = AddRuntimeError(payload.errors,
										CreateIssue(summary, message, AreaXaml, ScopePlayer, payload.targetId, precondition.absolutePath));
									valid = false;

								}
								if (valid)
								{
									object testObject = null;
									TypeInfo testObjectType = null;
									try
									{
										// The object under test must be stored under the
										// TestObject resource key; when no XAML was given, page is
										// null and this lookup throws into the catch below.
										testObject = page.Resources["TestObject"];
										testObjectType = testObject.GetType().GetTypeInfo();
									}
									catch (Exception ex)
									{
										Logger.LogError(ex, "Preconditions / Getting TestObject type");
										var summary = string.Format("Failed verifying type precondition. Can't get test object ({0}).", precondition.typeCheck);
										var message = string.Format("Reported error: {0} {1}:{2}{0}{3}", Environment.NewLine, ex.GetType().FullName, ex.Message, ex.StackTrace);
	                                   
										payload.errors = AddRuntimeError(payload.errors,
											CreateIssue(summary, message, AreaXaml, ScopePlayer, payload.targetId, precondition.absolutePath));
										valid = false;
									}

									if (valid)
									{
										// The test object must be an instance of the
										// precondition's type or of a type derived from it.
										if (!type.IsAssignableFrom(testObjectType))
										{
											var message = string.Format("Types do not match. Expecting a instance assignable from {0}, but found {1}.", precondition.typeCheck, testObject.GetType().FullName);
											payload.errors = AddRuntimeError(payload.errors,
												CreateIssue(message, null, AreaXaml, ScopePlayer, payload.targetId, precondition.absolutePath));
											valid = false;
										}
										else
										{
											var derivedTypeChecks = precondition.derivedTypeChecks;
											if (derivedTypeChecks != null && derivedTypeChecks.Length > 0)
											{
												try
												{
													// Each derived check applies only when the test
													// object is of its derived type, and then requires
													// the named property to be non-null.
													for (int j = 0; j < derivedTypeChecks.Length; j++)
													{
														var derived = derivedTypeChecks[j];

														TypeInfo derivedType = null;

														try
														{
															assembly = ResolvePreconditionAssembly(derived.derivedType.assembly, precondition, payload);
															if (assembly != null)
															{
																derivedType = assembly.GetType(derived.derivedType.typeName).GetTypeInfo();
															}
															else
															{
																// An unresolved derived assembly marks the
																// precondition invalid but the remaining derived
																// checks still run; the load failures caught below
																// break out instead.
																valid = false;
															}
														}
														catch (Exception ex)
														{
															Logger.LogError(ex, "Preconditions / Resolving derived type");
															var summary = string.Format("Failed to evaluate derived type specific precondition. Can't load type {0}.", derived.derivedType.typeName);
															var message = string.Format("Failed to load type {4}. The reported error: {0} {1}:{2}{0}{3}", Environment.NewLine, ex.GetType().FullName, ex.Message, ex.StackTrace, derived.derivedType.typeName);
															payload.errors = AddRuntimeError(payload.errors,
																CreateIssue(summary, message, AreaXaml, ScopePlayer, payload.targetId, precondition.absolutePath));
															valid = false;
															break;
														}
										    
														if (derivedType != null
														    && derivedType.IsAssignableFrom(testObjectType))
														{
															try
															{
																// GetRuntimeProperty returns null for an unknown
																// name, so the GetValue call then throws and the
																// catch below reports it.
																var prop = testObject.GetType().GetRuntimeProperty(derived.notEmptyPropertyName);
																if (prop.GetValue(testObject) == null)
																{
																	var message = string.Format("{0}.{1} property can't be empty.", derived.derivedType.typeName, derived.notEmptyPropertyName);
																	payload.errors = AddRuntimeError(payload.errors,
																		CreateIssue(message, null, AreaXaml, ScopePlayer, payload.targetId, precondition.absolutePath));
																	valid = false;
																}
															}
															catch (Exception ex)
															{
																Logger.LogError(ex, "Preconditions / Checking non empty property");
																var summary = string.Format("Failed evaluate derived type specific precondition. Error resolving property {0}.", derived.notEmptyPropertyName);
																var message = string.Format("Failed resolving property {4}. The reported error: {0} {1}:{2}{0}{3}", Environment.NewLine, ex.GetType().FullName, ex.Message, ex.StackTrace, derived.notEmptyPropertyName);
																payload.errors = AddRuntimeError(payload.errors,
																	CreateIssue(summary, message, AreaXaml, ScopePlayer, payload.targetId, precondition.absolutePath));
																valid = false;
																break;
															}
														}
													}
												}
												catch (Exception ex)
												{
													Logger.LogError(ex, "Preconditions / Derived checks");
													var summary = "Failed to evaluate derived type specific precondition.";
													var message = string.Format("Failed to evaluate derived type specific precondition. The reported error: {0} {1}:{2}{0}{3}", Environment.NewLine, ex.GetType().FullName, ex.Message, ex.StackTrace);
													payload.errors = AddRuntimeError(payload.errors,
														CreateIssue(summary, message, AreaXaml, ScopePlayer, payload.targetId, precondition.absolutePath));
													valid = false;
													ex.ElevateIfCritical();
												}
											}
										}
									}
								}
							}
						}
						catch (Exception ex)
						{
							// Reached mainly when building the precondition XAML throws; the
							// message names the precondition's file.
							Logger.LogError(ex,"Preconditions");
							string summary, message;
							BuildXamlLoadingExceptionHumanReadableMessage(ex, precondition.fileName, out summary, out message);

							payload.errors = AddRuntimeError(payload.errors, CreateIssue(summary, message, AreaXaml, ScopePlayer, payload.targetId, precondition.absolutePath));
							valid = false;
							UnhandledExceptionReporter.ReportException(summary, ex).Forget();
							ex.ElevateIfCritical();
						}
					}
				}
			}

			return valid;
		}

		/// <summary>
		/// Produces a short summary and a detailed message for a XAML load failure, unwrapping
		/// reflection wrappers. E.g. TargetInvocationException(TargetInvocationException(E "bad"))
		/// recurses once, then uses E, giving "XAML: bad (file)".
		/// </summary>
		static void BuildXamlLoadingExceptionHumanReadableMessage(Exception exception, string fileName, out string summary, out string detail)
		{
			var exToUse = exception;
			if (exception is TargetInvocationException)
			{
				if (exception.InnerException != null && exception.InnerException is TargetInvocationException)
				{
					BuildXamlLoadingExceptionHumanReadableMessage(exception.InnerException, fileName, out summary, out detail);
					return;
				}
				// A wrapper with no inner exception leaves exToUse null, which selects the generic
				// message below.
				exToUse = exception.InnerException;
			}

			if (exToUse == null)
			{
				summary = fileName != null ? 
				    string.Format("Error loading XAML file {0}", fileName) 
				    : "Error loading XAML file";
				detail = string.Format("Error loading XAML. The reported error is a generic wrapper exception TargetInvocationException.");
			}
			else
			{
				summary = fileName != null 
				    ? string.Format("XAML: {0} ({1})", exToUse.Message, fileName) 
				    : string.Format("XAML: {0}", exToUse.Message);
			    detail = string.Format("Error loading XAML. The reported error: {0} {1}:{2}{0}{3}", Environment.NewLine, exToUse.GetType().FullName, exToUse.Message, exToUse.StackTrace);
			}
		}

		/// <summary>
		/// Drops issues that the incoming payload replaces: first those from files it reprocessed,
		/// then, unless a target change came just before, those from an older server run or older
		/// request ids.
		/// </summary>
		void CleanupErrors(PayloadBase payload, bool targetChanged = false)
		{
			_errors.RemoveAll(issue => CheckIfFileReprocessedPredicate(issue, payload));
			_warnings.RemoveAll(issue => CheckIfFileReprocessedPredicate(issue, payload));

			if (!_targetJustChanged)
			{
				_errors.RemoveAll(issue => RemoveIssuePredicate(issue, payload));
				_warnings.RemoveAll(issue => RemoveIssuePredicate(issue, payload));
			}
			// The flag lasts for exactly one call: a change sets it, and the next update reads it
			// and clears it.
			_targetJustChanged = targetChanged;
		}
		
		/// <summary>
		/// True when the issue points at a file listed among the payload's processed files,
		/// compared ordinally; issues without a position are never removed here.
		/// </summary>
		static bool CheckIfFileReprocessedPredicate(Issue issue, PayloadBase payload)
		{
			if (issue.position != null)
			{
				var updatedFileName = issue.position.file;
				var processedFiles = payload.processedFiles;
				for (int i = 0; i < processedFiles.Length; i++)
				{
					if (string.Equals(updatedFileName, processedFiles[i]))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Every issue from a different server start time is removed. Otherwise only Req and Player
		/// issues are removed, when their targetId or sampleDataId is lower; e.g. a Player issue
		/// with target 3 goes when target 4 arrives, while a Sol issue stays.
		/// </summary>
		static bool RemoveIssuePredicate(Issue issue, PayloadBase payload)
		{
			if (issue.serverStartTime != payload.serverStartTime)
			{
				return true;
			}
			return issue.targetId < payload.targetId && (issue.scope == ScopeRequest || issue.scope == ScopePlayer)
				|| issue.sampleDataId < payload.sampleDataId && (issue.scope == ScopeRequest || issue.scope == ScopePlayer);
		}

		/// <summary>
		/// Merges the payload's issues into the shared lists and reports whether the configured
		/// behavior calls for the status page.
		/// </summary>
		void ProcessMessageErrors(PayloadBase payload, out bool switchToErrorPage, out bool errorOccurred, out bool warningOccurred)
		{
			switchToErrorPage = false;
			errorOccurred = false;
			warningOccurred = false;
			if (payload.errors != null)
			{
				// Errors switch to the status page unless the behavior is Never, in which case
				// errorOccurred also stays false and no event is raised.
				if (payload.errors.Length > 0 && Config.SwitchToStatusPageBehavior != SwitchStatusPageBehavior.Never)
				{
					switchToErrorPage = true;
					errorOccurred = true;
				}

				foreach (var issue in payload.errors)
				{
					// Each issue is stamped with the payload's ids so RemoveIssuePredicate can
					// later judge whether it is stale.
					issue.serverStartTime = payload.serverStartTime;
					issue.targetId = payload.targetId;
					issue.sampleDataId = payload.sampleDataId;
					// Duplicates are skipped according to the equality Issue defines.
					if (!_errors.Contains(issue))
					{
						_errors.Add(issue);
					}
				}
			}
			if (payload.warnings != null)
			{
				// Warnings switch only under OnErrorOrWarning.
				if (payload.warnings.Length > 0 && Config.SwitchToStatusPageBehavior == SwitchStatusPageBehavior.OnErrorOrWarning)
				{
					switchToErrorPage = true;
					warningOccurred = true;
				}

				foreach (var issue in payload.warnings)
				{
					issue.serverStartTime = payload.serverStartTime;
					issue.targetId = payload.targetId;
					issue.sampleDataId = payload.sampleDataId;
					if (!_warnings.Contains(issue))
					{
						_warnings.Add(issue);
					}
				}
			}
			if (errorOccurred || warningOccurred)
			{
				// Raised with full-refresh semantics and the payload's complete arrays, and only
				// when errors or warnings triggered a switch.
				NotifyProcessingIssuesOccurred(payload.errors, payload.warnings, true);
			}
		}

		void NotifyProcessingIssuesOccurred(Issue[] newErrors, Issue[] newWarnings, bool fullRefresh)
		{
			if (ProcessingIssuesOccurred != null)
			{
				var payload = new ProcessingIssuesOccurredEventArgs(newErrors, newWarnings, fullRefresh);
				ProcessingIssuesOccurred(this, payload);
			}
		}

		/// <summary>
		/// A position is set only when a path is given, which is what lets
		/// CheckIfFileReprocessedPredicate later match the issue; the server start time and sample
		/// data id are stamped later by ProcessMessageErrors.
		/// </summary>
		internal static Issue CreateIssue(string summary, string message, string area, string scope, int targetId, string absolutePath = null)
		{
			var position = absolutePath != null ? new Position { file = absolutePath } : null;
			return new Issue { summary = summary, message = message, area = area, scope = scope, targetId = targetId, position = position};
		}

		/// <summary>
		/// Returns a new array with the issue first, so callers must store the result back; e.g.
		/// [a, b] plus c gives [c, a, b], and null plus c gives [c].
		/// </summary>
		internal static Issue[] AddRuntimeError(Issue[] issues, Issue issue)
		{
			if (issues == null)
			{
				return new[]{ issue };
			}
			var newIssues = new Issue[issues.Length + 1];
			newIssues[0] = issue;
			Array.Copy(issues, 0, newIssues, 1, issues.Length);
			return newIssues;
		}

		
		void ProcessRuntimeException(Exception ex)
		{
			DeviceExtensions.InvokeOnMainThread(() => 
			{
				_app.PresentErrorPage(ex);
			});
			// Writes the field rather than the property, so PlayerStatusChanged is not raised for
			// the error page.
			_playerStatus = PlayerVisualStatus.ErrorPage;
		}

		/// <summary>
		/// Shows the error page with a message, then awaits the exception report; callers that do
		/// not await use Forget.
		/// </summary>
		async Task ProcessRuntimeException(string message, Exception ex)
		{
			DeviceExtensions.InvokeOnMainThread(() =>
			{
				_app.PresentErrorPage(message, ex);
			});
			_playerStatus = PlayerVisualStatus.ErrorPage;
			await UnhandledExceptionReporter.ReportException(message, ex);
		}
	}
}
