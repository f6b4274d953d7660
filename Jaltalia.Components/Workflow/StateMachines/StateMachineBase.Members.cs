/*
 * Binds a state machine to its persisted instance once and exposes it. Reading Instance before
 * Initialize throws a WorkflowException.
 */
using Jaltalia.Reflection;
using Jaltalia.Workflow.Persistence;

namespace Jaltalia.Workflow.StateMachines;

public abstract partial class StateMachineBase
{
    public IStateMachineInstance Instance
        => instance ?? throw new WorkflowException(this, string.Format(WorkflowErrors.StateMachineNotInitialized, GetType().Name));

    /// <summary>
    /// Binds the machine to its persisted instance, once; a new instance starts running.
    /// </summary>
    public virtual void Initialize(IStateMachineInstance instance)
    {
        if (WasInitialized)
            throw new WorkflowException(this, string.Format(WorkflowErrors.AlreadyInitialized, GetType().Name));

        this.instance = instance ?? throw new ArgumentNullException(nameof(instance));
        // Filled only when empty, so a loaded instance keeps its stored type name.
        if (string.IsNullOrEmpty(instance.StateMachineTypeName))
            instance.StateMachineTypeName = GetType().GetAssemblyQualifiedNameLight();

        // A reloaded instance keeps its stored execution state; only one still at None is set to
        // Running.
        if (ExecutionState == ExecutionState.None)
            ExecutionState = ExecutionState.Running;
    }
}
