using Jaltalia.Workflow.StateMachines;

namespace Jaltalia.Workflow.ProcessSteps;

public abstract partial class ProcessStepBase
{
    /// <summary>
    /// A step without a name is named after its class.
    /// </summary>
    protected ProcessStepBase(string? name, IStateMachine stateMachine)
    {
        StateMachine = stateMachine ?? throw new ArgumentNullException(nameof(stateMachine));
        Name = name ?? GetType().Name;
    }
}
