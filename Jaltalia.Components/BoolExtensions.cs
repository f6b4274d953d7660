namespace Jaltalia
{
	public static class BoolExtensions
	{
		// ReSharper disable once InconsistentNaming
		const string shortTrueString = "J";

		// ReSharper disable once InconsistentNaming
		const string shortFalseString = "N";



		/// <summary>
		/// Short codes are "J" for true and "N" for false.
		/// </summary>
		public static string ToShortString (this bool value)
		{
			return value ? shortTrueString : shortFalseString;
		} // ToShortString()


		/// <summary>
		/// Null stays null rather than mapping to either code.
		/// </summary>
		public static string ToShortString (this bool? value)
		{
			return !value.HasValue ? null : value.Value.ToShortString();
		} // ToShortString()
	} // class BoolExtensions
}
