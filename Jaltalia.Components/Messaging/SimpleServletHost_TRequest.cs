/*
 * Gives the no-reply ServletHost a call without metadata, creating new RequestMetadata for each
 * request.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;

using Jaltalia.Messaging.Internal;

namespace Jaltalia.Messaging
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, Namespace = "http://services.example/Messaging", MaxItemsInObjectGraph = /* KA0025 */ Int32.MaxValue)]
	internal sealed class SimpleServletHost<TRequest> : ServletHost<TRequest>, ISimpleServletHost<TRequest>
		where /* KA0026 */ TRequest : RequestBase<TRequest>
	{
		/// <summary>
		/// Reached only through the interface; the task completes when the inherited Execute does.
		/// </summary>
		Task ISimpleServletHost<TRequest>.Execute(TRequest request)
		{
			return Execute(request, new RequestMetadata());
		}
	}
}
