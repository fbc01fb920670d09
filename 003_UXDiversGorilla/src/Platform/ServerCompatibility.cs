namespace UXDivers.Gorilla.Platform
{
	/// <summary>
	/// Use to specify compatibility with the server that current build of the SDK
	/// </summary>
	internal static class ServerCompatibility
	{
		/// <summary>
		/// IMPORTANT: list all SDK versions that are known to be compatible with the specified serverVersion
		/// This version is always considered to be compatible
		/// </summary>
		private static string[] SDKCompatibility = new string[] {
			// 0.9
			"0.9.0.0",
			"0.9.0.2",
			"0.9.0.3",
			"0.9.0.4",
			"0.9.0.5",
			"0.9.0.6",
			"0.9.0.7",
			"0.9.0.8",
			"0.9.0.9",
			"0.9.1.0",
			"0.9.1.1",
			"0.9.1.2",
		};

		internal static bool IsCompatible(string serverVersion, string[] compatibleSdkVersions)
		{
			string selfVersion = SdkProtocolSupport.SdkVersion;
			if(selfVersion == serverVersion)
			{
				return true;
			}

			// check in passed versions which have priority over the builtin ones
			if(compatibleSdkVersions != null)
			{
				for(int i = 0; i < compatibleSdkVersions.Length; ++i)
				{
					if(selfVersion == compatibleSdkVersions[i])
					{
						return true;
					}

				}
			}


			for(int i = 0; i < SDKCompatibility.Length; ++i)
			{
				if(serverVersion == SDKCompatibility[i])
				{
					return true;
				}
			}

			return false;
		}
	}
}
