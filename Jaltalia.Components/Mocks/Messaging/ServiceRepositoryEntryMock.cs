/*
 * Repository entry for tests that starts active; the type-based constructor also sets the request
 * name to the type's full name and stores the given subdomain.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Jaltalia.Messaging.Internal;

namespace Jaltalia.Mocks.Messaging
{
	[SuppressMessage("Style", "KR1012:Classes should be sealed.")]
	public class ServiceRepositoryEntryMock : ServiceRepositoryEntryDto
	{
		public ServiceRepositoryEntryMock()
		{
			IsActive = true;
		}

		public ServiceRepositoryEntryMock(Type requestType, string subdomainName = "")
		{
			if (requestType == null)
			{
				throw new ArgumentNullException(nameof(requestType));
			}

			IsActive = true;
			RequestName = requestType.FullName!;
			SubdomainName = subdomainName;
		}
	}
}
