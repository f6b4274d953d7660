/*
 * Wraps one entity property so its value can be copied between entities and DataRow columns, using
 * delegates for getting, setting and converting the value. Each wrapper is bound to one column
 * index, and Clone makes a copy for another column that shares the same delegates and settings.
 * Static helpers read a column as TProperty for nullable, plain and string-stored enum properties;
 * all except GetSimpleColumnValue return default for DBNull. Equality compares only the member
 * name.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;

using Jaltalia.Data.Interfaces;
using Jaltalia.Globalization;
using Jaltalia.Mapping;
using Jaltalia.Office.Excel;
using Jaltalia.Office.Excel.Internal;
using Jaltalia.Reflection;
using DateTimeConverter = Jaltalia.Office.Excel.Internal.DateTimeConverter;

namespace Jaltalia.Internal
{
	[System.Diagnostics.DebuggerDisplay("{DisplayName} ({MemberName})")]
	internal sealed partial class PropertyWrapper<TEntity, TProperty> : IPropertyWrapper<TEntity>, IEquatable<IPropertyWrapper<TEntity>>
	{
		private readonly Func<TEntity, TProperty> getValue;
		/// <summary>
		/// Called with this wrapper's own column index when a row is read back into an entity.
		/// </summary>
		private readonly Func<DataRow, Int32, TProperty> getColumnValue;
		private readonly Func<ExcelCellReader, TProperty> getCellValue;
		private readonly Func<String, TProperty> getValueFromString;
		private readonly Action<TEntity, TProperty> setValue;

		/// <summary>
		/// Turns the property value into the object stored in the row column.
		/// </summary>
		private readonly Func<TProperty, Object> convertToColumnValue;
		private readonly Int32 columnIndex;
		private readonly StringTrimOption trimOption;
		private ExcelCellStyle cellStyle;

		/// <summary>
		/// Copy used by Clone; all settings are copied from the source and only the column index
		/// changes. The cell style is built again on the first write.
		/// </summary>
		private PropertyWrapper(PropertyWrapper<TEntity, TProperty> source, Int32 columnIndex)
		{
			this.MemberName = source.MemberName;
			this.DisplayName = source.DisplayName;
			this.getValue = source.getValue;
			this.getColumnValue = source.getColumnValue;
			this.setValue = source.setValue;
			this.getCellValue = source.getCellValue;
			this.getValueFromString = source.getValueFromString;
			this.convertToColumnValue = source.convertToColumnValue;
			this.ColumnType = source.ColumnType;
			this.Options = source.Options;
			this.Format = source.Format;
			this.NumberFormatString = source.NumberFormatString;
			this.trimOption = source.trimOption;
			this.ReviseStringValue = source.ReviseStringValue;
			// The only setting that differs from the source.
			this.columnIndex = columnIndex;
		}

		public String MemberName {get;}
		public String DisplayName {get;}
		public PropertyMappingOptions Options {get;}
		public ExcelNumberFormat Format {get;}
		public String NumberFormatString {get;}

		public Func<String, String> ReviseStringValue {get;set;}

		public Type ColumnType {get;}

		public void Write(TEntity entity, DataRow row)
		{
			TProperty value = this.getValue(entity);

			// A null value leaves the column as it was.
			if (value != null)
			{
				row.SetField<Object>(this.columnIndex, this.convertToColumnValue(value));
			}
		}

		public void Write(DataRow row, TEntity entity)
		{
			TProperty value = this.getColumnValue(row, this.columnIndex);

			// A null read, such as a DBNull cell for a nullable property, leaves the entity's
			// property as it was.
			if (value != null)
			{
				this.setValue(entity, value);
			}
		}

		public IPropertyWrapper<TEntity> Clone(Int32 newColumnIndex)
		{
			// The same index returns this instance rather than a copy.
			if (newColumnIndex == this.columnIndex)
			{
				return this;
			}

			return new PropertyWrapper<TEntity, TProperty>(this, newColumnIndex);
		}

		public Boolean Equals(IPropertyWrapper<TEntity> other)
		{
			// Wrappers for the same member are equal even when bound to different columns; a
			// wrapper of another property type, or null, is not equal.
			return (other as PropertyWrapper<TEntity, TProperty>)?.MemberName == this.MemberName;
		}

		public override Boolean Equals(Object obj)
		{
			return this.Equals(obj as IPropertyWrapper<TEntity>);
		}

		private static String GetPropertyDisplayName(PropertyInfo property)
		{
			// An explicit DisplayNameAttribute, not inherited, takes priority over the display
			// name looked up for the current UI culture.
			DisplayNameAttribute displayNameAttribute = property.GetCustomAttributes<DisplayNameAttribute>(false).FirstOrDefault();

			if (displayNameAttribute == null)
			{
				return DisplayNames.GetDisplayName(typeof(TEntity), property.Name, CultureInfo.CurrentUICulture);
			}

			return displayNameAttribute.DisplayName;
		}

		private static TProperty GetUnlocalizedStringEnumColumnValue(Type propertyType, DataRow row, Int32 columnIndex)
		{
			if (row.IsNull(columnIndex))
			{
				return default(TProperty);
			}

			// The cast goes through Object because a generic TProperty cannot be cast to directly.
			return (TProperty)(Object)EnumMemberValueConverter.GetEnumMember(propertyType, row.Field<String>(columnIndex));
		}

		private static TProperty GetStringEnumColumnValue(IExcelConverter<Object> enumConverter, DataRow row, Int32 columnIndex)
		{
			if (row.IsNull(columnIndex))
			{
				return default(TProperty);
			}

			return (TProperty)enumConverter.ToValue(row.Field<String>(columnIndex));
		}

		private static DateTime GetExcelCompatibleDateTime(String value)
		{
			// NoCurrentDateDefault makes a time-only text such as "08:30" parse onto 0001-01-01
			// instead of today; that date then gets ExcelMinDateOffset added.
			DateTime dateTime = DateTime.Parse(value, CultureInfo.CurrentCulture, DateTimeStyles.NoCurrentDateDefault);

			if (dateTime.Date == DateTime.MinValue)
			{
				dateTime += DateTimeConverter.ExcelMinDateOffset;
			}

			return dateTime;
		}

		private static TProperty GetNullableColumnValue(DataRow row, Int32 columnIndex)
		{
			if (row.IsNull(columnIndex))
			{
				return default(TProperty);
			}

			// Converts to the underlying type; for example, an Int64 5 in the cell becomes Int32
			// 5, which then unboxes as Int32?.
			return (TProperty)Convert.ChangeType(row[columnIndex], Nullable.GetUnderlyingType(typeof(TProperty)), CultureInfo.InvariantCulture);
		}

		private static TProperty GetSimpleColumnValue(DataRow row, Int32 columnIndex)
		{
			// Unlike the helpers above, this does no DBNull check before converting with the
			// invariant culture.
			return (TProperty)Convert.ChangeType(row[columnIndex], typeof(TProperty), CultureInfo.InvariantCulture);
		}
	}
}
