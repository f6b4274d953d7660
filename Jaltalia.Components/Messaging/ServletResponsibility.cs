namespace Jaltalia.Messaging;

/// <summary>
/// Defines the various responsibilities that can be implemented by Message-Queue servlets.
/// </summary>
public enum ServletResponsibility
{
	/// <summary>
	/// The servlet will not execute the request message.
	/// </summary>
	IsNotResponsible,

	/// <summary>
	/// The servlet supports a request message but will be chosen only if a newly created servlet cannot be found.
	/// </summary>
	IsFallback,

	/// <summary>
	/// The servlet supports a request message and will be chosen only if no other existing servlet can be found.
	/// </summary>
	IsResponsible,

	/// <summary>
	/// The servlet is a mock object that can handle any request.
	/// </summary>
	IsMockObject
}
