/*
 * An issue (error or warning) as the server sends it, or as the player records it while building
 * a preview. Field names are the JSON names of the wire format.
 */
namespace UXDivers.Gorilla
{
	public class Issue
	{
		public string summary { get; set; }

		public string message { get; set; }

		public string area { get; set; }

		public string scope { get; set; }

		public int targetId { get; set; }

		public int sampleDataId { get; set; }

		public string serverStartTime { get; set; }

		public Position position { get; set; }
	}

	/// <summary>
	/// Where an issue lies.
	/// </summary>
	public class Position
	{
		public string file { get; set; }
	}
}
