/*
 * Abstract base for rules about what a data template may produce.
 */
namespace UXDivers.Gorilla
{
	public abstract class DataTemplateRestriction
	{
		protected DataTemplateRestriction ()
		{
		}
	}
}
