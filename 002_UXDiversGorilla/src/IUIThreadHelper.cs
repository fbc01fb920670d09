namespace UXDivers.Gorilla
{
	/// <summary>
	/// Helper to know if a certain thread os the UI Thread.
	/// </summary>
	public interface IUIThreadHelper
	{
		bool IsUIThread ();
	}
}
