namespace Jaltalia.PersistenceFramework
{	/// <summary>Defines an aggregated entity together with the type of its aggregate root.</summary>
	/// <typeparam name="TRoot">The type of the aggregate root.</typeparam>
	public interface IAggregated<TRoot> : IAggregated where TRoot : class, IAggregateRoot
	{
	}
}
