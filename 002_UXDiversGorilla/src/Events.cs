/*
 * Event argument types for backend events. One reports a status change, with the old and new
 * status and whether a user caused it. One reports an error, with flags that tell connection
 * failures apart from assembly resolution failures. One carries a request listing supported
 * assemblies, which a handler answers once through Respond. All values are set in the constructors
 * and cannot change afterwards.
 */
using System;

namespace UXDivers.Gorilla
{
	public class BackendStatusChangedEventArgs : EventArgs
	{
		public BackendStatusChangedEventArgs(BackendStatus oldStatus, BackendStatus newStatus, bool userRequested)
		{
			OldStatus = oldStatus;
			NewStatus = newStatus;
			UserRequested = userRequested;
		}

		//
		// Summary:
		//     Gets the 'old' status that was the current before the status change event was
		//     triggered.
		//
		// Value:
		//     The old status.
		public BackendStatus OldStatus { get; private set; }

		//
		// Summary:
		//     Gets the 'new' status that has been the current status after the status change event
		//     has been triggered.
		//
		// Value:
		//     The new status.
		public BackendStatus NewStatus { get; private set;}

		//
		// Summary:
		//     Gets a value indicating if there was a change of status due to a user interaction.
		//
		// Value:
		//     <c>true</c> if this instance user requested; otherwise, <c>false</c>.
		public bool UserRequested { get; private set; }
	}

	public class BackendErrorEventArgs : EventArgs
	{
		public BackendErrorEventArgs(Exception error, bool isConnectionFailure, bool isResolutionError)
		{
			Error = error;
			IsConnectionFailure = isConnectionFailure;
			IsResolutionError = isResolutionError;
		}

		//
		// Summary:
		//     Gets the error that was raised.
		//
		// Value:
		//     The error.
		public Exception Error { get; private set; }

		//
		// Summary:
		//     Gets a value indicating if the backend connection failed.
		//
		// Value:
		//     <c>true</c> if this instance is connection failure; otherwise, <c>false</c>.
		public bool IsConnectionFailure { get; private set; }

		//
		// Summary:
		//     Gets a value indicating if the supported assemblies could not be resolved by the
		// backend.
		//
		// Value:
		//     <c>true</c> if this instance is resolution error; otherwise, <c>false</c>.
		public bool IsResolutionError { get; private set; }
	}

	public class BackendKnownAssembliesEventArgs : EventArgs
	{
		/// <summary>
		/// Set by the first successful Respond call and never reset, so each instance answers at
		/// most once.
		/// </summary>
		bool _responseSent;
		/// <summary>
		/// Callback supplied by whoever raises the event, and Respond forwards to it exactly once.
		/// </summary>
		readonly Action<GAssembly[], string[]> _respond;

		public BackendKnownAssembliesEventArgs(GAssemblySupport[] assemblies, Action<GAssembly[], string[]> respond)
		{
			Assemblies = assemblies;
			_respond = respond;
		}

		//
		// Summary:
		//     Gets the known assemblies.
		//
		// Value:
		//     The assemblies.
		public GAssemblySupport[] Assemblies { get; private set; }

		//
		// Summary:
		//     Responds the with the assemblies that exist at the immediate frame that is about
		//     to be deployed.
		//
		// Parameters:
		//   assemblies:
		//     Assemblies.
		public void Respond(GAssembly[] assemblies, string[] assembliesTypes = null)
		{
			// The unlocked check lets repeated calls fail fast, and the check under the lock
			// decides which caller wins when two threads call at the same moment.
			if (_responseSent) {
				throw new InvalidOperationException ("Known assembly response already sent.");
			}
			lock (this) {
				if (_responseSent) {
					throw new InvalidOperationException ("Known assembly response already sent.");
				}
				_responseSent = true;
			}
			// Invoked outside the lock so a slow callback holds no lock, and assembliesTypes
			// passes through as null when omitted.
			_respond (assemblies, assembliesTypes);
		}
	}
}
