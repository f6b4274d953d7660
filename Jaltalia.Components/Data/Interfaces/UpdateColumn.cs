using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Jaltalia.Data.Interfaces
{
	/// <summary>
	/// DBNull must be known so DBNull.Value can travel in Value, OldValue or NewValue.
	/// </summary>
	[DataContract(Namespace = "http://jaltalia.example/DataAccess")]
	[KnownType(typeof(System.DBNull))]
	public sealed class UpdateColumn
	{
		[DataMember(EmitDefaultValue = false)]
		public string Name { get; set; } = string.Empty;

		/// <summary>
		/// All flags live in this one serialized field. Zero means changing, not logged, not in the
		/// where clause and not a key, and is not emitted.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		private UpdateColumnOptions options;

		[DataMember(EmitDefaultValue = false)]
		public object Value { get; set; }

		/// <summary>
		/// For a Update action, old value.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public object OldValue { get; set; }

		/// <summary>
		/// For a Update action, new value.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public object NewValue { get; set; }

		/// <summary>
		/// Indicates if the value will change for the update. For instance, audit fields like a trailing date time may be marked as no change.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "long", Justification = "Trying to indicate something should not be changed.")]
		public bool ChangeValue
		{
			// Inverted bit: a new column changes its value until told otherwise.
			get => !options.HasFlag(UpdateColumnOptions.DoNotChangeValue);
			set => SetOption(UpdateColumnOptions.DoNotChangeValue, !value);
		}

		/// <summary>
		/// Indicates if the new value should be logged because of a data change.
		/// </summary>
		public bool LogValue
		{
			get => options.HasFlag(UpdateColumnOptions.LogValue);
			set => SetOption(UpdateColumnOptions.LogValue, value);
		}

		/// <summary>
		/// Indicates if the column should be used in the where clause during an update.
		/// </summary>
		public bool UseInWhereClause
		{
			get => options.HasFlag(UpdateColumnOptions.UseInWhereClause);
			set => SetOption(UpdateColumnOptions.UseInWhereClause, value);
		}

		public bool IsPrimaryKey
		{
			get => options.HasFlag(UpdateColumnOptions.PrimaryKeyField);
			set => SetOption(UpdateColumnOptions.PrimaryKeyField, value);
		}

		/// <summary>
		/// Exact equality: true only when DoNotChangeValue is the sole flag. A key column marked
		/// no-change is not ignored.
		/// </summary>
		public bool IgnoreValue => options == UpdateColumnOptions.DoNotChangeValue;

		public override string ToString()
		{
			return $"{Name} ({options})";
		}

		/// <summary>
		/// Sets or clears only the given bits and leaves the others as they are.
		/// </summary>
		private void SetOption(UpdateColumnOptions option, bool value)
		{
			if (value)
			{
				options |= option;
				return;
			}
			options &= ~option;
		}
	}
}
