/*
 * Base repository entry carrying a request name, a subdomain, an active flag and its
 * ServiceRepositoryEntryType kind.
 */
namespace Jaltalia.Messaging.Internal;

public interface IServiceRepositoryEntry
{
	bool IsActive { get; }
	string RequestName { get; }
	string SubdomainName { get; }
	ServiceRepositoryEntryType EntryType { get; }
}
