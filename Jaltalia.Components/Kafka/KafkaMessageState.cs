using System.Runtime.Serialization;

namespace Jaltalia.Kafka
{
    /// <summary>
    /// Member values are part of the data contract, so existing numbers must not be reused or
    /// renumbered.
    /// </summary>
    [DataContract(Namespace = "http://jaltalia.com/Jaltalia/Kafka")]
    public enum KafkaMessageState
    {
        /// <summary>
        /// the message is created locally, use Enqueue to produce the message
        /// </summary>
        [EnumMember]
        New = 0,

        /// <summary>
        /// the message was enqueued, is waiting to be submitted to Kafka
        /// </summary>
        [EnumMember]
        Pending = 1,

        /// <summary>
        /// the message was submitted to Kafka
        /// </summary>
        [EnumMember]
        Submitted = 2,

        /// <summary>
        /// an error occurred while producing the message
        /// </summary>
        [EnumMember]
        ProducingFailed = 3,

        /// <summary>
        /// an error occurred while consuming the message
        /// </summary>
        [EnumMember]
        ConsumingFailed = 4,

        /// <summary>
        /// the message was processed once again
        /// </summary>        
        [EnumMember]
        ConsumingRetried = 5,

        /// <summary>
        /// the message has been ignored as it was blockaded by another consumer
        /// </summary>
        [EnumMember]
        ConsumingIgnored = 6,
    }
}
