using System;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Runtime.InteropServices
{
    /// <summary>
    /// Converts between <see cref="Nullable"/> and COM-based values.
    /// </summary>
    public static class ComConvert
    {
        /// <summary>
        /// Gets the minimum <see cref="DateTime"/> value associated with an unspecified value.
        /// </summary>
        public static DateTime MinDateTime { get; } = DateTime.FromOADate(0d);

        /// <summary>Tests if <paramref name="value"/> is null and returns the default value or the value if it is not null.</summary>
        /// <param name="value">The value to check.</param>
        /// <param name="defaultValue">The default value if <paramref name="value"/> is <see langword="null"/>.</param>
        public static int ToValue(int? value, int defaultValue = int.MinValue)
        {
            // Null becomes int.MinValue by default, so a real int.MinValue cannot be told apart
            // from null on the COM side.
            return value ?? defaultValue;
        }

        /// <summary>Tests if <paramref name="value"/> is the default value and returns null or the value otherwise.</summary>
        /// <param name="value">The value to check.</param>
        /// <param name="defaultValue">The default value to check.</param>
        public static int? ToNullable(int value, int defaultValue = int.MinValue)
        {
            // Reverses ToValue: the sentinel turns back into null. With the defaults, int.MinValue
            // gives null and 5 gives 5.
            return value == defaultValue ? (int?)null : value;
        }

        /// <summary>Tests if <paramref name="value"/> is null and returns the default value or the value if it is not null.</summary>
        /// <param name="value">The value to check.</param>
        /// <param name="defaultValue">The default value if <paramref name="value"/> is <see langword="null"/>.</param>
        public static long ToValue(long? value, long defaultValue = long.MinValue)
        {
            return value ?? defaultValue;
        }

        /// <summary>Tests if <paramref name="value"/> is the default value and returns null or the value otherwise.</summary>
        /// <param name="value">The value to check.</param>
        /// <param name="defaultValue">The default value to check.</param>
        public static long? ToNullable(long value, long defaultValue = long.MinValue)
        {
            return value == defaultValue ? (long?)null : value;
        }

        /// <summary>Tests if <paramref name="value"/> is null and returns the default value or the value if it is not null.</summary>
        /// <param name="value">The value to check.</param>
        /// <param name="defaultValue">The default value if <paramref name="value"/> is <see langword="null"/>.</param>
        public static double ToValue(decimal? value, double defaultValue = double.NaN)
        {
            // Converting decimal to double may lose precision; for example, 0.1m becomes the
            // nearest double to 0.1.
            return value == null ? defaultValue : (double)value.Value;
        }

        /// <summary>Tests if <paramref name="value"/> is the default value and returns null or the value otherwise.</summary>
        /// <param name="value">The value to check.</param>
        /// <param name="defaultValue">The default value to check.</param>
        public static decimal? ToNullable(double value, double defaultValue = double.NaN)
        {
            // NaN is checked on its own because NaN == NaN is false, so the equality test alone
            // would never match the default NaN.
            return double.IsNaN(value) || value == defaultValue ? (decimal?)null : (decimal)value;
        }

        /// <summary>
        /// Tests if <paramref name="value"/> is null and returns the default value or the value if it is not null.
        /// </summary>
        /// <param name="value">The value to check.</param>
        public static DateTime ToValue(DateTime? value)
        {
            // Null maps to the OLE Automation date zero, which is 30 December 1899, midnight.
            return value ?? MinDateTime;
        }

        /// <summary>
        /// Tests if <paramref name="value"/> is the default value and returns null or the value otherwise.
        /// </summary>
        /// <param name="value">The value to check.</param>
        public static DateTime? ToNullable(DateTime value)
        {
            // Only that exact instant becomes null; any other time on the same day is kept.
            return value == MinDateTime ? (DateTime?)null : value;
        }

        /// <summary>
        /// Converts a <see cref="Nullable{TEnum}"/> value to a COM compatible <see cref="Enum"/> value.
        /// </summary>
        /// <param name="value">The value.</param>
        public static TEnum ToValue<TEnum>(TEnum? value) where TEnum : struct, Enum
        {
            // Null maps to the enum value -1, which works as a sentinel even when the enum has no
            // member for it.
            return (TEnum?)value ?? (TEnum)(object)-1;
        }

        /// <summary>
        /// Converts a COM compatible <see cref="Enum"/> value to <see cref="Nullable{TEnum}"/> value.
        /// </summary>
        /// <param name="value">The value.</param>
        public static TEnum? ToNullable<TEnum>(TEnum value) where TEnum : struct, Enum
        {
            // Unboxing to int assumes an int-based enum; other underlying types throw
            // InvalidCastException here.
            return (int)(object)value == -1 ? (TEnum?)null : value;
        }

        /// <summary>
        /// Convert a <see cref="Nullable{Boolean}"/> to a <see cref="NullableBoolean"/> value.
        /// </summary>
        /// <param name="value">The value.</param>
        public static NullableBoolean ToValue(bool? value)
        {
            if (value == null)
                return NullableBoolean.Null;

            return value.Value ? NullableBoolean.True : NullableBoolean.False;
        }

        /// <summary>
        /// Convert a <see cref="NullableBoolean"/> to a <see cref="Nullable{Boolean}"/>  value.
        /// </summary>
        /// <param name="value">The value.</param>
        public static bool? ToNullable(NullableBoolean value)
        {
            switch (value)
            {
                case NullableBoolean.Null:
                    return null;
                case NullableBoolean.True:
                    return true;
                case NullableBoolean.False:
                    return false;
                default:
                    // Values outside the three defined members are rejected rather than guessed.
                    throw new InvalidOperationException();
            }
        }
    }
}
