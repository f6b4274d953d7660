/*
 * Typed publish/subscribe event whose subscribers live as EventSubscription entries in the list
 * kept by EventBase. Subscribe wraps the action and the optional filter in DelegateReference
 * objects, weak unless keepSubscriberReferenceAlive is set, and registers them through
 * InternalSubscribe. Publish hands the payload to InternalPublish, and Unsubscribe and Contains
 * search the same list under SyncRoot.
 */
using System;
using System.Linq;

namespace Jaltalia.Events
{
    public class ActionEvent<TPayload> : EventBase
    {
        /// <summary>
        /// Stands in for a missing filter, so every subscription has a filter, one that accepts all
        /// payloads.
        /// </summary>
        private static readonly Func<TPayload, bool> alwaysTrue = dummy => true;

        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            return Subscribe(action, false);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive)
        {
            return Subscribe(action, keepSubscriberReferenceAlive, null);
        }

        public virtual SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive, Func<TPayload, bool> filter)
        {
            DelegateReference<Action<TPayload>> actionReference = new DelegateReference<Action<TPayload>>(action, keepSubscriberReferenceAlive);
            DelegateReference<Func<TPayload, bool>> filterReference = new DelegateReference<Func<TPayload, bool>>(filter ?? alwaysTrue, keepSubscriberReferenceAlive);
            EventSubscription<TPayload> subscription = new EventSubscription<TPayload>(actionReference, filterReference);
            Diagnostics.EnvironmentHelper.KeepAlive(action);

            return base.InternalSubscribe(subscription);
        }

        public virtual void Publish(TPayload payload)
        {
            base.InternalPublish(payload);
        }

        public virtual void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (SyncRoot)
            {
                // Action is rebuilt from its reference on each read, and delegate == compares
                // target and method, so a fresh delegate for the same object and method still
                // matches; entries whose target was collected give null and never match. Only the
                // first match is removed, and the Cast expects every entry to be an
                // EventSubscription<TPayload>.
                var evt = Subscriptions.Cast<EventSubscription<TPayload>>()
                                       .FirstOrDefault(current => current.Action == subscriber);
                if (evt != null)
                {
                    Subscriptions.Remove(evt);
                }
            }
        }

        public virtual bool Contains(Action<TPayload> subscriber)
        {
            lock (SyncRoot)
            {
                IEventSubscription eventSubscription = Subscriptions.Cast<EventSubscription<TPayload>>()
                                                                    .FirstOrDefault(evt => evt.Action == subscriber);
                return eventSubscription != null;
            }
        }
    }
}
