/*
 * Process-wide registry that hands out one shared instance per event type, so publishers and
 * subscribers asking for the same type meet on the same event object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Jaltalia.Events
{
    public sealed class EventAggregator
    {
        private static EventAggregator instance;

        private readonly List<EventBase> events = new List<EventBase>();
        private readonly object syncRoot = new object();

        private EventAggregator()
        {
        }

        public static EventAggregator Instance
        {
            get
            {
                if (instance == null)
                {
                    // Racing threads may each build an instance, but CompareExchange stores only
                    // the first, and every caller returns the stored one.
                    Interlocked.CompareExchange(ref instance, new EventAggregator(), null);
                }

                return instance;
            }
        }

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            TEventType eventInstance;
            lock (syncRoot)
            {
                // OfType also matches subclasses, so an instance of a derived event type already
                // in the list is returned for its base type.
                eventInstance = events.OfType<TEventType>().FirstOrDefault();
                if (eventInstance == null)
                {
                    eventInstance = Activator.CreateInstance<TEventType>();
                    events.Add(eventInstance);
                }
            }

            return eventInstance;
        }
    }
}
