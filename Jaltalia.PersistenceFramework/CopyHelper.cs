/*
 * Copies values between business entities and plain objects. Field copies run inside the target
 * context's ExecuteTransacted and skip read-only target fields. They collect the fields whose
 * SetValue reports a change and raise one FireMemberChanged for them at the end. Fields are paired
 * one-to-one on the same type, by position, or by joining on database or member name. Reference
 * copies move single-valued references between entities of the same type, while property copies
 * hand off to DataContextHelper or PropertyCopyHelper.
 */
using Jaltalia.PersistenceFramework.Internal;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Jaltalia.PersistenceFramework
{
  public static class CopyHelper
  {
    /// <summary>
    /// Unwraps a TargetInvocationException through WrapWithInnerException and returns any other
    /// exception unchanged.
    /// </summary>
    private static Exception ReviseException(Exception e)
    {
      // No need to wrap MemberAccessException or ArgumentException
      return !(e is TargetInvocationException targetInvocationException)
          ? e
          : targetInvocationException.WrapWithInnerException();
    }




    private static void CopyFields(IBusinessEntity source, IBusinessEntity target, IEnumerable<(IFieldInfo, IFieldInfo)> mapping)
    {
      Check.Entity(source);
      Check.Entity(target);
      target.Context.AsWritable.ExecuteTransacted(() => CopyFieldsCore(source, target, mapping));
    }


    private static void CopyFieldsCore(IBusinessEntity source, IBusinessEntity target, IEnumerable<(IFieldInfo, IFieldInfo)> mapping)
    {
      // Changes are announced only once, after the loop, so a field that throws stops the copy
      // before any notification is raised.
      IImmutableList<IFieldInfo> changedFields = ImmutableList<IFieldInfo>.Empty;

      // Read-only targets are filtered out before the source value is read.
      foreach ((IFieldInfo sourceField, IFieldInfo targetField) in mapping.Where(map => !map.Item2.IsReadOnly))
      {
        object value = sourceField.GetValue(source);
        try
        {
          if (targetField.SetValue(target, value, true))
          {
            changedFields = changedFields.Add(targetField);
          }
        }
        catch (Exception e)
        {
          // The failure message names the value, the target's name in the current UI culture and
          // the field's display name.
          throw ReviseException(e).WrapWithMessage(InternalErrors.CannotCopyProperty,
              value, target.GetCultureSpecificName(CultureInfo.CurrentUICulture), targetField.DisplayName);
        }
      }

      ((BusinessEntityBase)target).FireMemberChanged(changedFields);
    }


    public static void Copy(this IEnumerable<IFieldInfo> fields, IBusinessEntity source, IBusinessEntity target)
    {
      Check.Entity(source);
      Check.Entity(target);
      Check.Item(fields);

      // The runtime types must be exactly equal; an instance of a subclass does not pass.
      if (target.GetType() != source.GetType())
      {
        throw ExceptionBuilder.InvalidCast(source.GetType(), target.GetType());
      }

      target.Context.AsWritable.ExecuteTransacted(() => CopyCore(fields, source, target));
    }


    private static void CopyCore(IEnumerable<IFieldInfo> fields, IBusinessEntity source, IBusinessEntity target)
    {
      // The Where filter performs the writes as a side effect, and ToImmutableList runs them all
      // before the notification.
      IImmutableList<IMemberInfo> changedMembers = fields
          .Where(field => !field.IsReadOnly && field.SetValue(target, field.GetValue(source), true))
          .ToImmutableList<IMemberInfo>();

      ((BusinessEntityBase)target).FireMemberChanged(changedMembers);
    }




    public static void Copy(this IEnumerable<IFieldInfo> sourceFields, IBusinessEntity source, IBusinessEntity target, params IFieldInfo[] targetFields)
    {
      Check.Item(sourceFields);
      // Zip pairs fields by position and stops at the shorter side; for example, three source
      // fields and two target fields copy two values.
      CopyFields(Check.Argument(source, nameof(source)), Check.Argument(target, nameof(target)), sourceFields.Zip(targetFields, (src, tgt) => (src, tgt)));
    }


    public static void Copy(this IEnumerable<IFieldInfo> sourceFields, IBusinessEntity source, IBusinessEntity target, FieldMapping fieldMapping)
    {
      Check.Entity(target);
      Check.Item(sourceFields);

      // Target fields are the database fields of the target's runtime type.
      IEnumerable<IFieldInfo> targetFields = QueryHelper.GetHelper(target.GetType()).DatabaseFields;

      IEnumerable<(IFieldInfo tfield, IFieldInfo vfield)> fieldMap;
      switch (fieldMapping)
      {
        case FieldMapping.ByFieldName:
          // Inner join on database field names, ignoring case; unmatched fields on either side are
          // dropped.
          fieldMap = sourceFields
              .Join(targetFields, (src) => src.DbFieldName, (tgt) => tgt.DbFieldName, (src, tgt) => (src, tgt), StringComparer.OrdinalIgnoreCase);
          break;

        case FieldMapping.ByPropertyName:
          // Member names must match with exact ordinal casing.
          fieldMap = sourceFields
              .Join(targetFields, (src) => src.MemberName, (tgt) => tgt.MemberName, (src, tgt) => (src, tgt), StringComparer.Ordinal);
          break;

        default:
          // Any value other than the two handled mappings throws.
          throw ExceptionBuilder.SwitchClauseDefaultError(fieldMapping);
      }

      CopyFields(source, target, fieldMap);
    }


    //! Copy any foreign keys associated with the 'from' entity to the 'to' entity.
    public static void Copy(this IEnumerable<IReferenceInfo> references, IBusinessEntity source, IBusinessEntity target)
    {
      Check.Entity(source);
      Check.Item(references);

      // target is asserted non-null here, and the type check then runs inside the transaction.
      JaltaliaAssert.IsNotNull(target, nameof(target)).Context.AsWritable.ExecuteTransacted(() => CopyCore(references, source, target));
    }


    private static void CopyCore(IEnumerable<IReferenceInfo> references, IBusinessEntity source, IBusinessEntity target)
    {
      if (target.GetType() != source.GetType())
      {
        throw ExceptionBuilder.InvalidCast(source.GetType(), target.GetType());
      }

      // Every reference is checked for being single before any is written, so a list reference
      // aborts without partial changes.
      foreach (IReferenceInfo info in references)
      {
        if (!info.IsSingle)
        {
          throw ExceptionBuilder.InvalidListOperation();
        }
      }

      foreach (IReferenceInfo info in references)
      {
        info.SetValue(target, info.GetValue(source));
      }
    }




    public static void CopyPropertiesFrom<TSource>(this IBusinessEntity entity, TSource source,
        CopyPropertiesOptions options = CopyPropertiesOptions.None, ICollection<string> exclusions = null)
        where TSource : class
    {
      // entity is tested up front because its Context is read to start the transaction.
      if (entity is null)
      {
        throw new ArgumentNullException(nameof(entity));
      }

      Check.Argument(source, nameof(source));

      // The helper is chosen by the entity's runtime type.
      IDataContextHelper helper = DataContextHelper.GetHelper(entity.GetType());
      entity.Context.AsWritable.ExecuteTransacted(() => helper.CopyPropertiesFrom(entity, source, options, exclusions));
    }


    public static void CopyPropertiesTo<TTarget>(this IBusinessEntity entity, TTarget target,
        CopyPropertiesOptions options = CopyPropertiesOptions.None) where TTarget : class
    {
      // Unlike CopyPropertiesFrom, this runs without a transaction on the entity's context.
      IDataContextHelper helper = DataContextHelper.GetHelper(Check.Argument(entity, nameof(entity)).GetType());
      helper.CopyPropertiesTo(entity, Check.Argument(target, nameof(target)), options);
    }


    public static TTarget ConvertTo<TTarget>(this IBusinessEntity entity,
        CopyPropertiesOptions options = CopyPropertiesOptions.None) where TTarget : class, new()
    {
      // TTarget is built with its parameterless constructor, then filled through CopyPropertiesTo
      // with the same options.
      var result = new TTarget();
      CopyPropertiesTo(entity, result, options);
      return result;
    }


    public static void CopyProperties<TSource, TTarget>(TSource source, TTarget target,
        CopyPropertiesOptions options = CopyPropertiesOptions.None, ICollection<string> exclusions = null)
        where TSource : class
        where TTarget : class
    {
      // Works on any two reference types through PropertyCopyHelper, with no data context or
      // transaction.
      PropertyCopyHelper<TSource, TTarget>.CopyProperties(Check.Argument(source, nameof(source)),
          Check.Argument(target, nameof(target)), options, exclusions);
    }
  }
}
