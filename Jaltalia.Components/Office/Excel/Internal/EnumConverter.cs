/*
 * Converts between values of TEnum and cell text through the localized name tables of
 * LocalizedEnumConverter, falling back to enum names where no localized name exists.
 */
using System;
using Jaltalia.ComponentModel;

namespace Jaltalia.Office.Excel.Internal
{
	/// <summary>
	/// Case-sensitive lookup of localized names; null never validates.
	/// </summary>
	internal sealed class EnumConverter<TEnum> : IExcelConverter<object> where TEnum : struct, Enum
	{
		internal static IExcelConverter<object> Instance { get; } = new EnumConverter<TEnum>();

		object? IExcelConverter<object>.ToValue(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return null;
			}
			// Text missing from the localized table goes to Enum.Parse, which also accepts member
			// names and numeric strings and throws on anything else.
			return LocalizedEnumConverter<TEnum>.Current.InverseDictionary.TryGetValue(value, out var result)
				? result
				: Enum.Parse(typeof(TEnum), value);
		}

		string? IExcelConverter<object>.ToString(object value)
		{
			if (value == null)
			{
				return null;
			}
			// The cast throws if value is not a boxed TEnum.
			if (LocalizedEnumConverter<TEnum>.Current.ValueDictionary.TryGetValue((TEnum)value, out var value2))
			{
				return value2;
			}
			return value.ToString();
		}

		bool IExcelConverter<object>.IsValid(string value)
		{
			if (value == null)
			{
				return false;
			}
			TEnum value2;
			// Only localized names validate, although ToValue also accepts member names.
			return LocalizedEnumConverter<TEnum>.Current.InverseDictionary.TryGetValue(value, out value2);
		}
	}
}
