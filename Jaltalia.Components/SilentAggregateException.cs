/*
 * Sealed `AggregateException` subtype that adds no members or behaviour of its own. It only
 * forwards the standard constructors, so catch blocks can tell it apart from a plain
 * `AggregateException` by type.
 */
using System.Runtime.Serialization;

namespace Jaltalia
{
    [Serializable]
    public sealed class SilentAggregateException : AggregateException
    {
        public SilentAggregateException()
        {
        }

        public SilentAggregateException(string message)
            : base(message)
        {
        }

        public SilentAggregateException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Serialization constructor used when a `[Serializable]` instance is deserialized. It is
        /// private because the class is sealed.
        /// </summary>
        private SilentAggregateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public SilentAggregateException(string message, IEnumerable<Exception> innerExceptions)
            : base(message, innerExceptions)
        {
        }
    }
}
