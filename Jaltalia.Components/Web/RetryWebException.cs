using System;
using System.Net;
using System.Runtime.Serialization;

namespace Jaltalia.Web
{
    /// <summary>
    /// Signalisiert einen fehlgeschlagenen <see cref="JaltaliaWebClient"/>-Aufruf, der vom Servicemonitor einen Retry fordert.
    /// </summary>
    [Serializable]
    public class RetryWebException : WebException
    {
        /// <inheritdoc cref="WebException()" />
        public RetryWebException() { }

        /// <inheritdoc cref="WebException(string)" />
        public RetryWebException(string message) : base(message) { }

        /// <inheritdoc cref="WebException(string,Exception)" />
        public RetryWebException(string message, Exception innerException) : base(message, innerException) { }

        /// <inheritdoc cref="WebException(SerializationInfo,StreamingContext)" />
        protected RetryWebException(SerializationInfo serializationInfo, StreamingContext streamingContext) : base(serializationInfo, streamingContext) { }
    }
}
