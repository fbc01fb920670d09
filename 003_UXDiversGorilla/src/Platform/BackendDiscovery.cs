/*
 * Finds Gorilla servers on the local network by UDP broadcast. Start begins a timer loop, and each
 * tick sends a discovery request to the given port, then waits up to ResponseWaitIntervarl for a
 * reply. A reply's name and port are combined with its source address. If that pair is new, it is
 * appended to Servers and NewServerDiscovered is raised. Stop only clears a flag, which the loop
 * checks after the current tick before it reschedules.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Xamarin.Forms;

[assembly: Dependency(typeof(UXDivers.Gorilla.Platform.BackendDiscovery))]
namespace UXDivers.Gorilla.Platform
{
	class BackendDiscovery: IBackendDiscovery
	{
		/// <summary>
		/// _isDiscovering is the requested state, and _isScheduled marks a tick as pending or
		/// running, so Start never launches a second loop.
		/// </summary>
		bool _isDiscovering;
		bool _isScheduled;
		DiscoveredServer[] _serverList;

		public event EventHandler<ServerDiscoveredEventArgs> NewServerDiscovered;

		public BackendDiscovery()
		{
			BroadcastInterval = new TimeSpan (0, 0, 1);
			ResponseWaitIntervarl = new TimeSpan (0, 0, 2);
		}

		public TimeSpan BroadcastInterval {
			get;
			set;
		}

		public TimeSpan ResponseWaitIntervarl {
			get;
			set;
		}

		/// <summary>
		/// The unlocked check is a fast path and is repeated under the lock. A restart resets the
		/// server list, and if the old loop is still scheduled it keeps the port from the first
		/// Start.
		/// </summary>
		public void Start(int port)
		{
			if (_isDiscovering) {
				return;
			}

			bool emitNow = false;
			lock (this) {
				if (_isDiscovering) {
					return;
				}
				_isDiscovering = true;
				_serverList = new DiscoveredServer[0];
				if (!_isScheduled) {
					emitNow = true;
					_isScheduled = true;
				}
			}

			if (emitNow) {
				ScheduleDiscoverTick (port);
			}
		}

		public void Stop()
		{
			_isDiscovering = false;
		}

		public DiscoveredServer[] Servers {
			get {
				return _serverList;
			}
		}

		void ScheduleDiscoverTick (int port)
		{
			// The timer callback returns false, so it fires once. Each tick reschedules only after
			// Discover finishes, so ticks never overlap and the gap between them is
			// BroadcastInterval plus the discovery time.
			Device.StartTimer (BroadcastInterval, () => {
				Task.Factory.StartNew (async () => {
					try {
						await Discover (port);
					} catch (Exception ex) {
						Logger.LogError (ex, "Discovery error");
						GorillaCriticalException.ElevateIfCritical (ex);
					}

					// Schedule next discovery request, with main thread to be thread safe
					Device.BeginInvokeOnMainThread (() => {
						// Synchronize read, in case the plugin was started while was stopped
						bool doScheduleTick = true;

						if (!_isDiscovering) {
							lock (this) {
								// The re-check under the lock pairs with Start. If Start ran in
								// the meantime, the loop keeps going instead of clearing
								// _isScheduled.
								if (!_isDiscovering) {
									_isScheduled = false;
									doScheduleTick = false; // Stop discovery until Start is invoked again
								}
							}
						}

						if (doScheduleTick) {
							ScheduleDiscoverTick (port);
						}
					});
				});
				return false;
			});
		}

		async Task Discover(int port)
		{
			using var udpClient = new System.Net.Sockets.UdpClient () {
				EnableBroadcast = true,
				ExclusiveAddressUse = false,
				Ttl = 1
			};

			udpClient.Client.ReceiveTimeout = (int)ResponseWaitIntervarl.TotalMilliseconds;

			// The socket binds to any local address on the same port it broadcasts to, so it hears
			// replies sent to that port.
			udpClient.Client.Bind(new IPEndPoint(new IPAddress (0), port));

			var packetToSend = Encoding.UTF8.GetBytes (NetworkMessages.DiscoveryRequest);
			udpClient.Send (packetToSend, packetToSend.Length, new IPEndPoint (IPAddress.Broadcast, port));

			UdpReceiveResult reply;
			string discoveredString;
			do {
				// The broadcast reaches this socket too: the request itself is skipped.
				var receiveTask = udpClient.ReceiveAsync ();
				// Each wait is bounded by ResponseWaitIntervarl, and a timeout ends the tick. Only
				// the first reply that is not the request is handled per tick.
				if (await Task.WhenAny (receiveTask, Task.Delay (ResponseWaitIntervarl)) != receiveTask) {
					return;
				}

				reply = receiveTask.Result;
				discoveredString = Encoding.UTF8.GetString (reply.Buffer);
			} while (discoveredString == NetworkMessages.DiscoveryRequest);

			var data = JsonConvert.DeserializeAnonymousType (discoveredString, new { Name = "", Port = NetworkMessages.BackendPort });
			var address = new Uri ("http://" + reply.RemoteEndPoint.Address + ":" + ((uint)data.Port));

			// See if we know this server already
			if (!IsServerKnown (data.Name, address)) {
				var server = new ServerDiscoveredEventArgs (data.Name, address);
				// A new array is built and swapped in, so callers already holding the old Servers
				// array don't see it change.
				_serverList = _serverList.Concat (new[] { server.Server }).ToArray ();
				if (NewServerDiscovered != null) {
					NewServerDiscovered(this, server);
				}
			}
		}

		/// <summary>
		/// A server counts as known only when both name and address match, so the same name on a
		/// new port is added again.
		/// </summary>
		bool IsServerKnown(string serverName, Uri serverAddress)
		{
			for (int i = 0; i < _serverList.Length; i++) {
				var item = _serverList [i];

				if (String.Equals(item.Name, serverName) &&
					serverAddress.Equals(item.Address)) {
					return true;
				}
			}

			return false;
		}
	}
}
