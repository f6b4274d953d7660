namespace Jaltalia.PersistenceFramework.Validation
{
    /// <summary>
    /// Common base of the entity and property validators; their types are found by the implementation inspector.
    /// </summary>
    public interface IValidatorBase
    {
    }
}
