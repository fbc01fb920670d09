/*
 * Assembly descriptions exchanged in the handshake: the player's assemblies (GAssembly, with a
 * GVersion) and the assemblies whose types the server already knows (GAssemblySupport).
 */
using System;
using System.Linq;

namespace UXDivers.Gorilla
{
	public class GAssembly
	{
		public GAssembly(string name, GVersion version, string fullName)
		{
			this.name = name;
			this.version = version;
			this.fullName = fullName;
		}

		public string name { get; private set; }

		public GVersion version { get; private set; }

		public string fullName { get; private set; }
	}

	/// <summary>
	/// A version, with the other versions (tags) that share its description, and whether it was
	/// only guessed.
	/// </summary>
	public class GVersion
	{
		public GVersion(Version version)
			: this(version.ToString(), null, false)
		{
		}

		public GVersion(string version, string[] tags, bool obsolete)
		{
			this.version = version;
			this.tags = tags;
			this.obsolete = obsolete;
		}

		public string version { get; private set; }

		public string[] tags { get; private set; }

		public bool obsolete { get; private set; }
	}

	public class GAssemblySupport
	{
		public string name { get; set; }

		public string[] versions { get; set; }

		/// <summary>Whether the server knows the types of this version of the assembly.</summary>
		public bool HasVersion(GVersion version)
		{
			return versions != null && versions.Contains(version.version);
		}
	}
}
