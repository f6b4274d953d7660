namespace Jaltalia.Workflow.Internal
{
    using System;
    using System.Collections.Generic;
    using Jaltalia.Workflow.Persistence;

    /// <summary>
    /// Error states are excluded from all three results. GetAllFutureStates omits mandatory states,
    /// so combine both calls to get every reachable state. The ordered variant only fits
    /// descriptors laid out linearly by numeric value.
    /// </summary>
    internal interface IFlowAnalyzer
    {
        /// <summary>
        /// Analyzes the <see cref="Jaltalia.Workflow.Persistence.IStateMachineStateDescriptor"/> connexions to determine
        /// the mandatory future states that the given <see cref="IStateMachineInstance"/> has from its current
        /// state, excluding error states.
        /// </summary>
        IEnumerable<Enum> GetMandatoryFutureStates(IStateMachineInstance stateMachineInstance);

        /// <summary>
        /// Analyzes the <see cref="Jaltalia.Workflow.Persistence.IStateMachineStateDescriptor"/> connexions to determine
        /// all possible future states that the given <see cref="IStateMachineInstance"/> has from its current
        /// state, excluding error states and mandatory future states.
        /// </summary>
        IEnumerable<Enum> GetAllFutureStates(IStateMachineInstance stateMachineInstance);

        /// <summary>
        /// Analyzes the special case where the <see cref="Jaltalia.Workflow.Persistence.IStateMachineStateDescriptor"/>
        /// data were setup as a linear line in the order of their numerical values, excluding error states.
        /// Mandatory and optional neighbor states can be accessed via <c>-1</c> and <c>+1</c>.
        /// </summary>
        IEnumerable<Enum> GetAllMainFutureStatesOrdered(IStateMachineInstance stateMachineInstance);
    }
}
