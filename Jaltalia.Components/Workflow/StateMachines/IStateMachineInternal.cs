/*
 * Internal view of a state machine exposing its process steps, transitions and persisted instance
 * record.
 */
using System.Collections.Generic;
using Jaltalia.Workflow.Persistence;
using Jaltalia.Workflow.ProcessSteps;
using Jaltalia.Workflow.Transitions;

namespace Jaltalia.Workflow.StateMachines;

internal interface IStateMachineInternal
{
    IEnumerable<IProcessStep> ProcessSteps { get; }

    IEnumerable<ITransition> Transitions { get; }

    IStateMachineInstance Instance { get; }
}
