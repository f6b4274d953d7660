/*
 * Collects and runs property validators for one entity type and one member type. Common
 * validators, which see only the value, come from ValidateProperty attributes on the entity and
 * are read once in the private constructor. Special validators, which see the entity and the
 * value, are added later by the validation inspector through InspectTypes. Both are stored per
 * property name with the actions they apply to. TryValidate runs the matching special entries
 * before the common ones and returns all failures as one list instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Jaltalia.Collections.Concurrent;

namespace Jaltalia.PersistenceFramework.Validation
{
	internal sealed class PropertyValidationProvider<TEntity, TMember>
		: IValidationInspectionListener
		where TEntity : class
	{
		/// <summary>
		/// One instance per closed generic pair; creating it registers it with the inspector and
		/// scans the entity attributes.
		/// </summary>
		internal static PropertyValidationProvider<TEntity, TMember> Instance { get; }
			= new PropertyValidationProvider<TEntity, TMember>();

		private abstract class ValidatorEntry<T>
		{
			internal T Validator { get; }
			internal PropertyValidationActions Actions { get; }

			protected ValidatorEntry(
				T validator,
				PropertyValidationActions actions)
			{
				Validator = validator;
				Actions = actions;
			}
		}

		private sealed class SpecialValidatorEntry
			: ValidatorEntry<IPropertyValidator<TEntity, TMember>>
		{
			internal SpecialValidatorEntry(
				IPropertyValidator<TEntity, TMember> validator,
				PropertyValidationActions actions)
				: base(validator, actions)
			{
			}
		}

		private sealed class CommonValidatorEntry
			: ValidatorEntry<IPropertyValidator<TMember>>
		{
			internal CommonValidatorEntry(
				IPropertyValidator<TMember> validator,
				PropertyValidationActions actions)
				: base(validator, actions)
			{
			}
		}

		/// <summary>
		/// Not readonly because InspectTypes fills it after construction; it stays null until a
		/// matching type is found.
		/// </summary>
		private Dictionary<string, List<SpecialValidatorEntry>> specialValidators;
		/// <summary>
		/// Stays null when the entity has no attribute with a suitable validator type, so lookups
		/// must check for null.
		/// </summary>
		private readonly Dictionary<string, List<CommonValidatorEntry>> commonValidators;

		private PropertyValidationProvider()
		{
			// Registering here lets the inspector hand this instance candidate types through
			// InspectTypes.
			ValidationInspector.Instance.RegisterPropertyListener(this);

			var validatorInterfaceType = typeof(IPropertyValidator<TMember>);
			var validatorAttributeType = typeof(ValidatePropertyAttribute);
			foreach (ValidatePropertyAttribute attribute in typeof(TEntity)
				.GetCustomAttributes(validatorAttributeType, true))
			{
				// Attributes whose validator type does not implement IPropertyValidator<TMember>
				// are ignored, because they target another member type.
				if (validatorInterfaceType.IsAssignableFrom(attribute.ValidatorType))
				{
					if (commonValidators == null)
					{
						commonValidators = new Dictionary<string, List<CommonValidatorEntry>>();
					}

					if (!commonValidators.TryGetValue(attribute.PropertyName, out var entries))
					{
						entries = new List<CommonValidatorEntry>();
						commonValidators.Add(attribute.PropertyName, entries);
					}

					// Validator instances are cached by type in the non-generic-entity provider
					// below, so entity types that name the same validator share one object.
					var validator = PropertyValidationProvider<TMember>.GetValidator(attribute.ValidatorType);
					entries.Add(new CommonValidatorEntry(validator, attribute.Actions));
				}
			}
		}

		/// <summary>
		/// True only if one entry holds every flag in action. For example, an entry with A|B
		/// matches a request for A, but a request for A|C matches only an entry that has both
		/// flags.
		/// </summary>
		internal bool HasValidator(
			IMemberInfo memberInfo,
			PropertyValidationActions action)
		{
			if (specialValidators != null &&
				specialValidators.TryGetValue(memberInfo.MemberName, out var specialEntries) &&
				specialEntries.Any(entry => (entry.Actions & action) == action))
			{
				return true;
			}

			if (commonValidators != null &&
				commonValidators.TryGetValue(memberInfo.MemberName, out var commonEntries) &&
				commonEntries.Any(entry => (entry.Actions & action) == action))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Each validator's exception is recorded as a result, wrapped together with the validator,
		/// so one failing validator does not stop the remaining ones from running.
		/// </summary>
		internal IImmutableList<Exception> TryValidate(
			TEntity entity,
			IMemberInfo memberInfo,
			TMember newValue,
			PropertyValidationActions action)
		{
			IImmutableList<Exception> result = ImmutableList<Exception>.Empty;

			if (specialValidators != null
				&& specialValidators.TryGetValue(memberInfo.MemberName, out var specialEntries))
			{
				foreach (var entry in specialEntries)
				{
					if (entry.Actions.AnySet(action))
					{
						try
						{
							result = ValidationManager.AddException(result, entry.Validator.Validate(entity, newValue));
						}
						catch (Exception e)
						{
							result = ValidationManager.AddWrappedException(result, entry.Validator, e);
						}
					}
				}
			}

			if (commonValidators != null
				&& commonValidators.TryGetValue(memberInfo.MemberName, out var commonEntries))
			{
				foreach (var entry in commonEntries)
				{
					if (entry.Actions.AnySet(action))
					{
						try
						{
							result = ValidationManager.AddException(result, entry.Validator.Validate(newValue));
						}
						catch (Exception e)
						{
							result = ValidationManager.AddWrappedException(result, entry.Validator, e);
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Each matching type is instantiated once, and that instance is registered under every
		/// PropertyValidator attribute it carries. A matching type with no attributes is still
		/// created but is never stored.
		/// </summary>
		void IValidationInspectionListener.InspectTypes(
			IEnumerable<Type> types)
		{
			var entityValidatorInterfaceType = typeof(IPropertyValidator<TEntity, TMember>);
			var entityValidatorAttributeType = typeof(PropertyValidatorAttribute);

			foreach (var type in types)
			{
				if (entityValidatorInterfaceType.IsAssignableFrom(type))
				{
					if (specialValidators == null)
					{
						specialValidators = new Dictionary<string, List<SpecialValidatorEntry>>();
					}

					var attributes = type.GetCustomAttributes(entityValidatorAttributeType, true);
					// Activator.CreateInstance needs a public parameterless constructor and throws
					// if there is none.
					var validator = (IPropertyValidator<TEntity, TMember>)Activator.CreateInstance(type);
					foreach (PropertyValidatorAttribute attribute in attributes)
					{
						if (!specialValidators.TryGetValue(attribute.PropertyName, out var entries))
						{
							specialValidators.Add(attribute.PropertyName, entries = new List<SpecialValidatorEntry>());
						}

						entries.Add(new SpecialValidatorEntry(validator, attribute.Actions));
					}
				}
			}
		}
	}

	/// <summary>
	/// Keeps validator instances that depend only on the member type, keyed by validator type, so
	/// generic entity providers can share them.
	/// </summary>
	internal static class PropertyValidationProvider<TMember>
	{
		private static readonly ICacheDictionary<Type, IPropertyValidator<TMember>> propertyValidators;

		internal static IPropertyValidator<TMember> GetValidator(
			Type validatorType)
		{
			// The factory builds an instance with Activator for a type the cache does not yet
			// hold.
			return PropertyValidationProvider<TMember>.propertyValidators.GetValue(
				validatorType,
				type => (IPropertyValidator<TMember>)Activator.CreateInstance(type));
		}

		static PropertyValidationProvider()
		{
			propertyValidators = new CacheDictionary<Type, IPropertyValidator<TMember>>();
		}
	}
}
