using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Messaging.Internal;

/// <summary>
/// Defines the contract of message queue servlets that reply to requests by issuing async command objects.
/// </summary>
[SuppressMessage( "Style", "KR1014:Service classes must end with 'Service'" )]
public interface IServletBase<in TRequest>
	: IServletBase
	where TRequest : IRequestBase
{
	/// <summary>
	/// The servlet reports how responsible it is for a request, from not responsible to mock.
	/// </summary>
	ServletResponsibility CanHandle( TRequest request );
}

/// <summary>
/// Marks every servlet, whatever its request type, so servlets can be found by one interface.
/// </summary>
public interface IServletBase
{
}
