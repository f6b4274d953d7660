using System;
using System.Collections.Generic;

namespace Jaltalia.Kafka
{
    /// <summary>
    /// The members without setters describe the message itself; State, partition data and
    /// ErrorMessage have setters so they can be filled in as the message is produced and consumed.
    /// </summary>
    public interface IKafkaMessage
    {
        string Topic { get; }
        string PartitionKey { get; }
        string Payload { get; }

        string EventName { get; }
        long LanguageId { get; }
        string ApplicationName { get; }
        string Domain { get; }
        /// <summary>
        /// Nullable, so a message can carry no tenant; IsTenantIdRequired states whether that is
        /// acceptable.
        /// </summary>
        long? TenantId { get; }
        bool IsTenantIdRequired { get; }
        string UserIdentifier { get; }
        DateTime CreationDate { get; }
        string TrackingId { get; }
      
        /// <summary>
        /// Moves through the values of KafkaMessageState as the message is enqueued, submitted and
        /// consumed.
        /// </summary>
        KafkaMessageState State { get; set; }
        /// <summary>
        /// Null until Kafka has assigned a partition and offset, so both are nullable.
        /// </summary>
        long? PartitionId { get; set; }
        long? PartitionOffset { get; set; }
        /// <summary>
        /// Has a setter so it can be set together with a failed State.
        /// </summary>
        string ErrorMessage { get; set; }

        /// <summary>
        /// reference to previous message in retry chain
        /// </summary>
        long? ParentId { get; }

        /// <summary>
        /// the nth retry of this message
        /// </summary>
        long? RetryNumber { get; }

        string Consumer { get; }

        /// <summary>
        /// Lists the names that the indexer below can read.
        /// </summary>
        IEnumerable<string> HeaderNames { get; }

        /// <summary>
        /// Gets or sets a message header by name - [name] is case insensitive
        /// </summary>
        /// <param name="name">the header key name - case insensitive</param>
        /// <returns></returns>
        string this[string name] { get; set; }
    }
}
