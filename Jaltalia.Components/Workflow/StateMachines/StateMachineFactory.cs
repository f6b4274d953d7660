using System;

using Jaltalia.Collections.Concurrent;
using Jaltalia.Workflow.Persistence;

namespace Jaltalia.Workflow.StateMachines
{
    public static class StateMachineFactory
    {
        /// <summary>
        /// Weak references let unused machines be collected; entries are keyed by instance id and
        /// type name.
        /// </summary>
        private static readonly ICacheDictionary<(long Id, string Type), IStateMachine> cache = new WeakReferenceCache<(long, string), IStateMachine>();

        /// <summary>
        /// Drops every cached machine; later lookups build fresh ones.
        /// </summary>
        /// <summary>
        /// Returns the state machine bound to the instance, creating and initializing it from the
        /// stored type name on first use.
        /// </summary>
        public static IStateMachine Get(IStateMachineInstance instance)
        {
            if (instance == null)
                throw new ArgumentNullException(nameof(instance));

            return cache.GetValue((instance.Id, instance.StateMachineTypeName),
                key => instance.Initialize(Type.GetType(key.Type, throwOnError: true)));
        }

        public static void Cleanup()
        {
            cache.Clear();
        }
    }
}
