/*
 * Process step with no behavior of its own, named after its state by AddDefaultStep.
 */
using Jaltalia.Workflow.StateMachines;

namespace Jaltalia.Workflow.ProcessSteps.Internal
{
    internal sealed class DefaultProcessStep: ProcessStepBase
    {
        internal DefaultProcessStep(string name, IStateMachine stateMachine)
            : base(name, stateMachine)
        {
        }
    }
}
