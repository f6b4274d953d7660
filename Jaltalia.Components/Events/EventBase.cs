using System;
using System.Collections.Generic;
using System.Linq;

namespace Jaltalia.Events
{
    /// <summary>
    /// Base of all events of the <see cref="EventAggregator"/>: keeps the subscriptions and runs their
    /// execution strategies on publish, dropping those whose target has been collected.
    /// </summary>
    public abstract class EventBase
    {
        private readonly List<IEventSubscription> subscriptions = new List<IEventSubscription>();

        protected object SyncRoot { get; } = new object();

        protected ICollection<IEventSubscription> Subscriptions => subscriptions;

        protected virtual SubscriptionToken InternalSubscribe(IEventSubscription eventSubscription)
        {
            if (eventSubscription == null)
            {
                throw new ArgumentNullException(nameof(eventSubscription));
            }

            eventSubscription.SubscriptionToken = new SubscriptionToken(this);
            lock (SyncRoot)
            {
                subscriptions.Add(eventSubscription);
            }

            return eventSubscription.SubscriptionToken;
        }

        protected virtual void InternalPublish(params object[] arguments)
        {
            List<Action<object[]>> executionStrategies;
            lock (SyncRoot)
            {
                executionStrategies = new List<Action<object[]>>();
                for (var index = subscriptions.Count - 1; index >= 0; index--)
                {
                    var strategy = subscriptions[index].GetExecutionStrategy();
                    if (strategy == null)
                    {
                        subscriptions.RemoveAt(index);
                    }
                    else
                    {
                        executionStrategies.Insert(0, strategy);
                    }
                }
            }

            foreach (var executionStrategy in executionStrategies)
            {
                executionStrategy(arguments);
            }
        }

        internal void UnsubscribeCore(SubscriptionToken token)
        {
            lock (SyncRoot)
            {
                var subscription = subscriptions.FirstOrDefault(evt => evt.SubscriptionToken == token);
                if (subscription != null)
                {
                    subscriptions.Remove(subscription);
                }
            }
        }
    }
}
