/*
 * A serializable exception with the three usual constructors, plus a private one used when it is
 * deserialized. It adds no data beyond Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Jaltalia.Data.Interfaces
{
	[Serializable]
	public sealed class ReconcileException : Exception, ISerializable
	{
		public ReconcileException()
		{
		}

		public ReconcileException(string message) : base(message)
		{
		}

		public ReconcileException(string message, Exception inner)
			: base(message, inner)
		{
		}

		private ReconcileException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
