using System;
using Jaltalia.Diagnostics;
using Jaltalia.Workflow.Persistence;
using Jaltalia.Workflow.StateMachines;
using Jaltalia.Workflow.StateMachines.Internal;

namespace Jaltalia.Workflow.Transitions.Internal
{
    internal static class TransitionExtensions
    {
        internal static bool IsAutoTransferTransition(this ITransition transition)
        {
            //I think we never want to override this Attribute in a subclass and therefore the Inherit=true (which is the default value) is not behaviour we want to achieve
            Type autoTransferTransitionAttributeType = typeof(AutoTransferTransitionAttribute);
            // Uses the runtime type, so only the concrete class is checked, never the interface
            // the transition is held as.
            Type transitionType = transition.GetType();
            // The false flag means only the concrete type counts; a subclass of a marked
            // transition is not an auto transfer.
            return transitionType.IsDefined(autoTransferTransitionAttributeType, false);
        }
    }
}
