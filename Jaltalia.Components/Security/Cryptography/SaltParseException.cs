using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace Jaltalia.Security.Cryptography
{
    /// <summary>
    /// Represents exception caused by failure to parse salt.
    /// </summary>
    [Serializable]
    public class SaltParseException : CryptographicException
    {
        /// <summary>
        /// Initializes a new instance of <see cref="SaltParseException"/> class.
        /// </summary>
        public SaltParseException() { }
        /// <summary>
        /// Initializes a new instance of <see cref="SaltParseException"/> class.
        /// </summary>
        /// <param name="message">Exception message.</param>
        public SaltParseException(String message) : base(message) { }
        /// <summary>
        /// Initializes a new instance of <see cref="SaltParseException"/> class.
        /// </summary>
        /// <param name="message">Exception message.</param>
        /// <param name="innerException"><see cref="Exception"/> to wrap.</param>
        public SaltParseException(String message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Initializes a new instance of <see cref="SaltParseException"/> class.
        /// </summary>
        /// <param name="info"><see cref="SerializationInfo"/>.</param>
        /// <param name="context"><see cref="StreamingContext"/>.</param>
        protected SaltParseException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
