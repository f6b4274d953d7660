namespace Jaltalia.PersistenceFramework
{	/// <summary>Defines the interface for master entities, which are cached and refreshed.</summary>
	/// <summary>
	/// Derives from both branches, so a master entity counts as master-setup and as
	/// master-transactional.
	/// </summary>
	public interface IMasterEntity : IMasterSetupEntity, IMasterTransactionalEntity
	{
	}
}
