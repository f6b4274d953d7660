/*
 * Converts between strings and any TValue with Convert.ChangeType under the invariant culture.
 * Values are written through their own ToString, and every string is accepted as valid.
 */
using System;
using System.Globalization;

namespace Jaltalia.Office.Excel.Internal
{
    internal sealed class FallbackConverter<TValue> : IExcelConverter<TValue>
    {
        internal static IExcelConverter<TValue> Instance { get; } = new FallbackConverter<TValue>();

        TValue IExcelConverter<TValue>.ToValue(string value)
        {
            return (TValue)Convert.ChangeType(value, typeof(TValue), CultureInfo.InvariantCulture);
        }

        string IExcelConverter<TValue>.ToString(TValue value)
        {
            // A null value gives null text.
            return value?.ToString();
        }

        bool IExcelConverter<TValue>.IsValid(string value)
        {
            // Because this always returns true, unconvertible text only shows up as an exception
            // from ToValue.
            return true;
        }
    }
}
