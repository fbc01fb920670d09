/*
 * Describes why a server found on the network cannot be used. Instances come only from three
 * internal factory methods, one per IncompatibilityReason. Each factory fills only the properties
 * that matter for its reason and leaves the others null or false, so readers should check Reason
 * first.
 */
using System;

namespace UXDivers.Gorilla
{
	/// <summary>
	/// Event args used to signalize that a server was found in the network but it is not compatible with the
	/// client.
	/// </summary>
	public class IncompatibleServerEventArgs : EventArgs
	{
		/// <summary>
		/// Private, so Reason and the matching fields are always set together by one of the
		/// factories.
		/// </summary>
		private IncompatibleServerEventArgs (IncompatibilityReason reason)
		{
			Reason = reason;
		}

		/// <summary>
		/// Gets the version of the incompatible server. Valid if 'IncompatibleServerEventArgs.Reason' is
		/// 'IncompatibilityReason.Version'.
		/// </summary>
		public string ServerVersion { get; private set; }

		/// <summary>
		/// Gets the name of the incompatible server. Valid if 'IncompatibleServerEventArgs.Reason' is
		/// 'IncompatibilityReason.Version' or 'IncompatibilityReason.Feature'.
		/// </summary>
		public string ServerName { get; private set; }

		/// <summary>
		/// Gets the error message that describes why the protocol is incompatible with the server. Valid if
		/// 'IncompatibleServerEventArgs.Reason' is 'IncompatibilityReason.Error'.
		/// </summary>
		public string ErrorMessage { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the Gorilla Player SDK is disabled in the server.
		/// </summary>
		public bool SdkDisabled { get; private set; }

		/// <summary>
		/// Gets the incompatibility reason.
		/// </summary>
		public IncompatibilityReason Reason { get; private set; }

		/// <summary>
		/// Reason is Version; ErrorMessage stays null and SdkDisabled false.
		/// </summary>
		internal static IncompatibleServerEventArgs GetIncompatibleVersion (string version, string serverName)
		{
			return new IncompatibleServerEventArgs (IncompatibilityReason.Version) {
				ServerVersion = version,
				ServerName = serverName,
			};
		}

		/// <summary>
		/// Reason is Error; ServerName and ServerVersion stay null.
		/// </summary>
		internal static IncompatibleServerEventArgs GetProtocolIncompatible (string errorMessage)
		{
			return new IncompatibleServerEventArgs (IncompatibilityReason.Error) {
				ErrorMessage = errorMessage,
			};
		}

		/// <summary>
		/// Reason is Feature; this is the only path that can set SdkDisabled to true, and
		/// ServerVersion stays null.
		/// </summary>
		internal static IncompatibleServerEventArgs GetIncompatibleFeature (string serverName, bool sdkDisabled)
		{
			return new IncompatibleServerEventArgs (IncompatibilityReason.Feature) {
				ServerName = serverName,
				SdkDisabled = sdkDisabled
			};
		}
	}
}
