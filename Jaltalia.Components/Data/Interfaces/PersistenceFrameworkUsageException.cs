/*
 * A serializable exception for misuse of the persistence framework. It derives from
 * InvalidOperationException, so handlers for that type also catch it.
 */
using System;
using System.Runtime.Serialization;

namespace Jaltalia.Data.Interfaces
{
	[Serializable]
	public sealed class PersistenceFrameworkUsageException : InvalidOperationException
	{
		public PersistenceFrameworkUsageException() { }

		public PersistenceFrameworkUsageException(string message) : base(message) { }

		public PersistenceFrameworkUsageException(string message, Exception inner) : base(message, inner) { }

		/// <summary>
		/// Used when the exception is deserialized; it is private because the class is sealed.
		/// </summary>
		private PersistenceFrameworkUsageException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
