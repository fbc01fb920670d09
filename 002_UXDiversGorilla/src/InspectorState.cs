/*
 * Holds what one assembly extraction shares: a namespace-prefix table, the image properties found,
 * property restrictions gathered for the type currently being written, and counters of types,
 * properties and methods. AssemblyInspector calls ProcessProperty and ProcessInheritedProperty for
 * a type's properties and then ProcessType, which writes and clears the gathered restrictions. The
 * counters feed GetFormsVersion; method counts are only taken when the inspected assembly is
 * Forms.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UXDivers.Gorilla
{
	internal class InspectorState
	{
		private readonly Func<PropertyInfo, bool> _analyzeIfIsImageProperty;
		/// <summary>
		/// Keyed by assembly, then by namespace, giving the prefix; the same namespace name in two
		/// assemblies gets two different prefixes.
		/// </summary>
		private readonly Dictionary<Assembly, Dictionary<string, string>> _namespacePrefixes;
		private readonly Func<Type, PropertyInfo, DataTemplateRestriction> _getRestriction;
		Dictionary<PropertyInfo, DataTemplateRestriction> _propertyRestrictions;

		/// <summary>
		/// Single counter shared by all assemblies, so every prefix is unique across the whole
		/// table.
		/// </summary>
		uint _nextName;

		int _typeCount = 0;
		int _propertyCount = 0;
		int _inheritedPropertyCount = 0;
		int _methodCount = 0;
		int _inheritedMethodCount = 0;

		internal InspectorState(bool isFormsAssembly, Func<PropertyInfo, bool> analyzeIfIsImageProperty, Func<Type, PropertyInfo, DataTemplateRestriction> getRestriction)
		{
			IsFormsAssembly = isFormsAssembly;
			_analyzeIfIsImageProperty = analyzeIfIsImageProperty;
			_getRestriction = getRestriction;

			//main dictionary with key Assembly and value of a namespace <-> prefix dictionary
			_namespacePrefixes = new Dictionary<Assembly, Dictionary<string, string>>();
		}

		internal bool IsFormsAssembly { get; }

		internal List<PropertyInfo> ImageProperties { get; private set; }

		internal string GetNamespacePrefix(Type type)
		{
			return GetNamespacePrefix(type.GetTypeInfo().Assembly, type.Namespace); 
		}

		internal string GetFullName(Type type)
		{
			var fullName = GetNamespacePrefix(type);

			return fullName + ":" + type.Name;
		}

		/// <summary>
		/// A null namespace is stored under the empty string. Prefixes are the counter in decimal:
		/// the first namespace seen gets "0", a second one "1", and asking again for the first
		/// returns "0" without advancing the counter.
		/// </summary>
		internal string GetNamespacePrefix(Assembly assembly, string @namespace)
		{
			string namespacePrefix = null;

			if (@namespace == null)
			{
				@namespace = String.Empty;
			}

			Dictionary<string, string> assemblyNamespaceTable;
			if (!_namespacePrefixes.TryGetValue(assembly, out assemblyNamespaceTable))
			{
				assemblyNamespaceTable = new Dictionary<string, string>();
				_namespacePrefixes.Add(assembly, assemblyNamespaceTable);
			}
			else
			{
				assemblyNamespaceTable.TryGetValue(@namespace, out namespacePrefix);
			}

			if (namespacePrefix == null)
			{
				namespacePrefix = _nextName.ToString();
				_nextName++;
				assemblyNamespaceTable.Add(@namespace, namespacePrefix);
			}

			return namespacePrefix;
		}

		internal IEnumerable<NamespaceDefinition> GetPrefixes()
		{
			foreach (var assemblyPair in _namespacePrefixes)
			{
				foreach (var namespacePair in assemblyPair.Value)
				{
					yield return new NamespaceDefinition(namespacePair.Value, assemblyPair.Key, namespacePair.Key);
				}
			}
		}

		/// <summary>
		/// Counts the type, then, if any restrictions were recorded for this type's properties,
		/// writes them as a dataTemplatePropRestrictions object keyed by property name into the
		/// still-open type object. Only the two known restriction kinds are accepted; any other
		/// kind throws GorillaCriticalException.
		/// </summary>
		internal void ProcessType(Type type, JsonWriter builder)
		{
			_typeCount++;

			if (IsFormsAssembly)
			{
				CalculateMethodMetrics(type);
			}

			if (_propertyRestrictions != null && _propertyRestrictions.Count > 0)
			{
				builder.StartObject("dataTemplatePropRestrictions");
				foreach (var item in _propertyRestrictions)
				{
					var property = item.Key;
					var restriction = item.Value;
					builder.StartObject(property.Name);

					//check object type T
					var typeRestriction = restriction as DataTemplateSpecificTypeRestriction;
					if (typeRestriction != null)
					{
						builder.StartObject("type");
						AssemblyInspector.AddBasicTypeAttributes(typeRestriction.ContentExpectedType, builder, this);
						builder.EndObject();
						ProcessSubtypeRestrictions(typeRestriction.ContentRestrictions, builder);
						builder.EndObject();
					}
					else
					{
						//check generic type T
						var genericRestriction = restriction as DataTemplateGenericTypeRestriction;
						if (genericRestriction != null)
						{
							// A generic restriction carries the index of the type's generic
							// parameter instead of a type object.
							builder.AddIntValue("genericParameterIndex", genericRestriction.GenericParameterIndex);
							ProcessSubtypeRestrictions(genericRestriction.ContentRestrictions, builder);
							builder.EndObject();
						}
						else
							throw new GorillaCriticalException(string.Format("Unknown restriction type '{0}'.", restriction.GetType().FullName));
					}
				}

				builder.EndObject();

				//clear for next type check
				_propertyRestrictions.Clear();
			}
		}

		/// <summary>
		/// Writes nothing when restrictions is null, so the subtypes key is absent; an empty array
		/// still writes "subtypes": [].
		/// </summary>
		internal void ProcessSubtypeRestrictions(SubtypeRestriction[] restrictions, JsonWriter builder)
		{
			if (restrictions == null)
				return;

			builder.StartArray("subtypes");

			for (int i = 0; i < restrictions.Length; i++)
			{
				// if it is an empty property check
				var emptyPropertyRestriction = restrictions[i] as SubtypeCheckNonEmptyPropertyRestriction;
				if (emptyPropertyRestriction != null)
				{
					builder.StartObject();

					builder.StartObject("whenType");
					AssemblyInspector.AddBasicTypeAttributes(emptyPropertyRestriction.WhenIsOfType, builder, this);
					builder.EndObject();

					builder.AddValue("notEmptyPropertyCheck", emptyPropertyRestriction.PropertyName);
					builder.EndObject();
				}
				else
					throw new GorillaCriticalException(string.Format("Unknown subtype restriction type '{0}'.", restrictions[i].GetType().FullName));
			}

			builder.EndArray();

		}

		/// <summary>
		/// Called inside the open property object. Image status comes from the callback first;
		/// outside Forms the property's attributes are also scanned by type name, so any attribute
		/// whose name starts with GorillaImageProperty counts, whatever its namespace.
		/// </summary>
		internal void ProcessProperty(PropertyInfo property, JsonWriter builder)
		{
			_propertyCount++;

			bool hasImageAttribute = _analyzeIfIsImageProperty != null && _analyzeIfIsImageProperty(property);

			//if Gorilla is used elsewhere also discover it's attributes
			if (!hasImageAttribute && !IsFormsAssembly)
			{
				foreach (var attribute in property.CustomAttributes)
				{
					if (attribute.AttributeType.Name.StartsWith("GorillaImageProperty"))
					{
						hasImageAttribute = true;
						break;
					}
				}

			}

			//mark image properties
			if (hasImageAttribute)
			{
				MarkImageProperty(property, builder);
			}

			//check for restrictions
			if (_getRestriction != null)
			{
				// Restrictions are looked up against the declaring type; Add throws if the same
				// PropertyInfo is recorded twice before ProcessType clears the table.
				var restriction = _getRestriction(property.DeclaringType, property);
				if (restriction != null)
				{
					if (_propertyRestrictions == null)
						_propertyRestrictions = new Dictionary<PropertyInfo, DataTemplateRestriction>();
					_propertyRestrictions.Add(property, restriction);
				}
			}
		}

		internal void ProcessInheritedProperty(Type type, PropertyInfo property, JsonWriter builder)
		{
			_inheritedPropertyCount++;

			//check for restrictions
			if (_getRestriction != null)
			{
				// Unlike ProcessProperty, the inspected type is passed rather than the declaring
				// one, so a restriction can apply to a property only when seen through a given
				// derived type. Inherited properties are never marked as image properties.
				var restriction = _getRestriction(type, property);
				if (restriction != null)
				{
					if (_propertyRestrictions == null)
						_propertyRestrictions = new Dictionary<PropertyInfo, DataTemplateRestriction>();

					_propertyRestrictions.Add(property, restriction);
				}
			}

		}

		private void MarkImageProperty(PropertyInfo property, JsonWriter builder)
		{
			builder.AddBoolValue("isImageProperty", true);

			if (ImageProperties == null)
			{
				ImageProperties = new List<PropertyInfo>();
			}

			ImageProperties.Add(property);
		}

		/// <summary>
		/// GetRuntimeMethods includes inherited methods; each one counts as declared only when its
		/// DeclaringType is exactly this type.
		/// </summary>
		private void CalculateMethodMetrics(Type type)
		{
			var methods = type.GetRuntimeMethods();
			foreach (var method in methods)
			{
				if (method.DeclaringType == type)
				{
					_methodCount++;
				}
				else
				{
					_inheritedMethodCount++;
				}
			}
		}

		/// <summary>
		/// Hands the five counters to FormsVersionDetector, so the result is meaningful only after
		/// the types have been processed.
		/// </summary>
		internal string[] GetFormsVersion(out bool exactMatch)
		{
			return FormsVersionDetector.GetFormsVersion(
				_typeCount,
				_propertyCount,
				_inheritedPropertyCount,
				_methodCount,
				_inheritedMethodCount,
				out exactMatch
			);
		}

		internal struct NamespaceDefinition
		{
			public NamespaceDefinition(string prefix, Assembly assembly, string @namespace) : this()
			{
				this.Prefix = prefix;
				this.Assembly = assembly;
				this.Namespace = @namespace;
			}

			public string Prefix { get; }

			/// <summary>
			/// Read from the Assembly, so it is the full display name rather than a short name.
			/// </summary>
			public string AssemblyName
			{
				get { return Assembly.FullName; }
			}

			public Assembly Assembly { get; }

			public string Namespace { get; }
		}
	}
}
