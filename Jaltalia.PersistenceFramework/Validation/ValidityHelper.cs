/*
 * Helpers for entities with a ValidFrom/ValidTo period. One group builds expression trees for
 * filtering queries; another tests overlap and containment on objects in memory. A null period
 * bound stands for an open end and is replaced by DateTime.MinValue or DateTime.MaxValue. Validate
 * compares a pair of dates and returns, rather than throws, a ConstraintException, and the file
 * also has display-text and sequence-filter helpers.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using Jaltalia.ComponentModel;
using Jaltalia.PersistenceFramework.Internal;
namespace Jaltalia.PersistenceFramework.Validation;
public static class ValidityHelper
{
    /// <summary>
    /// Builds the expression entity =&gt; (min &lt;= ValidTo || ValidTo == null) &amp;&amp; (max
    /// &gt;= ValidFrom || ValidFrom == null), an inclusive overlap test. The entity's properties
    /// are converted to DateTime? so they compare with the nullable constants. Unlike the in-memory
    /// overloads, this does not swap reversed bounds.
    /// </summary>
    public static Expression<Func<TEntity, bool>> IsValidityInPeriod<TEntity>(DateTime? periodStartDate, DateTime? periodEndDate)
    where TEntity : IBusinessEntity, IValidFromTo
    {
        // Open ends: without a start the period reaches back to DateTime.MinValue, and without an
        // end it reaches forward to DateTime.MaxValue.
        periodStartDate ??= DateTime.MinValue;
        periodEndDate ??= DateTime.MaxValue;
        DateTime? minDate = periodStartDate;
        DateTime? maxDate = periodEndDate;
        const object nullValue = null;
        var minDateExpr = Expression.Constant(minDate, typeof(DateTime?));
        var maxDateExpr = Expression.Constant(maxDate, typeof(DateTime?));
        var nullValueExpr = Expression.Constant(nullValue, typeof(object));
        var entityExpr = Expression.Parameter(typeof(TEntity), "$entity");
        // The properties are looked up by name, so TEntity must expose ValidFrom and ValidTo under
        // exactly these names.
        MemberExpression validFromExpr = Expression.Property(entityExpr, "ValidFrom");
        MemberExpression validToExpr = Expression.Property(entityExpr, "ValidTo");
        UnaryExpression validFromConvertExpr = Expression.Convert(validFromExpr, typeof(DateTime?));
        UnaryExpression validToConvertExpr = Expression.Convert(validToExpr, typeof(DateTime?));
        var lambdaExpr = Expression.Lambda<Func<TEntity, bool>>(Expression.AndAlso(
            Expression.OrElse(
                Expression.LessThanOrEqual(minDateExpr, validToConvertExpr),
                Expression.Equal(validToConvertExpr, nullValueExpr)
                ),
            Expression.OrElse(
                Expression.GreaterThanOrEqual(maxDateExpr, validFromConvertExpr),
                Expression.Equal(validFromConvertExpr, nullValueExpr)
                )
            ), entityExpr);
        return lambdaExpr;
    }
    public static Expression<Func<TEntity, bool>> IsValidAtDate<TEntity>(DateTime date)
    where TEntity : IBusinessEntity, IValidFromTo
    {
        // A single instant: an entity matches when date lies within its period, ends included.
        return IsValidityInPeriod<TEntity>(date, date);
    }
    public static bool AreValidityPeriodsIntersecting(IValidFromTo firstEntity, IValidFromTo secondEntity)
    {
        if (secondEntity == null)
        {
            throw new ArgumentNullException("secondEntity");
        }
        // The two periods overlap when the first starts no later than the second ends and ends no
        // earlier than it starts.
        return firstEntity.IsValidityInPeriod(secondEntity.ValidFrom, secondEntity.ValidTo);
    }
    /// <summary>
    /// Compares calendar dates only, so times of day are ignored. With canBeEqual, the same day
    /// passes; without it, validFrom's day must be strictly earlier. Example: 10:00 and 08:00 on
    /// one day pass with canBeEqual but fail without it. Returns null when valid.
    /// </summary>
    public static Exception Validate(DateTime validFrom, DateTime validTo, bool canBeEqual = true, string validFromName = null, string validToName = null)
    {
        static object TryShorten(DateTime date)
        {
            // Midnight values print as a short date string in the current culture, and other
            // values keep their time.
            if(date.TimeOfDay == TimeSpan.Zero)
            {
                return date.ToShortDateString();
            }
            return date;
        }
        string errorMessageFormat = null;
        if (canBeEqual)
        {
            if(validFrom.Date > validTo.Date)
            {
                errorMessageFormat = ValidationErrors.ValidFromShouldBeLessOrEqualThanValidTo;
            }
        }
        else if (validFrom.Date >= validTo.Date)
        {
            errorMessageFormat = ValidationErrors.ValidFromShouldBeLessThanValidTo;
        }
        if (errorMessageFormat.IsNullOrEmpty() == false)
        {
            // The arguments fill the format in the order from-name, from-value, to-name, to-value,
            // with the names defaulting to the texts ValidationErrors.ValidFrom and
            // ValidationErrors.ValidTo.
            return new System.Data.ConstraintException(errorMessageFormat.FormatWith(validFromName ?? ValidationErrors.ValidFrom, TryShorten(validFrom), validToName ?? ValidationErrors.ValidTo, TryShorten(validTo)));
        }
        return null;
    }
    public static bool IsValidAtDate(this IValidFromTo entity, DateTime date)
    {
        return entity.IsValidityInPeriod(date, date);
    }
    public static bool IsValidityInPeriod(this IValidFromTo entity, DateTime? periodStartDate, DateTime? periodEndDate)
    {
        return entity.IsValidityInPeriod(periodStartDate ?? DateTime.MinValue, periodEndDate ?? DateTime.MaxValue);
    }
    public static bool IsValidityInPeriod(this IValidFromTo entity, DateTime periodStartDate, DateTime periodEndDate)
    {
        Check.Argument(entity, nameof(entity));
        // Reversed bounds are swapped, so a period given as 20..10 behaves like 10..20.
        if (periodStartDate > periodEndDate)
        {
            (periodEndDate, periodStartDate) = (periodStartDate, periodEndDate);
        }
        // Both ends are inclusive: an entity valid 1..5 overlaps the period 5..9, because 5 <= 5
        // and 9 >= 1.
        return periodStartDate <= entity.ValidTo && periodEndDate >= entity.ValidFrom;
    }
    public static bool IsValidityContainedWithinPeriod(this IValidFromTo entity, DateTime? periodStartDate, DateTime? periodEndDate)
    {
        return entity.IsValidityContainedWithinPeriod(periodStartDate ?? DateTime.MinValue, periodEndDate ?? DateTime.MaxValue);
    }
    public static bool IsValidityContainedWithinPeriod(this IValidFromTo entity, DateTime periodStartDate, DateTime periodEndDate)
    {
        Check.Argument(entity, nameof(entity));
        // Reversed bounds are swapped here as in the overlap test.
        if (periodStartDate > periodEndDate)
        {
            (periodEndDate, periodStartDate) = (periodStartDate, periodEndDate);
        }
        // The entity's whole period must lie inside the given one: 3..4 is inside 1..5, but 0..4
        // is not.
        return entity.ValidFrom >= periodStartDate && entity.ValidTo <= periodEndDate;
    }
    public static bool IsValidityContainedWithinEntity(this IValidFromTo entity, IValidFromTo outerEntity)
    {
        Check.Argument(outerEntity, nameof(outerEntity));
        // Uses the outer entity's own period as the bounds.
        return entity.IsValidityContainedWithinPeriod(outerEntity.ValidFrom, outerEntity.ValidTo);
    }
    public static bool DoesContainEntityInValidityPeriod(this IValidFromTo entity, IValidFromTo innerEntity)
    {
        Check.Argument(innerEntity, nameof(innerEntity));
        // The same containment test with the roles reversed: innerEntity must lie within this
        // entity.
        return innerEntity.IsValidityContainedWithinEntity(entity);
    }
    public static string GetValidityDisplayText(this IValidFromTo entity)
    {
        Check.Argument(entity, nameof(entity));
        return ValidationErrors.DateRangeDisplayText.FormatWith(entity.ValidFrom, entity.ValidTo);
    }
    public static IEnumerable<TEntity> WhereValidAtDate<TEntity>(this IEnumerable<TEntity> source, DateTime date) where TEntity : IValidFromTo
    {
        // Where is deferred, so the test runs with the captured date only when the result is
        // enumerated.
        return source.Where(entity => entity.IsValidAtDate(date));
    }
}
