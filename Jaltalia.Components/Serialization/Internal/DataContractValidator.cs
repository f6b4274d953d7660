/*
 * Checks object graphs made of [DataContract] types for missing required members.
 * DataContractValidatorImplementation<T> reflects over T once and caches its required fields and
 * properties, one validator per data-contract-typed member, and an item validator when T is a
 * collection of data contracts. Validation recurses through ListItemDataContractValidator and
 * ReferenceDataContractValidator, which share one alreadyValidated set so each instance is checked
 * once and cycles end. A missing value throws NoNullAllowedException, and each wrapper it passes
 * through on the way out prepends its member name or item index to the exception's ErrorPath
 * entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.ComponentModel.DataAnnotations;
using Jaltalia.Reflection;

namespace Jaltalia.Serialization.Internal
{
    /// <summary>
    /// All reflection results live in static fields, so each closed TDataContract pays the
    /// reflection cost once; instances hold no state and only route the untyped interface call to
    /// the static Validate.
    /// </summary>
    internal sealed class DataContractValidatorImplementation<TDataContract> : IDataContractValidator
    {
        /// <summary>
        /// Each of the four caches is null rather than empty when T has nothing of that kind, which
        /// lets Validate skip a step with a plain null test.
        /// </summary>
        private static readonly IEnumerable<FieldInfo> requiredFields = GetRequiredFields();
        private static readonly IEnumerable<PropertyInfo> requiredProperties = GetRequiredProperties();
        private static readonly IEnumerable<IDataContractValidator> referenceValidators = GetReferenceValidators();
        private static readonly IDataContractValidator listItemValidator = GetListItemValidator();
        private const BindingFlags instanceFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
        /// <summary>
        /// alreadyValidated must be the same set for one whole graph walk, since its Add result
        /// decides whether an instance was already visited.
        /// </summary>
        internal static void Validate(TDataContract dataContract, HashSet<object> alreadyValidated)
        {
            IValidatableObject validatableObject = dataContract as IValidatableObject;
            // A type with nothing to check accepts any value, null included, at once.
            if (requiredFields == null && requiredProperties == null && referenceValidators == null && listItemValidator == null && validatableObject == null)
                return;
            if (dataContract == null)
            {
                // Null is accepted only when the item validator is the sole check, so a null
                // collection of data contracts passes while a null object with required or
                // referenced members throws.
                if (requiredFields == null && requiredProperties == null && referenceValidators == null && listItemValidator != null)
                    return;
                throw new NoNullAllowedException(JaltaliaErrors.NullArgument.FormatWith("dataContract",typeof(TDataContract)));
            }
            // Add returns false for an instance already in the set, which stops a second visit and
            // ends loops in cyclic graphs.
            if (!alreadyValidated.Add(dataContract))
                return;
            // Checks run in this order: fields, properties, references, items, then
            // IValidatableObject; any throw ends the call, so the custom check only runs after all
            // structural checks pass.
            if (requiredFields != null)
                ValidateFields(dataContract);
            if (requiredProperties != null)
                ValidateProperties(dataContract);
            if (referenceValidators != null)
                ValidateReferences(dataContract,alreadyValidated);
            if (listItemValidator != null)
                listItemValidator.Validate(dataContract,alreadyValidated);
            if (validatableObject != null)
                ValidateValidatableObject(validatableObject);
        }
        private static void ValidateValidatableObject(IValidatableObject validatableObject)
        {
            // A null result from Validate counts as no errors; each ValidationResult becomes a
            // DataException carrying its message.
            IEnumerable<DataException> results = (validatableObject.Validate(new ValidationContext(validatableObject)) ?? Array.Empty<ValidationResult>())
                .Select(delegate(ValidationResult result)
                {
                    return new DataException(result.ErrorMessage);
                });
            // All messages are thrown together in one AggregateException; because it is not a
            // NoNullAllowedException, the wrappers add no ErrorPath to it.
            if (results.Any())
                throw new AggregateException(JaltaliaErrors.CustomValidationError.FormatWith(typeof(TDataContract).Name),results);
        }
        private static void ValidateFields(TDataContract dataContract)
        {
            // Throws at the first required field found missing; later fields are not checked.
            foreach (FieldInfo requiredValue in requiredFields)
                ValidateValue(requiredValue,requiredValue.GetValue(dataContract));
        }
        private static void ValidateProperties(TDataContract dataContract)
        {
            foreach (PropertyInfo requiredValue in requiredProperties)
                ValidateValue(requiredValue,requiredValue.GetValue(dataContract,null));
        }
        /// <summary>
        /// A type's default counts as missing: default(DateTime), Guid.Empty,
        /// CancellationToken.None and the empty string become null before the null test. A required
        /// Guid left at Guid.Empty throws, a string of one space passes because its length is 1,
        /// and an int of 0 passes because int is not cleared.
        /// </summary>
        private static void ValidateValue(MemberInfo requiredMember,object value)
        {
            value = ClearDefaultValue<DateTime>(value);
            value = ClearDefaultValue<Guid>(value);
            value = ClearCancellationTokenDefaultValue(value);
            value = ClearStringDefaultValue(value);
            if (value == null)
                throw new NoNullAllowedException(JaltaliaErrors.EmptyProperty.FormatWith(typeof(TDataContract).Name,requiredMember.Name));
        }
        private static void ValidateReferences(TDataContract dataContract,HashSet<object> alreadyValidated)
        {
            foreach (IDataContractValidator referenceValidator in referenceValidators)
                referenceValidator.Validate(dataContract,alreadyValidated);
        }
        /// <summary>
        /// The is-test makes this a no-op for values of any other type, so the clearing steps can
        /// be chained on one value.
        /// </summary>
        private static object ClearDefaultValue<TValue>(object value) where TValue : struct, IEquatable<TValue>
        {
            if (value is TValue && default(TValue).Equals((TValue)value))
                return null;
            return value;
        }
        private static object ClearStringDefaultValue(object value)
        {
            string stringValue = value as string;
            if (stringValue == null || stringValue.Length > 0)
                return value;
            return null;
        }
        private static object ClearCancellationTokenDefaultValue(object value)
        {
            if (value is CancellationToken && (CancellationToken)value == CancellationToken.None)
                return null;
            return value;
        }
        private static IEnumerable<FieldInfo> GetRequiredFields()
        {
            // The list is created only on the first match, so a type without required fields
            // yields null.
            List<FieldInfo> fieldInfoList = null;
            foreach (FieldInfo field in typeof(TDataContract).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy).Where(IsRequired))
                LazyInitializer.EnsureInitialized(ref fieldInfoList).Add(field);
            return fieldInfoList;
        }
        private static IEnumerable<PropertyInfo> GetRequiredProperties()
        {
            List<PropertyInfo> propertyInfoList = null;
            foreach (PropertyInfo property in (IEnumerable<PropertyInfo>)typeof(TDataContract).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy))
            {
                // A property counts only if it is both readable and writable; a required get-only
                // property is not checked.
                if (property.CanRead && property.CanWrite && IsRequired(property))
                    LazyInitializer.EnsureInitialized(ref propertyInfoList).Add(property);
            }
            return propertyInfoList;
        }
        private static bool IsRequired(MemberInfo memberInfo)
        {
            return memberInfo.GetCustomAttributes<DataMemberAttribute>(false).Any(attr => attr.IsRequired);
        }
        private static IEnumerable<IDataContractValidator> GetReferenceValidators()
        {
            List<IDataContractValidator> validatorList = null;
            foreach (PropertyInfo property in (IEnumerable<PropertyInfo>)typeof(TDataContract).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy))
            {
                // Value-type members are skipped. Unlike the required lists, any DataMember
                // qualifies here, required or not, and no setter is needed.
                if (property.CanRead && !property.PropertyType.IsValueType && property.IsDefined(typeof(DataMemberAttribute), false))
                {
                    // CreateValidator returns null when the member's element type lacks
                    // [DataContract], so such members add nothing.
                    IDataContractValidator contractValidator = ReferenceDataContractValidator.CreateValidator(property);
                    if (contractValidator != null)
                        LazyInitializer.EnsureInitialized(ref validatorList).Add(contractValidator);
                }
            }
            foreach (FieldInfo field in typeof(TDataContract).GetFields(instanceFlags))
            {
                if (!field.FieldType.IsValueType && field.IsDefined(typeof(DataMemberAttribute), false))
                {
                    IDataContractValidator contractValidator = ReferenceDataContractValidator.CreateValidator(field);
                    if (contractValidator != null)
                        LazyInitializer.EnsureInitialized(ref validatorList).Add(contractValidator);
                }
            }
            return validatorList;
        }
        /// <summary>
        /// Non-null only when TDataContract is itself a collection whose element type is a data
        /// contract.
        /// </summary>
        private static IDataContractValidator GetListItemValidator()
        {
            return ListItemDataContractValidator.CreateValidator(typeof(TDataContract));
        }
        void IDataContractValidator.Validate(object toValidate,HashSet<object> alreadyValidated)
        {
            // Null and objects of other types fail the is-test and are ignored, so null never
            // reaches Validate by this route; a subclass instance passes and is checked against
            // TDataContract's members only.
            if (!(toValidate is TDataContract))
                return;
            TDataContract dataContract = (TDataContract)toValidate;
            Validate(dataContract,alreadyValidated);
        }
    }
    internal sealed class ListItemDataContractValidator : IDataContractValidator
    {
        private readonly IDataContractValidator validator;
        private ListItemDataContractValidator(IDataContractValidator validator)
        {
            this.validator = validator;
        }
        void IDataContractValidator.Validate(object root,HashSet<object> alreadyValidated)
        {
            if (root == null)
                return;
            // index counts every item, nulls included, so it matches the item's position in the
            // enumeration.
            int index = 0;
            try
            {
                foreach (object item in (IEnumerable)root)
                {
                    if (item != null)
                        validator.Validate(item,alreadyValidated);
                    ++index;
                }
            }
            catch (NoNullAllowedException ex)
            {
                // Prefixes the item position to the path built by inner validators: a failure on
                // Name in the third item becomes [2].Name, or just [2] when no path was set;
                // throw; keeps the original stack trace.
                string str = ex.Data["ErrorPath"] as string;
                ex.Data["ErrorPath"] = str.IsNullOrEmpty() ? string.Format("[{0}]",index) : string.Format("[{0}].{1}",index,str);
                throw;
            }
        }
        internal static IDataContractValidator CreateValidator(Type rootType)
        {
            Type elementType = ReflectionExtensions.GetElementType(rootType);
            // A type whose element type is itself is not treated as a collection; otherwise the
            // element type needs [DataContract] directly, and a validator closed over it is
            // created by reflection.
            if (!(elementType == rootType) && elementType.IsDefined(typeof(DataContractAttribute), false))
                return new ListItemDataContractValidator((IDataContractValidator)Activator.CreateInstance(typeof(DataContractValidatorImplementation<>).MakeGenericType(elementType)));
            return null;
        }
    }
    internal sealed class ReferenceDataContractValidator : IDataContractValidator
    {
        private readonly MemberInfo memberInfo;
        private readonly Func<object,object> getValue;
        private readonly IDataContractValidator validator;
        /// <summary>
        /// isList is true when the member's element type differs from its declared type, so the
        /// value is enumerated item by item.
        /// </summary>
        private readonly bool isList;
        private ReferenceDataContractValidator(MemberInfo memberInfo,Func<object,object> getValue,IDataContractValidator validator,bool isList)
        {
            this.memberInfo = memberInfo;
            this.getValue = getValue;
            this.validator = validator;
            this.isList = isList;
        }
        void IDataContractValidator.Validate(object root,HashSet<object> alreadyValidated)
        {
            // A null member value is skipped here; whether it is allowed is decided by the
            // parent's required checks.
            object obj = getValue(root);
            if (obj == null)
                return;
            int index = 0;
            if (!isList)
            {
                try
                {
                    validator.Validate(obj,alreadyValidated);
                }
                catch (NoNullAllowedException ex)
                {
                    string str = ex.Data["ErrorPath"] as string;
                    // An Address member around a missing Street yields Address.Street.
                    ex.Data["ErrorPath"] = str.IsNullOrEmpty() ? memberInfo.Name : memberInfo.Name + "." + str;
                    throw;
                }
            }
            else
            {
                try
                {
                    foreach (object item in (IEnumerable)obj)
                    {
                        if (item != null)
                            validator.Validate(item,alreadyValidated);
                        ++index;
                    }
                }
                catch (NoNullAllowedException ex)
                {
                    string str = ex.Data["ErrorPath"] as string;
                    // An Items list gives Items[3] or Items[3].Name; nested wrappers compose, so
                    // an outer Orders list around this yields Orders[1].Items[3].Name.
                    ex.Data["ErrorPath"] = str.IsNullOrEmpty() ? string.Format("{0}[{1}]",memberInfo.Name,index) : string.Format("{0}[{1}].{2}",memberInfo.Name,index,str);
                    throw;
                }
            }
        }
        internal static IDataContractValidator CreateValidator(PropertyInfo propertyInfo)
        {
            Type propertyType = propertyInfo.PropertyType;
            Type elementType = ReflectionExtensions.GetElementType(propertyType);
            if (!elementType.IsDefined(typeof(DataContractAttribute), false))
                return null;
            // The getter closes over propertyInfo; the field variant below passes
            // FieldInfo.GetValue directly as the delegate.
            return new ReferenceDataContractValidator(propertyInfo, root => propertyInfo.GetValue(root,null), (IDataContractValidator)Activator.CreateInstance(typeof(DataContractValidatorImplementation<>).MakeGenericType(elementType)), elementType != propertyType);
        }
        internal static IDataContractValidator CreateValidator(FieldInfo fieldInfo)
        {
            Type fieldType = fieldInfo.FieldType;
            Type elementType = ReflectionExtensions.GetElementType(fieldType);
            if (!elementType.IsDefined(typeof(DataContractAttribute), false))
                return null;
            return new ReferenceDataContractValidator(fieldInfo, fieldInfo.GetValue, (IDataContractValidator)Activator.CreateInstance(typeof(DataContractValidatorImplementation<>).MakeGenericType(elementType)), elementType != fieldType);
        }
    }
}
