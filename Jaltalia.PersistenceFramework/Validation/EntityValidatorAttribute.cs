/*
 * Marks a validator class with the EntityValidationAction it runs for. A class can carry at most
 * one, and subclasses do not inherit it.
 */
using System;

namespace Jaltalia.PersistenceFramework.Validation
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
	public sealed class EntityValidatorAttribute : Attribute
	{
		public EntityValidationAction Action { get; }

		public EntityValidatorAttribute(EntityValidationAction action)
		{
			this.Action = action;
		}
	}
}
