/*
 * Represents one subscriber: an action and a filter, each held through an IDelegateReference that
 * may be weak. GetExecutionStrategy turns them into a callback over an object array; the callback
 * takes the first element as the payload, runs the filter on it and calls the action only when the
 * filter returns true.
 */
using System;

namespace Jaltalia.Events
{
    public class EventSubscription<TPayload> : IEventSubscription
    {
        private readonly IDelegateReference<Action<TPayload>> actionReference;
        private readonly IDelegateReference<Func<TPayload, bool>> filterReference;

        public EventSubscription(IDelegateReference<Action<TPayload>> actionReference, IDelegateReference<Func<TPayload, bool>> filterReference)
        {
            if (actionReference == null)
            {
                throw new ArgumentNullException(nameof(actionReference));
            }

            // A reference whose target is already gone is rejected, so a new subscription starts
            // with a live action and filter.
            if (actionReference.Target == null)
            {
                throw new ArgumentException(JaltaliaErrors.DelegateReferenceTargetIsNull, nameof(actionReference));
            }

            if (filterReference == null)
            {
                throw new ArgumentNullException(nameof(filterReference));
            }

            if (filterReference.Target == null)
            {
                throw new ArgumentException(JaltaliaErrors.DelegateReferenceTargetIsNull, nameof(filterReference));
            }

            this.actionReference = actionReference;
            this.filterReference = filterReference;
        }

        public Action<TPayload> Action => actionReference.Target;

        public Func<TPayload, bool> Filter => filterReference.Target;

        public SubscriptionToken SubscriptionToken { get; set; }

        public virtual Action<object[]> GetExecutionStrategy()
        {
            var action = Action;
            var filter = Filter;
            // Returns null once either target has been collected. The returned callback holds both
            // delegates strongly while it is kept.
            if (action == null || filter == null)
            {
                return null;
            }

            return arguments =>
            {
                Invoke(action, filter, arguments);
            };
        }

        private void Invoke(Action<TPayload> action, Func<TPayload, bool> filter, object[] arguments)
        {
            TPayload argument = default;
            // A missing, empty or null first argument gives default(TPayload), e.g. 0 for int; a
            // first argument of another type makes the cast throw InvalidCastException.
            if (arguments?.Length > 0 && arguments[0] != null)
            {
                argument = (TPayload)arguments[0];
            }

            if (filter(argument))
            {
                InvokeAction(action, argument);
            }
        }

        /// <summary>
        /// Virtual, so a subclass can change how the action is called once the filter has passed.
        /// </summary>
        public virtual void InvokeAction(Action<TPayload> action, TPayload argument)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            action(argument);
        }
    }
}
