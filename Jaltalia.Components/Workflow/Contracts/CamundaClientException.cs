using System;
using System.Net;
using System.Runtime.Serialization;

namespace Jaltalia.Workflow.Contracts
{
    /// <summary>
    /// Represents an exception thrown by the Camunda REST service.
    /// </summary>
    [Serializable]
    public sealed class CamundaClientException : Exception, ISerializable
    {
        /// <summary>
        /// Keys for the values stored in SerializationInfo; deserialization reads back the same
        /// names.
        /// </summary>
        private const string tagRequestUrl = "RequestUrl";
        private const string tagStatusCode = "StatusCode";

        /// <summary>
        /// Gets the status code.
        /// </summary>
        public HttpStatusCode StatusCode { get; private set; }

        /// <summary>
        /// Gets the request that triggered this <see cref="Exception"/>.
        /// </summary>
        public Uri? RequestUrl { get; private set; }

        /// <summary>
        /// Gets the error message provided by Camunda.
        /// </summary>
        public string? CamundaError { get; private set; }

        /// <summary>
        /// Gets the JSON content of the HTTP response error.
        /// </summary>
        public string? JsonContent { get; private set; }

        /// <summary>
        /// Only RequestUrl and StatusCode are restored; CamundaError and JsonContent are not
        /// written by GetObjectData and stay null after deserialization.
        /// </summary>
        private CamundaClientException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
            // The URL was written with an explicit Uri type so it can be null and read back as
            // null.
            RequestUrl = (Uri?)info.GetValue(tagRequestUrl, typeof(Uri));
            StatusCode = (HttpStatusCode)info.GetInt32(tagStatusCode);
        }

        /// <summary>
        /// Gets the parameterized data for serializing the current Exception instance.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(tagRequestUrl, RequestUrl, typeof(Uri));
            // The status code is stored as an int and cast back to HttpStatusCode when read.
            info.AddValue(tagStatusCode, (int) StatusCode);
        }

        /// <summary>
        /// Initializes a new instance of the class with specified message,
        /// errorcode, uri and inner exception.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="statusCode">The http status code.</param>
        /// <param name="requestUrl">The request uri.</param>
        /// <param name="camundaError">The camunda error message (empty string allowed).</param>
        /// <param name="jsonContent">The response content as JSON (can be an empty).</param>
        public CamundaClientException(string? message, HttpStatusCode statusCode, Uri? requestUrl, string? camundaError, string? jsonContent) : base(message)
        {
            // This is the only constructor that sets the status code and Camunda details; the
            // others leave StatusCode at its default of 0.
            StatusCode = statusCode;
            RequestUrl = requestUrl;
            CamundaError = camundaError;
            JsonContent = jsonContent;
        }

        /// <summary>
        /// Initializes a new instance of the CamundaException class.
        /// </summary>
        public CamundaClientException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the CamundaClientException class with a specified message
        /// that describes the exception.
        /// </summary>
        /// <param name="message">A <see cref="string"/> that describes the exception.</param>
        public CamundaClientException(string? message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the CamundaClientException class with a specified message
        /// that describes the exception and a reference to the inner
        /// exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">A <see cref="string"/> that describes the exception.</param>
        /// <param name="innerException">The inner <see cref="Exception"/> that caused the current exception.</param>
        public CamundaClientException(string? message, Exception? innerException)
            : base(message, innerException)
        {
        }

        /// <inheritdoc />
        public override string? ToString() => $"{base.ToString()}\r\nCamundaErrorCode: {CamundaError}\r\nJsonContent: {JsonContent}";
    }
}
