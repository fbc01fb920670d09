/*
 * Turns a XAML string into a live Page. BuildXamlPage reads only the root element to work out its
 * CLR type, including namespace, assembly and any x:TypeArguments. CreatePage creates that type by
 * reflection and hands the instance, together with the whole XAML, to an IXamlLoader obtained from
 * the DependencyService; a root that is not a Page is wrapped in a ContentPage. Problems with the
 * root element are added to payload.errors and make the result null, while type-loading failures
 * throw.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using Xamarin.Forms;
using System.Collections.Generic;

namespace UXDivers.Gorilla
{
	class PageBuilder
	{
		private readonly IXamlLoader _xamlLoader;

		public PageBuilder ()
		{
			// The loader is resolved once in the constructor, so a missing platform registration
			// fails before any XAML is processed.
			_xamlLoader = DependencyService.Get<IXamlLoader> ();

			if (_xamlLoader == null)
				throw new GorillaCriticalException (string.Format (SR.PlatformSpecificServiceNotFound, "XamlLoader"));
		}

		internal Page BuildXamlPage (string xaml, PayloadBase payload)
		{
			// MoveToContent skips the XML declaration, whitespace and comments to reach the first
			// element.
			using (var reader = XmlReader.Create (new StringReader (xaml))) {
				if (reader.MoveToContent () == XmlNodeType.Element) {
					TypeInfo rootType = GetRootType (reader, payload);

					if (rootType != null) {
						return CreatePage (rootType, xaml);
					}
				} else {
					// Reached when the text has no root element, for example text-only or empty
					// content.
					payload.errors = Coordinator.AddRuntimeError (payload.errors, Coordinator.CreateIssue (SR.XamlCannotRetrieveRootError, null, Coordinator.AreaXaml, Coordinator.ScopePlayer, payload.targetId));
				}
			}
			return null;
		}

		private static TypeInfo GetRootType (XmlReader reader, PayloadBase payload)
		{
			TypeInfo rootType = null;
			// Name includes the prefix, for example "local:MainPage", while LocalName is just
			// "MainPage".
			string name = reader.Name;

			// A prefixed root is resolved through its namespace URI. Example:
			// xmlns:local="clr-namespace:MyApp.Views;assembly=MyApp" with root local:MainPage
			// gives type MyApp.Views.MainPage in assembly MyApp.
			if (name.Contains (":")) {
				string ns = reader.NamespaceURI;
				string nsValue, assembly;

				if (GetNamespaceAndAssembly (reader.NamespaceURI, out nsValue, out assembly)) {
					var fullType = string.Format ("{0}.{1}", nsValue, reader.LocalName);
					rootType = new TypeInfo (fullType, assembly);
				} else {
					string error = string.Format (SR.XamlRootElementWithoutAssembly, ns);
					payload.errors = Coordinator.AddRuntimeError (payload.errors, Coordinator.CreateIssue (error, null, Coordinator.AreaXaml, Coordinator.ScopePlayer, payload.targetId));
					return null;
				}
			} else {
				// assume forms ns
				rootType = new TypeInfo (string.Format ("Xamarin.Forms.{0}", reader.LocalName), Coordinator.FormsAssemblyName);
			}

			// Maps prefixes to namespace URIs, with the default xmlns stored under the empty key;
			// only declarations on the root element are seen.
			var namespaces = new Dictionary<string, string> ();
			string typeArguments = null;

			// The reader is still on the root element, so this walks the root's own attributes.
			if (reader.MoveToFirstAttribute ()) {
				do {
					// xmlns attributes
					if (reader.Name == "x:TypeArguments") {
						typeArguments = reader.Value;
					} else if (reader.Name == "xmlns") {
						namespaces.Add (string.Empty, reader.Value);
					} else if (reader.Name.StartsWith ("xmlns:")) {
						// For "xmlns:local" the LocalName is "local", which is the prefix used in
						// type arguments.
						namespaces.Add (reader.LocalName, reader.Value);
					}
				} while (reader.MoveToNextAttribute ());
			}

			// handle generic types
			if (!string.IsNullOrEmpty (typeArguments)) {
				// split by ',', can be mixed spaces
				var typeArgNames = typeArguments.Split (',');
				// Example: x:TypeArguments="local:Item, x:String" splits into "local:Item" and "
				// x:String", which are trimmed and resolved one by one.
				var args = new TypeInfo[typeArgNames.Length];

				for (int i = 0; i < typeArgNames.Length; i++) {
					// remove spaces
					var arg = typeArgNames [i].Trim ();

					// split in namespace + type
					var nsAndType = arg.Split (':');

					// assume forms ns
					var nsName = string.Empty;
					// With one part the name is unprefixed and resolves through the default xmlns;
					// with more than two parts the second part is the name and the prefix stays
					// empty.
					var typeName = nsAndType.Length == 1 ? nsAndType [0] : nsAndType [1];

					// prefixed type, grab the prefix
					if (nsAndType.Length == 2)
						nsName = nsAndType [0];

					// grab the ns
					string xmlNs = null;
					// An argument whose prefix was never declared on the root stops the build: the
					// error is recorded and null is returned.
					if (!namespaces.TryGetValue (nsName, out xmlNs)) {
						string error = string.Format (SR.UndefinedXmlNamespace, nsName);
						payload.errors = Coordinator.AddRuntimeError (payload.errors, Coordinator.CreateIssue (error, null, Coordinator.AreaXaml, Coordinator.ScopePlayer, payload.targetId));
						return null;
					}

					string returnNs, returnAssembly;
					// The URI must be a clr-namespace definition or one of the two known XAML
					// URIs.
					if (GetNamespaceAndAssembly (xmlNs, out returnNs, out returnAssembly)) {
						var fullType = string.Format ("{0}.{1}", returnNs, typeName);
						args [i] = new TypeInfo (fullType, returnAssembly);
					} else {
						string error = string.Format (SR.UnknownXmlNamespace, nsName);
						payload.errors = Coordinator.AddRuntimeError (payload.errors, Coordinator.CreateIssue (error, null, Coordinator.AreaXaml, Coordinator.ScopePlayer, payload.targetId));
						return null;
					}
				}

				// Arguments are resolved as plain types only; an argument's own Arguments is never
				// set, so nested generic arguments are not represented.
				rootType.Arguments = args;
			}

			return rootType;
		}

		/// <summary>
		/// Example: "clr-namespace:MyApp.Views;assembly=MyApp" has ':' at 13, ';' at 25 and '=' at
		/// 34, giving Substring(14, 11) = "MyApp.Views" and Substring(35) = "MyApp". The
		/// Xamarin.Forms and XAML language URIs map to fixed assemblies; anything else returns
		/// false with both outputs null.
		/// </summary>
		private static bool GetNamespaceAndAssembly (string xmlNsDefinition, out string @namespace, out string assemblyName)
		{
			int nsStart = xmlNsDefinition.IndexOf (":");
			int nsEnd = xmlNsDefinition.IndexOf (";");

			int assemblyStart = xmlNsDefinition.IndexOf ("=");

			// Both ';' and '=' are required, so "clr-namespace:MyApp.Views" without an assembly
			// part falls through to the URI checks and fails.
			if (nsEnd != -1 && assemblyStart != -1) {
				@namespace = xmlNsDefinition.Substring (nsStart + 1, nsEnd - nsStart - 1);
				assemblyName = xmlNsDefinition.Substring (assemblyStart + 1);
			} else if (xmlNsDefinition == "http://xamarin.com/schemas/2014/forms") {
				@namespace = "Xamarin.Forms";
				assemblyName = Coordinator.FormsAssemblyName;
			} else if (xmlNsDefinition == "http://schemas.microsoft.com/winfx/2009/xaml") {
				// The XAML language's types, such as x:String and x:Int32, are the core library's.
				@namespace = "System";
				assemblyName = typeof (string).GetTypeInfo ().Assembly.GetName ().Name;
			} else {
				@namespace = null;
				assemblyName = null;
				return false;
			}
			return true;
		}

		private Page CreatePage (TypeInfo rootType, string xaml)
		{
			Type type;

			// Type arguments decide whether the arity suffix is added and whether a closed generic
			// type is built.
			bool isArgDefined = rootType.Arguments != null && rootType.Arguments.Length > 0;

			// Example: MyApp.ItemsPage with one argument becomes "MyApp.ItemsPage`1, MyApp" for
			// the lookup below.
			var fullyQualifiedTypeName = rootType.TypeFullName;

			// the generic type name must be appended
			// '`' and number of params
			if (isArgDefined)
				fullyQualifiedTypeName = fullyQualifiedTypeName + '`' + rootType.Arguments.Length;

			// find the type
			type = Type.GetType (string.Format ("{0}, {1}", fullyQualifiedTypeName, rootType.AssemblyName),
				true);

			// The lookup above passes throwOnError true, so an unknown type or assembly throws to
			// the caller instead of being recorded in payload.errors.
			if (isArgDefined) {
				// build full name of type arguments
				var args = rootType.Arguments;
				var types = new Type[args.Length];

				for (int i = 0; i < args.Length; i++) {
					var arg = args [i];
					types [i] = Type.GetType (string.Format ("{0}, {1}", arg.TypeFullName, arg.AssemblyName), true);
				}

				// The argument count equals the arity suffix used in the lookup, which
				// MakeGenericType requires.
				type = type.MakeGenericType (types);
			}

			// A root that is not a Page must be a View with a public parameterless constructor;
			// otherwise the cast or Activator.CreateInstance throws.
			if (!typeof (Page).GetTypeInfo ().IsAssignableFrom (type.GetTypeInfo ())) {
				// wrap as content page
				var view = (View)Activator.CreateInstance (type);

				// The loader fills the created view from the full XAML text, not just its root.
				_xamlLoader.LoadFromXaml (view, xaml);

				var page = new ContentPage {
					Content = view
				};

				return page;
			}

			// result
			var instance = (Page)Activator.CreateInstance (type);

			// Page roots need a public parameterless constructor; the loader then applies the
			// whole XAML to the instance.
			_xamlLoader.LoadFromXaml (instance, xaml);

			return instance;
		}

		/// <summary>
		/// Name and assembly of a type to resolve, with optional generic arguments; inside
		/// PageBuilder this name hides System.Reflection.TypeInfo.
		/// </summary>
		class TypeInfo
		{
			public TypeInfo (string type, string assembly)
			{
				TypeFullName = type;
				AssemblyName = assembly;
			}

			public string TypeFullName { get; set; }

			public TypeInfo[] Arguments { get; set; }

			public string AssemblyName { get; set; }
		}

	}
}
