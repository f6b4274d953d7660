/*
 * Exception derived from InvalidOperationException, offering the usual constructors plus the
 * private one the serializer uses to rebuild an instance.
 */
using System;
using System.Runtime.Serialization;

namespace Jaltalia.Messaging
{
	[Serializable]
	public sealed class ManualClearingRequiredException : InvalidOperationException
	{
		public ManualClearingRequiredException()
		{
		}

		public ManualClearingRequiredException(string message) : base(message)
		{
		}

		public ManualClearingRequiredException(string message, Exception inner) : base(message, inner)
		{
		}

		private ManualClearingRequiredException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
