/*
 * Named set of string properties. TryGetPropertyValue follows the Try pattern, with its out value
 * non-null only when it returns true, and SetPropertyValue writes a value.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Serialization
{
    public interface IPropertyContainer
    {
        string Name { get; }

        bool TryGetPropertyValue(string propertyName, [MaybeNullWhen(returnValue: false)] [NotNullWhen(returnValue: true)] out string propertyValue);
        void SetPropertyValue(string propertyName, string propertyValue);
    }
}
