/*
 * Drives the connection screen by turning Coordinator events and user commands into bindable
 * properties and commands. The constructor reads the saved config, builds the commands and
 * subscribes to Coordinator events. When config enables discovery and the app is awake, it also
 * starts the platform discovery service. Status and error events are posted to the main thread
 * with Device.BeginInvokeOnMainThread, where ChangeToState updates _state, notifies every flag
 * derived from it and re-evaluates the connect button. Discovered servers either trigger an
 * auto-connect or refresh the server list. When the visual page changes, every subscription is
 * removed and discovery is stopped, so the instance stops reacting from then on.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace UXDivers.Gorilla
{
	/// <summary>
	/// This class connects the <see cref="ConnectPage"/> (View) to the Coordinator (Model).
	/// </summary>
	public class ConnectPageViewModel : INotifyPropertyChanged
	{
		private readonly Command _connectDisconnectCommand;
		private readonly Command _switchToDiscoveryCommand;
		private readonly Command _switchToFixedServerCommand;
		private readonly Command _startDiscoveringCommand;
		/// <summary>
		/// Stays null until discovery is enabled, either by config at construction or by
		/// StartDiscoveringServers; the discovery-related properties treat null as having no
		/// servers.
		/// </summary>
		private IBackendDiscovery _discoveryService;
		/// <summary>
		/// Changed only through ChangeToState, so the IsConnected, IsWaiting, IsDisconnected and
		/// IsNotConnected notifications always follow it.
		/// </summary>
		private States _state;
		private string _serverAddress;
		private string _status;
		private string _errorMessage;
		private bool _isDiscoverMode;
		private bool _pageContentReady;
		private DiscoveredServer _selectedServer;
		/// <summary>
		/// Shared by both mode colour properties: the current mode gets ActiveColor and the other
		/// mode gets InactiveColor.
		/// </summary>
		private static Color ActiveColor = Color.FromHex("#5295c4");
		private static Color InactiveColor = Color.FromHex("#b0bec5");

		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectPageViewModel"/> class.
		/// </summary>
		public ConnectPageViewModel()
		{
			// loading config server address and dipslay IP as default visually
			IsDiscoverMode = Coordinator.Instance.Config.DiscoveryMode;
			var address = Coordinator.Instance.Config.GetMostLikelyServerAddress();
			if (address != null)
			{
				ServerAddress = address.Authority;
			}

			// The commands are built after IsDiscoverMode and ServerAddress were set above, so
			// those setters can find _connectDisconnectCommand still null. This is why
			// IsDiscoverMode and SelectedServer check for null before calling ChangeCanExecute.
			_connectDisconnectCommand = new Command(ConnectDisconnect, CanConnectDisconnect);
			_switchToDiscoveryCommand = new Command(() => IsDiscoverMode = true);
			_switchToFixedServerCommand = new Command(() => IsDiscoverMode = false);
			_startDiscoveringCommand = new Command(StartDiscoveringServers);
			// These subscriptions on the singleton Coordinator are removed only in
			// OnVisualPageChanged, which handles both BeforeTargetVisualUpdate and
			// BeforeShowConnectionPage.
			Coordinator.Instance.CommunicationStatusChanged +=
				OnStatusChanged;
			Coordinator.Instance.CommunicationError
				+= OnCommunicationError;
			Coordinator.Instance.BeforeTargetVisualUpdate
				+= OnVisualPageChanged;
			Coordinator.Instance.BeforeShowConnectionPage
				+= OnVisualPageChanged;
			Coordinator.Instance.IncompatibleServer
				+= OnIncompatibleServer;
			Coordinator.Instance.OnSleep
				+= OnSleep;
			Coordinator.Instance.OnWakeUp
				+= OnWakeUp;

			// Discovery starts here only when config enables it; otherwise the service is fetched
			// lazily by StartDiscoveringServers. A missing platform implementation is fatal. While
			// the app is asleep, starting is left to OnWakeUp.
			if (Coordinator.Instance.Config.DiscoveryMode)
			{
				_discoveryService = DependencyService.Get<IBackendDiscovery>();
				if (_discoveryService == null)
				{
					throw new GorillaCriticalException(string.Format(SR.PlatformSpecificServiceNotFound, "BackendDiscovery"));
				}
				if (!Coordinator.Instance.IsSleep)
				{
					StartDiscoveryService();
				}
			}

			// to show page content after page animation
			Device.BeginInvokeOnMainThread(() => { IsPageContentReady = true; });
		}

		/// <summary>
		/// Occurs when when a property of the labels for the connection buttons was changed.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Gets a value indicating whether that page content deelayed animation for transition finished.
		/// </summary>
		/// <value>
		///   <c>true</c> if [is page content ready]; otherwise, <c>false</c>.
		/// </value>

		public bool IsPageContentReady
		{
			get { return _pageContentReady; }
			set
			{
				if (_pageContentReady != value)
				{
					_pageContentReady = value;
					RaisePropertyChanged("IsPageContentReady");
				}
			}
		}

		/// <summary>
		/// Gets the discovery mode color.
		/// </summary>
		/// <value>
		/// The color of the discovery mode.
		/// </value>
		public Color DiscoveryModeColor
		{
			get { return _isDiscoverMode ? ActiveColor : InactiveColor; }
		}

		/// <summary>
		/// Gets the fixed server mode color.
		/// </summary>
		/// <value>
		/// The color of the fixed server mode.
		/// </value>
		public Color FixedServerModeColor
		{
			get { return !_isDiscoverMode ? ActiveColor : InactiveColor; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the app-server connection should be
		/// established as a result of automatically discovering the backend in its network.
		/// </summary>
		/// <value>
		/// <c>true</c> if [discovery mode]; otherwise, <c>false</c>.
		/// </value>
		public bool IsDiscoverMode
		{
			get { return _isDiscoverMode; }
			set
			{
				// Assigning the current value raises nothing and leaves Status untouched.
				if (_isDiscoverMode != value)
				{
					_isDiscoverMode = value;
					// Six bound properties depend on the mode flag, so each is notified
					// explicitly. Any new property that reads _isDiscoverMode must be added to
					// this list.
					RaisePropertyChanged("IsDiscoverMode");
					RaisePropertyChanged("IsFixedServerMode");
					RaisePropertyChanged("DiscoveryModeColor");
					RaisePropertyChanged("FixedServerModeColor");
					RaisePropertyChanged("HasDiscoveredServers");
					RaisePropertyChanged("IsDiscoveryModeAndDiscoveryDisabled");
					// Example status choices: discovery on in config with auto-connect and a
					// wanted name shows a message naming that server. Discovery on without both
					// shows the any-server message. Discovery off in config shows an invitation to
					// enable it. Fixed mode shows the disconnected message.
					if (_isDiscoverMode)
					{
						if (Coordinator.Instance.Config.DiscoveryMode)
						{
							if (Coordinator.Instance.Config.AutoConnect && Coordinator.Instance.Config.WantedServerName != null)
							{
								Status = string.Format(SR.DiscoverySpecificServerMessage, Coordinator.Instance.Config.WantedServerName);
							}
							else
							{
								Status = SR.DiscoveryAnyServerMessage;
							}
						}
						else
						{
							Status = SR.DiscoveryInvitationMessage;
						}
					}
					else
					{
						Status = SR.DisconnectedMessage;
					}
					if (_connectDisconnectCommand != null)
					{
						_connectDisconnectCommand.ChangeCanExecute();
					}
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the app-server connection should be based on
		/// user manual selection of an existing server.
		/// </summary>
		/// <value>
		/// <c>true</c> if [fixed server mode]; otherwise, <c>false</c>.
		/// </value>
		public bool IsFixedServerMode
		{
			get { return !_isDiscoverMode; }
		}

		/// <summary>
		/// Gets or sets the server picked by the user in the list of discovered servers.
		/// </summary>
		/// <value>
		/// The selected server.
		/// </value>
		public DiscoveredServer SelectedServer
		{
			get { return _selectedServer; }
			set
			{
				if (_selectedServer != value)
				{
					_selectedServer = value;
					RaisePropertyChanged("SelectedServer");
					// In discovery mode a selected server is what enables the connect button, so
					// the button must be re-evaluated on every change.
					if (_connectDisconnectCommand != null)
					{
						_connectDisconnectCommand.ChangeCanExecute();
					}
				}
			}
		}

		/// <summary>
		/// Gets the list of server discovered on the network when discovery is enabled.
		/// </summary>
		/// <value>
		/// The discovered servers.
		/// </value>
		public DiscoveredServer[] DiscoveredServers
		{
			// Returns an empty array when there is no service, so the list can bind without a null
			// check. The service's own Servers value is passed through unchanged, and
			// HasDiscoveredServers and GetServerName both check it for null.
			get { return _discoveryService != null ? _discoveryService.Servers : new DiscoveredServer[0]; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance was selected to use discovery, but
		/// discovery was disabled by configuration, which may indicate an error in the run-time configuration.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance was selected to use discovery, but
		/// discovery was disabled by configuration; otherwise, <c>false</c>.
		/// </value>
		public bool IsDiscoveryModeAndDiscoveryDisabled
		{
			// True when the user switched to discovery mode but config has discovery off.
			// StartDiscoveringServers turns it on in config and notifies this property again.
			get { return IsDiscoverMode && !Coordinator.Instance.Config.DiscoveryMode; }
		}

		/// <summary>
		/// Gets a value indicating whether the application has any servers in the list of
		/// discovered servers.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance has discovered servers; otherwise, <c>false</c>.
		/// </value>
		public bool HasDiscoveredServers
		{
			// Also requires discovery mode, so switching to fixed mode hides the list even when
			// servers are known.
			get { return IsDiscoverMode && _discoveryService != null && _discoveryService.Servers != null && _discoveryService.Servers.Length > 0; }
		}

		/// <summary>
		/// Gets the client SDK version.
		/// </summary>
		/// <value>
		/// The version.
		/// </value>
		public string Version
		{
			get { return string.Format(SR.VersionString, AssemblyGlobal.VersionBase); }
		}

		/// <summary>
		/// Gets the application logo UXDivers Gorilla SDK image source.
		/// </summary>
		/// <value>
		/// The logo.
		/// </value>
		public ImageSource Logo
		{
			get
			{
				// Each read builds a new ImageSource from the embedded resource that ImageHelper
				// picks for the current resolution.
				return ImageSource.FromResource(ImageHelper.GetLogoResourceForCurrentResolution());
			}
		}

		/// <summary>
		/// Gets a smiling UXDivers Gorilla SDK image source.
		/// </summary>
		public ImageSource LogoSmile
		{
			get { return ImageSource.FromResource(ImageHelper.GetLogoSmileResourceForCurrentResolution()); }
		}

		/// <summary>
		/// Gets a sad UXDivers Gorilla SDK image source.
		/// </summary>
		/// <value>
		/// The logo sad.
		/// </value>
		public ImageSource LogoSad
		{
			get { return ImageSource.FromResource(ImageHelper.GetLogoSadResourceForCurrentResolution()); }
		}

		/// <summary>
		/// Gets or sets the backend address when fixed server mode is enabled.
		/// </summary>
		/// <value>
		/// The server address.
		/// </value>
		public string ServerAddress
		{
			get { return _serverAddress; }
			set
			{
				// The static string.Equals compares ordinally and accepts null on either side, so
				// clearing a value still raises a notification.
				if (!string.Equals(_serverAddress, value))
				{
					_serverAddress = value;
					RaisePropertyChanged("ServerAddress");
				}
			}
		}

		/// <summary>
		/// Gets the connect/disconnect button label.
		/// </summary>
		/// <value>
		/// The connect/disconnect button label.
		/// </value>
		public string ConnectDisconnectActionText
		{
			// Reads Coordinator's status directly instead of _state. Any status other than
			// Disconnected (polling, handshake or connected) shows the disconnect caption.
			// ChangeToState re-notifies this property.
			get { return Coordinator.Instance.CommunicationStatus == BackendStatus.Disconnected ? SR.ConnectCaption : SR.DisconnectCaption; }
		}

		/// <summary>
		/// Gets or sets the status.
		/// </summary>
		/// <value>
		/// The status.
		/// </value>
		public string Status
		{
			get { return _status; }
			set
			{
				if (!string.Equals(_status, value))
				{
					_status = value;
					RaisePropertyChanged("Status");
				}
			}
		}

		/// <summary>
		/// Gets or sets the error message.
		/// </summary>
		/// <value>
		/// The error message.
		/// </value>
		public string ErrorMessage
		{
			get { return _errorMessage; }
			set
			{
				if (!string.Equals(_errorMessage, value))
				{
					_errorMessage = value;
					RaisePropertyChanged("ErrorMessage");
					// HasErrorMessage tests only for null. Setting null, as ConnectDisconnect
					// does, hides the message, but an empty string still counts as a message.
					RaisePropertyChanged("HasErrorMessage");
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance has error message.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance has error message; otherwise, <c>false</c>.
		/// </value>
		public bool HasErrorMessage
		{
			get { return _errorMessage != null; }
		}

		/// <summary>
		/// Gets a value indicating whether the app is disconnected from a server.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is disconnected; otherwise, <c>false</c>.
		/// </value>
		public bool IsDisconnected
		{
			get { return _state == States.Disconnected; }
		}

		/// <summary>
		/// Gets a value indicating whether the SDK is initiating a communication to
		/// the server or is waiting for its reply.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is waiting; otherwise, <c>false</c>.
		/// </value>
		public bool IsWaiting
		{
			// OnStatusChanged maps polling to Connecting, so both polling and handshake count as
			// waiting.
			get { return _state == States.Connecting || _state == States.Handshake; }
		}

		/// <summary>
		/// Gets a value indicating whether the SDK is run-time connected to the server and
		/// is able to properly communicate in both directions.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is connected; otherwise, <c>false</c>.
		/// </value>
		public bool IsConnected
		{
			get { return _state == States.Connected; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance is not connected.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is not connected; otherwise, <c>false</c>.
		/// </value>
		public bool IsNotConnected
		{
			get { return _state != States.Connected; }
		}

		/// <summary>
		/// Gets the connect/disconnect command bound to the button.
		/// </summary>
		/// <value>
		/// The connect/disconnect command.
		/// </value>
		public Command ConnectDisconnectCommand
		{
			get { return _connectDisconnectCommand; }
		}

		/// <summary>
		/// Gets the command to change to discovery mode.
		/// </summary>
		public Command SwitchToDiscoveryCommand
		{
			get { return _switchToDiscoveryCommand; }
		}

		/// <summary>
		/// Gets the command to change to fixed server mode.
		/// </summary>

		public Command SwitchToFixedServerCommand
		{
			get { return _switchToFixedServerCommand; }
		}

		/// <summary>
		/// Gets the command to enable explicit server discovery.
		/// </summary>
		public Command StartDiscoveringCommand
		{
			get { return _startDiscoveringCommand; }
		}

		private void StartDiscoveringServers()
		{
			// Turning discovery on in the shared config also makes OnWakeUp restart discovery
			// after sleep, and makes IsDiscoveryModeAndDiscoveryDisabled false.
			Coordinator.Instance.Config.DiscoveryMode = true;
			RaisePropertyChanged("IsDiscoveryModeAndDiscoveryDisabled");
			if (_discoveryService == null)
			{
				_discoveryService = DependencyService.Get<IBackendDiscovery>();
				if (_discoveryService == null)
				{
					throw new GorillaCriticalException(string.Format(SR.PlatformSpecificServiceNotFound, "BackendDiscovery"));
				}
			}
			StartDiscoveryService();
			Status = SR.DiscoveryMessage;
		}

		private void OnIncompatibleServer(object sender, IncompatibleServerEventArgs e)
		{
			switch (e.Reason)
			{
				case IncompatibilityReason.Version:
					// These messages are literal text, while the other status texts come from SR.
					ErrorMessage = string.Format("Incompatible server version {0} ({1})", e.ServerVersion, e.ServerName);
					break;
				case IncompatibilityReason.Error:
					ErrorMessage = string.Format("Error in handshake protocol ({0})", e.ErrorMessage);
					break;
				case IncompatibilityReason.Feature:
					ErrorMessage = "SDK feature is not available.";
					break;
				default:
					ErrorMessage = "Unknown incompatibility error occurred";
					break;
			}
		}

		/// <summary>
		/// Mirror of the backend status for the view. There is no Polling member: OnStatusChanged
		/// maps polling to Connecting.
		/// </summary>
		private enum States
		{
			Disconnected = 0,
			Connecting = 1,
			Handshake = 2,
			Connected = 3
		}

		/// <summary>
		/// The only place that changes _state. It notifies every state-derived property and then
		/// re-evaluates the button, whose enablement also depends on _state.
		/// </summary>
		private void ChangeToState(States state)
		{
			_state = state;
			RaisePropertyChanged("IsConnected");
			RaisePropertyChanged("IsWaiting");
			RaisePropertyChanged("IsDisconnected");
			RaisePropertyChanged("IsNotConnected");
			RaisePropertyChanged("ConnectDisconnectActionText");
			_connectDisconnectCommand.ChangeCanExecute();
		}

		private bool CanConnectDisconnect()
		{
			// Examples: in discovery mode, disconnected, with no selection, this returns false and
			// the button is disabled. In fixed mode it is always true. When connected it is true
			// so the user can disconnect.
			return _state == States.Connected || !IsDiscoverMode || SelectedServer != null;
		}

		private void ConnectDisconnect()
		{
			// Cleared first so a new attempt does not keep showing an older incompatibility
			// message.
			ErrorMessage = null;
			// Branches on Coordinator's status, not _state. Any status other than Disconnected,
			// including polling and handshake, takes the disconnect branch and so cancels an
			// attempt in progress.
			if (Coordinator.Instance.CommunicationStatus == BackendStatus.Disconnected)
			{
				// Connect
				if (IsDiscoverMode)
				{
					// Discovery Mode
					if (SelectedServer != null)
					{
						// With no selection nothing happens, though CanConnectDisconnect normally
						// keeps the button disabled in that case.
						Coordinator.Instance.Connect(SelectedServer.Address, true);
					}
				}
				else
				{
					// Fixed Mode
					Uri address;
					if (Uri.TryCreate(string.Format("http://{0}", ServerAddress), UriKind.Absolute, out address))
						Coordinator.Instance.Connect(address, true);
					else
						Status = string.Format(SR.ResolutionError, Environment.NewLine, ServerAddress);
				}
			}
			else
			{
				// Disconnect
				if (Coordinator.Instance.CommunicationStatus == BackendStatus.Connected && _discoveryService != null)
				{
					// Discovery is restarted here only when fully connected, because
					// OnStatusChanged stops it on reaching Connected, and only when it was
					// fetched, as a fixed server never needs it.
					StartDiscoveryService();
				}
				Coordinator.Instance.Disconnect(true);
			}
		}

		private void OnStatusChanged(object sender, CommunicationStatusChangedEventArgs e)
		{
			// The handler body runs on the main thread because it sets bound properties and raises
			// change notifications.
			Device.BeginInvokeOnMainThread(() =>
			{
				if (e.NewStatus == BackendStatus.Connected)
				{
					// Makes the address field show the server actually connected to, including one
					// found by discovery.
					ServerAddress = e.ServerAddress.Authority;
					StopDiscoveryService();
					Status = string.Format(SR.ConnectedMessage, Environment.NewLine);

					ChangeToState(States.Connected);
				}
				else if (e.NewStatus == BackendStatus.Handshake)
				{
					Status = string.Format(SR.HandshakeMessage, Environment.NewLine);
					ChangeToState(States.Handshake);
				}
				else if (e.NewStatus == BackendStatus.Disconnected)
				{
					// A disconnect the user did not ask for keeps the previous Status, such as an
					// error text set by OnCommunicationError.
					if (e.UserRequested)
					{
						Status = string.Format(SR.DisconnectedMessage, Environment.NewLine);
					}
					ChangeToState(States.Disconnected);
				}
				else if (e.NewStatus == BackendStatus.Polling)
				{
					var serverName = GetServerName(e.ServerAddress);
					serverName = serverName == null ? e.ServerAddress.AbsoluteUri : string.Format("{0} ({1})", serverName, e.ServerAddress);
					Status = string.Format(SR.PollingMessage, Environment.NewLine, serverName);
					ChangeToState(States.Connecting);
				}
			});
		}

		private void OnCommunicationError(object sender, CommunicationErrorEventArgs e)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				if (e.IsResolutionError)
				{
					// Only the resolution error names an address, and it takes Coordinator's
					// current server address rather than a value from the event args.
					Status = string.Format(SR.ResolutionError, Environment.NewLine, Coordinator.Instance.CurrentServerAddress);
				}
				else if (e.IsConnectionFailure)
				{
					Status = string.Format(SR.ConnectionFailure, Environment.NewLine);
				}
				else
				{
					Status = string.Format(SR.GenericCommunicationError, Environment.NewLine, e.Exception.Message);
				}
			});
		}

		private void OnVisualPageChanged(object sender, EventArgs e)
		{
			// Removes every handler the constructor added, detaching this instance from the
			// singleton Coordinator so it no longer updates once another page is shown.
			Coordinator.Instance.CommunicationStatusChanged -= OnStatusChanged;
			Coordinator.Instance.CommunicationError -= OnCommunicationError;
			Coordinator.Instance.BeforeTargetVisualUpdate -= OnVisualPageChanged;
			Coordinator.Instance.BeforeShowConnectionPage -= OnVisualPageChanged;
			Coordinator.Instance.IncompatibleServer -= OnIncompatibleServer;
			Coordinator.Instance.OnSleep -= OnSleep;
			Coordinator.Instance.OnWakeUp -= OnWakeUp;

			StopDiscoveryService();
		}

		private void NewServerDiscovered(object sender, ServerDiscoveredEventArgs e)
		{
			// Runs from the discovery service's event, which is attached in StartDiscoveryService
			// and detached in StopDiscoveryService.
			ProcessDiscoveredServer(e.Server.Name, e.Server.Address);
		}

		private void ProcessDiscoveredServer(string serverName, Uri serverAddress)
		{
			// Auto-connect needs all four conditions: the config flag, a wanted name, an exact
			// ordinal name match and a disconnected state. For example, wanted "Studio" and
			// discovered "studio" does not connect, because the comparison is case-sensitive.
			if (Coordinator.Instance.Config.AutoConnect
			    && Coordinator.Instance.Config.WantedServerName != null
			    && string.Equals(serverName, Coordinator.Instance.Config.WantedServerName)
			    && Coordinator.Instance.CommunicationStatus == BackendStatus.Disconnected)
			{
				Coordinator.Instance.Connect(serverAddress, false);
			}

			// The list itself is read back from the service by the bindings; only the
			// notifications are posted to the main thread.
			Device.BeginInvokeOnMainThread(() =>
			{
				RaisePropertyChanged("DiscoveredServers");
				RaisePropertyChanged("HasDiscoveredServers");
			});
		}

		private string GetServerName(Uri address)
		{
			if (_discoveryService == null || _discoveryService.Servers == null)
			{
				return null;
			}
			// Matches by full Uri equality and returns the first matching server's name; an
			// address not in the list gives null.
			foreach (var server in _discoveryService.Servers)
			{
				if (address.Equals(server.Address))
				{
					return server.Name;
				}
			}
			return null;
		}

		private void OnSleep(object sender, EventArgs e)
		{
			if (_discoveryService != null)
			{
				StopDiscoveryService();
			}
		}

		private void OnWakeUp(object sender, EventArgs e)
		{
			// Restarts only when config has discovery on, which includes after
			// StartDiscoveringServers enabled it at runtime.
			if (Coordinator.Instance.Config.DiscoveryMode)
			{
				StartDiscoveryService();
			}
		}

		private void StartDiscoveryService()
		{
			// Unlike StopDiscoveryService, a missing service is fatal here, so callers must have
			// fetched the service first.
			if (_discoveryService == null)
			{
				throw new GorillaCriticalException(string.Format(SR.PlatformSpecificServiceNotFound, "BackendDiscovery"));
			}
			// Each start adds this handler once and each StopDiscoveryService call removes it
			// once.
			_discoveryService.NewServerDiscovered += NewServerDiscovered;
			_discoveryService.Start(Coordinator.Instance.Config.DiscoveryPort);
		}

		private void StopDiscoveryService()
		{
			if (_discoveryService == null)
			{
				return;
			}
			_discoveryService.NewServerDiscovered -= NewServerDiscovered;
			// A failure while stopping is logged and reported without awaiting the report
			// (Forget), then passed to GorillaCriticalException.ElevateIfCritical.
			try
			{
				_discoveryService.Stop();
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Stopping discovery service");
				UnhandledExceptionReporter.ReportException(SR.TearDownDiscoveryError, ex).Forget();
				GorillaCriticalException.ElevateIfCritical(ex);
			}
		}

		/// <summary>
		/// Raises the property changed event.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		private void RaisePropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
