/*
 * Holds the XML namespace string for component-model data contracts.
 */
namespace Jaltalia.ComponentModel.Internal
{
    internal static class ComponentModelContract
    {
        internal const string Namespace = @"http://jaltalia.example/ComponentModel";
    }
}
