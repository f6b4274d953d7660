using Jaltalia.ServiceModel;

namespace Jaltalia.Messaging;

/// <summary>
/// Defines the contract of request objects that are associated with WCF sessions.
/// </summary>
public interface ISessionAwareRequest
{
	/// <summary>
	/// Gets the token that identifies the Query Engine user session associated with this request.
	/// </summary>
	WcfSessionToken SessionToken { get; }
}
