namespace Jaltalia.Mapping;

public sealed partial class PropertyMappings
{
    /// <summary>
    /// The mapping of the property with the given name.
    /// </summary>
    private PropertyMapping ByName(string propertyName)
    {
        byName ??= this.ToDictionary(mapping => mapping.PropertyName);
        if (!byName.TryGetValue(propertyName, out var mapping))
            throw new ArgumentException(string.Format(ComponentErrors.MappingException, propertyName, itemType?.Name), nameof(propertyName));

        return mapping;
    }
}
