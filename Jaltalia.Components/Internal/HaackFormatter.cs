using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Jaltalia.Internal
{
	/// <summary>
	/// Provides utility methods that provide convinient string formatting using Haack style
	/// </summary>
	[SuppressMessage("Naming", "CA1704:Identifiers should be spelled correctly")]
	internal static class HaackFormatter
	{
		/// <summary>
		/// Concatenates each piece's evaluation against source in order; a null source is passed on
		/// to the expressions unchecked.
		/// </summary>
		internal static String Format(String format, Object source)
		{
			if (format == null)
			{
				throw new ArgumentNullException("format");
			}

			return String.Join(String.Empty, SplitFormat(format).Select(expression => expression.Evaluate(source)));

		}

		/// <summary>
		/// Yields literal and expression pieces lazily in order; e.g. "Hi {Name}!" gives "Hi ",
		/// "{Name}", "!".
		/// </summary>
		private static IEnumerable<ITextExpression> SplitFormat(String format)
		{
			Int32 exprEndIndex = -1;
			Int32 expStartIndex;

			do
			{
				// Searching from one past the previous end keeps pieces from overlapping;
				// exprEndIndex starts at -1 so the first search begins at 0.
				expStartIndex = format.IndexOfExpressionStart(exprEndIndex + 1);

				// If there is no further expression start (i.e. format === "}")
				if (expStartIndex < 0)
				{
					// If there is remaining text from last expression to end (i.e. "...{0} more text" or "Invalid }"), add it
					if (exprEndIndex + 1 < format.Length)
					{
						yield return new LiteralFormat(format.Substring(exprEndIndex + 1));
					}

					break;
				}

				// If there is text between previous Expression and current Expression, return it as a LiteralFormat
				if (expStartIndex - exprEndIndex - 1 > 0)
				{
					yield return new LiteralFormat(format.Substring(exprEndIndex + 1, expStartIndex - exprEndIndex - 1));
				}

				// With no closing brace, the rest of the string from the opening brace becomes a
				// single expression.
				exprEndIndex = format.IndexOfExpressionEnd(expStartIndex + 1);

				if (exprEndIndex < 0)
				{
					yield return new FormatExpression(format.Substring(expStartIndex));

					break;
				}
				else
				{
					yield return new FormatExpression(format.Substring(expStartIndex, exprEndIndex - expStartIndex + 1));
				}
			} while (expStartIndex > -1);
		}

		/// <summary>
		/// Skips doubled "{{" pairs so escaped braces stay inside literal text; "a{{b{c}" returns
		/// 4.
		/// </summary>
		private static Int32 IndexOfExpressionStart(this String format, Int32 startIndex)
		{
			var index = format.IndexOf('{', startIndex);

			if (index == -1)
			{
				return index;
			}

			// Recurses past both braces of the pair, so "{{{" returns index 2.
			if (index + 1 < format.Length && format[index + 1] == '{')
			{
				return IndexOfExpressionStart(format, index + 2);
			}

			return index;
		}

		/// <summary>
		/// Finds the closing brace of an expression, counting the '}' characters that follow the
		/// first one.
		/// </summary>
		private static Int32 IndexOfExpressionEnd(this String format, Int32 startIndex)
		{
			Int32 index = format.IndexOf('}', startIndex);
			if (index == -1)
			{
				return index;
			}

			Int32 skipCount = 0;

			for (Int32 i = index + 1; i < format.Length; i++)
			{
				if (format[i] != '}')
				{
					break;
				}

				skipCount++;
			}

			// See https://msdn.microsoft.com/en-us/library/txafckwd.aspx "Escaping Braces" for an explanation of the algorithm
			if (skipCount % 2 == 1)
			{
				// Trackback errorenous braces
				return IndexOfExpressionEnd(format, index + skipCount + 1);
			}

			return index;
		}
	}
}
