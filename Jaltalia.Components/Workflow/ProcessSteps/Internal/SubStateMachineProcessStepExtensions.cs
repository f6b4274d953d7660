/*
 * Starts a child state machine for a step: the workflow provider creates a new instance under the
 * parent's instance, the step supplies a fresh machine, and that machine's type name is stored on
 * the instance before it is initialized from it. The parent then switches to
 * RunningSubStateMachine and the child tries its first automatic transition.
 */
using System;

using Jaltalia.Reflection;
using Jaltalia.Workflow.StateMachines;

namespace Jaltalia.Workflow.ProcessSteps.Internal
{
    public static class SubStateMachineProcessStepExtensions
    {
        public static void CreateSubStateMachine(this ISubStateMachineProcessStep step)
        {
            if (step?.ParentStateMachine is null)
                throw new ArgumentNullException(nameof(step));

            var newStateMachineInstance = WorkflowConfiguration.Provider.NewSubStateMachineInstance(step.ParentStateMachine.Instance);
            var newStateMachine = step.CreateSubStateMachineInstance();
            // Stored on the instance so StateMachineFactory.Get can later rebuild this machine
            // from its type name.
            newStateMachineInstance.StateMachineTypeName = newStateMachine.GetType().GetAssemblyQualifiedNameLight();
            newStateMachine.Initialize(newStateMachineInstance);
            // Set before the child's TryAutoTransfer, because the parent's SubStateMachineFinished
            // throws unless it is in this state.
            step.ParentStateMachine.SetExecutionState(ExecutionState.RunningSubStateMachine);

            newStateMachine.TryAutoTransfer();
        }
    }
}
