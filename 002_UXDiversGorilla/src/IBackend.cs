/*
 * Declares the transport between player and editor: typed data is sent by message name with Emit,
 * handlers are registered per message name with On, and events report status changes, errors and
 * incompatible servers.
 */
using System;

namespace UXDivers.Gorilla
{
	/// <summary>
    /// Provides transport layer between the player and the editor.
	/// </summary>
	public interface IBackend
	{
		event EventHandler<BackendStatusChangedEventArgs> StatusChanged;
		event EventHandler<BackendErrorEventArgs> ErrorOccurred;
		event EventHandler<BackendKnownAssembliesEventArgs> KnownAssembliesRequested;
		event EventHandler<IncompatibleServerEventArgs> IncompatibleServer;

		void Connect(Uri serverAddress, bool userRequested);
		void On<TData>(string messageName, Action<TData> handler);
		void Emit<TData>(string message, TData data);
		void Disconnect (bool userRequested);

		/// <summary>
		/// Both calls are asynchronous; ReportError takes a JSON report and yields a bool result.
		/// </summary>
		System.Threading.Tasks.Task<bool> ReportError(string jsonReport);
		System.Threading.Tasks.Task<TData> Get<TData>(string path);

		BackendStatus Status {get;}
	}
}
