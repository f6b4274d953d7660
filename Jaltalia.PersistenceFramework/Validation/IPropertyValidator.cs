using Jaltalia.PersistenceFramework.Internal;

namespace Jaltalia.PersistenceFramework.Validation
{
    /// <summary>
    /// Validates a new member value on its own; null means valid.
    /// </summary>
    public interface IPropertyValidator<TMember> : IValidatorBase
    {
        System.Exception? Validate(TMember newValue);
    }

    /// <summary>
    /// Validates a new member value in the context of its entity; null means valid.
    /// </summary>
    public interface IPropertyValidator<in TEntity, in TMember> : IValidatorBase where TEntity : class
    {
        System.Exception? Validate(TEntity entity, TMember newValue);
    }

    [System.Flags]
    public enum PropertyValidationActions : int
    {
        /// <summary>
        /// Called by the generic entity validator when committing the entity
        /// with InvalidEntities.Add
        /// </summary>
        CommittingEntity = 2,
        /// <summary>
        /// Always has the same value as CommittingEntity, so both flags test alike.
        /// </summary>
        Always = 2,
    }
}
