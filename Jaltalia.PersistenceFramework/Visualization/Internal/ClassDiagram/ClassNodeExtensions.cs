/*
 * Formats text for class diagram labels: type names have ampersands removed and angle brackets
 * escaped as entities, and integer colors become hex strings.
 */
using System;
using System.Globalization;
using Jaltalia.Diagnostics;

namespace Jaltalia.PersistenceFramework.Visualization.Internal.ClassDiagram
{
	internal static class ClassNodeExtensions
	{
		private const string lowerThen = "<";
		private const string greaterThen = ">";
		private const string escapedLowerThen = "&lt;";
		private const string escapedGreaterThen = "&gt;";

		/// <summary>
		/// Ampersands are stripped before the brackets are escaped; doing it the other way round
		/// would also strip the ampersands of the new entities. Example: "List&lt;Order&gt;"
		/// becomes "List&amp;lt;Order&amp;gt;".
		/// </summary>
		internal static string GetTypeNameForClassDiagram(this Type classType, bool withParameter = true)
		{
			if (withParameter)
			{
				return TypeDisplayHelper.GetShortTypeNameWithParameters(classType).
					Replace("&", string.Empty, StringComparison.Ordinal)
					.Replace(lowerThen, escapedLowerThen, StringComparison.Ordinal)
					.Replace(greaterThen, escapedGreaterThen, StringComparison.Ordinal);
			}

			return TypeDisplayHelper.GetShortTypeName(classType).Replace("&", string.Empty, StringComparison.Ordinal)
					.Replace(lowerThen, escapedLowerThen, StringComparison.Ordinal)
					.Replace(greaterThen, escapedGreaterThen, StringComparison.Ordinal);
		}

		/// <summary>
		/// "X" adds no zero padding, so 0xFF8800 gives "#FF8800" but 255 gives "#FF".
		/// </summary>
		internal static string GetColorValue(this int color)
		{
			return $"#{color.ToString("X", CultureInfo.InvariantCulture)}";
		}
	}
}
