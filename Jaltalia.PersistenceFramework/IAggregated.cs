namespace Jaltalia.PersistenceFramework
{	/// <summary>Defines the common interface for all entites that are aggregated.</summary>
	/// <remarks>Whenever no description has been found in <see cref="Data.Interfaces.UmlCommentAttribute"/>,
	/// the description may describe the AS-IS situation instead of the TO-BE scheme.</remarks>
	public interface IAggregated : IBusinessEntity
	{	/// <summary>Returns the aggregate root of this aggregated.</summary>
		/// <summary>
		/// Returns the root of the aggregate that owns this entity.
		/// </summary>
		IAggregateRoot AggregateRoot { get; }
	}
}
