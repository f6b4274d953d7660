using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Xml;

using Jaltalia.Configuration;
using Jaltalia.Io;
using Jaltalia.Serialization;

namespace Jaltalia.Data.Interfaces
{
    /// <summary>
    /// Contains constants and methods defined in the data access contract.
    /// </summary>
    public static class DataAccessContract
    {
        /// <summary>
        /// The default data access server communication security mode in development environment.
        /// </summary>
        private const SecurityMode DefaultDevDataAccessServerSecurityMode = SecurityMode.Transport;

        /// <summary>
        /// The root name used for serialization.
        /// </summary>
        public const string SerializationRootName = "root";

        /// <summary>
        /// The name of the element that represents the meta table.
        /// </summary>
        public const string MetaTableElementName = "MetaTable";

        /// <summary>
        /// The name of the element that represents a data row.
        /// </summary>
        public const string DataRowElementName = "DataRow";

        /// <summary>
        /// The name of the element that represents a data table.
        /// </summary>
        public const string DataTableElementName = "DataTable";

        /// <summary>
        /// The name of the element that represents an empty data table.
        /// </summary>
        public const string EmptyDataTableElementName = "NewDataSet";

        /// <summary>
        /// The name of the element that represents a fault exception.
        /// </summary>
        public const string FaultExceptionElementName = "FaultException.FaultDetail";

        /// <summary>
        /// The character which separates the individual database, schema, and table names.
        /// </summary>
        public const char TableIdentifierDelimiter = '.';

        /// <summary>
        /// The name of the database name identifier attribute.
        /// </summary>
        public const string DatabaseNameIdentifier = "DatabaseName";

        /// <summary>
        /// The name of the schema name identifier attribute.
        /// </summary>
        public const string SchemaNameIdentifier = "SchemaName";

        /// <summary>
        /// The name of the table name identifier attribute.
        /// </summary>
        public const string TableNameIdentifier = "TableName";

        /// <summary>
        /// The name of the log changes identifier attribute.
        /// </summary>
        public const string LogChangesIdentifier = "LogChanges";

        /// <summary>
        /// The name of the is calculated identifier attribute.
        /// </summary>
        public const string IsCalculatedIdentifier = "IsCalculated";

        /// <summary>
        /// The default size of the stream buffer used in WCF.
        /// </summary>
        public const int WcfStreamBufferSize = 65536;

        /// <summary>
        /// The namespace of the data contracts.
        /// </summary>
        public const string Namespace = "http://schemas.example/DataAccess";

        /// <summary>
        /// Gets a collection of server URLs which must not be modified.
        /// </summary>
        /// <returns>A collection of server URLs.</returns>
        public static IList<Uri> DevDataAccessServerUrls
        {
            get
            {
                // The value is read from the current user's registry hive on every access, so a
                // change there takes effect without a restart.
                string urls = RegistryAbstraction.CurrentUser.GetValue<string>(
                    "Software\\JALTALIA\\DataAccess",
                    "DevDataAccessServerUrls");
                // An absent or empty registry value falls back to the built-in development
                // servers.
                if (!urls.IsNullOrEmpty())
                {
                    // Entries are separated by semicolons; an entry that is not a valid absolute
                    // URI makes the Uri constructor throw, and the whole getter fails rather than
                    // skipping that entry.
                    IList<Uri> devUrlList = urls
                        .Split(";")
                        .Select((entry) => new Uri(entry))
                        .ToList();

                    return devUrlList;
                }
                else
                {
                    // The shared default array is handed out, so callers must not modify it.
                    return defaultDevDataAccessServerUrls;
                }
            }
        }

        /// <summary>
        /// Gets the data access server communication security mode in development environment.
        /// </summary>
        public static SecurityMode DevDataAccessServerSecurityMode
        {
            get
            {
                string? securityModeString = RegistryAbstraction.CurrentUser.GetValue<string>(
                    "Software\\JALTALIA\\DataAccess",
                    "DevDataAccessServerSecurityMode");

                // A missing registry value is replaced by the default's name, so TryParse below
                // then yields the default mode.
                securityModeString ??= DefaultDevDataAccessServerSecurityMode.ToString();

                SecurityMode securityMode;
                // An unparsable registry value falls back to the default mode instead of throwing.
                return Enum.TryParse<SecurityMode>(securityModeString, out securityMode)
                    ? securityMode
                    : DefaultDevDataAccessServerSecurityMode;
            }
        }

