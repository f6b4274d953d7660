/*
 * Data contract namespace shared by workflow types.
 */
namespace Jaltalia.Workflow
{
    internal static class WorkflowContract
    {
        internal const string Namespace = "http://jaltalia.example/Workflow";
    }
}
