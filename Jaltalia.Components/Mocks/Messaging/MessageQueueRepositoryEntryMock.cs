using Jaltalia.Messaging.Internal;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.Mocks.Messaging
{
    /// <summary>
    /// Represents a <see cref="MessageQueueRepositoryEntry"/> that is used during tests.
    /// </summary>
    [SuppressMessage("Style", "KR1012:Classes should be sealed.")]
    public class MessageQueueRepositoryEntryMock : ServiceRepositoryEntryMock, IMessageQueueRepositoryEntry
    {
        /// <summary>
        /// This name is used whenever no database name is given or null is passed.
        /// </summary>
        private const string DefaultDatabaseName = "MessageQueue";

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageQueueRepositoryEntryMock"/> class.
        /// </summary>
        public MessageQueueRepositoryEntryMock()
        {
            // This constructor does not chain to the others, so its defaults have to be kept in
            // step with theirs by hand.
            DatabaseName = DefaultDatabaseName;
            // The entry type is set after the base constructor has run, so it overrides whatever
            // the base assigned.
            EntryType = ServiceRepositoryEntryType.MessageQueue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageQueueRepositoryEntryMock"/> class.
        /// </summary>
        public MessageQueueRepositoryEntryMock(Type requestType) : this(requestType, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageQueueRepositoryEntryMock"/> class.
        /// </summary>
        public MessageQueueRepositoryEntryMock(Type requestType, string? databaseName) : base(requestType, "")
        {
            // Only null falls back to the default. An empty string is kept as it is.
            DatabaseName = databaseName ?? DefaultDatabaseName;
            EntryType = ServiceRepositoryEntryType.MessageQueue;
        }

        /// <summary>
        /// Gets or sets the database name for the messages.
        /// </summary>
        public string DatabaseName { get; set; }

        /// <summary>
        /// Gets or sets the priority of the message.
        /// </summary>
        public long Priority { get; set; }

        /// <summary>
        /// Gets or sets the delay until a message will be executed.
        /// </summary>
        public TimeSpan Delay { get; set; }

        /// <summary>
        /// Gets or sets the Queue ID.
        /// </summary>
        public long QueueId { get; set; }
    }
}
