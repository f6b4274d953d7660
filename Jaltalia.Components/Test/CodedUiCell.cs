using System.Diagnostics;
using System.Runtime.Serialization;

namespace Jaltalia.Test
{
	/// <summary>
	/// Contains a value in a worksheet cell.
	/// </summary>
	[DataContractAttribute(Namespace = "http://jaltalia.example/Jaltalia/Test", Name = nameof(CodedUiCell))]
	[DebuggerDisplay("{Value}")]
	public sealed class CodedUiCell
	{
		/// <summary>
		/// Gets the empty object.
		/// </summary>
		internal static CodedUiCell Empty { get; } = new CodedUiCell(null, isReadOnly: false);

		/// <summary>
		/// Creates a new instance of the <see cref="CodedUiCell"/> class.
		/// </summary>
		/// <param name="value">The cell value.</param>
		/// <param name="isReadOnly">Specifies whether cell is read-only or not.</param>
		public CodedUiCell(object value, bool isReadOnly)
		{
			// A null value is left out of the serialized form because Value does not emit default
			// values. The shared Empty instance relies on this and is never given a value.
			Value = value;
			IsReadOnly = isReadOnly;
		}

		/// <summary>
		/// Gets the cell value.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public object Value { get; private set; }

		/// <summary>
		/// Gets a value that specifies whether cell is read-only or not.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public bool IsReadOnly { get; private set; }
	}
}
