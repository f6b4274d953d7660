using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.Serialization;
using System.Security;

namespace Jaltalia.Data.Interfaces
{
    /// <summary>
    /// Represents an exception which was caused by a database.
    /// </summary>
    [Serializable]
    public class JaltaliaDbException : DbException
    {
        /// <summary>
        /// The properties which store the additional information in serialization mode.
        /// </summary>
        private const string tagLineNumber = "LineNumber";
        /// <summary>
        /// These names are the keys in the serialized data; renaming one breaks reading exceptions
        /// serialized under the old name.
        /// </summary>
        private const string tagErrorNumber = "ErrorNumber";
        private const string tagProcedure = "Procedure";
        private const string tagServerName = "ServerName";
        private const string tagUpdateKind = "UpdateKind";
        private const string tagDatabaseName = "DatabaseName";
        private const string tagSchemaName = "SchemaName";
        private const string tagTableName = "TableName";
        private const string tagKey = "Key";
        private const string tagCancellationId = "CancellationId";
        private const string tagWasCanceled = "WasCanceled";

        /// <summary>
        /// Gets the line number of the current exception.
        /// </summary>
        public int LineNumber { get; }

        /// <summary>
        /// Gets the error number of the current exception.
        /// </summary>
        public int ErrorNumber { get; }

        /// <summary>
        /// Gets the stored procedure name which has thrown the current exception.
        /// </summary>
        public string Procedure { get; } = string.Empty;

        /// <summary>
        /// Gets the server name which has thrown the current exception.
        /// </summary>
        public string ServerName { get; } = string.Empty;

        /// <summary>
        /// The record which had thrown the current exception.
        /// </summary>
        public UpdateRecordInformation Record { get; } = UpdateRecordInformation.Empty;

        /// <summary>
        /// Gets the nullable id that indicates whether or not
        /// the operation was canceled with a call to Cancel.
        /// IClientCancellationIdentifier.GetId method should
        /// be used to get the cancellation id.
        /// <seealso cref="IClientCancellationIdentifier.GetId"/>
        /// </summary>
        public string? CancellationId { get; }

        /// <summary>
        /// Gets a value that indicates whether or not the operation was canceled with a call to
        /// Cancel.
        /// </summary>
        public bool WasCanceled { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="JaltaliaDbException"/> class.
        /// </summary>
        public JaltaliaDbException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JaltaliaDbException"/> class with a specified
        /// error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public JaltaliaDbException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JaltaliaDbException"/> class with a specified
        /// error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The exception that is the cause of the current exception, or a null reference
        /// (Nothing in Visual Basic) if no inner exception is specified.</param>
        public JaltaliaDbException(string message, Exception inner)
            : base(message, inner)
        {
            // Database details of a wrapped database exception are copied up, so wrapping keeps
            // line number, server, record and cancellation state visible on the outer exception.
            if (inner is JaltaliaDbException innerDbException)
            {
                LineNumber = innerDbException.LineNumber;
                ErrorNumber = innerDbException.ErrorNumber;
                Procedure = innerDbException.Procedure;
                ServerName = innerDbException.ServerName;
                Record = innerDbException.Record;
                CancellationId = innerDbException.CancellationId;
                WasCanceled = innerDbException.WasCanceled;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JaltaliaDbException"/> class with a specified
        /// error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="lineNumber">The line number of the current exception.</param>
        /// <param name="errorNumber">The error number of the current exception.</param>
        /// <param name="procedure">The procedure name.</param>
        /// <param name="serverName">The server name.</param>
        /// <param name="record">The update record which caused the error.</param>
        /// <param name="cancellationId">The nullable id that indicates whether or not the
        ///   operation was canceled with a call to Cancel.</param>
        /// <param name="wasCanceled">indicates whether or not the operation was canceled with
        ///   a call to Cancel.</param>
        public JaltaliaDbException(string message, int lineNumber, int errorNumber, string procedure, string serverName,
            UpdateRecordInformation record, string? cancellationId, bool wasCanceled)
            : base(message)
        {
            LineNumber = lineNumber;
            ErrorNumber = errorNumber;
            // Null procedure, server name and record become empty values so the properties never
            // return null.
            Procedure = procedure ?? string.Empty;
            ServerName = serverName ?? string.Empty;
            Record = record ?? UpdateRecordInformation.Empty;
            CancellationId = cancellationId;
            WasCanceled = wasCanceled;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JaltaliaDbException"/> class with a specified
        /// error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="record">The update record which caused the error.</param>
        public JaltaliaDbException(string message, UpdateRecordInformation record)
            : this(message, 0, 0, string.Empty, string.Empty, record, null, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="JaltaliaDbException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about
        /// the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information
        /// about the source or destination.</param>
        protected JaltaliaDbException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // These four values are read outside the try block, so a missing key here fails the
            // whole deserialization.
            LineNumber = info.GetInt32(tagLineNumber);
            ErrorNumber = info.GetInt32(tagErrorNumber);
            Procedure = info.GetString(tagProcedure) ?? string.Empty;
            ServerName = info.GetString(tagServerName) ?? string.Empty;

            // Record and cancellation data are read inside the try, so data lacking these keys
            // still deserializes with an empty record.
            try
            {
                // Reconstruct the record information.
                TableIdentifier tableIdentifier = new TableIdentifier(
                    info.GetString(tagDatabaseName),
                    info.GetString(tagSchemaName),
                    info.GetString(tagTableName));
                // The key parts were joined with "|" on write, so a key part that itself contains
                // "|" comes back split into more parts.
                IEnumerable<string> key = info.GetString(tagKey)?.Split("|") ?? Array.Empty<string>();
                UpdateKind updateKind = (UpdateKind)info.GetInt32(tagUpdateKind);

                Record = new UpdateRecordInformation(key, tableIdentifier, updateKind);
                CancellationId = info.GetString(tagCancellationId);
                WasCanceled = info.GetBoolean(tagWasCanceled);
            }
            catch (SerializationException)
            {
                // On failure CancellationId keeps null and WasCanceled keeps false, along with the
                // empty record.
                Record = UpdateRecordInformation.Empty;
            }
        }

        /// <summary>
        /// Gets the object data which is needed for serialization.
        /// When overriden in a derived class, it should call the base implementation first.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about
        /// the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information
        /// about the source or destination.</param>
        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base data must be added first so the base class's serialization constructor
            // finds its entries.
            base.GetObjectData(info, context);

            info.AddValue(tagLineNumber, LineNumber);
            info.AddValue(tagErrorNumber, ErrorNumber);
            info.AddValue(tagProcedure, Procedure);
            info.AddValue(tagServerName, ServerName);
            // Key parts are joined with "|", e.g. "12" and "A" become "12|A", and split again when
            // read back.
            info.AddValue(tagKey, string.Join("|", Record.Key));
            info.AddValue(tagDatabaseName, Record.Table.DatabaseName);
            info.AddValue(tagSchemaName, Record.Table.SchemaName);
            info.AddValue(tagTableName, Record.Table.TableName);
            info.AddValue(tagUpdateKind, (int)Record.UpdateKind);
            info.AddValue(tagCancellationId, CancellationId);
            info.AddValue(tagWasCanceled, WasCanceled);
        }
    }
}
