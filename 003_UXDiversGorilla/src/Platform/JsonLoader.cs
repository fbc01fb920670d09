/*
 * Turns sample data (JSON) into the object that a previewed page binds to. Bindings read CLR
 * properties, so each JSON object becomes an instance of a type made at run time with one
 * property per member (types are cached by their member names); arrays become lists and other
 * values their plain .NET value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Newtonsoft.Json.Linq;

[assembly: Xamarin.Forms.Dependency(typeof(UXDivers.Gorilla.Platform.JsonLoader))]
namespace UXDivers.Gorilla.Platform
{
	/// <summary>
	/// The assembly attribute above registers it with DependencyService; all its state is static
	/// and shared.
	/// </summary>
	public class JsonLoader : IJsonLoader
	{
		/// <summary>
		/// One run-only dynamic module holds every generated type until the process ends.
		/// </summary>
		static readonly ModuleBuilder _module = AssemblyBuilder
			.DefineDynamicAssembly (new AssemblyName ("SampleData"), AssemblyBuilderAccess.Run)
			.DefineDynamicModule ("SampleData");
		/// <summary>
		/// Keyed by member names in document order, so {a,b} and {b,a} get two types; guarded by
		/// locking the dictionary itself.
		/// </summary>
		static readonly Dictionary<string, Type> _types = new Dictionary<string, Type> ();

		public object LoadObjectAndGetProperty(string json, string propertyName)
		{
			// JObject.Parse throws if the text is not a JSON object; a missing property gives
			// null.
			var token = JObject.Parse (json) [propertyName];
			return token == null ? null : Convert (token);
		}

		static object Convert(JToken token)
		{
			switch (token.Type) {
				case JTokenType.Object:
					var members = ((JObject)token).Properties ().ToList ();
					var type = TypeFor (members.Select (m => m.Name).ToArray ());
					var instance = Activator.CreateInstance (type);
					foreach (var member in members) {
						// Values are converted recursively, so nested objects and arrays become
						// instances and lists too.
						type.GetProperty (member.Name).SetValue (instance, Convert (member.Value));
					}
					return instance;
				case JTokenType.Array:
					return token.Select (Convert).ToList ();
				default:
					// Other tokens are JValue: numbers, strings, booleans, and null for JSON null,
					// as Json.NET parsed them.
					return ((JValue)token).Value;
			}
		}

		static Type TypeFor(string[] names)
		{
			// E.g. members title and count give the key title,count.
			var key = string.Join (",", names);
			lock (_types) {
				Type type;
				if (_types.TryGetValue (key, out type)) {
					return type;
				}
				// The count grows by one per type under this lock, so names run SampleData0,
				// SampleData1 and on.
				var builder = _module.DefineType ("SampleData" + _types.Count, TypeAttributes.Public | TypeAttributes.Class);
				foreach (var name in names) {
					var field = builder.DefineField ("_" + name, typeof(object), FieldAttributes.Private);
					var property = builder.DefineProperty (name, PropertyAttributes.None, typeof(object), null);
					var access = MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig;

					var getter = builder.DefineMethod ("get_" + name, access, typeof(object), Type.EmptyTypes);
					var il = getter.GetILGenerator ();
					// The getter loads this, reads the backing field and returns it.
					il.Emit (OpCodes.Ldarg_0);
					il.Emit (OpCodes.Ldfld, field);
					il.Emit (OpCodes.Ret);
					property.SetGetMethod (getter);

					var setter = builder.DefineMethod ("set_" + name, access, null, new[] { typeof(object) });
					il = setter.GetILGenerator ();
					// The setter loads this and the value and stores the value in the field.
					il.Emit (OpCodes.Ldarg_0);
					il.Emit (OpCodes.Ldarg_1);
					il.Emit (OpCodes.Stfld, field);
					il.Emit (OpCodes.Ret);
					property.SetSetMethod (setter);
				}
				// Finishes the type; after this it can be created but takes no more members.
				type = builder.CreateTypeInfo ().AsType ();
				_types.Add (key, type);
				return type;
			}
		}
	}
}
