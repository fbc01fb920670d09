/*
 * Client side of the link to a Gorilla server, registered with the Xamarin.Forms DependencyService
 * as IBackend. Connect opens a single Socket.IO socket and moves Status from Disconnected to
 * Polling. It becomes Handshake when the socket connects and Connected when the server sends
 * connectionReady, while Disconnect tears the socket down and returns to Disconnected. In between,
 * a provideInformation message is checked for version and SDK compatibility. If it passes,
 * KnownAssembliesRequested is raised with a callback that emits this device's
 * playerInformationReport. The address saved on connect is also the base for plain HTTP calls made
 * with HttpWebRequest.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using Xamarin.Forms;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Sockets;
using Quobject.SocketIoClientDotNet.Client;

[assembly: Dependency(typeof(UXDivers.Gorilla.Platform.Backend))]
namespace UXDivers.Gorilla.Platform
{
	class Backend: IBackend
	{

		public event EventHandler<BackendStatusChangedEventArgs> StatusChanged;

		public event EventHandler<BackendErrorEventArgs> ErrorOccurred;

		public event EventHandler<BackendKnownAssembliesEventArgs> KnownAssembliesRequested;

		public event EventHandler<IncompatibleServerEventArgs> IncompatibleServer;

		public Backend()
		{
			_status = BackendStatus.Disconnected;
		}

		/// <summary>
		/// Only one socket can exist at a time: a call made while _socket is set just logs and
		/// returns, so callers must Disconnect first.
		/// </summary>
		public void Connect(Uri serverAddress, bool userRequested)
		{
			if (_socket != null) {
				Logger.LogError ("Socket already initialized");
				return;
			}

			// Reconnection is off, so a dropped link ends in Disconnect instead of retrying.
			// AutoConnect is off so every handler below is attached before the Connect call at the
			// end. ForceNew gives this socket its own manager.
			var opts = new Quobject.SocketIoClientDotNet.Client.IO.Options () {
				Reconnection = false,
				AutoConnect = false,
				ForceNew = true
			};

			_socket = Quobject.SocketIoClientDotNet.Client.IO.Socket (serverAddress, opts);

			ChangeStatus (BackendStatus.Polling, userRequested);

			_socket.On (Quobject.SocketIoClientDotNet.Client.Socket.EVENT_CONNECT, () => {
				// The address and the user-request flag are saved only once the socket actually
				// connects. Until then ReportError returns false, and OnConnectionReady later
				// reuses the flag.
				_serverAddress = serverAddress;
				_lastConnectWasUserRequested = userRequested;
				ChangeStatus (BackendStatus.Handshake, userRequested);
			});

			_socket.On (Quobject.SocketIoClientDotNet.Client.Socket.EVENT_ERROR, (data) => {
				var exception = data as Exception;
				if (exception != null) {
					Logger.LogError (exception, "Socket error.");
				}
			});
				
			// Connection failures are classified for ErrorOccurred listeners. Only a resolution
			// failure tears the socket down; any other failure leaves it in place.
			_socket.On (Quobject.SocketIoClientDotNet.Client.Socket.EVENT_CONNECT_ERROR, (data) => {
				var exception = data as Exception;
				if (exception != null) {
					var isResolutionError = IsResolutionError (exception);
					if (ErrorOccurred != null) {
						ErrorOccurred (this, new BackendErrorEventArgs (exception,
							IsConnectionRefused (exception),
							isResolutionError));
					}
					if (isResolutionError) {
						Disconnect (false);
					}
				}
			});

			_socket.On ("provideInformation", OnProvideInformationMessage);
			_socket.On ("connectionReady", OnConnectionReady);

			// A disconnect coming from the socket is always reported as not user-requested.
			_socket.On (Quobject.SocketIoClientDotNet.Client.Socket.EVENT_DISCONNECT, data => Disconnect (false));

			_socket.On (Quobject.SocketIoClientDotNet.Client.Socket.EVENT_CONNECT_TIMEOUT, data => {
				Logger.LogError ("Timeout trying to connect to Gorilla server.");
			});

			_socket.Connect ();
		}

		/// <summary>
		/// Returns false when no server has connected yet or when the POST fails. Exceptions are
		/// logged and never reach the caller.
		/// </summary>
		public async Task<bool> ReportError(string jsonReport)
		{
			if (_serverAddress == null) {
				return false;
			}
			try {
				await InvokeServer (_serverAddress, "/api/log/exceptions", "POST", jsonReport);
				return true;
			}
			catch (Exception ex) {
				Logger.LogError (ex, "Reporting error to backend");
				return false;
			}
		}


		public BackendStatus Status {
			get {
				return _status;
			}
		}
		/// <summary>
		/// A connection counts as refused when the wrapped WebException reports ConnectFailure, or
		/// when the first SocketException in the inner chain has ConnectionRefused.
		/// </summary>
		private bool IsConnectionRefused (Exception ex)
		{
			var wex = GetWebException (ex);
			return wex != null &&
			wex.Status == WebExceptionStatus.ConnectFailure
				|| HasSocketError (ex, SocketError.ConnectionRefused);
		}

		/// <summary>
		/// Counts as a resolution error when a WebException reports NameResolutionFailure or
		/// ReceiveFailure, or the first SocketException in the chain is HostNotFound, TryAgain or
		/// NoData. Connect's error handler disconnects on these.
		/// </summary>
		private bool IsResolutionError (Exception ex)
		{
			var wex = GetWebException (ex);
			return wex != null &&
			(wex.Status == WebExceptionStatus.NameResolutionFailure ||
				wex.Status == WebExceptionStatus.ReceiveFailure)
				|| HasSocketError (ex, SocketError.HostNotFound, SocketError.TryAgain, SocketError.NoData);
		}

		// The socket client reports connection failures as HttpRequestException over a
		// SocketException where the runtime's HTTP stack is HttpClient.
		static bool HasSocketError (Exception ex, params SocketError[] errors)
		{
			// Walks the InnerException links and stops at the first SocketException. For example,
			// an HttpRequestException wrapping a SocketException with HostNotFound returns true
			// for the set {HostNotFound, TryAgain, NoData}, and any deeper SocketException is
			// never examined.
			for (; ex != null; ex = ex.InnerException) {
				var socketException = ex as SocketException;
				if (socketException != null) {
					return Array.IndexOf (errors, socketException.SocketErrorCode) >= 0;
				}
			}
			return false;
		}

		/// <summary>
		/// Looks only one and two levels down the InnerException chain. The exception passed in is
		/// not itself checked, so a bare WebException gives null.
		/// </summary>
		private WebException GetWebException (Exception ex)
		{
			WebException wex = null;

			if (ex.InnerException != null) {
				wex = ex.InnerException as WebException;
				if (wex == null) {
					wex = ex.InnerException.InnerException as WebException;
				}
			}
			return wex;
		}

		/// <summary>
		/// The raw payload is cast straight to TData, so TData must match the object the socket
		/// library delivers, otherwise the cast throws inside the handler. Only valid between
		/// Connect and Disconnect.
		/// </summary>
		public void On<TData>(string messageName, Action<TData> handler)
		{
			if (_socket == null)
				throw new InvalidOperationException ("Socket not initialized.");
			if (handler == null) {
				throw new ArgumentNullException ("handler");
			}

			_socket.On (messageName, new Action<Object>((t) => {
				handler((TData) t);
			}));

		}

		public void Emit<TData>(string message, TData data)
		{
			// The field is read once into a local, so a Disconnect that clears _socket after the
			// check cannot turn the Emit into a null dereference.
			var socket = _socket;
			if (socket == null) {
				throw new InvalidOperationException ("Socket not initialized.");
			}
			// The payload goes out as a JSON string, not as an object, so receivers get serialized
			// text.
			var json = JsonConvert.SerializeObject (data);
			socket.Emit (message, json);
		}

		public void Disconnect(bool userRequested)
		{
			var socket = _socket;
			if (socket == null) {
				Logger.LogVerbose("Disconnect invoked more than once.");
				return;
			}
			// Clearing the field before closing makes any repeat call return early, such as one
			// from the EVENT_DISCONNECT handler, and lets Connect create a new socket.
			_socket = null;
			// Off removes every handler before Close. Failures are only logged, and the status
			// still changes to Disconnected afterwards.
			try {
				socket.Disconnect ();
				socket.Off ();
				socket.Close ();
			} catch (Exception ex) {
				Logger.LogError (ex, "Closing socket");
			}
			ChangeStatus (BackendStatus.Disconnected, userRequested);
		}

		/// <summary>
		/// Handles the server's information request. A payload that fails to deserialize is
		/// reported as a protocol mismatch and ends the connection.
		/// </summary>
		void OnProvideInformationMessage (object data)
		{
			InformationRequest request = null;

			try {
				Logger.LogInfo ("Provide information request received.");
				request = JsonConvert.DeserializeObject<InformationRequest> (data.ToString());
			} catch (Exception ex) {
				Logger.LogError (ex);
				if (ErrorOccurred != null) {
					ErrorOccurred (this, new BackendErrorEventArgs (ex, false, false));
				}

				if (IncompatibleServer != null) {
					IncompatibleServer (this, IncompatibleServerEventArgs.GetProtocolIncompatible(ex.Message));
				}
				
				Disconnect (false);
				return;
			}

			try {	
				// Compatibility passes if the server asks to skip the check or its version fits
				// the listed SDK versions. Then the assembly exchange runs only when the server
				// allows SDK use or this player is not running as the SDK.
				if (request.ignoreSdkCompatibilityCheck ||
					ServerCompatibility.IsCompatible(request.serverVersion, request.compatibleSdkVersions)) {
			
					// Make sure the player is the sdk or hasn't been explicitelly disabled
					if (request.sdk || SdkUsageHelper.Usage != SdkUsage.Sdk) {
						Logger.LogInfo ("Known assembly requrested.");
						// Listeners receive the server's known assemblies together with
						// ReportKnownAssemblies, which they call to send the answer.
						KnownAssembliesRequested (this, new BackendKnownAssembliesEventArgs (request.knownAssemblies, ReportKnownAssemblies));
					}
					else {
						Logger.LogError("SDK integration is disabled for server {0}.", request.serverName);

						if (IncompatibleServer != null) {
							IncompatibleServer(this, IncompatibleServerEventArgs.GetIncompatibleFeature(request.serverName, true));
						}
					}
				} else {
					Logger.LogError ("Player (version {0}) and server (version {1}) are incompatible.",
						SdkProtocolSupport.SdkVersion, request.serverVersion);

					if (IncompatibleServer != null) {
						IncompatibleServer (this, IncompatibleServerEventArgs.GetIncompatibleVersion (request.serverVersion, request.serverName));
					}
				}
			} catch (Exception ex) {
				// Any exception raised during the check or by listeners is reported and ends the
				// connection.
				Logger.LogError (ex);
				if (ErrorOccurred != null) {
					ErrorOccurred (this, new BackendErrorEventArgs (ex, false, false));
				}
				Disconnect (false);
			}
		}


		/// <summary>
		/// Reads display metrics through PlatformScreenType, so PlatformData must already have its
		/// context from Player.Init.
		/// </summary>
		void ReportKnownAssemblies (GAssembly[] assemblies, string[] assembliesTypes)
		{
			var info = new ContextInformation (
				           PlatformData.PlatformName,
				           PlatformData.OsVersion,
				           PlatformData.DeviceModel,
				           PlatformData.DeviceName,
				           Xamarin.Forms.Device.Idiom.ToString(),
				           PlatformData.PlatformScreenType,
				           SdkUsageHelper.Usage.ToString(),
				           SdkProtocolSupport.SdkVersion,
				           assemblies,
				           assembliesTypes);
			Logger.LogInfo ("Sending player information report");
			Emit ("playerInformationReport", info);
		}

		/// <summary>
		/// Connected is reached only on the server's connectionReady message, not on the raw socket
		/// connect.
		/// </summary>
		void OnConnectionReady (object data)
		{
			ChangeStatus(BackendStatus.Connected, _lastConnectWasUserRequested);
		}

		/// <summary>
		/// Returns default(TData) on any failure, including before a server has connected. A null
		/// or zero result can therefore mean either an empty answer or an error.
		/// </summary>
		public async Task<TData> Get<TData>(string path)
		{
			try {
				return await InvokeServer<TData> (_serverAddress, path, "GET", null);
			} catch (Exception ex) {
				Logger.LogError (ex, string.Format ("Backend getting {0}", path));
				return default(TData);
			}
		}

		/// <summary>
		/// Raises StatusChanged only on an actual change, so Disconnect while already Disconnected
		/// raises nothing.
		/// </summary>
		void ChangeStatus (BackendStatus newStatus, bool requested)
		{
			var oldStatus = _status;
			if (oldStatus != newStatus) {
				_status = newStatus;
				if (StatusChanged != null) {
					StatusChanged (this, new BackendStatusChangedEventArgs (oldStatus, newStatus, requested));
				}
			}
		}
		static async Task InvokeServer (Uri baseServerUri, string operationPath, string method, string body)
		{
			await InvokeServer<object> (baseServerUri, operationPath, method, body);
		}


		static async Task<TResult> InvokeServer<TResult>(Uri baseServerUri, string operationPath, string method, string body)
		{
			// operationPath is resolved against the base address, so a leading slash, as in
			// /api/log/exceptions, replaces any path already on the base URI.
			var uri = new Uri(baseServerUri, operationPath);
			var request = (HttpWebRequest)WebRequest.Create(uri);

			request.Method = method;
			// Each call uses its own connection, which is closed after the response.
			request.Headers [HttpRequestHeader.Connection] = "close";
			request.KeepAlive = false;

			if (body != null) {
				request.ContentType = "application/json";

				var bytes = Encoding.UTF8.GetBytes (body);

				// ContentLength is the UTF-8 byte count, not the string length, so non-ASCII text
				// is sized correctly.
				request.ContentLength = bytes.Length;

				using (var stream = await request.GetRequestStreamAsync ()) {
					await stream.WriteAsync (bytes, 0, bytes.Length);
				}
			}

			// HTTP error statuses surface as a WebException from GetResponseAsync, which
			// ReportError and Get catch.
			var response = await request.GetResponseAsync();
			string result;
			using (var responseStream = response.GetResponseStream ())
			using (var streamReader = new StreamReader(responseStream)) {
				result = await streamReader.ReadToEndAsync ();
			}

			// A string result is returned as read. Any other type is parsed as JSON, including the
			// object type used by the overload that has no result.
			return typeof(TResult) == typeof(string) ?
					(TResult)(object)result:
					JsonConvert.DeserializeObject<TResult> (result);
		}

		Quobject.SocketIoClientDotNet.Client.Socket _socket;

		BackendStatus _status;
		Uri _serverAddress;
		bool _lastConnectWasUserRequested;
	}
}
