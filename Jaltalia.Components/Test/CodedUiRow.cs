using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Jaltalia.Mapping;
using static Jaltalia.JaltaliaAssert;

namespace Jaltalia.Test
{
	/// <summary>
	/// Represents worksheet row.
	/// </summary>
	[DataContractAttribute(Namespace = "http://jaltalia.example/Jaltalia/Test", Name = nameof(CodedUiRow))]
	[DebuggerDisplay("{Cells[0]}")]
	public sealed class CodedUiRow
	{
		/// <summary>
		/// Gets the source table.
		/// </summary>
		[SuppressMessage("Style", "KR1019:Properties of DataContracts should be DataMembers")]
		public CodedUiTable Table { get; internal set; }

		/// <summary>
		/// Gets the row index.
		/// </summary>
		[SuppressMessage("Style", "KR1019:Properties of DataContracts should be DataMembers")]
		public int Index { get; internal set; }

		/// <summary>
		/// Gets a collection of cells.
		/// </summary>
		[DataMember(IsRequired = true)]
		public IList<CodedUiCell> Cells { get; private set; }

		/// <summary>
		/// Gets a value that specifies whether the worksheet row is read-only or not.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public bool IsReadOnly { get; set; }

		private static T EnsureNotNull<T>(T value, string parameterName)
			where T : class
		{
			return value ?? throw new ArgumentNullException(parameterName);
		}

		/// <summary>
		/// Creates a new instance of the <see cref="CodedUiRow"/> class.
		/// </summary>
		/// <param name="values">The value collection.</param>
		/// <param name="table">The parent table.</param>
		public CodedUiRow(IList<object> values, CodedUiTable table)
		{
			EnsureNotNull(values, nameof(values));
			Table = EnsureNotNull(table, nameof(table));
			Cells = new List<CodedUiCell>(values.Count);
			for (int i = 0; i < values.Count; i++)
			{
				var value = values[i];
				// Both null and DBNull become the one shared Empty cell, so every empty cell is
				// the same instance and reads back as null.
				if (value is null || value is DBNull)
				{
					Cells.Add(CodedUiCell.Empty);
					continue;
				}

				// Enums are stored as their serialized member value rather than the enum itself.
				if (value is Enum enumValue)
				{
					var enumMemberValue = EnumMemberValueConverter.GetEnumMemberValue(value.GetType(), enumValue);
					Cells.Add(new CodedUiCell(enumMemberValue, false));
					continue;
				}

				Cells.Add(new CodedUiCell(value, false));
			}
		}

		/// <summary>
		/// Returns value by specified column name.
		/// </summary>
		/// <typeparam name="TValue">Type of the worksheet cell value.</typeparam>
		/// <param name="columnName">The cell column name.</param>
		public TValue GetValue<TValue>(string columnName)
		{
			// Cell positions match column indexes, so the lookup goes through the parent table.
			// Null yields default(TValue); any other value must be castable to TValue, or the cast
			// throws.
			var value = Cells[Table.GetColumnIndex(columnName)].Value;
			return value is null ? default : (TValue)value;
		}
	}
}
