namespace Jaltalia.PersistenceFramework
{
    /// <summary>
    /// Marks the triggers (<see cref="Trigger{TEntity}"/>) so that their types are found by the implementation inspector.
    /// </summary>
    public interface ITrigger
    {
    }
}
