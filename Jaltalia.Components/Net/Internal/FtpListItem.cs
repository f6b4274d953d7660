namespace Jaltalia.Net.Internal;

/// <summary>
/// One entry of a directory listing.
/// </summary>
internal sealed class FtpListItem : IFtpListItem
{
    internal FtpListItem(string name, long size, FtpObjectType type)
    {
        Name = name;
        Size = size;
        Type = type;
    }

    public string Name { get; }

    public long Size { get; }

    public FtpObjectType Type { get; }
}
