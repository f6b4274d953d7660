/*
 * Single-operation contract: Execute runs once and returns an untyped object result.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    internal interface IExecutor
    {
        object Execute();
    }
}
