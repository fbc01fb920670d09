/*
 * Holds the client's connection settings, chosen by which constructor is used: discovery on a port
 * (optionally looking for a named server), or a fixed server address. GetMostLikelyServerAddress
 * combines the configured address with two Uri values kept in the running Xamarin.Forms
 * application's Properties, so that reconnection can prefer the last server used. The class also
 * collects extra assemblies in a lazily created set, which callers read back as an array copy. It
 * carries two page-switch behavior settings as plain values. Every registration method returns the
 * same instance, so calls can be chained.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UXDivers.Gorilla
{
	public class Config
	{
		/// <summary>
		/// Port used by the parameterless and server-name constructors when no port is given.
		/// </summary>
		const int DefaultDiscoveryPort = 14578;

		/// <summary>
		/// Key in Application.Current.Properties for the last server actually connected to; readers
		/// cast the stored value to Uri, so anything else stored under this key makes the cast
		/// throw.
		/// </summary>
		internal const string LastConnectedServerAddressKey = "LastConnectedServerAddress";

		/// <summary>
		/// Key for the configured ServerAddress that was in effect when the last connected address
		/// was stored; it is compared with the current ServerAddress to tell whether the
		/// configuration has changed since then.
		/// </summary>
		internal const string LastConfigServerAddressKey = "LastConfigServerAddress";

		/// <summary>
		/// Leaves DiscoveryMode and AutoConnect false and ServerAddress null; only the port and the
		/// remember flag are set.
		/// </summary>
		public Config ()
		{
			DiscoveryPort = DefaultDiscoveryPort;
			RememberLastConnectedServerAddress = true;
		}

		public Config (string wantedServerName) :
			this (DefaultDiscoveryPort, wantedServerName)
		{
		}

		/// <summary>
		/// Chains to the parameterless constructor first, so RememberLastConnectedServerAddress is
		/// true before the port, name and discovery flags are applied.
		/// </summary>
		public Config (int discoveryPort, string wantedServerName) :
			this ()
		{
			DiscoveryPort = discoveryPort;
			WantedServerName = wantedServerName;
			AutoConnect = true;
			DiscoveryMode = true;
		}

		/// <summary>
		/// Unlike the other constructors, this one does not chain to the parameterless one, so
		/// RememberLastConnectedServerAddress stays at its default of false and AutoConnect stays
		/// false.
		/// </summary>
		public Config (int discoveryPort)
		{
			DiscoveryPort = discoveryPort;
			DiscoveryMode = true;
		}

		/// <summary>
		/// DiscoveryMode is set to false explicitly; autoConnect defaults to true when omitted.
		/// </summary>
		public Config (Uri serverAddress, bool autoConnect = true) :
			this ()
		{
			ServerAddress = serverAddress;
			AutoConnect = autoConnect;
			DiscoveryMode = false;
		}

		public bool DiscoveryMode { get; set; }

		public int DiscoveryPort { get; private set; }

		public string WantedServerName { get; private set; }

		public Uri ServerAddress { get; private set; }

		public bool AutoConnect { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to reconnect to the last or to the configured server.
		/// 
		/// When enabled, the SDK prefers the last connected server, as long as the configured server
		/// address has not changed since the last connected server was stored.
		/// 
		/// When disabled, the SDK will ignore the last connected server address and will always connect
		/// to the configured server address.
		/// </summary>
		/// <value><c>true</c> if remember last connected server address; otherwise, <c>false</c>.</value>
		public bool RememberLastConnectedServerAddress { get; set; }

		/// <summary>
		/// Example: the configured address is A and the stored last-connected address is B. If the
		/// stored last-config address equals A, the result is B; if it is C or absent, the result
		/// is A. The result is null whenever there is no current Application, even if an address
		/// was configured.
		/// </summary>
		internal Uri GetMostLikelyServerAddress ()
		{
			if (Xamarin.Forms.Application.Current == null)
				return null;

			if (!RememberLastConnectedServerAddress)
				return ServerAddress;

			object prop;
			if (Xamarin.Forms.Application.Current.Properties.TryGetValue (
				LastConnectedServerAddressKey, out prop)) {

				// The stored value must be a Uri; the cast throws for any other type.
				var lastConnected = (Uri)prop;

				// With no configured address, as in discovery mode, the remembered server is
				// always preferred.
				if (ServerAddress == null)
					return lastConnected;

				bool isSameConfig = false;
				if (Xamarin.Forms.Application.Current.Properties.TryGetValue (
					LastConfigServerAddressKey, out prop)) {

					var lastConfig = (Uri)prop;
					// Uri.Equals compares the two addresses as URIs, not as object references.
					isSameConfig = lastConfig.Equals (ServerAddress);

				}

				return isSameConfig ? lastConnected : ServerAddress;
			}

			return ServerAddress;
		}

		/// <summary>
		/// Stays null until the first successful registration, so the getter below must handle
		/// null.
		/// </summary>
		System.Collections.Generic.HashSet<System.Reflection.Assembly> _knownAssemblies;

		/// <summary>
		/// Gets the known assemblies.
		/// These are the extra assemblies that are used by the SDK to discover types used
		/// in remote UI.
		/// </summary>
		/// <value>The known assemblies.</value>
		public System.Reflection.Assembly[] KnownAssemblies {
			get {
				// A new empty array is returned when nothing was ever registered, so callers never
				// receive null.
				if (_knownAssemblies == null)
					return new System.Reflection.Assembly[] { };
				// Copies the set into a new array, so changes to the returned array do not affect
				// the registered assemblies; the order follows the set's enumeration, which is not
				// guaranteed to be registration order.
				var arr = new System.Reflection.Assembly[_knownAssemblies.Count];
				var index = 0;
				foreach (var item in _knownAssemblies) {
					arr[index] = item;
					index++;
				}
				return arr;
			}
		}

		SwitchStatusPageBehavior _switchStatusPageBehavior;
		public SwitchStatusPageBehavior SwitchToStatusPageBehavior {
			get { return _switchStatusPageBehavior; }
			set { _switchStatusPageBehavior = value; } 
		}

		SwitchBackToPageBehavior _switchBackToPageBehavior;
		public SwitchBackToPageBehavior SwitchBackToPageBehavior {
			get { return _switchBackToPageBehavior; }
			set { _switchBackToPageBehavior = value; } 
		}

		/// <summary>
		/// Registers an extra assembly to the SDK.
		/// This assembly will be used to discover types used in remote UI.
		/// </summary>
		public Config RegisterAssembly (System.Reflection.Assembly assembly) 
		{
			// A null assembly is ignored without error, and the instance is still returned so that
			// chaining continues.
			if (assembly == null)
				return this;
			
			if (_knownAssemblies == null)
				_knownAssemblies = new System.Collections.Generic.HashSet<System.Reflection.Assembly> ();
			
			// Duplicates are skipped, so registering the same assembly through several types keeps
			// one entry.
			if (!_knownAssemblies.Contains (assembly))
				_knownAssemblies.Add (assembly);
			
			return this;
		}

		public Config RegisterAssemblies (System.Reflection.Assembly[] assemblies)
		{
			// A null array is ignored; null elements inside it are skipped one by one by
			// RegisterAssembly.
			if (assemblies == null)
				return this;
			
			for (int i = 0; i < assemblies.Length; i++) {
				RegisterAssembly (assemblies [i]);
			}

			return this;
		}

		public Config RegisterAssemblyFromType<T> ()
		{
			// Registers the assembly that declares T; the multi-type overloads below do the same
			// for each type argument, and two types from one assembly add it only once.
			return RegisterAssembly (typeof(T).GetTypeInfo ().Assembly);
		}

		public Config RegisterAssembliesFromTypes<T1,T2> ()
		{
			return RegisterAssemblies (new System.Reflection.Assembly[] {
				typeof(T1).GetTypeInfo ().Assembly,
				typeof(T2).GetTypeInfo ().Assembly });
		}

		public Config RegisterAssembliesFromTypes<T1,T2,T3> ()
		{
			return RegisterAssemblies (new System.Reflection.Assembly[] {
				typeof(T1).GetTypeInfo ().Assembly,
				typeof(T2).GetTypeInfo ().Assembly,
				typeof(T3).GetTypeInfo ().Assembly });
		}

		public Config RegisterAssembliesFromTypes<T1,T2,T3,T4> ()
		{
			return RegisterAssemblies (new System.Reflection.Assembly[] {
				typeof(T1).GetTypeInfo ().Assembly,
				typeof(T2).GetTypeInfo ().Assembly,
				typeof(T3).GetTypeInfo ().Assembly,
				typeof(T4).GetTypeInfo ().Assembly });
		}

		public Config RegisterAssembliesFromTypes<T1,T2,T3,T4,T5> ()
		{
			return RegisterAssemblies (new System.Reflection.Assembly[] {
				typeof(T1).GetTypeInfo ().Assembly,
				typeof(T2).GetTypeInfo ().Assembly,
				typeof(T3).GetTypeInfo ().Assembly,
				typeof(T4).GetTypeInfo ().Assembly,
				typeof(T5).GetTypeInfo ().Assembly });
		}

		public Config RegisterAssembliesFromTypes<T1,T2,T3,T4,T5,T6> ()
		{
			return RegisterAssemblies (new System.Reflection.Assembly[] {
				typeof(T1).GetTypeInfo ().Assembly,
				typeof(T2).GetTypeInfo ().Assembly,
				typeof(T3).GetTypeInfo ().Assembly,
				typeof(T4).GetTypeInfo ().Assembly,
				typeof(T5).GetTypeInfo ().Assembly,
				typeof(T6).GetTypeInfo ().Assembly });
		}

		public Config RegisterAssembliesFromTypes<T1,T2,T3,T4,T5,T6,T7> ()
		{
			return RegisterAssemblies (new System.Reflection.Assembly[] {
				typeof(T1).GetTypeInfo ().Assembly,
				typeof(T2).GetTypeInfo ().Assembly,
				typeof(T3).GetTypeInfo ().Assembly,
				typeof(T4).GetTypeInfo ().Assembly,
				typeof(T5).GetTypeInfo ().Assembly,
				typeof(T6).GetTypeInfo ().Assembly,
				typeof(T7).GetTypeInfo ().Assembly });
		}

		public Config RegisterAssembliesFromTypes<T1,T2,T3,T4,T5,T6,T7,T8> ()
		{
			return RegisterAssemblies (new System.Reflection.Assembly[] {
				typeof(T1).GetTypeInfo ().Assembly,
				typeof(T2).GetTypeInfo ().Assembly,
				typeof(T3).GetTypeInfo ().Assembly,
				typeof(T4).GetTypeInfo ().Assembly,
				typeof(T5).GetTypeInfo ().Assembly,
				typeof(T6).GetTypeInfo ().Assembly,
				typeof(T7).GetTypeInfo ().Assembly,
				typeof(T8).GetTypeInfo ().Assembly });
		}

		public Config RegisterAssembliesFromTypes<T1,T2,T3,T4,T5,T6,T7,T8,T9> ()
		{
			return RegisterAssemblies (new System.Reflection.Assembly[] {
				typeof(T1).GetTypeInfo ().Assembly,
				typeof(T2).GetTypeInfo ().Assembly,
				typeof(T3).GetTypeInfo ().Assembly,
				typeof(T4).GetTypeInfo ().Assembly,
				typeof(T5).GetTypeInfo ().Assembly,
				typeof(T6).GetTypeInfo ().Assembly,
				typeof(T7).GetTypeInfo ().Assembly,
				typeof(T8).GetTypeInfo ().Assembly,
				typeof(T9).GetTypeInfo ().Assembly });
		}
	}
}
