using Jaltalia.Office.Excel;
using System.ComponentModel;
using System.Reflection;

namespace Jaltalia.Mapping;

/// <summary>
/// Defines how a data set field is mapped onto a data source field.
/// </summary>
public sealed class PropertyMapping
{
    /// <summary>
    /// Null is allowed, in which case DisplayName returns null rather than falling back to the
    /// property name.
    /// </summary>
    readonly Func<string> getDisplayName;

    /// <summary>
    /// Create a <see cref="PropertyMapping"/>.
    /// </summary>
    /// <param name="propertyName">Name of the property.</param>
    /// <param name="getDisplayName">Lambda to retrieve the display name.</param>
    /// <param name="options">Additional options.</param>
    /// <param name="columnFormat">Desired <see cref="ExcelNumberFormat"/>.</param>
    /// <param name="numberFormatString">A <see cref="PropertyInfo">property</see>'s format string.</param>
    /// <param name="propertyType">Type of the property.</param>
    /// <exception cref="ArgumentNullException"><paramref name="propertyName" /> is <see langword="null"/>.</exception>
    public PropertyMapping(string propertyName, Func<string> getDisplayName = null, PropertyMappingOptions options = PropertyMappingOptions.None, ExcelNumberFormat columnFormat = ExcelNumberFormat.Default, string numberFormatString = null, Type propertyType = null)
        : this(options)
    {
        // The string constructor is used for DataTable columns, so columns default to string type
        // unless a type is given.
        PropertyName = propertyName ?? throw new ArgumentNullException(nameof(propertyName));
        // A null type is treated as string so PropertyType is never null.
        PropertyType = propertyType ?? typeof(string);
        this.getDisplayName = getDisplayName;
        ColumnFormat = columnFormat;
        NumberFormatString = numberFormatString;
    }

    /// <summary>
    /// Create a <see cref="PropertyMapping"/>.
    /// </summary>
    /// <param name="memberInfo">Underlying <see cref="IMemberInfo"/>.</param>
    /// <param name="options">Additional options.</param>
    /// <exception cref="ArgumentNullException"><paramref name="memberInfo" /> is <see langword="null"/>.</exception>
    public PropertyMapping(IMemberInfo memberInfo, PropertyMappingOptions options = PropertyMappingOptions.None)
        : this(options)
    {
        if (memberInfo == null)
        {
            throw new ArgumentNullException(nameof(memberInfo));
        }

        // Display name is read lazily through the closure, so later changes to the member's
        // display name show up here.
        PropertyName = memberInfo.MemberName;
        PropertyType = memberInfo.MemberType;
        getDisplayName = () => memberInfo.DisplayName;
    }

    /// <summary>
    /// Create a <see cref="PropertyMapping"/>.
    /// </summary>
    /// <param name="property">Underlying <see cref="PropertyInfo"/>.</param>
    /// <param name="options">Additional options.</param>
    /// <exception cref="ArgumentNullException"><paramref name="property" /> is <see langword="null"/>.</exception>
    public PropertyMapping(PropertyInfo property, PropertyMappingOptions options = PropertyMappingOptions.None)
        : this(options | GetOptionsFromProperty(property))
    {
        // This check runs after GetOptionsFromProperty in the constructor chain, so a null
        // property fails inside that call before reaching here.
        if (property == null)
        {
            throw new ArgumentNullException(nameof(property));
        }

        PropertyName = property.Name;
        PropertyType = property.PropertyType;

        var displayName = property.GetCustomAttribute<DisplayNameAttribute>();
        // Falls back to the property name when no DisplayNameAttribute is present, so properties
        // always get a non-null heading.
        getDisplayName = () => displayName?.DisplayName ?? PropertyName;

        var columnFormat = property.GetCustomAttribute<ExportColumnFormatAttribute>();
        // Without the attribute the format stays at its default value and the format string stays
        // null.
        if (columnFormat != null)
        {
            ColumnFormat = columnFormat.Format;
            NumberFormatString = columnFormat.NumberFormatString;
        }
    }

    /// <summary>
    /// Name of the data set field (originating entity class).
    /// </summary>
    public string PropertyName { get; } = string.Empty;

    /// <summary>
    /// Type of the data set field (originating entity class).
    /// </summary>
    public Type PropertyType { get; } = typeof(string);

    /// <summary>
    /// Display name for a property, as defined including <see cref="DisplayNameAttribute"/>.
    /// </summary>
    public string DisplayName => getDisplayName?.Invoke();

    /// <summary>
    /// Additional options.
    /// </summary>
    public PropertyMappingOptions Options { get; }

    /// <summary>
    /// <see cref="ExcelNumberFormat"/> of the property, for example datetime columns formats date as yyyy-MM-dd.
    /// </summary>
    public ExcelNumberFormat ColumnFormat { get; }

    /// <summary>
    /// Format string for .NET native serialization.
    /// </summary>
    public string NumberFormatString { get; }

    /// <summary>
    /// Every public constructor routes through here, so Options is set exactly once and stays
    /// immutable.
    /// </summary>
    PropertyMapping(PropertyMappingOptions options)
    {
        Options = options;
    }

    static PropertyMappingOptions GetOptionsFromProperty(PropertyInfo property)
    {
        if (property.GetCustomAttribute<ExportAsFormulaAttribute>() != null)
        {
            return PropertyMappingOptions.ExportAsFormula;
        }

        return PropertyMappingOptions.None;
    }

    /// <summary>
    /// Create a new <see cref="PropertyMapping"/> based on the current one with <see cref="Options">options</see> overriden.
    /// </summary>
    /// <param name="options">New option value.</param>
    /// <returns>New <see cref="PropertyMapping"/> instance.</returns>
    public PropertyMapping WithOptions(PropertyMappingOptions options)
    {
        // Reuses the display-name delegate instead of evaluating it, so a localized name stays
        // dynamic on the copy.
        return new PropertyMapping(PropertyName, getDisplayName, options, ColumnFormat, NumberFormatString, PropertyType);
    }

    /// <summary>
    /// Create a new <see cref="PropertyMapping"/> based on the current one with <see cref="ColumnFormat">format</see> overriden.
    /// </summary>
    /// <param name="columnFormat">New format value.</param>
    /// <returns>New <see cref="PropertyMapping"/> instance.</returns>
    public PropertyMapping WithFormat(ExcelNumberFormat columnFormat)
    {
        // Clears the number format string so an old string cannot conflict with the new column
        // format.
        return new PropertyMapping(PropertyName, getDisplayName, Options, columnFormat, null, PropertyType);
    }

    /// <summary>
    /// Create a new <see cref="PropertyMapping"/> based on the current one with <see cref="NumberFormatString">format string</see> overriden.
    /// </summary>
    /// <param name="numberFormatString">New format string.</param>
    /// <returns>New <see cref="PropertyMapping"/> instance.</returns>
    public PropertyMapping WithNumberFormat(string numberFormatString)
    {
        // Resets the column format to Default so the explicit format string takes over; WithFormat
        // and WithNumberFormat therefore exclude each other.
        return new PropertyMapping(PropertyName, getDisplayName, Options, ExcelNumberFormat.Default, numberFormatString, PropertyType);
    }
}
