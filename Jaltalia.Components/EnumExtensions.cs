/*
 * Tests flag bits on enum values and looks up localized enum names. Each flag test converts both
 * operands to unsigned 64-bit numbers using the invariant culture, then masks one with the other.
 */
using System;
using System.Globalization;

using Jaltalia.ComponentModel;


namespace Jaltalia
{
	[CLSCompliant(false)]
	public static class EnumExtensions
	{
		public static bool AllClear<T>(this T theEnum, T enumValue)
			where T : struct, IFormattable, IConvertible
		{
			// Example with value 0b0101 and mask 0b0110: value & mask is 0b0100. AllClear is
			// false, AnyClear is true because 0b0100 differs from 0b0110, and AnySet is true.
			var mask = enumValue.ToUInt64(CultureInfo.InvariantCulture);
			var value = theEnum.ToUInt64(CultureInfo.InvariantCulture);

			return (value & mask) == 0ul;
		} // AllClear()


		public static bool AnyClear<T>(this T theEnum, T enumValue)
			where T : struct, IFormattable, IConvertible
		{
			ulong mask = enumValue.ToUInt64(CultureInfo.InvariantCulture);
			ulong value = theEnum.ToUInt64(CultureInfo.InvariantCulture);

			// With an all-zero mask, value & mask equals the mask, so AnyClear returns false.
			return (value & mask) != mask;
		} // AnyClear()


		public static bool AnySet<T>(this T theEnum, T enumValue)
			where T : struct, IFormattable, IConvertible
		{
			var mask = enumValue.ToUInt64(CultureInfo.InvariantCulture);
			var value = theEnum.ToUInt64(CultureInfo.InvariantCulture);

			return (value & mask) != 0ul;
		} // AnySet()



		public static string GetLocalizedName<TEnum>(this TEnum value)
			where TEnum : struct, Enum
		{
			return LocalizedEnumConverter<TEnum>.GetName(value);
		} // GetLocalizedName()
	} // class EnumExtensions
}
