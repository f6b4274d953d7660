/*
 * Implemented by objects that expose the row manager controlling them.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    internal interface IRowManagerControlled
    {
        IRowManager Controller { get; }
    }
}
