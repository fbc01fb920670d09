/*
 * Compile-time string constants for the assembly's identity, version numbers and build
 * configuration.
 */
namespace UXDivers.Gorilla
{
	static class AssemblyGlobal
	{
		public const string Company = "UXDivers";
		public const string ProductLine = "Gorilla Player";
		public const string Year = "2016";
		public const string VersionBase = "0.9.1.2";
		public const string AssemblyVersion = "0.9.1.2";
		public const string Copyright = "UXDivers - 2016";
		public const string Configuration = "Release";
	}
}
