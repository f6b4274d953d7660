/*
 * Routes entity and property validation to the per-type provider singletons. TryValidate returns
 * every failure as an immutable list, while Validate throws the first one. Extension helpers add
 * exceptions to such lists, splitting an AggregateException into its inner exceptions and wrapping
 * a validator's exception with a message naming the validator. A shared key object marks
 * exceptions in Exception.Data.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Jaltalia.Diagnostics;
using Jaltalia.PersistenceFramework.Internal;
namespace Jaltalia.PersistenceFramework.Validation;
internal static class ValidationManager
{
    /// <summary>
    /// Serves as a key in Exception.Data; lookups go by this instance. IsUserGuiltlessOf reads the
    /// value stored under it.
    /// </summary>
    internal static object IsUserGuiltlessException { get; } = new();
    private static IEnumerable<Exception> GetExceptions(Exception exception)
    {
        // Flattens only one level: an AggregateException holding two exceptions yields those two,
        // and nested aggregates stay as they are. Any other exception yields itself alone.
        return exception is AggregateException aggregateException ? aggregateException.InnerExceptions : Enumerable.Repeat(exception, 1);
    }
    internal static IImmutableList<Exception> AddException(this IImmutableList<Exception> exceptions, Exception exception)
    {
        // A null exception returns the list unchanged.
        if (exception == null)
        {
            return exceptions;
        }
        // Immutable lists return a new list from AddRange, so callers must keep the returned
        // value.
        return exceptions.AddRange(GetExceptions(exception));
    }
    internal static IImmutableList<Exception> AddWrappedException(this IImmutableList<Exception> exceptions, IValidatorBase validator, Exception exception)
    {
        // The message combines the validator's short type name with the original message before
        // the exception is added.
        return exceptions.AddException(
            exception.WrapWithMessage(
                InternalErrors.ValidatorThrowsException.FormatWith(validator.GetType().GetShortTypeName(), exception.Message)));
    }
    internal static void Validate<TEntity>(TEntity entity, EntityValidationAction action) where TEntity : class
    {
        // Only the first collected exception is thrown; the rest are dropped.
        EntityValidationProvider<TEntity>.Instance.TryValidate(entity, action).ThrowFirst();
    }
    internal static IImmutableList<Exception> TryValidate<TEntity>(TEntity entity, EntityValidationAction action) where TEntity : class
    {
        return EntityValidationProvider<TEntity>.Instance.TryValidate(entity, action);
    }
    internal static void Validate<TEntity, TMember>(TEntity entity, IMemberInfo memberInfo, TMember newValue, PropertyValidationActions action) where TEntity : class
    {
        PropertyValidationProvider<TEntity, TMember>.Instance.TryValidate(entity, memberInfo, newValue, action).ThrowFirst();
    }
    internal static IImmutableList<Exception> TryValidate<TEntity, TMember>(TEntity entity, IMemberInfo memberInfo, TMember newValue, PropertyValidationActions action) where TEntity : class
    {
        return PropertyValidationProvider<TEntity, TMember>.Instance.TryValidate(entity, memberInfo, newValue, action);
    }
    internal static IImmutableList<Exception> TryValidate<TEntity, TMember>(TEntity entity, IMemberInfo memberInfo, Func<TEntity, TMember> getter, PropertyValidationActions action) where TEntity : class
    {
        // Checking HasValidator first means the getter runs only when a validator exists, so the
        // value is not read for nothing.
        if (PropertyValidationProvider<TEntity, TMember>.Instance.HasValidator(memberInfo, action) == false)
        {
            return ImmutableList<Exception>.Empty;
        }

        return PropertyValidationProvider<TEntity, TMember>.Instance.TryValidate(entity, memberInfo, getter(entity), action);
    }
    private static void ThrowFirst(this IImmutableList<Exception> exceptions)
    {
        // An empty list gives null, and nothing is thrown.
        var exception = exceptions.FirstOrDefault();
        if (exception is not null)
        {
            throw exception;
        }
    }
    internal static bool IsUserGuiltlessOf(this Exception exception)
    {
        // True only when the Data entry is the boxed bool true; a missing entry reads as null and
        // gives false.
        return Equals(true, exception.Data[IsUserGuiltlessException]);
    }
}
