/*
 * Step for the final state, marked so TrySetFinished recognizes it; any attempt to leave it throws
 * a WorkflowException from BeforeExit.
 */
using Jaltalia.Workflow.StateMachines;

namespace Jaltalia.Workflow.ProcessSteps.Internal
{
    [FinalProcessStep]
    internal sealed class FinalProcessStep: ProcessStepBase
    {
        internal FinalProcessStep(IStateMachine stateMachine)
            : base(stateMachine)
        {
        }

        public sealed override void BeforeExit()
        {
            throw new WorkflowException(WorkflowErrors.FinalStateCannotBeLeaved);
        }
    }
}
