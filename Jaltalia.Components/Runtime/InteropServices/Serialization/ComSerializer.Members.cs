/*
 * Turns a request object into XML parameters for a COM call. GetSortedProperties fixes the
 * parameter order from DataMember attributes, and CreateParameter then emits each property as a
 * Parameter element holding its type number and value.
 */
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace Jaltalia.Runtime.InteropServices.Serialization;

internal static partial class ComSerializer
{
    /// <summary>
    /// The data members of the request type in data member order; two members with the same order are an error.
    /// </summary>
    private static ICollection<PropertyInfo> GetSortedProperties(RuntimeTypeHandle typeHandle)
    {
        // DataMember.Order defaults to -1, so members without an explicit order come first, sorted
        // by ordinal name.
        var properties = Type.GetTypeFromHandle(typeHandle)
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Select(property => (Property: property, Member: property.GetCustomAttribute<DataMemberAttribute>()))
            .Where(item => item.Member != null)
            .OrderBy(item => item.Member!.Order)
            .ThenBy(item => item.Property.Name, StringComparer.Ordinal)
            .ToList();

        // Only explicit orders are checked, so several members may share the default order.
        var duplicate = properties.Where(item => item.Member!.Order >= 0).GroupBy(item => item.Member!.Order).FirstOrDefault(group => group.Count() > 1);
        if (duplicate != null)
            throw new InvalidOperationException(ComponentErrors.PropertiesWithDuplicateOrderFound);

        return properties.Select(item => item.Property).ToList();
    }

    /// <summary>
    /// One parameter of the COM call: its COM type number and its value.
    /// </summary>
    private static XElement CreateParameter(PropertyInfo property, object request)
    {
        var value = property.GetValue(request);
        // The Nullable wrapper is stripped, so int? looks up the same parameter type as int.
        var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
        ComParameterType parameterType;
        // A null value is typed Null whatever the property type, so it never reaches the
        // unsupported-type error.
        if (value == null)
            parameterType = ComParameterType.Null;
        else if (!typeToParameterType.TryGetValue(type.TypeHandle, out parameterType))
            throw new NotSupportedException(string.Format(ComponentErrors.SerializationOfPropertyTypeNotSupported, type.Name, property.Name, property.DeclaringType?.Name));

        // A null content produces an empty Value element.
        return new XElement("Parameter", new XElement("Type", (int)parameterType), new XElement("Value", value == null ? null : GetPropertyValue(value)));
    }
}
