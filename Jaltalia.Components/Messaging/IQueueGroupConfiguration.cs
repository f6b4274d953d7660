namespace Jaltalia.Messaging
{
    public interface IQueueGroupConfiguration
    {
        string Name { get; }

        /// <summary>
        /// Database in which the requested is queued (and the session is stored)
        /// </summary>
        /// <remarks>Html database used optional only</remarks>
        string DatabaseName { get; }

        string DequeueHelperType { get; }

        /// <summary>
        /// The interval values are ints; their unit is not fixed here, unlike RetryDelay, which is
        /// documented in seconds.
        /// </summary>
        int FailureInterval { get; }

        string HostName { get; }

        /// <summary>
        /// Limits how often a request is retried before it counts as failed.
        /// </summary>
        int MaximumRetryCount { get; }

        int PollingInterval { get; }

        /// <summary>
        /// Gets the purpose. GetPurpose must be between 1 and 99
        /// </summary>
        int QueueGroup { get; }

        /// <summary>
        /// Seconds to wait between retries of certain exception 
        /// types (database timeout, etc.)
        /// </summary>
        int RetryDelay { get; }

        /// <summary>
        /// Semicolon (;) seperated names of consumer groups that are allowed
        /// to use this queue.
        /// </summary>
        string ConsumerGroups { get; }
    }
}
