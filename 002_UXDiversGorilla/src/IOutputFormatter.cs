/*
 * Builds text output with adjustable indentation; each method returns an IOutputFormatter, so
 * calls can be chained.
 */
namespace UXDivers.Gorilla
{
    public interface IOutputFormatter
    {
        IOutputFormatter Append(char value);
        IOutputFormatter Append(string value);
        IOutputFormatter AppendLine(string value);
        IOutputFormatter AppendLine();
        IOutputFormatter IncrementIndent();
        IOutputFormatter DecrementIndent();
    }
}
