/*
 * Process step that starts a child state machine of type TSubStateMachine when it is entered. The
 * owning machine assigns ParentStateMachine when the step is added, and CreateSubStateMachine
 * reads it back.
 */
using Jaltalia.Workflow.ProcessSteps.Internal;
using Jaltalia.Workflow.StateMachines;

namespace Jaltalia.Workflow.ProcessSteps
{
    public sealed class DefaultSubStateMachineProcessStep<TSubStateMachine>: ProcessStepBase, ISubStateMachineProcessStep
        where TSubStateMachine: IStateMachine, new()
    {
        private IStateMachine parentStateMachine;

        public DefaultSubStateMachineProcessStep(IStateMachine stateMachine)
            : base(stateMachine)
        {
        }

        public override void OnEntry()
        {
            base.OnEntry();
            // Throws ArgumentNullException unless the owning machine has already set
            // ParentStateMachine.
            this.CreateSubStateMachine();
        }

        IStateMachine ISubStateMachineProcessStep.CreateSubStateMachineInstance()
        {
            // Each call yields a new child machine, built through the required parameterless
            // constructor.
            return new TSubStateMachine();
        }

        IStateMachine ISubStateMachineProcessStep.ParentStateMachine
        {
            get { return parentStateMachine; }
            set { parentStateMachine = value; }
        }
    }
}
