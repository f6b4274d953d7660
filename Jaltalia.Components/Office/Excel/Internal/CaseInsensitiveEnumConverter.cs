/*
 * Converts between cell text and enum values. Reading first looks the upper-cased text up among
 * the localized names, then falls back to case-insensitive Enum.Parse. Writing uses the localized
 * name when one exists, otherwise the enum's own name.
 */
using System;
using Jaltalia.ComponentModel;

namespace Jaltalia.Office.Excel.Internal
{
	internal sealed class CaseInsensitiveEnumConverter<TEnum> : IExcelConverter<object> where TEnum : struct, Enum
	{
		internal static IExcelConverter<object> Instance { get; } = new CaseInsensitiveEnumConverter<TEnum>();

		object? IExcelConverter<object>.ToValue(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return null;
			}
			// Enum.Parse throws for text that matches neither, and IsValid checks only localized
			// names, so IsValid can be false for text this accepts.
			return LocalizedEnumConverter<TEnum>.Current.InverseDictionary.TryGetValue(value.ToUpperInvariant(), out var result)
				? result
				: Enum.Parse(typeof(TEnum), value, ignoreCase: true);
		}

		string? IExcelConverter<object>.ToString(object value)
		{
			if (value == null)
			{
				return null;
			}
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
			string key = value.ToUpperInvariant();
			TEnum value2;
			return LocalizedEnumConverter<TEnum>.Current.InverseDictionary.TryGetValue(key, out value2);
		}
	}
}
