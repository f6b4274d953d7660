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
        public static void Cleanup()
        {
            cache.Clear();
        }
    }
}