        /// <summary>
        /// The defaults for <see cref="DevDataAccessServerUrls"/>.
        /// </summary>
        private static readonly IList<Uri> defaultDevDataAccessServerUrls = new[]
        {
            new Uri("net.tcp://das-dev1.example:800/DataAccess/Secure/JaltaliaServerManager.svc"),
            new Uri("net.tcp://das-dev2.example:800/DataAccess/Secure/JaltaliaServerManager.svc")
        };

        /// <summary>
        /// Returns an encoded attribute name for the given ordinal.
        /// </summary>
        /// <param name="ordinal">The column ordinal which should be encoded.</param>
        /// <returns>An encoded attribute name.</returns>
        public static string EncodeAttributeName(int ordinal) => $"Column{ordinal}";

        /// <summary>
        /// Builds an element name from the given arguments.
        /// </summary>
        /// <param name="databaseName">The database name.</param>
        /// <param name="schemaName">The schema name.</param>
        /// <param name="tableName">The table name.</param>
        /// <returns>An encoded element name.</returns>
        public static string BuildElementName(
            string databaseName,
            string schemaName,
            string tableName)
        {
            // Check for valid arguments
            if (databaseName.IsNullOrEmpty())
            {
                // An empty name is rejected too, with the same exception type as null.
                throw new ArgumentNullException(nameof(databaseName));
            }

            if (schemaName.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(schemaName));
            }

            if (tableName.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(tableName));
            }

            // Build element name
            StringBuilder builder = new StringBuilder(databaseName.Length + schemaName.Length + tableName.Length + 2);
            // The capacity above is exact: three names plus two delimiters, e.g. "Db", "dbo",
            // "Items" give "Db.dbo.Items" of length 12.
            builder.Append(databaseName).Append(TableIdentifierDelimiter)
                .Append(schemaName).Append(TableIdentifierDelimiter)
                .Append(tableName);

            return builder.ToString();
        }

        /// <summary>
        /// Builds an element name from the given arguments.
        /// </summary>
        /// <param name="tableIdentifier">The table identifier.</param>
        /// <param name="columnName">The column name.</param>
        /// <returns>An encoded element name.</returns>
        public static string BuildElementName(
            string tableIdentifier,
            string columnName)
        {
            if (tableIdentifier.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(tableIdentifier));
            }

            if (columnName.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(columnName));
            }

            // The table identifier is taken as already built, so "Db.dbo.Items" and "Id" give
            // "Db.dbo.Items.Id".
            return $"{tableIdentifier}.{columnName}";
        }

        /// <summary>
        /// Create an XML reader for the given stream and version.
        /// </summary>
        /// <param name="streamFromServer">The stream that was received from the server.</param>
        /// <param name="version">The version of the XML representation.</param>
        /// <returns>An XML reader.</returns>
        public static XmlReader CreateXmlReader(Stream streamFromServer, DataAccessXmlVersion version)
        {
            // The version selects the wire format, so the reader here must match the writer the
            // peer chose in CreateXmlWriter for the same version.
            switch (version)
            {
                case DataAccessXmlVersion.Zero:
                    // Version Zero is plain binary XML; the server stream is wrapped before
                    // reading.
                    return SerializationHelper.CreateBinaryXmlReader(new WrappedServerStream(streamFromServer));
                case DataAccessXmlVersion.One:
                    // Version One is compressed, so it must be decompressed before the XML can be
                    // read.
                    return SerializationHelper.CreateDecompressingXmlReader(new WrappedServerStream(streamFromServer));
                default:
                    // Any other version value is rejected, since no reader exists for it.
                    throw new InvalidOperationException(JaltaliaErrors.InvalidXmlInterfaceVersion.FormatWith((int)version));
            }
        }

        /// <summary>
        /// Create an XML writer for the given stream and version.
        /// </summary>
        /// <param name="output">The stream that was received from the server.</param>
        /// <param name="version">The version of the XML representation.</param>
        /// <returns>An XML writer.</returns>
        public static XmlWriter CreateXmlWriter(Stream output, DataAccessXmlVersion version)
        {
            switch (version)
            {
                case DataAccessXmlVersion.Zero:
                    // Version Zero writes binary XML and version One compresses it, matching the
                    // readers in CreateXmlReader.
                    return SerializationHelper.CreateBinaryXmlWriter(output);
                case DataAccessXmlVersion.One:
                    return SerializationHelper.CreateCompressingXmlWriter(output);
                default:
                    throw new InvalidOperationException(JaltaliaErrors.InvalidXmlInterfaceVersion.FormatWith((int)version));
            }
        }
    }
}
