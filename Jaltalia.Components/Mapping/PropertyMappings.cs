using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Jaltalia.Mapping;

/// <summary>
/// List of all property mappings as part of a <see cref="DataMapping"/>.
/// </summary>
[SuppressMessage("Naming", "CA1710:Identifiers should have correct suffix")]
public sealed partial class PropertyMappings : ReadOnlyCollection<PropertyMapping>
{
    readonly Type itemType;
    /// <summary>
    /// Name lookup cache used by ByName; it is populated outside this class.
    /// </summary>
    IDictionary<string, PropertyMapping> byName;

    /// <summary>
    /// Copies the sequence into a list so deferred queries from the With... methods are evaluated
    /// once and later changes to the source do not leak in.
    /// </summary>
    internal PropertyMappings(Type itemType, IEnumerable<PropertyMapping> items)
        : base(items.ToList())
    {
        this.itemType = itemType;
    }

    /// <summary>
    /// Create the default <see cref="PropertyMappings"/>.
    /// </summary>
    /// <typeparam name="TItem">Source type for the mappings.</typeparam>
    /// <returns>Default mappings.</returns>
    public static PropertyMappings Default<TItem>()
    {
        return PropertyMappings<TItem>.Default;
    }

    /// <summary>
    /// Create the default <see cref="PropertyMappings"/>.
    /// </summary>
    /// <param name="table">Underlying data set.</param>
    /// <returns>Default mappings.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="table" /> is <see langword="null"/>.</exception>
    public static PropertyMappings Create(DataTable table)
    {
        if (table == null)
        {
            throw new ArgumentNullException(nameof(table));
        }

        // An empty table is rejected, because a mapping without columns could not produce any
        // export column.
        if (table.Columns.Count <= 0)
        {
            throw new InvalidDataException(ComponentErrors.TableHasNoColumns);
        }

        // A DataTable has no item type, so itemType is null and every column is mapped as a
        // string.
        return new PropertyMappings(
            null,
            table.Columns.OfType<DataColumn>().Select(column => new PropertyMapping(column.ColumnName)));
    }

    /// <summary>
    /// Apply options to particular field mappings.
    /// </summary>
    /// <param name="options">Options to set.</param>
    /// <param name="propertyNames">Affected properties.</param>
    /// <returns>Modified mappings.</returns>
    public PropertyMappings WithOptionsFor(PropertyMappingOptions options, params string[] propertyNames)
    {
        // Names not present among the mappings are ignored silently, and the order of the mappings
        // is kept.
        return new PropertyMappings(
            itemType,
            this.Select(mapping => propertyNames.Contains(mapping.PropertyName) ? mapping.WithOptions(options) : mapping));
    }

    /// <summary>
    /// Replace number format strings for particular field mappings.
    /// </summary>
    /// <param name="formats">List of new formats.</param>
    /// <returns>Modified mappings.</returns>
    public PropertyMappings WithNumberFormatStringFor(params (string PropertyName, string FormatString)[] formats)
    {
        return new PropertyMappings(
            itemType,
            this.Select(mapping =>
            {
                // SingleOrDefault throws when the same property name appears twice in formats, so
                // duplicates are an error.
                var format = formats.SingleOrDefault(format => format.PropertyName == mapping.PropertyName);
                // A default tuple has a null PropertyName, which marks that the property was not
                // listed, so the mapping is kept unchanged.
                return format.PropertyName == null ? mapping : mapping.WithNumberFormat(format.FormatString);
            }));
    }

    /// <summary>
    /// Restrict the mappings to a particular selection.
    /// </summary>
    /// <param name="propertyNames">Properties.</param>
    /// <returns>Restricted set of mappings.</returns>
    public PropertyMappings OnlyFor(params string[] propertyNames)
    {
        // The result follows the order of the names given, so this also reorders columns, and
        // names may repeat.
        return new PropertyMappings(itemType, propertyNames.Select(ByName));
    }

    /// <summary>
    /// Restrict the mappings to a particular selection.
    /// </summary>
    /// <param name="members">Members.</param>
    /// <returns>Restricted set of mappings.</returns>
    public PropertyMappings OnlyFor(IEnumerable<IMemberInfo> members)
    {
        return new PropertyMappings(itemType, members.Select(member => ByName(member.MemberName)));
    }
}

internal static class PropertyMappings<TItem>
{
    static PropertyMappings CreateDefault()
    {
        // Computed once per TItem and cached by the static property, so attribute changes at
        // runtime are not picked up.
        IEnumerable<PropertyInfo> itemProperties = typeof(TItem).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
        // TypeDescriptor is consulted so that [Browsable(false)] and custom type descriptors hide
        // properties from the default mappings.
        var browsable = new HashSet<string>(TypeDescriptor.GetProperties(typeof(TItem)).Cast<PropertyDescriptor>().Where(property => property.IsBrowsable).Select(property => property.Name));
        itemProperties = itemProperties.Where(property => browsable.Contains(property.Name)).ToList();

        return new PropertyMappings(typeof(TItem), itemProperties.Select(property => new PropertyMapping(property)));
    }

    internal static PropertyMappings Default { get; } = CreateDefault();
}
