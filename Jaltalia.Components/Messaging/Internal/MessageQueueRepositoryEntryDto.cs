/*
 * Repository entry data for a message-queue request, adding priority, queue id, delay and database
 * name to the base entry fields.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Messaging.Internal
{
    [SuppressMessage("Style", "KR1012:Classes should be sealed.")]
    public class MessageQueueRepositoryEntryDto : ServiceRepositoryEntryDto, IMessageQueueRepositoryEntry
    {
        public long Priority { get; set; }

        public long QueueId { get; set; }

        public TimeSpan Delay { get; set; }

        /// <summary>
        /// Starts empty rather than null.
        /// </summary>
        public string DatabaseName { get; set; } = string.Empty;
    }
}
