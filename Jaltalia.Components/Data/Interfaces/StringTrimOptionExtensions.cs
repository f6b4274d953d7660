namespace Jaltalia.Data.Interfaces
{
	public static class StringTrimOptionExtensions
	{
		/// <summary>
		/// Trims a string according to this trim option.
		/// </summary>
		/// <param name="trimOption">The option to indicate how the value should be trimmed.</param>
		/// <param name="value">The value.</param>
		/// <remarks>If <paramref name="value"/> is <see langword="null"/>, then it is returned. If the trimmed result is empty, then <see langword="null"/> is returned.</remarks>
		public static string Trim(this StringTrimOption trimOption, string value)
		{
			// Null in, null out, whatever the option.
			if (value == null)
				return null;
			// An undefined option value throws.
			var trimmedValue = trimOption switch
			{
				StringTrimOption.Start => value.TrimStart(),
				StringTrimOption.End => value.TrimEnd(),
				StringTrimOption.Both => value.Trim(),
				StringTrimOption.None => value,
				_ => throw BasicExceptionBuilder.SwitchClauseDefaultError(trimOption),
			};
			// Empty or whitespace-only results become null, e.g. "  " with Both gives null, and ""
			// with None also gives null.
			return trimmedValue.IsNullOrEmpty() ? null : trimmedValue;
		}
	}
}
