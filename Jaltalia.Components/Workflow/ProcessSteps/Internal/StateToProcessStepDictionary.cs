/*
 * Each helper builds a step bound to the machine given at construction, stores it under the state
 * and returns it so the caller can link it to a parent. Because the base Dictionary.Add is used,
 * registering a second step for the same state throws ArgumentException.
 */
using System;
using System.Collections.Generic;

using Jaltalia.Workflow.StateMachines;

namespace Jaltalia.Workflow.ProcessSteps.Internal
{
    /// <summary>
    /// Maps to every state a predefined IProcessStep.
    /// Provides AddInitialStep() and AddFinalStep() methods to add appropriate steps
    /// </summary>
    [Serializable]
    internal sealed class StateToProcessStepDictionary<TStateEnum>: Dictionary<TStateEnum, IProcessStep>
            where TStateEnum : struct, Enum
    {
        /// <summary>
        /// Passed to every step created here, so all of them report to the same owning machine.
        /// </summary>
        private readonly IStateMachine stateMachine;

        internal StateToProcessStepDictionary(IStateMachine stateMachine)
        {
            this.stateMachine = stateMachine;
        }

        internal IProcessStep AddInitialStep(TStateEnum state)
        {
            var processStep = new InitialProcessStep(stateMachine);
            Add(state, processStep);
            return processStep;
        }

        internal IProcessStep AddFinalStep(TStateEnum state)
        {
            var processStep = new FinalProcessStep(stateMachine);
            Add(state, processStep);
            return processStep;
        }

        internal IProcessStep AddDefaultStep(TStateEnum state)
        {
            // The step name is the enum member's name, e.g. a state Approved gives a step named
            // "Approved".
            var processStep = new DefaultProcessStep(state.ToString(), stateMachine);
            Add(state, processStep);
            return processStep;
        }
    }
}
