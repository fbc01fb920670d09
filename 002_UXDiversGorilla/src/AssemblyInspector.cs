/*
 * Serializes a reflection view of an assembly into JSON text: assembly metadata, then one entry
 * per exported type with its base type, events, content property and declared properties, followed
 * by Forms-only sections, image properties and a namespace table. One InspectorState travels
 * through every step; it hands out the short namespace prefixes used in every "prefix:Name" type
 * name and gathers image properties and per-type restrictions while properties are visited.
 * Because prefixes are created lazily as names are written, the namespaces table must be emitted
 * last, after every type name has been produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

using Xamarin.Forms;

namespace UXDivers.Gorilla
{
	internal static class AssemblyInspector
	{
		/// <summary>
		/// Convenience overload that builds a fresh InspectorState, so prefixes start again from 0
		/// and no earlier image properties or counters carry over.
		/// </summary>
		internal static string ExtractAssembly(Assembly assembly, bool isForms, Func<PropertyInfo, bool> analyzeIfIsImageProperty, Func<Type, PropertyInfo, DataTemplateRestriction> getRestriction, bool compact = false)
		{
			var state = new InspectorState(isForms, analyzeIfIsImageProperty, getRestriction);
			return ExtractAssembly(assembly, state, compact);
		}

		/// <summary>
		/// Keeps the state passed in, so the caller can read its counters (through GetFormsVersion)
		/// or ImageProperties after the JSON is built.
		/// </summary>
		internal static string ExtractAssembly(Assembly assembly, InspectorState state, bool compact = false)
		{
			var outputBuilder = new StringBuilder();

			IOutputFormatter outputFormatter;
			// Compact output drops line breaks and indentation; either formatter appends into the
			// same outputBuilder that is returned at the end.
			if (compact)
				outputFormatter = new CompactOutputFormatter(outputBuilder);
			else
				outputFormatter = new IndentedOutputFormatter(outputBuilder);

			JsonWriter builder = new JsonWriter(outputFormatter);
			builder.StartObject();

			AddAssemblyMetadata(assembly, builder);
			AddTypeInformation(assembly, builder, state);

			if (state.IsFormsAssembly)
			{
				GenerateDeviceStyles(builder);
				GenerateExcludeFromInliningTypes(builder, state);
			}

			// ImageProperties stays null until a property is marked, so the whole array is left
			// out when no image property was found, rather than written empty.
			if (state.ImageProperties != null)
			{
				builder.StartArray("imageProperties");
				foreach (var imageProperty in state.ImageProperties)
				{
					var declaringType = imageProperty.DeclaringType;

					var declaringTypeInfo = declaringType.GetTypeInfo();

					var isVisualElement = FormsFacts.VisualElementTypeInfo.IsAssignableFrom(declaringType.GetTypeInfo());

					builder.StartObject();
					builder.AddValue("type", state.GetFullName(declaringType), true);
					builder.AddValue("property", imageProperty.Name, true);
					// Written unquoted so it becomes a JSON boolean; true only for a property
					// named BackgroundImage that is declared in the Forms core assembly, not for a
					// user type with a property of the same name.
					var isBackground = (imageProperty.Name == "BackgroundImage" && declaringTypeInfo.Assembly == FormsFacts.CoreAssembly) ? "true" : "false";
					builder.AddValue("isBackground", isBackground, false);
					builder.AddValue("isVisualElement", isVisualElement ? "true" : "false", false);
					builder.EndObject();
				}
				builder.EndArray();
			}

			// Each prefix becomes a key; assembly is null for namespaces of the inspected assembly
			// itself and the full assembly name otherwise.
			builder.StartObject("namespaces");
			foreach (var prefixesKeyValue in state.GetPrefixes())
			{
				builder.StartObject(prefixesKeyValue.Prefix);
				builder.AddValue("assembly", prefixesKeyValue.Assembly != assembly ? prefixesKeyValue.AssemblyName : null, true);
				builder.AddValue("namespace", prefixesKeyValue.Namespace, true);
				builder.EndObject();
			}
			builder.EndObject();

			builder.EndObject();

			return outputBuilder.ToString();
		}

		/// <summary>
		/// Writes the types array. Order inside each type object matters: declared properties are
		/// visited first so ProcessProperty can write isImageProperty into the still-open property
		/// object, inherited properties come next, and ProcessType runs last because it writes and
		/// then clears the restrictions the two loops gathered.
		/// </summary>
		private static void AddTypeInformation(Assembly assembly, JsonWriter builder, InspectorState state)
		{
			builder.StartArray("types");

			foreach (Type type in assembly.ExportedTypes)
			{
				TypeInfo typeInfo = type.GetTypeInfo();

				builder.StartObject();

				AddBasicTypeAttributes(type, builder, state);

				if (typeInfo.BaseType != null)
				{
					builder.StartObject("baseType");
					AddBasicTypeAttributes(typeInfo.BaseType, builder, state);
					builder.EndObject();
				}
				else
				{
					builder.AddValue("baseType", null, false);
				}

				builder.AddBoolValue("isInterface", typeInfo.IsInterface);

				builder.StartArray("events");
				IEnumerable<EventInfo> events = typeInfo.DeclaredEvents;

				foreach (EventInfo eventInfo in events)
				{
					if (eventInfo.DeclaringType == type) //don't add inherited events
						builder.AddValue(eventInfo.Name);
				}

				builder.EndArray();
				
				var contentPropertyAttribute = typeInfo.GetCustomAttribute<ContentPropertyAttribute>();

				builder.AddValue("contentProperty", contentPropertyAttribute != null ? contentPropertyAttribute.Name : null, true);

				builder.StartObject("props");
				IEnumerable<PropertyInfo> properties = typeInfo.DeclaredProperties;

				foreach (PropertyInfo propertyInfo in properties)
				{
					builder.StartObject(propertyInfo.Name);

					builder.StartObject("type");
					AddBasicTypeAttributes(propertyInfo.PropertyType, builder, state);
					builder.EndObject();

					state.ProcessProperty(propertyInfo, builder);

					builder.EndObject(); // prop name obj
				}
				builder.EndObject(); // props

				// Only properties whose declaring type differs from this type go through
				// ProcessInheritedProperty; the declared ones were already handled in the props
				// loop above.
				IEnumerable<PropertyInfo> allProperties = type.GetRuntimeProperties();

				foreach (PropertyInfo propertyInfo in allProperties)
				{
					if (propertyInfo.DeclaringType != type)
					{
						state.ProcessInheritedProperty(type, propertyInfo, builder);
					}
				}

				state.ProcessType(type, builder);

				builder.EndObject();
			}
			builder.EndArray();
		}

		/// <summary>
		/// Writes fullName and the generic flags into the object the caller has opened. For a
		/// constructed generic such as List&lt;string&gt;, isGenericInstance is true and
		/// genericArgs holds one object for string, filled by a recursive call; for an open
		/// definition such as List&lt;T&gt;, genericParams lists T with isGenericParameter true.
		/// </summary>
		public static void AddBasicTypeAttributes(Type aType, JsonWriter builder, InspectorState state)
		{
			builder.AddValue("fullName", state.GetFullName(aType), true);
			builder.AddBoolValue("isGenericInstance", aType.IsConstructedGenericType);
			builder.AddBoolValue("isGenericParameter", aType.IsGenericParameter);

			if (aType.IsConstructedGenericType)
			{
				builder.StartArray("genericArgs");

				foreach (Type genType in aType.GenericTypeArguments)
				{
					builder.StartObject();

					builder.AddValue("fullName", state.GetFullName(genType), true);
					AddBasicTypeAttributes(genType, builder, state);

					builder.EndObject();
				}
				builder.EndArray();
			}

			var typeInfo = aType.GetTypeInfo();

			builder.AddBoolValue("isGenericDefinition", typeInfo.IsGenericTypeDefinition);

			if (typeInfo.IsGenericTypeDefinition)
			{
				builder.StartArray("genericParams");

				foreach (Type genType in typeInfo.GenericTypeParameters)
				{
					builder.StartObject();

					builder.AddValue("fullName", state.GetFullName(genType), true);
					AddBasicTypeAttributes(genType, builder, state);

					builder.EndObject();
				}
				builder.EndArray();
			}
		}

		/// <summary>
		/// Only attributes with exactly one constructor argument are read; when an attribute is
		/// absent its key is simply left out of the output.
		/// </summary>
		private static void AddAssemblyMetadata(Assembly assembly, JsonWriter builder)
		{
			builder.AddValue("fullName", assembly.FullName, true);

			foreach (var attribute in assembly.CustomAttributes)
			{
				if (attribute.AttributeType == typeof(AssemblyFileVersionAttribute) && attribute.ConstructorArguments.Count == 1)
				{
					builder.AddValue("fileVersionAttribute", attribute.ConstructorArguments[0].Value.ToString(), true);
				}

				if (attribute.AttributeType == typeof(AssemblyVersionAttribute) && attribute.ConstructorArguments.Count == 1)
				{
					builder.AddValue("versionAttribute", attribute.ConstructorArguments[0].Value.ToString(), true);
				}
			}
		}

		/// <summary>
		/// There are some types that needs to be excluded from inlining no matter what, lets add the list in the result
		/// </summary>
		/// <param name="builder">Builder.</param>
		/// <param name="state">Current InspectorState state.</param>
		public static void GenerateExcludeFromInliningTypes(JsonWriter builder, InspectorState state)
		{
			var types = new[] { typeof(ResourceDictionary), typeof(Style), typeof(DataTemplate) };
			builder.StartArray("excludeInline");
			foreach (var type in types) {
				builder.StartObject();
				AddBasicTypeAttributes(type, builder, state);
				builder.EndObject();
			}
			builder.EndArray();
		}

		private static void GenerateDeviceStyles(JsonWriter builder)
		{
			builder.StartArray("deviceStyles");

			// Only the field names are written, as bare strings in the deviceStyles array, not the
			// field values.
			var fields = typeof(Device.Styles).GetTypeInfo().DeclaredFields;

			foreach (var field in fields)
			{
				if (!field.Name.EndsWith("Key")) //ingore keys e.g TitleStyleKey - to reduce output
				{
					builder.AddValue(field.Name);
				}
			}

			builder.EndArray();
		}
	}
}
