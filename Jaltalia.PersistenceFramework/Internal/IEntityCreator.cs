/*
 * Creates a business entity from initial data within a data context and aggregate root.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    internal interface IEntityCreator<in TData>
    {
        IBusinessEntity CreateEntity(TData initData, DataContext context, IAggregateRoot initRoot);
    }
}
