/*
 * An ActionEvent over IUserMessageFactory that adds no members of its own.
 */
using Jaltalia.Events;
namespace Jaltalia.PersistenceFramework.Validation;
public sealed class ValidationEvent : ActionEvent<IUserMessageFactory>
{
}
