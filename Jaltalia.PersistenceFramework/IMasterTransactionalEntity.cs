namespace Jaltalia.PersistenceFramework
{	/// <summary>Defines the common interface for master and transactional entities (aggregate roots that are queried and refreshed).</summary>
	/// <summary>
	/// Marker without members; it only classifies the entity.
	/// </summary>
	public interface IMasterTransactionalEntity : IAggregateRoot
	{
	}
}
