/*
 * Connection states reported for the link to the server.
 */
namespace UXDivers.Gorilla
{
	public enum BackendStatus
	{
		Connected,
		Handshake,
		Disconnected,
		Polling
	}
}
