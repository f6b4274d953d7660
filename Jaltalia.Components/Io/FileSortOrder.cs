/*
 * Lists the keys found files can be ordered by, with None as zero.
 */
namespace Jaltalia.Io
{
    public enum FileSortOrder
    {
        None = 0,
        Name = 1,
        Time = 2,
        Size = 3,
        Extension = 4,
    }
}
