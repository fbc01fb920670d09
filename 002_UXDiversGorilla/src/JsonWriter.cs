/*
 * Writes JSON incrementally through an IOutputFormatter, tracking open containers on a stack of
 * ParentData. Each container's ItemCount decides whether the next member needs a leading comma;
 * because ParentData is a class, incrementing the peeked entry updates the stack in place. Callers
 * must balance every Start with the matching End.
 */
using System.Collections.Generic;
using System.Text;

namespace UXDivers.Gorilla
{
	internal class JsonWriter
	{
		private readonly IOutputFormatter _outputFormatter;
		private Stack<ParentData> _isObjectStack;

		public JsonWriter(StringBuilder builder)
			: this(new IndentedOutputFormatter(builder))
		{
		}

		public JsonWriter(IOutputFormatter outputFormatter)
		{
			_outputFormatter = outputFormatter;
			_isObjectStack = new Stack<ParentData>();
		}

		public void StartObject()
		{
			StartObject(null);
		}

		/// <summary>
		/// In an object the name becomes the key; in an array it is ignored. The first member of an
		/// array starts on a new line, and later members of either kind get a comma and line break
		/// first, e.g. after one value in an object, StartObject("type") writes a comma, a line
		/// break, then "type": {.
		/// </summary>
		public void StartObject(string name)
		{
			if (_isObjectStack.Count == 0)
			{
				_outputFormatter.Append("{");
				_outputFormatter.IncrementIndent();
			}
			else
			{
				ParentData parentData = _isObjectStack.Peek();

				if (parentData.ItemCount > 0)
				{
					_outputFormatter.Append(',').AppendLine();
				}
				else if (parentData.IsArray)
				{
					_outputFormatter.AppendLine();
				}

				if (parentData.IsArray)
				{
					_outputFormatter.Append("{");
					_outputFormatter.IncrementIndent();
				}
				else
				{
					_outputFormatter.Append('"').Append(name).Append('"').Append(": {");
					_outputFormatter.IncrementIndent();
				}

				parentData.ItemCount++;
			}

			_outputFormatter.AppendLine();
			_isObjectStack.Push(new ParentData(true));
		}

		public void EndObject()
		{
			_isObjectStack.Pop();
			_outputFormatter.DecrementIndent();
			_outputFormatter.AppendLine().Append("}");
		}

		public void StartArray()
		{
			StartArray(null);
		}

		public void StartArray(string name)
		{
			if (_isObjectStack.Count == 0)
			{
				_outputFormatter.AppendLine("[");
				_outputFormatter.IncrementIndent();
			}
			else
			{
				ParentData parentData = _isObjectStack.Peek();

				if (parentData.ItemCount > 0)
				{
					_outputFormatter.Append(',').AppendLine();
				}
				else if (parentData.IsArray)
				{
					_outputFormatter.AppendLine();
				}

				if (parentData.IsObject)
				{
					_outputFormatter.Append('"').Append(name).Append('"').Append(": ");
				}
				_outputFormatter.Append("[");
				_outputFormatter.IncrementIndent();

				parentData.ItemCount++;
			}

			_isObjectStack.Push(new ParentData(false));
		}

		/// <summary>
		/// No line break is added before the closing bracket, so it follows the last item on the
		/// same line.
		/// </summary>
		public void EndArray()
		{
			_isObjectStack.Pop();
			_outputFormatter.DecrementIndent();
			_outputFormatter.Append("]");
		}

		private bool WithinArray
		{
			get { return _isObjectStack.Peek().IsArray; }
		}

		public void AddValue(string value)
		{
			AddValue(null, value);
		}

		/// <summary>
		/// Inside an array the name is dropped. A null value is written as bare null even when
		/// quotes were requested; AddBoolValue and AddIntValue pass false so that "isInterface":
		/// true stays a JSON boolean. The value text is appended as given.
		/// </summary>
		public void AddValue(string name, string value, bool valueRequiresQuotes = true)
		{
			ParentData parentData = _isObjectStack.Peek();
			if (parentData.ItemCount > 0)
			{
				_outputFormatter.Append(',').AppendLine();
			}
			else if (parentData.IsArray)
			{
				_outputFormatter.AppendLine();
			}

			if (parentData.IsObject)
			{
				_outputFormatter.Append('"').Append(name).Append('"').Append(": ");
			}

			if (value == null)
			{
				_outputFormatter.Append("null");
			}
			else
			{
				if (valueRequiresQuotes)
				{
					_outputFormatter.Append('"');
				}
				_outputFormatter.Append(value);
				if (valueRequiresQuotes)
				{
					_outputFormatter.Append('"');
				}
			}

			parentData.ItemCount++;
		}

		public void AddIntValue(string name, int value)
		{
			AddValue(name, value.ToString(), false);
		}

		public void AddBoolValue(string name, bool value)
		{
			AddValue(name, value ? "true" : "false", false);
		}

	}

	/// <summary>
	/// One entry per open container; IsArray is simply the negation of IsObject.
	/// </summary>
	internal class ParentData
	{
		public ParentData(bool isObject)
		{
			IsObject = isObject;
		}

		public bool IsObject { get; private set; }

		public bool IsArray { get { return !IsObject; } }

		public int ItemCount { get; set; }
	}
}
