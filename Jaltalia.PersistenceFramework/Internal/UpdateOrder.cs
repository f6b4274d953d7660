/*
 * Relative update ordering result: none, update before, or update after.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    public enum UpdateOrder
    {
        None,
        UpdateBefore,
        UpdateAfter
    }
}
