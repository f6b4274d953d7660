/*
 * Converts values in both directions between a member and its field form, hidden from editor
 * browsing.
 */
using System.ComponentModel;

namespace Jaltalia.Mapping.Internal
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IDictionaryDataMapper
    {
        object ToField(object enumValue, bool throwExceptionOnError);

        object ToMember(object field);
    }
}
