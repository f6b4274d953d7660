using System;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using Jaltalia.Probability;

namespace Jaltalia.ComponentModel.DataAnnotations
{
	/// <summary>
	/// Checks if a string is formatted in a way as an imei needs to.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed partial class ImeiAttribute : ValidationAttribute
	{
		/// <summary>
		/// Determines whether the specified value is valid.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns><c>true</c> if the specified value is valid; otherwise, <c>false</c>.</returns>
		public override bool IsValid(object value)
		{
			// A null value counts as valid, so a required value needs a separate check.
			string imei = value != null ? value.ToString() : null;
			return imei == null || IsImei(imei);
		}

		/// <summary>
		/// Checks if a string is formatted in a way as an imei needs to.
		/// </summary>
		/// <param name="imei">The imei string.</param>
		/// <returns>Wether a given string is in an imei format.</returns>
		public static bool IsImei(string imei)
		{
			// The format check runs first, so the digit parsing only ever sees exactly 15 ASCII
			// digits.
			return HasImeiFormat(imei) && GetCheckDigit(imei) == GetCalculatedCheckDigit(imei);
		}

		private static int SevenRandomDigits =>
			PseudoRandom.Next(1000000, 9999999);

		private static readonly Regex imeiRegex = new Regex("^[0-9]{15}$", RegexOptions.Compiled);

		private static bool HasImeiFormat(string imei)
		{
			return imeiRegex.IsMatch(imei);
		}

		/// <summary>
		/// The last of the 15 digits is the check digit.
		/// </summary>
		private static int GetCheckDigit(string imei)
		{
			return imei[14] - '0';
		}

		private static int GetCalculatedCheckDigit(string imei)
		{
			var currentPosition = 2;
			var cds = 0;
			// Works from digit 14 down to digit 1, leaving out the check digit at index 14. The
			// weight alternates 2, 1, 2, and so on, starting with the rightmost of these.
			for (var i = 13; i >= 0; i--)
			{
				var curDigit = int.Parse(imei.Substring(i, 1), System.Globalization.CultureInfo.InvariantCulture) * currentPosition;
				var curDigitString = curDigit.ToString(System.Globalization.CultureInfo.InvariantCulture);
				// The digits of a two-digit product are added separately, for example 7 * 2 = 14
				// adds 1 + 4 = 5.
				for (var cd = 0; cd < curDigitString.Length; cd++)
				{
					cds += int.Parse(curDigitString.Substring(cd, 1), System.Globalization.CultureInfo.InvariantCulture);
				}

				// 3 - 2 = 1 and 3 - 1 = 2, so the weight toggles between 2 and 1.
				currentPosition = -currentPosition + 3;
			}

			// For a digit sum of 52 this gives 10 - 2 = 8; a sum ending in 0 gives 10, which the
			// next line maps to 0.
			var res = 10 - (cds % 10);
			res = (res == 10) ? 0 : res;
			return res;
		}
	}
}
