/*
 * WCF message contract that carries the request as the body and its metadata as a header; the
 * parameterless constructor starts with empty metadata and a request created through Activator.
 */
using System.ServiceModel;

using Jaltalia.Messaging.Internal;

namespace Jaltalia.Messaging
{
	[MessageContract]
	internal sealed class RequestMessage<TRequest, TReply>
		where TRequest : RequestBase<TRequest, TReply>
	{
		public RequestMessage()
		{
			Metadata = RequestMetadata.Empty;
			Request = (TRequest) System.Activator.CreateInstance(typeof(TRequest));
		}

		internal RequestMessage(TRequest request, RequestMetadata metadata)
		{
			Request = request;
			Metadata = metadata;
		}

		[MessageHeader]
		internal RequestMetadata Metadata { get; set; }

		[MessageBodyMember]
		internal TRequest Request { get; set; }
	}
}
