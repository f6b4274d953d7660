using System;

namespace Jaltalia.Data
{
	/// <summary>
	///    Contains formatting options for parameters.
	/// </summary>
	[Flags]
	public enum ParameterFormats
	{
		/// <summary>
		///    Specifies that no parameter formatting should be used.
		/// </summary>
		None,

		/// <summary>
		///    Specifies that the right side of query parameters should be '[[parameter wrapping character]]%'.
		/// </summary>
		LikeRightSide,

		/// <summary>
		///    Specifies that both sides of query parameters should be '%[[parameter wrapping character]]%'.
		/// </summary>
		LikeDoubleSided,

		/// <summary>
		///    Specifies that a string parameter is converterd to uppercase before used in a 'in' clause in order to search case insensitive.
		/// </summary>
		Uppercase = 4
	}
}
