/*
 * Keeps, for each entity type TEntity, the validators found during type inspection and runs the
 * ones registered for a given action, collecting their exceptions. The singleton Instance
 * registers itself with ValidationInspector when it is built. InspectTypes then creates each
 * inspected type that implements IEntityValidator<TEntity> and records it together with the action
 * from its EntityValidatorAttribute. TryValidate sees only the entries that were added before it
 * starts.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Jaltalia.PersistenceFramework.Validation
{
	internal sealed class EntityValidationProvider<TEntity> : IValidationInspectionListener where TEntity : class
	{
		private readonly static Type entityValidatorAttributeType = typeof(EntityValidatorAttribute);

		/// <summary>
		/// Each add replaces this list with a new immutable one, so a TryValidate loop already in
		/// progress keeps enumerating its own snapshot.
		/// </summary>
		private ImmutableList<ValidatorEntry> entityValidators = ImmutableList<ValidatorEntry>.Empty;

		internal static EntityValidationProvider<TEntity> Instance { get; } = new EntityValidationProvider<TEntity>();

		private EntityValidationProvider()
		{
			ValidationInspector.Instance.RegisterEntityListener(this);
		}

		/// <summary>
		/// Runs the matching validators in the order they were registered. A validator that throws
		/// adds a wrapped exception, and the validators after it still run. If no validator
		/// matches, the result is the empty list.
		/// </summary>
		internal IImmutableList<Exception> TryValidate(TEntity entity, EntityValidationAction action)
		{
			IImmutableList<Exception> exceptions = ImmutableList<Exception>.Empty;

			if (this.entityValidators == null)
			{
				return exceptions;
			}

			foreach (var validator in entityValidators)
			{
				if (validator.Action == action)
				{
					try
					{
						exceptions = ValidationManager.AddException(exceptions, validator.Validator.Validate(entity));
					}
					catch (Exception exception)
					{
						exceptions = ValidationManager.AddWrappedException(exceptions, validator.Validator, exception);
					}
				}
			}

			return exceptions;
		}

		void IValidationInspectionListener.InspectTypes(IEnumerable<Type> types)
		{
			var validatorInterfaceType = typeof(IEntityValidator<TEntity>);

			foreach (var type in types)
			{
				if (validatorInterfaceType.IsAssignableFrom(type))
				{
					// The type needs a public parameterless constructor. A matching type without
					// the attribute is still created, but it gets no entry.
					var validator = (IEntityValidator<TEntity>)Activator.CreateInstance(type);

					// Because the attribute is declared with AllowMultiple and Inherited set to
					// false, this finds at most one attribute on the type, even though inherit is
					// true.
					foreach (var attribute in type.GetCustomAttributes(entityValidatorAttributeType, true))
					{
						entityValidators = entityValidators.Add(new ValidatorEntry(validator, ((EntityValidatorAttribute)attribute).Action));
					}
				}
			}
		}

		private sealed class ValidatorEntry
		{
			internal ValidatorEntry(IEntityValidator<TEntity> validator, EntityValidationAction action)
			{
				this.Validator = validator;
				this.Action = action;
			}

			internal IEntityValidator<TEntity> Validator { get; }

			internal EntityValidationAction Action { get; }
		}
	}
}
