/*
 * Column positions in a metadata result, read through DbDataReaderExtensions; the member order is
 * the column order.
 */
namespace Jaltalia.Data.Server.Internal
{
    internal enum MetaField
    {
        Name,
        DataType,
        DefaultValue,
        Length,
        IsNullable,
        PrimaryKeyIndex,
        Scale,
        Comment
    }
}
