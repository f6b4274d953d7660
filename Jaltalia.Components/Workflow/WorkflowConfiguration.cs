using System;
using Jaltalia.Workflow.Persistence;
using Jaltalia.Workflow.StateMachines;

namespace Jaltalia.Workflow;

/// <summary>
/// The <see cref="WorkflowConfiguration"/> class.
/// </summary>
public static class WorkflowConfiguration
{
    internal const string Namespace = "http://schemas.example/Workflow";
    private static IStateMachineInstanceProvider provider;

    /// <summary>
    /// Initializes the specified state machine instance provider.
    /// </summary>
    /// <param name="provider">The provider.</param>
    internal static IStateMachineInstanceProvider Provider
        => provider ?? throw new InvalidOperationException(string.Format(WorkflowErrors.StateMachineNotInitialized, nameof(WorkflowConfiguration)));

    public static void Initialize(IStateMachineInstanceProvider provider)
    {
        // Replacing the provider clears the factory cache so no machine built against the old
        // provider is reused.
        WorkflowConfiguration.provider = provider ?? throw new ArgumentNullException(nameof(provider));

        StateMachineFactory.Cleanup();
    }
}
