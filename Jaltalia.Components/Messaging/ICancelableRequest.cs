using System.Threading;

namespace Jaltalia.Messaging;

/// <summary>
/// Defines the contract of request objects that exposes a CancellationToken object.
/// </summary>
public interface ICancelableRequest
{
	/// <summary>
	/// When implemented in a class, gets or sets CancellationToken object associated with this request.
	/// </summary>
	CancellationToken CancellationToken { get; set; }
}
