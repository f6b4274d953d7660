namespace Jaltalia.PersistenceFramework
{	public interface IPrimaryKeyViolationMessageReviser
	{	string Revise(string errorMessage, EntityKey key);
	}
}
