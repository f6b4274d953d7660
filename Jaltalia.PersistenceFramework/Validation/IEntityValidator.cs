using System;
using Jaltalia.PersistenceFramework.Internal;

namespace Jaltalia.PersistenceFramework.Validation
{
    /// <summary>
    /// Moment at which an entity validator is called.
    /// </summary>
    public enum EntityValidationAction
    {
        /// <summary>
        /// Called after an entity has been created by its constructor, as the result of a new action.
        /// </summary>
        CreatingEntity,
        /// <summary>
        /// Called before an entity is being committed to the database, after a user clicked OK
        /// in a record editing window.
        /// </summary>
        CommittingEntity,
        /// <summary>
        /// Called before deleting an entity in the database.
        /// </summary>
        DeletingEntity,
        /// <summary>
        /// Called before changing a member of an entity, with the intention to change it.
        /// </summary>
        EditingEntity
    }

    /// <summary>
    /// Validates a whole entity; returns null when it is valid, otherwise the exception describing
    /// the problem.
    /// </summary>
    public interface IEntityValidator<in TEntity> : IValidatorBase
        where TEntity : class
    {
        Exception? Validate(TEntity entity);
    }
}
