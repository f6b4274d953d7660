/*
 * Checks one type for consistency between the validator interfaces it implements and the validator
 * attributes it carries, appending one formatted error line per problem to a caller-supplied
 * StringBuilder. Execute runs the entity-validator, special-property-validator and
 * common-property-validator checks, each of which reports its own mismatches. If any of them
 * classes the type as a validator, Execute then tries to create an instance to confirm a public
 * parameterless constructor. Nothing is thrown for findings; the caller reads the accumulated text
 * afterwards.
 */
using System;
using System.Globalization;
using System.Linq;
using Jaltalia.Diagnostics;
using Jaltalia.PersistenceFramework.Internal;
using System.Text;
namespace Jaltalia.PersistenceFramework.Validation.Internal;
internal sealed class TypeValidator
{
    private static readonly Type PropertyValidatorAttributeType = typeof(PropertyValidatorAttribute);
    private static readonly Type EntityValidatorAttributeType = typeof(EntityValidatorAttribute);
    /// <summary>
    /// Owned by the caller and only appended to here, so several TypeValidator runs can share one
    /// buffer.
    /// </summary>
    private readonly StringBuilder errors;
    private readonly Type type;
    internal TypeValidator(StringBuilder errors, Type type)
    {
        this.errors = errors;
        this.type = type;
    }
    internal void Execute()
    {
        if (IsValidator())
        {
            CheckPublicConstructor();
        }
    }
    private bool IsValidator()
    {
        // Uses non-short-circuit `|` so all three checks always run and report their errors, even
        // when an earlier one already returned true.
        return IsEntityValidator() | IsSpecialPropertyValidator() | IsCommonPropertyValidator();
    }
    private bool IsEntityValidator()
    {
        // GetInterface with the backtick-arity name matches the generic interface whatever its
        // type argument.
        var isTypeForEntityValidator = type.GetInterface("IEntityValidator`1") != null;
        // Passing false means only attributes declared directly on this type count, not those on
        // base classes.
        var hasEntityValidatorAttribute = type.GetCustomAttributes(EntityValidatorAttributeType, false).Any();
        if (isTypeForEntityValidator && hasEntityValidatorAttribute == false)
        {
            errors.AppendFormat(CultureInfo.CurrentCulture, InternalErrors.EntityValidatorWithoutAttribute, type.GetTypeName(true, true)).AppendLine();
        }
        if (hasEntityValidatorAttribute && isTypeForEntityValidator == false)
        {
            errors.AppendFormat(CultureInfo.CurrentCulture, InternalErrors.EntityValidatorWithoutInterface, type.GetTypeName(true, true)).AppendLine();
        }
        // True when either the interface or the attribute is present, so a half-configured type
        // still counts as a validator and still gets the constructor check.
        return isTypeForEntityValidator | hasEntityValidatorAttribute;
    }
    private bool IsSpecialPropertyValidator()
    {
        var isTypeForSpecialPropertyValidator = type.GetInterface("IPropertyValidator`2") != null;
        var hasEntityValidatorAttribute = type.GetCustomAttributes(PropertyValidatorAttributeType, false).Any();
        if (isTypeForSpecialPropertyValidator && hasEntityValidatorAttribute == false)
        {
            errors.AppendFormat(CultureInfo.CurrentCulture, InternalErrors.PropertyValidatorWithoutAttribute, type.GetTypeName(true, true)).AppendLine();
        }
        if (hasEntityValidatorAttribute && isTypeForSpecialPropertyValidator == false)
        {
            errors.AppendFormat(CultureInfo.CurrentCulture, InternalErrors.PropertyValidatorWithoutInterface, type.GetTypeName(true, true)).AppendLine();
        }
        // The property names on the attributes are checked only when interface and attribute
        // agree.
        if (isTypeForSpecialPropertyValidator && hasEntityValidatorAttribute)
        {
            ValidateIfInterfacesMatchesAttribute();
        }
        return isTypeForSpecialPropertyValidator | hasEntityValidatorAttribute;
    }
    /// <summary>
    /// Each PropertyValidatorAttribute must name a property of the entity type, the first generic
    /// argument, whose type equals the second generic argument exactly. For example,
    /// IPropertyValidator&lt;Order, int&gt; with an attribute naming a decimal property "Total"
    /// reports a wrong-type error, and int? against int also mismatches.
    /// </summary>
    private void ValidateIfInterfacesMatchesAttribute()
    {
        var propertyInterface = type.GetInterface("IPropertyValidator`2");
        // The only caller reaches here after finding the interface, so this return is just a
        // guard.
        if (propertyInterface is null)
        {
            return;
        }
        var genericTypes = propertyInterface.GetGenericArguments();
        var entityType = genericTypes[0];
        var genericPropertyType = genericTypes[1];
        foreach (PropertyValidatorAttribute attribute in type.GetCustomAttributes(PropertyValidatorAttributeType, false))
        {
            var property = entityType.GetProperty(attribute.PropertyName);
            if (property is null)
            {
                errors.AppendFormat(CultureInfo.CurrentCulture, InternalErrors.PropertyForPropertyValidatorUnknown, type.GetTypeName(true, true), attribute.PropertyName).AppendLine();
            }
            else if (property.PropertyType != genericPropertyType)
            {
                errors.AppendFormat(CultureInfo.CurrentCulture, InternalErrors.WrongPropertyTypeForPropertyValidator, type.GetTypeName(true, true), attribute.PropertyName, genericPropertyType.GetTypeName(false, false), property.PropertyType.GetTypeName(false, false)).AppendLine();
            }
        }
    }
    /// <summary>
    /// Works the other way round from the checks above: if the type derives from
    /// BusinessEntityBase, each ValidatePropertyAttribute on it must point to a validator
    /// implementing IPropertyValidator`1 whose type argument equals the named property's type. The
    /// return value ignores those entity checks and only says whether this type itself implements
    /// IPropertyValidator`1.
    /// </summary>
    private bool IsCommonPropertyValidator()
    {
        var propertyValidatorType = typeof(BusinessEntityBase);
        var attributeType = typeof(ValidatePropertyAttribute);
        var isTypeForCommonPropertyValidator = type.GetInterface("IPropertyValidator`1") != null;
        if (propertyValidatorType.IsAssignableFrom(type))
        {
            foreach (ValidatePropertyAttribute attribute in type.GetCustomAttributes(attributeType, false))
            {
                var validatorTypeInterface = attribute.ValidatorType.GetInterface("IPropertyValidator`1");
                if (validatorTypeInterface is null)
                {
                    errors.AppendFormat(CultureInfo.CurrentCulture, InternalErrors.ValidatePropertyAttributeIsInvalid, attribute.ValidatorType.GetTypeName(true, true), type.GetTypeName(true, true), attribute.PropertyName).AppendLine();
                }
                else
                {
                    var correctValidatorPropertyType = validatorTypeInterface.GetGenericArguments()[0];
                    var property = type.GetProperty(attribute.PropertyName);
                    if (property is null)
                    {
                        errors.AppendFormat(CultureInfo.CurrentCulture, InternalErrors.ValidatePropertyAttributeHasUnknownProperty, attribute.ValidatorType.GetTypeName(true, true), type.GetTypeName(true, true), attribute.PropertyName).AppendLine();
                    }
                    else if (property.PropertyType != correctValidatorPropertyType)
                    {
                        errors.AppendFormat(CultureInfo.CurrentCulture, InternalErrors.WrongPropertyTypeForValidateProperty, attribute.ValidatorType.GetTypeName(true, true), type.GetTypeName(true, true), attribute.PropertyName, correctValidatorPropertyType.GetTypeName(false, false), property.PropertyType.GetTypeName(false, false)).AppendLine();
                    }
                }
            }
        }
        return isTypeForCommonPropertyValidator;
    }
    private void CheckPublicConstructor()
    {
        try
        {
            // Activator.CreateInstance needs a public parameterless constructor and throws
            // MissingMethodException without one. The new instance is discarded, but its
            // constructor does run. Any other exception, such as one thrown by that constructor
            // and wrapped in TargetInvocationException, reaches the caller.
            Activator.CreateInstance(type);
        }
        catch (MissingMethodException)
        {
            errors.AppendFormat(CultureInfo.CurrentCulture, InternalErrors.ValidatorWithoutPublicConstructor, type.GetTypeName(true, true)).AppendLine();
        }
    }
}
