/*
 * Immutable descriptions of what a data template is allowed to produce: either a fixed expected
 * type or the type found at a generic argument index. Each description can carry extra
 * SubtypeRestriction checks that apply when the produced content is of a given type.
 * SubtypeCheckNonEmptyPropertyRestriction adds the name of a property that must be non-empty on
 * such content. The classes only hold values set in their constructors and contain no checking
 * logic, so the code that reads them performs every check.
 */
using System;

namespace UXDivers.Gorilla
{
	/// <summary>
	/// Subtype check restriction.
	/// </summary>
	public class SubtypeCheckNonEmptyPropertyRestriction : SubtypeRestriction
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SubtypeCheckNonEmptyPropertyRestriction"/>
		/// class.
		/// </summary>
		/// <param name="whenIsOfType">The type that must be matched for the restriction to be triggered.</param>
		/// <param name="propertyName">The name of property that needs to be non empty for the restriction to trigger.</param>
		public SubtypeCheckNonEmptyPropertyRestriction (Type whenIsOfType, string propertyName) :
			base (whenIsOfType)
		{
			// The name is stored as given and not checked against the type, so a misspelled name
			// goes unnoticed here.
			PropertyName = propertyName;
		}

		public string PropertyName { get; }
	}

	public class SubtypeRestriction
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SubtypeRestriction"/> class.
		/// </summary>
		/// <param name="whenIsOfType">The type that must be matched for the restriction to be triggered.</param>
		public SubtypeRestriction (Type whenIsOfType)
		{
			// The type is stored without validation and may be null.
			WhenIsOfType = whenIsOfType;
		}

		/// <summary>
		/// Gets the type that must be matched for the restriction to be triggered.
		/// </summary>
		public Type WhenIsOfType { get; }
	}

	/// <summary>
	/// Data template restriction where a specific type is expected to be returned
	/// by the data template.
	/// </summary>
	public class DataTemplateSpecificTypeRestriction : DataTemplateRestriction
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DataTemplateSpecificTypeRestriction"/> class.
		/// </summary>
		/// <param name="contentExpectedType">The type expected to be returned by the data template.</param>
		public DataTemplateSpecificTypeRestriction (Type contentExpectedType) :
			this (contentExpectedType, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataTemplateSpecificTypeRestriction"/> class.
		/// </summary>
		/// <param name="contentExpectedType">The type expected to be returned by the data template.</param>
		/// <param name="contentRestrictions">Additional restrictions that can be imposed.</param>
		public DataTemplateSpecificTypeRestriction (
			Type contentExpectedType,
			SubtypeRestriction[] contentRestrictions)
		{
			// No check is made that the expected type relates to the subtype restrictions.
			ContentExpectedType = contentExpectedType;
			// May be null when the one-argument constructor is used, so readers must treat null as
			// having no extra restrictions.
			ContentRestrictions = contentRestrictions;
		}

		/// <summary>
		/// Gets the type expected to be returned by the data template.
		/// </summary>
		public Type ContentExpectedType { get; }

		/// <summary>
		/// Gets additional restrictions that can be imposed.
		/// </summary>
		public SubtypeRestriction[] ContentRestrictions { get; }
	}

	/// <summary>
	/// Data template restriction where the content is expected to come from a generic parameter.
	/// </summary>
	public sealed class DataTemplateGenericTypeRestriction : DataTemplateRestriction
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DataTemplateGenericTypeRestriction"/> class.
		/// </summary>
		/// <param name="parameterIndex">The index of the parameter that must be used.</param>
		public DataTemplateGenericTypeRestriction (int parameterIndex) :
			this (parameterIndex, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataTemplateGenericTypeRestriction"/> class.
		/// </summary>
		/// <param name="parameterIndex">The index of the parameter that must be used.</param>
		/// <param name="contentRestrictions">Additional restrictions that can be imposed.</param>
		public DataTemplateGenericTypeRestriction (
			int parameterIndex,
			SubtypeRestriction[] contentRestrictions)
		{
			// Not range-checked; for ItemsView<T>, index 0 refers to T, and an index past the
			// type's argument count is accepted here.
			GenericParameterIndex = parameterIndex;
			// Null when built through the one-argument constructor, which is how every
			// GetRestriction result of this type is made.
			ContentRestrictions = contentRestrictions;
		}

		/// <summary>
		/// Gets the index of the parameter that must be used.
		/// </summary>
		public int GenericParameterIndex { get; }

		/// <summary>
		/// Gets additional restrictions that can be imposed.
		/// </summary>
		public SubtypeRestriction[] ContentRestrictions { get; }
	}
}
