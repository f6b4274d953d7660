/*
 * Gives the reply-returning ServletHost a call without metadata by creating a new RequestMetadata
 * for each request.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;

using Jaltalia.Diagnostics;
using Jaltalia.Messaging.Internal;

namespace Jaltalia.Messaging
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, Namespace = "http://services.example/Messaging", MaxItemsInObjectGraph = /* KA0025 */ Int32.MaxValue)]
	internal sealed class SimpleServletHost<TRequest, TReply> : ServletHost<TRequest, TReply>, ISimpleServletHost<TRequest, TReply>
		where /* KA0026 */ TRequest : RequestBase<TRequest, TReply>
	{
		/// <summary>
		/// Explicit implementation, so it is reached only through ISimpleServletHost; a fresh
		/// RequestMetadata is passed to the inherited Execute.
		/// </summary>
		Task<TReply> ISimpleServletHost<TRequest, TReply>.Execute(TRequest request)
		{
			return Execute(request, new RequestMetadata());
		}
	}
}
