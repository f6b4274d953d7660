/*
 * Supplies the hosted request descriptions together with the HTTP and NetTcp port numbers.
 */
using System.Collections.Generic;

namespace Jaltalia.Messaging.Internal;

public interface IWebServiceHostProvider
{
	IEnumerable<RequestHostingInfo> Requests { get; }
	int HttpPort { get; }
	int NetTcpPort { get; }
}
