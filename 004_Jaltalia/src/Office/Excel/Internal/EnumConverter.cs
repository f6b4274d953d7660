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
			TEnum value2;
			return LocalizedEnumConverter<TEnum>.Current.InverseDictionary.TryGetValue(value, out value2);
		}
	}
}
