/*
 * Implements IOutputFormatter with no layout: text is appended as is, AppendLine never adds a line
 * break and the indentation calls do nothing, so JsonWriter produces single-line JSON.
 */
using System.Text;

namespace UXDivers.Gorilla
{
	internal class CompactOutputFormatter : IOutputFormatter
	{
		private readonly StringBuilder _builder;

		public CompactOutputFormatter(StringBuilder builder)
		{
			_builder = builder;
		}

		public IOutputFormatter Append(char value)
		{
			_builder.Append(value);
			return this;
		}

		public IOutputFormatter Append(string value)
		{
			_builder.Append(value);
			return this;
		}

		public IOutputFormatter AppendLine(string value)
		{
			_builder.Append(value);
			return this;
		}

		public IOutputFormatter AppendLine()
		{
			return this;
		}

		public IOutputFormatter IncrementIndent()
		{
			return this;
		}

		public IOutputFormatter DecrementIndent()
		{
			return this;
		}
	}
}
