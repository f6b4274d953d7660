using Jaltalia.Messaging.Internal;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Messaging;

/// <summary>
/// Defines the contract of message queue servlets that reply to requests by issuing async command objects.
/// </summary>
[SuppressMessage( "Style", "KR1014:Service classes must end with 'Service'" )]
public interface IServlet<in TRequest> : IServletBase<TRequest>
	where TRequest : IRequestBase
{
	/// <summary>
	/// One-way servlet with no reply value.
	/// </summary>
	void Execute( TRequest request );
}

/// <summary>
/// Variant whose Execute returns a reply; in and out keep it variant over request and reply.
/// </summary>
[SuppressMessage( "Style", "KR1014:Service classes must end with 'Service'" )]
public interface IServlet<in TRequest, out TReply> : IServletBase<TRequest>
	where TRequest : IRequestBase
{
	TReply Execute( TRequest request );
}
