/*
 * Base for process steps: holds the owning state machine and a step name, forwards variable and
 * property access to that machine, and offers four empty lifecycle hooks for derived steps to
 * override. The hooks do nothing here, so overrides may skip the base call.
 */
using System;
using System.Diagnostics;

using Jaltalia.Annotations;
using Jaltalia.Workflow.StateMachines;

namespace Jaltalia.Workflow.ProcessSteps
{
    [DebuggerDisplay("ProcessStep {Name}")]
    public abstract partial class ProcessStepBase: IProcessStep
    {
        /// <summary>
        /// Leaves the name null; DefaultProcessStep uses the two-argument constructor to give a
        /// name.
        /// </summary>
        protected ProcessStepBase(IStateMachine stateMachine)
            : this(null, stateMachine)
        {
        }

        public IStateMachine StateMachine { get; }

        /// <summary>
        /// Variables live on the state machine, so every step of one machine sees the same values.
        /// </summary>
        protected TValue GetVariable<TValue>(Enum variableName) => StateMachine.GetVariable<TValue>(variableName);

        protected void SetVariable<TValue>(Enum variableName, TValue value) => StateMachine.SetVariable(variableName, value);

        protected ContextPropertyContainer Properties => StateMachine.Properties;

        public string Name { get; }

        [MayOmitBaseMethodCall]
        public virtual void CheckPreconditions()
        {
        }
        [MayOmitBaseMethodCall]
        public virtual void OnEntry()
        {
        }
        [MayOmitBaseMethodCall]
        public virtual void CheckPostconditions()
        {
        }
        [MayOmitBaseMethodCall]
        public virtual void BeforeExit()
        {
        }
    }
}
