/*
 * Caches Xamarin.Forms assembly and type handles for reflection checks and answers two questions
 * about properties: whether a property probably holds an image, and what content a template
 * property must produce. GetRestriction compares the given type by identity. Callers must
 * therefore pass the open generic definitions ItemsView<> and MultiPage<>, and ListView itself
 * rather than a subclass, or they get null. The restrictions it returns come from the classes in
 * AttributeRestrictions.
 */
using System;
using System.Reflection;
using Xamarin.Forms;

namespace UXDivers.Gorilla
{
	static class FormsFacts
	{
		/// <summary>
		/// The Xamarin.Forms.Core assembly.
		/// </summary>
		internal static readonly Assembly CoreAssembly = typeof (Page).GetTypeInfo().Assembly;

		/// <summary>
		/// Type info for Xamarin.Forms.Element.
		/// </summary>
		internal static readonly TypeInfo ElementTypeInfo = typeof(Element).GetTypeInfo();

		/// <summary>
		/// Type info for Xamarin.Forms.VisualElement.
		/// </summary>
		internal static readonly TypeInfo VisualElementTypeInfo = typeof (VisualElement).GetTypeInfo();

		/// <summary>
		/// The type of Xamarin.Forms.ImageSource.
		/// </summary>
		internal static readonly Type ImageSourceType = typeof (ImageSource);

		/// <summary>
		/// The type of Xamarin.Forms.ListView.
		/// </summary>
		internal static readonly Type ListViewType = typeof (ListView);

		/// <summary>
		/// The type of Xamarin.Forms.ItemsView&lt;&gt;
		/// </summary>
		internal static readonly Type ItemsViewType = typeof (ItemsView<>);

		/// <summary>
		/// The type of Xamarin.Forms.MultiPage&lt;&gt;
		/// </summary>
		internal static readonly Type MultiPageType = typeof (MultiPage<>);

		/// <summary>
		/// The type of Xamarin.Forms.Cell.
		/// </summary>
		internal static readonly Type CellType = typeof (Cell);

		/// <summary>
		/// The type of Xamarin.Forms.ViewCell.
		/// </summary>
		internal static readonly Type ViewCellType = typeof (ViewCell);

		/// <summary>
		/// The type of Xamarin.Forms.View.
		/// </summary>
		internal static readonly Type ViewType = typeof (View);

		/// <summary>
		/// The type of the Xamarin.Forms.BindableObject.
		/// </summary>
		internal static readonly Type BindableObjectType = typeof (BindableObject);

		/// <summary>
		/// Checks for the likelyness of an image property going by name.
		/// </summary>
		internal static bool IsFormsImagePropertyHeuristic (PropertyInfo property)
		{
			// Uses the type that declares the property, so a property declared on a non-Element
			// base class is rejected even when it is reached through an Element subclass.
			var type = property.DeclaringType.GetTypeInfo();

			if (ElementTypeInfo.IsAssignableFrom (type)) {
				// Any ImageSource-typed property qualifies; BackgroundImage is matched by name
				// alone, whatever its property type. For example, an ImageSource property on a
				// class that does not derive from Element returns false.
				if (property.PropertyType == ImageSourceType || property.Name == "BackgroundImage")
					return true;
			}

			return false;
		}

		/// <summary>
		/// Gets the type restriction of a property of a certain type. The "declaring" type refers to the
		/// type on which the property resides, or on which the attribute is applied. The property can,
		/// however, be declared by an inherited type, such as in the case of ItemsView.ItemTemplate and
		/// ListView.ItemTemplate.
		/// </summary>
		internal static DataTemplateRestriction GetRestriction (Type type, PropertyInfo property)
		{
			// Index 0 means the template content type comes from the first generic argument, for
			// example T in ItemsView<T>.
			if (type == ItemsViewType && property.Name == "ItemTemplate")
				return new DataTemplateGenericTypeRestriction (0);

			if (type == ListViewType) {
				// Return specific implementation given type of datatemplate
				if (property.Name == "ItemTemplate" || property.Name == "GroupHeaderTemplate") {
					// Content of ListView item template must be a Cell whose View is not empty.
					var restriction = new SubtypeCheckNonEmptyPropertyRestriction (ViewCellType, "View");
					// Item and group header templates must produce a Cell, and when that content
					// is a ViewCell its View property must not be empty.
					return new DataTemplateSpecificTypeRestriction (CellType,
						new SubtypeRestriction[] { restriction });
				} else if (property.Name == "HeaderTemplate" || property.Name == "FooterTemplate") {
					// An arbritrary View is allowed.
					return new DataTemplateSpecificTypeRestriction (ViewType);
				}
			}

			// Same rule as ItemsView<>: the template content type is the first generic argument of
			// MultiPage<>.
			if (type == MultiPageType && property.Name == "ItemTemplate")
				return new DataTemplateGenericTypeRestriction (0);

			// Null means no restriction is known, for any other type, or for ListView properties
			// not named above.
			return null;
		}
	}
}
