/*
 * Web-service repository entry for tests: both constructors set the entry type to WebService on
 * top of the base mock's settings. Binding, security mode, timeout and remote addresses are plain
 * settable properties, and the remote addresses start as an empty array.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Jaltalia.Messaging.Internal;

namespace Jaltalia.Mocks.Messaging
{
	[SuppressMessage("Style", "KR1012:Classes should be sealed.")]
	public class WebServiceRepositoryEntryMock : ServiceRepositoryEntryMock,
		IWebServiceRepositoryEntry
	{
		#region Constructors

		public WebServiceRepositoryEntryMock()
		{
			EntryType = ServiceRepositoryEntryType.WebService;
		}

		public WebServiceRepositoryEntryMock(Type requestType) :
			base(requestType)
		{
			EntryType = ServiceRepositoryEntryType.WebService;
		}

		#endregion

		#region IWebServiceRepositoryEntry Members

		public BindingType BindingType { get; set; }

		public SecurityMode SecurityMode { get; set; }

		public TimeSpan? Timeout { get; set; }
		public IEnumerable<string> RemoteAddresses { get; set; } = Array.Empty<string>();

		#endregion
	}
}
