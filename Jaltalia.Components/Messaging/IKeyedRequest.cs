namespace Jaltalia.Messaging;

/// <summary>
/// Defines the contracts of request objects that are used whenever a lock is required.
/// </summary>
public interface IKeyedRequest
{
	/// <summary>
	/// Gets the type of object upon which this request will operate.
	/// </summary>
	string ObjectType { get; }

	/// <summary>
	/// Gets the identifier of the object upon which this request will operate.
	/// </summary>
	string ObjectKey { get; }
}
