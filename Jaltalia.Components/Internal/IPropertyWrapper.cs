/*
 * Wraps one mapped property of TEntity: its member and display names, column type, mapping flags
 * and Excel number format. It copies the property's value between entities and DataRow objects,
 * Excel rows and string arrays.
 */
using Jaltalia.Mapping;
using Jaltalia.Office.Excel;
using System;
using System.Data;

namespace Jaltalia.Internal;

public interface IPropertyWrapper<TEntity> : IEquatable<IPropertyWrapper<TEntity>>
{
	string MemberName { get; }
	string DisplayName { get; }
	Type ColumnType { get; }
	PropertyMappingOptions Options { get; }
	ExcelNumberFormat Format { get; }
	string NumberFormatString { get; }
	Func<string, string> ReviseStringValue { get; set; }

	/// <summary>
	/// Argument order tells the overloads apart: the source comes first and the target second, so
	/// an entity-first call fills the row and a row-first call fills the entity.
	/// </summary>
	void Write( TEntity entity, DataRow row );
	void Write( DataRow row, TEntity entity );
	void Write( TEntity entity, ExcelRowWriter row );
	void Write( ExcelRowReader row, TEntity entity );
	void Write( string[] row, TEntity entity );

	/// <summary>
	/// Returns a copy of the wrapper bound to the given column index.
	/// </summary>
	IPropertyWrapper<TEntity> Clone( int newColumnIndex );
}
