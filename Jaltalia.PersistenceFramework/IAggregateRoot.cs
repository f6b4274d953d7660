namespace Jaltalia.PersistenceFramework
{	/// <summary>Defines the common interface for all entities that are the root of an aggregate.</summary>
	/// <summary>
	/// Marker only: it adds no members to IBusinessEntity.
	/// </summary>
	public interface IAggregateRoot : IBusinessEntity
	{
	}
}
