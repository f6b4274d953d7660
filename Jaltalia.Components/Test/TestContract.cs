/*
 * Data contract namespace shared by test types.
 */
namespace Jaltalia.Test
{
    internal static class TestContract
    {
        internal const string Namespace = @"http://jaltalia.example/Jaltalia/Test";
    }
}
