/*
 * Cache that exposes a rows controller and adds its controllers to a refresh query.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    internal interface ISetupCache : ICache
    {
        IContextAwareController Rows { get; }
        void AddControllers(IRefreshQuery query);
    }
}
