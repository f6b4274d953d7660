#nullable enable

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Jaltalia {
	/// <summary>
	/// Extension helpers on strings. Null and empty input is usually handed back unchanged rather
	/// than rejected, unless a method says otherwise.
	/// </summary>
	public static partial class StringExtensions {

		/// <summary>
		/// Tab, carriage return and line feed are the only characters below 32 that are not treated
		/// as invalid control characters.
		/// </summary>
		private static readonly IList<char> allowedControlChars = new[]{'\t', '\r', '\n' };

		/// <summary>
		/// Zip pairs each source character with the target at the same position, so both strings
		/// must stay the same length and the source must hold no duplicates, or ToDictionary throws
		/// at type load. Only listed letters and digits change; the map is not its own inverse, so
		/// pseudonymising twice does not restore the text.
		/// </summary>
		private static readonly IDictionary<char, char> pseudonymization =
			"aeioujyäöüAEIOUJYÄÖÜbcdfghklmnpqrstvwxzBCDFGHKLMNPQRSTVWXZ0123456789".Zip("uieaoyjüäöOAUEIYJÜÄÖwwhhssttkkbbffmmrrdTTBBDDNNCCDDZZFFHHL9977331155", (s, t) => new { s, t })
			.ToDictionary(item => item.s, item => item.t);

		private static readonly IDictionary<char, char> replaceWithHyphen =
			new Dictionary<char, char>{
				{'‐','-' },     // Hyphen
				{'‑','-' }      // Non-breaking hyphen
			};

		private static readonly IDictionary<char, char> replaceWithSpace =
			GetReplaceWithSpace();

		/// <summary>
		/// Must stay declared after replaceWithSpace and replaceWithHyphen, because static fields
		/// initialise in text order and GetAllStringNormalizeChars reads both.
		/// </summary>
		private static readonly IDictionary<char, char> allStringNormalizeChars = GetAllStringNormalizeChars();

		private static IDictionary<char, char> GetAllStringNormalizeChars() {
			var result = new Dictionary<char, char>(replaceWithSpace);
			// Relies on an Add overload for dictionaries taking a whole dictionary; a key in both
			// sets would make this throw.
			result.Add(replaceWithHyphen);
			return result;
		}

		/// <summary>
		/// Maps every space separator, control and format character in the range to a plain space.
		/// The loop stops before char.MaxValue, so that last value is never checked; a bound of "&lt;=
		/// char.MaxValue" would never end because char wraps around.
		/// </summary>
		private static IDictionary<char, char> GetReplaceWithSpace() {
			var result = new Dictionary<char, char>();
			for (var c = char.MinValue; c < char.MaxValue; c++) {
				switch (System.Char.GetUnicodeCategory(c)) {
					case UnicodeCategory.SpaceSeparator:
					case UnicodeCategory.Control: // like CR LF
					case UnicodeCategory.Format:
						result.Add(c, ' ');
						break;
				}
			}
			// Tab and line breaks are kept so that normalising does not flatten multi-line text,
			// and the space is removed because mapping it to itself is pointless.
			result.Remove('\t');
			result.Remove('\n');
			result.Remove('\r');
			result.Remove(' ');
			return result;
		}

		/// <summary>
		/// Formats the specified string.
		/// </summary>
		/// <param name="format">The string to format.</param>
		/// <param name="args">The arguments.</param>
		/// <returns>The formatted string.</returns>
		/// <remarks>Format is merely a helper function. Do <b>not</b> call format with a string literal!</remarks>
		public static string? FormatWith(this string? format, params object[]? args) {
			// With null args the format string is returned untouched, so braces in it are never
			// parsed; with any args, even an empty array, string.Format runs and throws on a null
			// format.
			return args == null ? format : string.Format(CultureInfo.CurrentCulture, format!, args);
		}

		/// <summary>
		/// Splits the source string by the specified separator.
		/// </summary>
		/// <param name="value">The string to split</param>
		/// <param name="separator">The separator</param>
		/// <returns>An string array that contains the substrings in this instance that are ddelimited by separator.
		/// If separator does not appear in this instance, the return value is an string array containing of this instance.</returns>
		[return: NotNull]
		public static string[] Split(this string? value, string separator) {
			// A null or empty value gives an empty array, not an array holding one empty string.
			return value.Split(separator, StringSplitOptions.None);
		}

		/// <summary>
		/// Splits the source string by the specified separator and split options.
		/// </summary>
		/// <param name="value">The string to split</param>
		/// <param name="separator">The separator</param>
		/// <returns>An string array that contains the substrings in this instance that are ddelimited by separator.
		/// If separator does not appear in this instance, the return value is an string array containing of this instance.</returns>
		[return: NotNull]
		public static string[] Split(this string? value, string separator, StringSplitOptions options) {
			if (value.IsNullOrEmpty()) return Array.Empty<string>();
			return value.Split(new[] { separator }, options);
		}

		/// <summary>
		/// Gets the left part of the string with the specified length.
		/// If the string is null or the length is null the string is returned.
		/// </summary>
		/// <param name="instance">The string.</param>
		/// <param name="count">The length.</param>
		/// <remarks>http://stackoverflow.com/questions/1457131/what-is-the-c-sharp-equivalent-of-the-vb-net-function-left</remarks>
		/// <returns>The left string</returns>
		public static string? Left(this string? instance, int count) {
			if (count < 0) throw new ArgumentOutOfRangeException("count");
			// A count at or beyond the length returns the same instance; zero returns an empty
			// string.
			if (instance.IsNullOrEmpty() || instance.Length < count) return instance;
			return instance.Substring(0, count);
		}

		/// <summary>
		/// Gets the right part of the string with the specified length.
		/// If the string is null or the length is null the string is returned.
		/// </summary>
		/// <param name="instance">The string.</param>
		/// <param name="count">The length.</param>
		/// <remarks>http://stackoverflow.com/questions/1457131/what-is-the-c-sharp-equivalent-of-the-vb-net-function-left</remarks>
		/// <returns>The right string</returns>
		public static string? Right(this string? instance, int count) {
			if (count < 0) throw new ArgumentOutOfRangeException("count");
			// With count equal to the length the whole string is returned; for example "abcd" with
			// 2 gives "cd".
			if (instance.IsNullOrEmpty() || instance.Length < count) return instance;
			return instance.Substring(instance.Length - count);
		}

		/// <summary>
		/// Pseudonymizes the string by switching letters and digits
		/// </summary>
		/// <param name="instance">The string to pseudonymize</param>
		/// <returns>The pseudonymized string</returns>
		/// <remarks>
		/// Vowels, consonants and digits are switched using a fixed mapping.
		/// All other chars are not changed
		/// </remarks>
		public static string? Pseudonymize(this string? instance) {
			if (instance.IsNullOrEmpty()) return instance;
			var result = new StringBuilder(instance);
			for (var i = 0; i < result.Length; i++) {
				if (pseudonymization.TryGetValue(result[i], out var newChar))
					result[i] = newChar;
			}
			return result.ToString();
		}

		///<summary>
		/// Replaces all <paramref name="oldChars"/> in the specified string with the <paramref name="newChar"/>
		///</summary>
		[return: NotNullIfNotNull("instance")]
		public static string? Replace(this string? instance, IEnumerable<char> oldChars, char newChar) {
			if (oldChars == null) throw new ArgumentNullException("oldChars");
			if (instance.IsNullOrEmpty()) return instance;

			var builder = new StringBuilder(instance);
			// Each character is replaced in turn, so a listed character equal to newChar has no
			// effect.
			foreach (var c in oldChars)
				builder.Replace(c, newChar);
			return builder.ToString();
		}

		///<summary>
		/// Replaces all <paramref name="isValid"/> marked chars in the specified string with the <paramref name="newChar"/>
		///</summary>
		[return: NotNullIfNotNull("instance")]
		public static string? Replace(this string? instance, Func<char, bool> isValid, char newChar) {
			if (isValid == null) throw new ArgumentNullException("isValid");
			if (instance.IsNullOrEmpty()) return instance;

			var builder = new StringBuilder(instance);
			for (var i = 0; i < builder.Length; i++)
				if (false == isValid(builder[i]))
					builder[i] = newChar;
			return builder.ToString();
		}

		///<summary>
		///valid characters: '\t', '\r' and '\n'
		///invalid characters: other charavters less than 32
		///</summary>
		///<returns></returns>
		public static bool ContainsInvalidControlCharacters(this string? instance) {
			if (instance.IsNullOrEmpty()) return false;
			foreach (var c in instance) {
				if (IsInvalidControlCharacter(c))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Determines whether the char is an invalid control chars
		/// </summary>
		/// <param name="c">The chars.</param>
		/// <returns><c>true</c> if the char is an invalid control char; otherwise, <c>false</c>.</returns>
		private static bool IsInvalidControlCharacter(char c) {
			return (c < 32) && (false == allowedControlChars.Contains(c));
		}

		[return: NotNullIfNotNull("instance")]
		public static string? ReplaceInvalidControlCharacters(this string? instance) {
			// The scan first avoids allocating a builder when nothing needs replacing; the result
			// has the same length as the input.
			if (instance.ContainsInvalidControlCharacters() == false) return instance;
			var result = new StringBuilder(instance);
			for (var i = result.Length - 1; i >= 0; i--) {
				var c = result[i];
				if (IsInvalidControlCharacter(c))
					result[i] = ' ';
			}
			return result.ToString();
		}

		/// <summary>
		/// Throws when any invalid control character is present, listing each one in the message
		/// through the replacement format and its byte code; returns normally otherwise.
		/// </summary>
		public static void CheckForInvalidControlCharacters(this string? instance) {
			if (instance.ContainsInvalidControlCharacters() == false) return;
			var result = new StringBuilder(instance);
			// Walks backwards so that inserting the longer replacement text does not shift the
			// indexes still to be visited.
			for (var i = result.Length - 1; i >= 0; i--) {
				var c = result[i];
				if (IsInvalidControlCharacter(c)) {
					result.Remove(i, 1);
					result.Insert(i, JaltaliaErrors.InvalidCharacterReplacement.FormatWith((byte)c));
				}
			}
			throw new InvalidOperationException(JaltaliaErrors.StringContainsInvalidCharacters.FormatWith(result));
		}

		/// <summary>
		/// Modifies a <see cref="String"/> that might be sent as a parameter string to under-bocked WindowServices, to use it at SOAP calls safely.
		/// </summary>
		/// <param name="searchText">The value to escape (and optional prefix and suffix with the wildcard character) for the SOAP call.</param>
		/// <param name="toUpper">if set to <c>true</c> the text should be converted <see cref="string.ToUpperInvariant()"/> to prevent case sensitivity conflicts with database</param>
		/// <returns>returns a well escaped string surrounded with wildcard character %</returns>
		///<remarks>
		/// Jaltalia.AsWildcardParameter() means:
		/// ""   ->  "%"
		/// "%"  -> "%\%%"
		/// "_"  -> "%\_%"
		/// "*"  -> "%%%"
		/// "\"  -> "%\\%"
		///</remarks>
		[return: NotNullIfNotNull("searchText")]
		public static string? AsWildcardParameter(this string? searchText, bool toUpper) {
			return AsWildcardParameter(searchText, toUpper, true);
		}
		///<summary>
		///</summary>
		///<param name="surroundWithWildcard">When <c>true</c>, the searchText gets surrounded with '%' wildcards</param>
		///<remarks>
		/// Jaltalia.AsWildcardParameter() means:
		/// ""   ->  NULL
		/// "%"  -> "\%"
		/// "_"  -> "\_"
		/// "*"  -> "%"
		/// "\"  -> "\\"
		///</remarks>
		[return: NotNullIfNotNull("searchText")]
		public static string? AsWildcardParameter(this string? searchText, bool toUpper, bool surroundWithWildcard) {
			// An empty search surrounded with wildcards becomes "%", which matches everything.
			if (searchText.IsNullOrEmpty()) {
				// because wildcards can be aggregated: '%' <=> '%%', '%' is a zero-length string
				return surroundWithWildcard ? "%" : null;
			}

			var result = new StringBuilder(searchText!.Length + 5);  // reserve some space for manipulations

			result.Append(toUpper ? searchText.ToUpperInvariant() : searchText);
			// Backslash must be doubled first, otherwise the backslashes added by the next two
			// replacements would be doubled as well.
			result.Replace("\\", "\\\\");   // MUST occur before replacing '\' by '\' => (with '%' and ...)
			result.Replace("%", "\\%");     // MUST occur before converting wildcard symbols! (otherwise originaly added wildcards become escaped...)
			result.Replace("_", "\\_");
			// Runs after "%" is escaped, so the "%" produced from "*" stays a live wildcard; for
			// example "a*%" becomes "a%\%".
			result.Replace("*", "%");   // convert wildcards to wildcard symbols (to escape '*' search as "[*]")

			// prefix user input with wildcard at both sides => be fault-tolerant!
			if (surroundWithWildcard) {
				result.Insert(0, '%');
				result.Append('%');
			}
			return result.ToString();
		}

		public static string? ToInvariant(this FormattableString? formattable) => formattable?.ToString(CultureInfo.InvariantCulture);

		/// <summary>
		/// Replaces all german case sensitiv umlauts of a string with two letters resolution (ä -> ae, ö-> oe, ü-> ue, ß-> ss).
		/// If the string contains no case sensitiv umlaut it is returned unchanged.
		/// </summary>
		/// <param name="text">The string to replace umlauts.</param>
		/// <returns>The replaced string.</returns>
		[return: NotNull]
		public static string ReplaceGermanUmlauts(this string? text) {
			// Null and empty both give an empty string, never null.
			if (IsNullOrEmpty(text)) return string.Empty;

			var sb = new StringBuilder(text.Length + 7);  // reserve some space for changes
			// Leading and trailing white space is trimmed before replacing.
			sb.Append(text.Trim());

			sb.Replace("Ä", "Ae").Replace("Ö", "Oe").Replace("Ü", "Ue")
				.Replace("ä", "ae").Replace("ö", "oe").Replace("ü", "ue")
				.Replace("ß", "ss");
			return sb.ToString();
		}

		/// <summary>
		/// The expected result is: returns true if one of the strings is considered equal when german umlauts are resolved (e.g. 'sss' = 'ß')
		/// </summary>
		/// <param name="firstString"></param>
		/// <param name="secondString"></param>
		/// <returns><code>true</code> when opertation resolves to equal strings, <code>false</code> otherwise </returns>
		/// <seealso cref="ReplaceGermanUmlauts"/>
		public static bool SoundsLike(this string? firstString, string? secondString) {
			// both are null
			if (firstString == null && secondString == null) return true;

			// A null or blank string equals another only if that one is also null or blank; two
			// blanks then fall through and compare as empty after trimming.
			if ((firstString.IsNullOrWhiteSpace() && !secondString.IsNullOrWhiteSpace()) || (!firstString.IsNullOrWhiteSpace() && secondString.IsNullOrWhiteSpace())) {
				return false;
			}

			// Case is ignored, so "Müller" and "MUELLER" compare as equal.
			return ReplaceGermanUmlauts(firstString).Equals(ReplaceGermanUmlauts(secondString), StringComparison.OrdinalIgnoreCase);
		}

		[return: NotNullIfNotNull("value")]
		public static string? Normalize(this string? value, StringNormalizeOptions options) {
			if (IsNullOrEmpty(value)) return value;

			// Any value not listed, such as a combination of flags, throws instead of being
			// ignored.
			IDictionary<char, char>? replacings = options switch {
				StringNormalizeOptions.Hyphen => replaceWithHyphen,
				StringNormalizeOptions.Space => replaceWithSpace,
				StringNormalizeOptions.All => allStringNormalizeChars,
				StringNormalizeOptions.None => null,
				_ => throw BasicExceptionBuilder.SwitchClauseDefaultError(options),
			};
			if (replacings is null) return value;

			return Normalize(value!, replacings);
		}

		/// <summary>
		/// Each character is swapped one for one, so the result keeps the input length and indexes
		/// stay aligned. The input instance is returned when nothing matches.
		/// </summary>
		private static string Normalize(string value, IDictionary<char, char> replacings) {
			// Lazy creation, as long we do not need to do any replacings
			var builder = (StringBuilder?)null;
			var index = 0;
			foreach (char c in value) {
				if (replacings.TryGetValue(c, out var replaceChar)) {
					builder ??= new StringBuilder(value);
					builder[index] = replaceChar;
				}
				index++;
			}
			return builder?.ToString() ?? value;
		}

		public static bool IsNullOrEmpty([NotNullWhen(false)] this string? value) {
			return (value == null) || value.Length == 0;
		}

		#region CodeContracts annotations are not supported by resharper

		/// <summary>
		/// Indicates whether a specified string is null, empty, or consists only of white-space characters.
		/// </summary>
		/// <returns>
		/// <c>true</c> if the <paramref name="value" /> parameter is null or <see cref="String.Empty"/>, or if <paramref name="value" /> consists exclusively of white-space characters.
		/// </returns>
		public static bool IsNullOrWhiteSpace([NotNullWhen(false)] this string? value) {
			// string.IsNullOrWhiteSpace already covers null; the explicit check only helps the
			// nullable attribute.
			return (value == null) || string.IsNullOrWhiteSpace(value);
		}

		/// <summary>
		///  Returns a value indicating whether a specified Unicode character occurs within this string, using the specified comparision rules.
		/// </summary>
		/// <param name="value">The source string</param>
		/// <param name="character">A Unicode character to seek</param>
		/// <returns>true if the value parameter occurs within this string, or if value is the empty string (""); otherwise, false.</returns>
		public static bool Contains(this string value, char character) {
			if (value == null) throw new ArgumentNullException(nameof(value));
			return value.IndexOf(character, StringComparison.Ordinal) >= 0;
		}

		/// <summary>
		///  Returns a value indicating whether a specified Unicode character occurs within this string, using the specified comparision rules.
		/// </summary>
		/// <param name="value">The source string</param>
		/// <param name="character">A Unicode character to seek</param>
		/// <param name="comparisonType">One of the enumeration values that specifies the rule for the search</param>
		/// <returns>true if the value parameter occurs within this string, or if value is the empty string (""); otherwise, false.</returns>
		public static bool Contains(this string value, char character, StringComparison comparisonType) {
			if (value == null) throw new ArgumentNullException(nameof(value));
			return value.IndexOf(character, comparisonType) >= 0;
		}

		/// <summary>
		///  Returns a value indicating whether a specified substring occurs within this string, using the specified comparision rules.
		/// </summary>
		/// <param name="value">The string to search</param>
		/// <param name="substring">The string to seek.</param>
		/// <param name="comparisonType">One of the enumeration values that specifies the rule for the search</param>
		/// <returns>true if the value parameter occurs within this string, or if value is the empty string (""); otherwise, false.</returns>
		public static bool Contains(this string value, string substring, StringComparison comparisonType) {
			if (value == null) throw new ArgumentNullException(nameof(value));
			return value.IndexOf(substring, comparisonType) >= 0;
		}

		/// <summary>
		///  Reports the zero-based index of the first occurrence of a Unicode character within this instance. A parameter specifies the type
		///  of search to use for the specified character.
		/// </summary>
		/// <param name="value">The string to search</param>
		/// <param name="character">Unicode character to seek.</param>
		/// <param name="comparisonType">One of the enumeration values that specifies the rule for the search.</param>
		/// <returns>
		/// The zero-based index position of value if that character is found, or -1 if it is not.
		/// </returns>
		public static int IndexOf(this string value, char character, StringComparison comparisonType) {
			if (value == null) throw new ArgumentNullException(nameof(value));
			// Converts the char to a string because the string overload is the one taking a
			// StringComparison.
			return value.IndexOf(character.ToString(), comparisonType);
		}

		/// <summary>
		/// Gets the hashcode of the string using the specified comparison.
		/// </summary>
		/// <param name="value">The string</param>
		/// <param name="comparisonType">One of the comparison options</param>
		/// <returns>The hashcode</returns>
		/// <seealso cref="StringComparer"/>
		public static int GetHashCode(this string value, StringComparison comparisonType) {
			if (value == null) throw new ArgumentNullException(nameof(value));
			// Ordinal and any unknown value fall back to the default string hash.
			return comparisonType switch {
				StringComparison.CurrentCulture => StringComparer.CurrentCulture.GetHashCode(value),
				StringComparison.CurrentCultureIgnoreCase => StringComparer.CurrentCultureIgnoreCase.GetHashCode(value),
				StringComparison.InvariantCulture => StringComparer.InvariantCulture.GetHashCode(value),
				StringComparison.InvariantCultureIgnoreCase => StringComparer.InvariantCultureIgnoreCase.GetHashCode(value),
				StringComparison.OrdinalIgnoreCase => StringComparer.OrdinalIgnoreCase.GetHashCode(value),
				_ => value.GetHashCode(),
			};
		}

		/// <summary>
		/// Replaces all occurances of a substring with another string using a categorical search rule.
		/// </summary>
		/// <param name="value">The string to search</param>
		/// <param name="oldValue">The string to replace</param>
		/// <param name="newValue">The string to replace the string with</param>
		/// <param name="comparisonType">One of the enumaration values that specifies the rule for the search</param>
		/// <returns>A new string that is equivalent to the source string except all instances of oldValue are replaced with newValue</returns>
		public static string Replace(this string value, string oldValue, string? newValue, StringComparison comparisonType) {
			if (value == null) throw new ArgumentNullException(nameof(value));
			// An empty oldValue is rejected because every position would match and the loop would
			// never end.
			if (oldValue.IsNullOrEmpty()) throw new ArgumentNullException(nameof(oldValue));

			var initialIndex = value.IndexOf(oldValue, comparisonType);
			if (initialIndex < 0) return value;

			newValue ??= string.Empty;

			var oldLength = oldValue.Length;
			var newLength = newValue.Length;
			var sb = new StringBuilder(value);
			var startIndex = initialIndex;
			while (true) {
				sb.Remove(startIndex, oldLength);
				sb.Insert(startIndex, newValue);
				// The search resumes after the inserted text, so a newValue containing oldValue is
				// not replaced again. For example "aXa" with "a"→"ab" gives "abXab".
				var remainingStringIndex = startIndex + newLength;
				startIndex = sb.ToString(remainingStringIndex, sb.Length - remainingStringIndex).IndexOf(oldValue, comparisonType);

				if (startIndex < 0) break;
				// The index was found in the remaining substring, so the offset is added back to
				// get a position in the builder.
				startIndex += remainingStringIndex;
			}
			return sb.ToString();
		}
		#endregion
	}
}
