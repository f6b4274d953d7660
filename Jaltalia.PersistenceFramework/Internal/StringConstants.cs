/*
 * Shared name constants: the binding suffix and the key property name.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
    public static class StringConstants
    {
        public const string BindingSuffix = "Binding";
        public const string KeyPropertyName = "Key";
    }
}
