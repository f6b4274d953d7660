/*
 * Serializable exception for a failed lock, marked as caused by the user, with the usual four
 * constructors. The lock information and the entity can only be set inside this assembly and are
 * marked NonSerialized, so after deserialization both are null.
 */
using System;
using System.Runtime.Serialization;
using Jaltalia.Diagnostics;
using Jaltalia.PersistenceFramework;

namespace Jaltalia.Locking
{
    [Serializable]
    [UserCausedExceptionAttribute]
    public sealed class LockFailedException : Exception
    {
        public LockFailedException()
        { }

        public LockFailedException(string message) :
            base(message)
        { }

        public LockFailedException(string message, Exception inner) :
            base(message, inner)
        { }

        /// <summary>
        /// Deserialization constructor; it restores only the base exception data.
        /// </summary>
        private LockFailedException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        { }

        [NonSerializedAttribute]
        private LockInfo lockInfo;

        public LockInfo LockInfo
        {
            get { return this.lockInfo; }
            internal set { this.lockInfo = value; }
        }

		[NonSerializedAttribute]
		private IBusinessEntity entity;

        public IBusinessEntity Entity
        {
			get { return this.entity; }
			internal set { this.entity = value; }
		}
    }
}
