/*
 * Finds property containers by name with the Try pattern, where the out value is non-null only on
 * true; AddNew returns a container for a given name.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Serialization
{
    public interface IPropertyContainerList
    {
        bool TryGetPropertyContainer(string propertyContainerName, [MaybeNullWhen(returnValue: false)] [NotNullWhen(returnValue: true)] out IPropertyContainer propertyContainer);
        IPropertyContainer AddNew(string propertyContainerName);
    }
}
