/*
 * Classifies the current build by the calling assembly's name and keeps the result in the static
 * Usage property. Until Initialize runs, Usage holds the enum default, Unknown.
 */
using System;
using System.Reflection;

namespace UXDivers.Gorilla.Platform
{
	/// <summary>
	/// Checks what is the usage of the SDK in this particular build
	/// </summary>
	internal static class SdkUsageHelper
	{
		private const string PlayerAssemblyName = "UXDivers.Gorilla.Player.Droid";
		private const string PlayerStoreAssemblyName = "UXDivers.Gorilla.Store.Droid";

		internal static SdkUsage Usage { get; private set; }

		internal static void Initialize(Assembly callingAssembly, Config config)
		{
			// Reset first, so a null assembly or any exception leaves Usage as Unknown.
			Usage = SdkUsage.Unknown;
			try
			{
				if(callingAssembly != null)
				{
					AssemblyName callingAssemblyName = callingAssembly.GetName();

					if(callingAssemblyName.Name == PlayerAssemblyName)
					{
						// A Player build whose config lists two known assemblies gives
						// PlayerModified. A null config or an empty list gives Player.
						Usage = (config == null || config.KnownAssemblies.Length == 0)? SdkUsage.Player : SdkUsage.PlayerModified;
					}
					else if(callingAssemblyName.Name == PlayerStoreAssemblyName)
					{
						Usage = SdkUsage.Store;
					}
					else
					{
						Usage = SdkUsage.Sdk;
					}
				}
			}
			catch(Exception)
			{

			}
		}
	}
}
