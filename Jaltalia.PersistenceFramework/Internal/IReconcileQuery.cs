/*
 * Object query that accepts entities through Add and reports whether reconciliation is possible.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    internal interface IReconcileQuery : IObjectQuery
    {
        bool Add(IBusinessEntity entity);
        bool CanBeReconciled { get; }
    }
}
