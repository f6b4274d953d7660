/*
 * Validates one state machine passed to Validate, returning nothing.
 */
using Jaltalia.Workflow.StateMachines;

namespace Jaltalia.Workflow.Validation.Internal;

internal interface IStateMachineValidator
{
    void Validate(IStateMachine stateMachine);
}
