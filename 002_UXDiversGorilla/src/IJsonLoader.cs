namespace UXDivers.Gorilla
{
	/// <summary>
	/// Provides API to turn the sample data's JSON into the object that pages bind to.
	/// </summary>
	public interface IJsonLoader
	{
		object LoadObjectAndGetProperty(string json, string propertyName);
	}
}
