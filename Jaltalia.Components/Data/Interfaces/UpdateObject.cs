/*
 * Describes one changed row: its kind of change and the columns involved. GetParameterValue
 * chooses which stored value of a column feeds a command. Key turns the where-clause values of the
 * primary key columns into strings that identify the row.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace Jaltalia.Data.Interfaces
{
	[DataContract(Namespace = "http://jaltalia.example/DataAccess")]
	[DebuggerDisplay("Count = {ColumnCount}")]
	public sealed class UpdateObject
	{
		[DataMember(Name = "columns", EmitDefaultValue = false)]
		public IList<UpdateColumn> Columns { get; private set; } = new List<UpdateColumn>();

		[DataMember(EmitDefaultValue = false)]
		public UpdateKind UpdateKind { get; set; }

		public bool HasChanges => ColumnCount > 0;

		public int ColumnCount => Columns.Count;

		public override string ToString()
		{
			return $"{UpdateKind} ({Columns?.Count ?? 0})";
		}

		public UpdateColumn AddColumn(string dbFieldName)
		{
			var newColumn = new UpdateColumn { Name = dbFieldName };
			Columns.Add(newColumn);
			return newColumn;
		}

		/// <summary>
		/// Delete and Insert use Value. Update uses OldValue for the where clause and NewValue
		/// otherwise, unless ChangeValue is false, in which case Value serves both. For example,
		/// updating Name from A to B with ChangeValue true gives A for the where clause and B for
		/// the new value.
		/// </summary>
		public object GetParameterValue(UpdateColumn updateColumn, bool forWhereClause)
		{
			if (updateColumn == null)
			{
				throw new ArgumentNullException(nameof(updateColumn));
			}
			return this.UpdateKind switch
			{
				UpdateKind.Delete => updateColumn.Value,
				UpdateKind.Insert => updateColumn.Value,
				UpdateKind.Update => updateColumn.ChangeValue
					? (forWhereClause
					   ? updateColumn.OldValue
					   : updateColumn.NewValue)
					: updateColumn.Value,
				_ => throw new InvalidOperationException($"{JaltaliaErrors.UnknownEnumMember.FormatWith(this.UpdateKind)}"),
			};
		}

		/// <summary>
		/// Computed again on every read as a list of strings, one for each primary key column in
		/// column order, taken from the where-clause values.
		/// </summary>
		public IEnumerable<string> Key =>
			Columns
				.Cast<UpdateColumn>()
				.Where(column => column.IsPrimaryKey)
				.Select(column => ToXml(GetParameterValue(column, true)))
				.ToList();

		private static string ToXml(object value)
		{
			// XAttribute gives the value's XML string form, so dates and booleans follow XML
			// formatting rather than the current culture. Null becomes an empty string.
			return value != null ? new XAttribute("Value", value).Value : string.Empty;
		}

		/// <summary>
		/// Only columns that both change and are marked for logging count.
		/// </summary>
		public bool HasLogValues => Columns.Any(column => column.ChangeValue && column.LogValue);
	}
}
