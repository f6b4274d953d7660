using System;
using System.Runtime.Serialization;

namespace Jaltalia.Data.Interfaces
{
    /// <summary>
    /// Represents an exception that was thrown while the database was saving changes.
    /// Because of the concurrency mechanism, the row had been modified by another user.
    /// The row could be deleted or the corresponding columns could not be updated.
    /// </summary>
    [Serializable]
    public class JaltaliaDbConcurrencyException : JaltaliaDbException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JaltaliaDbConcurrencyException"/> class.
        /// </summary>
        public JaltaliaDbConcurrencyException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JaltaliaDbConcurrencyException"/> class with a specified
        /// error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public JaltaliaDbConcurrencyException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JaltaliaDbConcurrencyException"/> class with a specified
        /// error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="record">The update record which caused the error.</param>
        public JaltaliaDbConcurrencyException(string message, UpdateRecordInformation record)
            : base(message, record)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JaltaliaDbConcurrencyException"/> class with a specified
        /// error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The exception that is the cause of the current exception, or a null reference
        /// (Nothing in Visual Basic) if no inner exception is specified.</param>
        public JaltaliaDbConcurrencyException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JaltaliaDbConcurrencyException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about
        /// the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information
        /// about the source or destination.</param>
        protected JaltaliaDbConcurrencyException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
