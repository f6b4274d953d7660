namespace Jaltalia.PersistenceFramework
{	/// <summary>Defines the common interface for master and setup entities (aggregate roots that are listed as a whole).</summary>
	/// <summary>
	/// Marker without members; complement lists constrain their items to it.
	/// </summary>
	public interface IMasterSetupEntity : IAggregateRoot
	{
	}
}
