using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Jaltalia.Workflow.Transitions.Internal
{
    /// <summary>
    /// Represents a collection of transitions.
    /// </summary>
    /// <typeparam name="TStateEnum">The enum type of the states of the state machine.</typeparam>
    /// <typeparam name="TEventEnum">The enum of the events of the state machine.</typeparam>
    /// <seealso cref="Collection{ITransition}" />
    internal sealed class TransitionCollection<TStateEnum, TEventEnum> : Collection<ITransition<TStateEnum, TEventEnum>>
        where TStateEnum : struct, Enum
        where TEventEnum : struct, Enum
    {
        /// <summary>
        /// Returns the first auto transfer of the state in collection order; should the validator
        /// not have run, any further ones are ignored.
        /// </summary>
        internal bool TryGetAutoTransferTransition(TStateEnum state, [NotNullWhen(true)] out ITransition<TStateEnum, TEventEnum>? transition)
        {
            // Compares with CompareTo because the enum constraint offers no == operator.
            var autoTransfers = this.Where(currentTransition => currentTransition.SourceState.CompareTo(state) == 0)
                                    .Where(TransitionExtensions.IsAutoTransferTransition);

            transition = autoTransfers.FirstOrDefault();
            return transition != null;
        }
    }
}
