using System;

namespace Jaltalia.Events
{
    /// <summary>
    /// The execution strategy receives event arguments as an object array.
    /// </summary>
    public interface IEventSubscription
    {
        SubscriptionToken SubscriptionToken { get; set; }

        /// <returns>Returns an execution strategy that can handle the requests from this subscriber.</returns>
        Action<object[]> GetExecutionStrategy();
    }
}
