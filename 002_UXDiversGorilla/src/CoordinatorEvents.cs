/*
 * Event argument types that Coordinator raises, and the servers that discovery finds.
 */
using System;
using Xamarin.Forms;

namespace UXDivers.Gorilla
{
	/// <summary>
	/// Raised with the page that was built for the new target.
	/// </summary>
	public class TargetUpdatedEventArgs : EventArgs
	{
		public TargetUpdatedEventArgs(Page page)
		{
			Page = page;
		}

		public Page Page { get; private set; }
	}

	public class ProcessingIssuesOccurredEventArgs : EventArgs
	{
		/// <summary>
		/// The arrays are kept as they are passed, not copied, so a later change to them shows
		/// through here.
		/// </summary>
		public ProcessingIssuesOccurredEventArgs(Issue[] errors, Issue[] warnings, bool fullRefresh)
		{
			Errors = errors;
			Warnings = warnings;
			FullRefresh = fullRefresh;
		}

		public Issue[] Errors { get; private set; }

		public Issue[] Warnings { get; private set; }

		public bool FullRefresh { get; private set; }
	}

	public class CommunicationStatusChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Flattens the backend's change into plain properties; a null change throws
		/// NullReferenceException.
		/// </summary>
		public CommunicationStatusChangedEventArgs(Uri serverAddress, BackendStatusChangedEventArgs change)
		{
			ServerAddress = serverAddress;
			NewStatus = change.NewStatus;
			UserRequested = change.UserRequested;
		}

		public Uri ServerAddress { get; private set; }

		public BackendStatus NewStatus { get; private set; }

		public bool UserRequested { get; private set; }
	}

	public class CommunicationErrorEventArgs : EventArgs
	{
		/// <summary>
		/// Copies the backend error's exception and its two flags; a null error throws.
		/// </summary>
		public CommunicationErrorEventArgs(BackendErrorEventArgs error)
		{
			Exception = error.Error;
			IsConnectionFailure = error.IsConnectionFailure;
			IsResolutionError = error.IsResolutionError;
		}

		public Exception Exception { get; private set; }

		public bool IsConnectionFailure { get; private set; }

		public bool IsResolutionError { get; private set; }
	}

	/// <summary>
	/// Carries both statuses, so a handler can act on the transition itself.
	/// </summary>
	public class PlayerStatusChangedEventArgs : EventArgs
	{
		public PlayerStatusChangedEventArgs(PlayerVisualStatus oldStatus, PlayerVisualStatus newStatus)
		{
			OldStatus = oldStatus;
			NewStatus = newStatus;
		}

		public PlayerVisualStatus OldStatus { get; private set; }

		public PlayerVisualStatus NewStatus { get; private set; }
	}

	public class ServerDiscoveredEventArgs : EventArgs
	{
		/// <summary>
		/// Wraps the name and address in one DiscoveredServer for the handlers.
		/// </summary>
		public ServerDiscoveredEventArgs(string name, Uri address)
		{
			Server = new DiscoveredServer(name, address);
		}

		public DiscoveredServer Server { get; private set; }
	}

	public class DiscoveredServer
	{
		public DiscoveredServer(string name, Uri address)
		{
			Name = name;
			Address = address;
		}

		public string Name { get; private set; }

		public Uri Address { get; private set; }

		public override string ToString()
		{
			// Authority is the host, plus the port when it is not the scheme's default, e.g.
			// Studio (host:9014); a null Address throws.
			return string.Format("{0} ({1})", Name, Address.Authority);
		}
	}
}
