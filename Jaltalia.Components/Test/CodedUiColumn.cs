using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using static Jaltalia.JaltaliaAssert;

namespace Jaltalia.Test
{
	/// <summary>
	/// Contains all information about a worksheet column.
	/// </summary>
	[DataContractAttribute(Namespace = "http://jaltalia.example/Jaltalia/Test", Name = nameof(CodedUiColumn))]
	[DebuggerDisplay("{Name}")]
	public sealed record CodedUiColumn
	{
		/// <summary>
		/// Creates a new instance of the <see cref="CodedUiColumn"/> class.
		/// </summary>
		/// <param name="Name">The column name.</param>
		/// <param name="DisplayName">The column display name.</param>
		/// <param name="IsReadOnly">Specifies whether the worksheet column is read-only.</param>
		[SetsRequiredMembers]
		public CodedUiColumn(string Name, string DisplayName, bool IsReadOnly)
		{
			this.Name = Name;
			// Storing null when the display name equals the name keeps it out of the serialized
			// form. The getter then falls back to Name, so callers still read the same text.
			this.DisplayName = DisplayName == Name ? null : DisplayName;
			this.IsReadOnly = IsReadOnly;
		}

		/// <summary>
		/// Gets the column name.
		/// </summary>
		[DataMember(IsRequired = true)]
		public required string Name { get; init; }

		[DataMember(EmitDefaultValue = false, Name = nameof(DisplayName))]
		private string displayName;

		/// <summary>
		/// Gets the column display name.
		/// </summary>
		[IgnoreDataMember]
		public string DisplayName
		{
			// Falls back to Name whenever no separate display name is stored, including after
			// deserialization when the member was omitted.
			get => displayName ?? Name;
			init => displayName = value;
		}

		/// <summary>
		/// Gets a value that specifies whether the worksheet column is read-only or not.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public bool IsReadOnly { get; init; }
	}
}
