using System;

namespace Jaltalia.Windows.Forms.Internal
{
	/// <summary>
	/// Thrown while parsing empty input for a value type, so the data source keeps its value; the binding turns it into a
	/// success without an error icon.
	/// </summary>
	[Serializable]
	internal sealed class ParseNullStringWarning : Exception
	{
		internal ParseNullStringWarning()
			: base(string.Empty)
		{
		}
	}
}
