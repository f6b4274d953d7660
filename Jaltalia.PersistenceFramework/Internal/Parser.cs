/*
 * Parses text into nullable bool, DateTime, decimal, Guid and long values using invariant formats,
 * and truncates DateTime values to whole seconds. Each TryParse returns true with a non-null
 * value, or false with null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal static class Parser
    {
        /// <summary>
        /// One second is 10,000,000 ticks, so removing the remainder truncates toward the earlier
        /// second: 12:00:05.7 becomes 12:00:05. The result's Kind is then cleared to Unspecified.
        /// </summary>
        internal static DateTime InternalRound(this DateTime value) => DateTime.SpecifyKind(value.AddTicks(-(value.Ticks % 10000000L)), DateTimeKind.Unspecified);

        internal static DateTime? InternalRound(this DateTime? value) => value is null ? value : InternalRound(value.Value);

        internal static bool TryParse(string expression, [NotNullWhen(true)] out bool? value)
        {
            // Trim throws on a null expression, so callers must pass a string.
            expression = expression.Trim();

            // A single character is matched case-insensitively after trimming: " y " and "j" give
            // true, and "n" gives false. Any other single character, such as "2", falls through to
            // bool.TryParse and fails.
            if (expression.Length is 1)
            {
                switch (char.ToUpper(expression[0], CultureInfo.InvariantCulture))
                {
                    case '0':
                    case 'F':
                    case 'N':
                        value = false;
                        return true;

                    case '1':
                    case 'J':
                    case 'T':
                    case 'Y':
                        value = true;
                        return true;
                }
            }

            // bool.TryParse accepts only "true" and "false", in any letter case.
            if (bool.TryParse(expression, out var result))
            {
                value = result;
                return true;
            }

            value = null;
            return false;
        }

        internal static bool TryParse(string expression, [NotNullWhen(true)] out DateTime? value)
        {
            // NoCurrentDateDefault gives a time-only string the date 0001-01-01 rather than today.
            // A string with an explicit offset is converted to local time, and the Kind is then
            // reset to Unspecified.
            if (DateTime.TryParse(
                expression,
                DateTimeFormatInfo.InvariantInfo,
                DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.NoCurrentDateDefault | DateTimeStyles.AssumeLocal,
                out var result))
            {
                value = DateTime.SpecifyKind(result, DateTimeKind.Unspecified);
                return true;
            }

            value = null;
            return false;
        }

        internal static bool TryParse(string expression, [NotNullWhen(true)] out decimal? value)
        {
            // No thousands separators or exponents are allowed: "-1.5" parses, but "1,000" and
            // "1e3" fail.
            if (decimal.TryParse(
                expression,
                NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                NumberFormatInfo.InvariantInfo,
                out var result))
            {
                value = result;
                return true;
            }

            value = null;
            return false;
        }

        /// <summary>
        /// Both branches assign value; the "is not null" test is always true after assigning a
        /// Guid, and the "!= null" test is always false after assigning null, so the result follows
        /// Guid.TryParse.
        /// </summary>
        internal static bool TryParse(string expression, [NotNullWhen(true)] out Guid? value) => Guid.TryParse(expression, out var result) ? (value = result) is not null : (value = null) != null;

        /// <summary>
        /// Uses the same assign-and-test pattern, delegating to the long overload below.
        /// </summary>
        internal static bool TryParse(string expression, [NotNullWhen(true)] out long? value) => TryParse(expression, out long @long) ? (value = @long) is not null : (value = null) != null;

        /// <summary>
        /// NumberStyles.Integer allows surrounding whitespace and a leading sign, but no separators
        /// or decimal point.
        /// </summary>
        internal static bool TryParse(string expression, out long value) =>
            long.TryParse(expression, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out value);
    }
}
