/*
 * Step for the initial state, carrying the marker attribute that GetInitialState passes to
 * GetSingleState.
 */
using Jaltalia.Workflow.StateMachines;

namespace Jaltalia.Workflow.ProcessSteps.Internal
{
    [InitialProcessStep]
    internal sealed class InitialProcessStep: ProcessStepBase
    {
        internal InitialProcessStep(IStateMachine stateMachine)
            : base(stateMachine)
        {
        }
    }
}
