using System.Collections.Generic;
using System.Text;

namespace UXDivers.Gorilla
{
	internal class JsonWriter
	{
		private readonly IOutputFormatter _outputFormetter;
		private Stack<ParentData> _isObjectStack;

		public JsonWriter(StringBuilder builder)
			: this(new IndentedOutputFormatter(builder))
		{
		}

		public JsonWriter(IOutputFormatter outputFormetter)
		{
			_outputFormetter = outputFormetter;
			_isObjectStack = new Stack<ParentData>();
		}

		public void StartObject()
		{
			StartObject(null);
		}

		public void StartObject(string name)
		{
			if (_isObjectStack.Count == 0)
			{
				_outputFormetter.Append("{");
				_outputFormetter.IncrementIndent();
			}
			else
			{
				ParentData parentData = _isObjectStack.Peek();

				if (parentData.ItemCount > 0)
				{
					_outputFormetter.Append(',').AppendLine();
				}
				else if (parentData.IsArray)
				{
					_outputFormetter.AppendLine();
				}

				if (parentData.IsArray)
				{
					_outputFormetter.Append("{");
					_outputFormetter.IncrementIndent();
				}
				else
				{
					_outputFormetter.Append('"').Append(name).Append('"').Append(": {");
					_outputFormetter.IncrementIndent();
				}

				parentData.ItemCount++;
			}

			_outputFormetter.AppendLine();
			_isObjectStack.Push(new ParentData(true));
		}

		public void EndObject()
		{
			_isObjectStack.Pop();
			_outputFormetter.DecrementIndent();
			_outputFormetter.AppendLine().Append("}");
		}

		public void StartArray()
		{
			StartArray(null);
		}

		public void StartArray(string name)
		{
			if (_isObjectStack.Count == 0)
			{
				_outputFormetter.AppendLine("[");
				_outputFormetter.IncrementIndent();
			}
			else
			{
				ParentData parentData = _isObjectStack.Peek();

				if (parentData.ItemCount > 0)
				{
					_outputFormetter.Append(',').AppendLine();
				}
				else if (parentData.IsArray)
				{
					_outputFormetter.AppendLine();
				}

				if (parentData.IsObject)
				{
					_outputFormetter.Append('"').Append(name).Append('"').Append(": ");
				}
				_outputFormetter.Append("[");
				_outputFormetter.IncrementIndent();

				parentData.ItemCount++;
			}

			_isObjectStack.Push(new ParentData(false));
		}

		public void EndArray()
		{
			_isObjectStack.Pop();
			_outputFormetter.DecrementIndent();
			_outputFormetter.Append("]");
		}

		private bool WithinArray
		{
			get { return _isObjectStack.Peek().IsArray; }
		}

		public void AddValue(string value)
		{
			AddValue(null, value);
		}

		public void AddValue(string name, string value, bool valueRequiresQuotes = true)
		{
			ParentData parentData = _isObjectStack.Peek();
			if (parentData.ItemCount > 0)
			{
				_outputFormetter.Append(',').AppendLine();
			}
			else if (parentData.IsArray)
			{
				_outputFormetter.AppendLine();
			}

			if (parentData.IsObject)
			{
				_outputFormetter.Append('"').Append(name).Append('"').Append(": ");
			}

			if (value == null)
			{
				_outputFormetter.Append("null");
			}
			else
			{
				if (valueRequiresQuotes)
				{
					_outputFormetter.Append('"');
				}
				_outputFormetter.Append(value);
				if (valueRequiresQuotes)
				{
					_outputFormetter.Append('"');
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
