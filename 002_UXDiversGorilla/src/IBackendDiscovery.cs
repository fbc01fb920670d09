/*
 * Discovers servers on a port between Start and Stop, exposing them through Servers and
 * NewServerDiscovered.
 */
using System;

namespace UXDivers.Gorilla
{
	public interface IBackendDiscovery
	{
		event EventHandler<ServerDiscoveredEventArgs> NewServerDiscovered;

		void Start (int port);
		void Stop ();

		TimeSpan BroadcastInterval { get; set; }
		TimeSpan ResponseWaitIntervarl { get; set; }

		DiscoveredServer[] Servers { get; }
	}
}
