/*
 * Holds a run of plain text that is taken as written.
 */
using System;

namespace Jaltalia.Internal
{
	internal sealed partial class LiteralFormat : ITextExpression
	{
		internal LiteralFormat(String literalText)
		{
			this.LiteralText = literalText;
		}

		public String LiteralText {get;}
	}
}
