/*
 * Names the empty string as a constant for internal code.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    /// <summary>Constant empty values.</summary>
    internal static class Empty
    {
        internal const string String = "";
    }
}
