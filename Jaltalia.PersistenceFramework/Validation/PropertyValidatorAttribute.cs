/*
 * Marks a special validator class with the property name and actions it covers. It may be repeated
 * on one class and is not inherited.
 */
using System;

namespace Jaltalia.PersistenceFramework.Validation
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
	public sealed class PropertyValidatorAttribute : Attribute
	{
		public string PropertyName { get; }
		public PropertyValidationActions Actions { get; }

		public PropertyValidatorAttribute(
			string propertyName,
			PropertyValidationActions actions)
		{
			PropertyName = propertyName;
			Actions = actions;
		}
	}
}
