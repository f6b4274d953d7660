/*
 * Declares, on an entity class and as often as needed, which validator type checks a named
 * property and for which actions. It is not inherited by subclasses; TypeValidator checks that the
 * validator matches the property's type.
 */
using System;
using Jaltalia.ComponentModel;
using Jaltalia.PersistenceFramework.Internal;
namespace Jaltalia.PersistenceFramework.Validation;
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
public sealed class ValidatePropertyAttribute : Attribute
{
    public string PropertyName { get; }
    public PropertyValidationActions Actions { get; }
    public Type ValidatorType { get; }
    public ValidatePropertyAttribute(string propertyName, PropertyValidationActions actions, Type validatorType)
    {
        PropertyName = propertyName;
        Actions = actions;
        ValidatorType = validatorType;
    }
}
