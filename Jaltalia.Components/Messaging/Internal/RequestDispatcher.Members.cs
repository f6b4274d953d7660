namespace Jaltalia.Messaging.Internal;

internal sealed partial class RequestDispatcher
{
    /// <summary>
    /// Looks the request up in the repository. Without an active entry the request runs locally;
    /// an entry whose type does not fit its channel is an error when <paramref name="throwOnInvalidEntry"/> is set.
    /// </summary>
    private ServiceRepositoryEntryType TryGetRepositoryEntry(IRequestBase request, bool throwOnInvalidEntry, out IServiceRepositoryEntry? entry)
    {
        if (!provider.TryGetEntry(request, out entry) || !entry.IsActive)
        {
            entry = null;
            return ServiceRepositoryEntryType.Local;
        }

        switch (entry.EntryType)
        {
            case ServiceRepositoryEntryType.MessageQueue when entry is IMessageQueueRepositoryEntry:
            case ServiceRepositoryEntryType.WebService when entry is IWebServiceRepositoryEntry:
                return entry.EntryType;

            case ServiceRepositoryEntryType.Local:
                entry = null;
                return ServiceRepositoryEntryType.Local;
        }

        if (throwOnInvalidEntry)
            throw new InvalidOperationException(string.Format(ComponentErrors.InvalidServiceRepositoryEntry, entry.RequestName) + entry.EntryType);

        entry = null;
        return ServiceRepositoryEntryType.Local;
    }
}
