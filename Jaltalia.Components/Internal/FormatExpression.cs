/*
 * Splits one braced placeholder such as {Name:N2} into its expression and an optional format.
 */
using System;

namespace Jaltalia.Internal
{
	internal sealed partial class FormatExpression : ITextExpression
	{
		private readonly Boolean isInvalidExpression;

		internal FormatExpression(String expression)
		{
			// Text that does not both start and end with a brace is kept whole and flagged as
			// invalid.
			if (!expression.StartsWith("{", StringComparison.Ordinal) || !expression.EndsWith("}", StringComparison.Ordinal))
			{
				this.isInvalidExpression = true;
				this.Expression = expression;

				return;
			}

			expression = expression.Substring(1, expression.Length - 2);
			// Only the first colon splits, so "{Time:HH:mm}" gives Expression "Time" and Format
			// "HH:mm".
			Int32 delimiterIndex = expression.IndexOf(':');

			if (delimiterIndex < 0)
			{
				this.Expression = expression;

				return;
			}

			this.Expression = expression.Substring(0, delimiterIndex);
			this.Format = expression.Substring(delimiterIndex + 1);
		}

		public String Expression {get;}
		public String Format {get;}
	}
}
