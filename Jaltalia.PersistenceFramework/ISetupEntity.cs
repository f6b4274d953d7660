namespace Jaltalia.PersistenceFramework
{	/// <summary>Defines the interface for setup entities, which are cached as a whole.</summary>
	/// <summary>
	/// It derives only from the setup branch, so it is never an IMasterTransactionalEntity.
	/// </summary>
	public interface ISetupEntity : IMasterSetupEntity
	{
	}
}
