/*
 * Lays out JsonWriter output with two spaces per indentation level, inserting the indent lazily
 * when the first text of a line is appended.
 */
using System.Text;

namespace UXDivers.Gorilla
{
	internal class IndentedOutputFormatter : IOutputFormatter
	{
		private readonly StringBuilder _builder;
		private int _indentationLevel;
		/// <summary>
		/// Starts true so the very first append is indented; because the indent is added only then,
		/// an increment or decrement between a line break and the next text already affects that
		/// line, e.g. level 2 gives four spaces.
		/// </summary>
		private bool _beginningOfLine = true;
		private const string IndentationChunk = "  ";

		public IndentedOutputFormatter(StringBuilder builder)
		{
			_builder = builder;
		}

		public IOutputFormatter Append(char value)
		{
			if (_beginningOfLine)
			{
				Indent();
			}

			_builder.Append(value);
			_beginningOfLine = false;
			return this;
		}

		public IOutputFormatter Append(string value)
		{
			if (_beginningOfLine)
			{
				Indent();
			}

			_builder.Append(value);
			_beginningOfLine = false;
			return this;
		}

		public IOutputFormatter AppendLine(string value)
		{
			if (_beginningOfLine)
			{
				Indent();
			}

			_builder.AppendLine(value);
			_beginningOfLine = true;
			return this;
		}

		public IOutputFormatter AppendLine()
		{
			_builder.AppendLine();
			_beginningOfLine = true;
			return this;
		}

		public IOutputFormatter IncrementIndent()
		{
			_indentationLevel++;
			return this;
		}

		public IOutputFormatter DecrementIndent()
		{
			_indentationLevel--;
			return this;
		}

		private void Indent()
		{
			for (int i = 0; i < _indentationLevel; i++)
			{
				_builder.Append(IndentationChunk);
			}
		}
	}
}
