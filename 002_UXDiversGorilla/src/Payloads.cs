/*
 * The payloads of the server's messages and of GET /api/target/output, with the JSON names of the
 * wire format. PayloadBase carries the issues and the ids that tell stale issues apart.
 */
namespace UXDivers.Gorilla
{
	public class PayloadBase
	{
		public Issue[] errors { get; set; }

		public Issue[] warnings { get; set; }

		public string[] processedFiles { get; set; } = new string[0];

		public string serverStartTime { get; set; }

		public int targetId { get; set; }

		public int sampleDataId { get; set; }

		public int issuesCount { get; set; }

		public bool statusOk { get; set; }
	}

	/// <summary>
	/// targetChanged: another file became the target.
	/// </summary>
	public class ChangePayload : PayloadBase
	{
		public string name { get; set; }

		public string path { get; set; }

		public string project { get; set; }
	}

	/// <summary>
	/// targetUpdated: the target's XAML, sample data (JSON) and options (JSON), each with whether it
	/// changed, and the preconditions to check first.
	/// </summary>
	public class UpdatePayload : PayloadBase
	{
		public string xaml { get; set; }

		public string data { get; set; }

		public bool dataAffected { get; set; }

		public string options { get; set; }

		public bool optionsAffected { get; set; }

		public Precondition[] pre { get; set; }
	}

	/// <summary>
	/// The current target at once: which file it is and its content.
	/// </summary>
	public class CombinedPayload : UpdatePayload
	{
		public string name { get; set; }

		public string path { get; set; }

		public string project { get; set; }
	}

	/// <summary>
	/// A check made before the target is built: an issue that makes it fail at once, or a XAML
	/// whose resource TestObject must be of a type (and, for derived types, have a property set).
	/// </summary>
	public class Precondition
	{
		public Issue mustFail { get; set; }

		public string xaml { get; set; }

		public TypeCheck typeCheck { get; set; }

		public DerivedTypeCheck[] derivedTypeChecks { get; set; }

		public string absolutePath { get; set; }

		public string fileName { get; set; }
	}

	public class TypeCheck
	{
		public string assembly { get; set; }

		public string typeName { get; set; }

		public override string ToString()
		{
			return typeName + ", " + assembly;
		}
	}

	public class DerivedTypeCheck
	{
		public TypeCheck derivedType { get; set; }

		public string notEmptyPropertyName { get; set; }
	}

	/// <summary>
	/// How the target is shown.
	/// </summary>
	public class Options
	{
		public bool withinNavigationPage { get; set; }
	}
}
