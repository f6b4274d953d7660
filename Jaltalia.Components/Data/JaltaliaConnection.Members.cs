using System.ComponentModel;
using System.Data;
using System.IO;
using System.Threading;
using System.Xml;
using Jaltalia.Data.Interfaces;
using Jaltalia.Data.Internal;
using Jaltalia.Diagnostics;
using Jaltalia.ServiceModel;

namespace Jaltalia.Data;

public sealed partial class JaltaliaConnection
{
    /// <summary>
    ///  Initializes a new instance bound to the database; a token that can be canceled cancels the
    ///  server work of this connection.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public JaltaliaConnection(string databaseName, string? applicationName, CancellationToken cancellationToken)
    {
        DatabaseName = databaseName;
        this.applicationName = applicationName;
        this.cancellationToken = cancellationToken;
        instanceLogger = new JaltaliaLog(typeof(JaltaliaConnection));
        wcfSessionToken = WcfSessionToken.Create();

        if (cancellationToken.CanBeCanceled)
        {
            cancellationId = Guid.NewGuid().ToString();
            cancellationToken.Register(Cancel);
        }
    }

    /// <summary>
    /// The database name sent to the server; an empty name lets the server use its default database.
    /// </summary>
    private string DatabaseNameChecked => DatabaseName ?? string.Empty;

    object IPersistenceDataAccess.GetSequenceValue(string databaseName, string schemaName, string sequenceName)
    {
        using var logger = GetInstanceLogger(ConnectionMethod.GetSequenceValue, databaseName, schemaName, sequenceName);
        return Invoke((server, info) => server.GetSequenceValue(UserPrincipalNameWithHost, ApplicationName, databaseName, schemaName, sequenceName), logger, wcfSessionToken);
    }

    /// <summary>
    /// Reads the dummy stream of the given length, keeping its bytes in the result only when asked.
    /// </summary>
    private DataTable QueryDummyDataCore(IJaltaliaServerManager server, int length, bool fillResult)
    {
        var result = new DataTable("DummyData");
        result.Columns.Add("Data", typeof(byte[]));

        using var stream = server.QueryDummyData(UserPrincipalNameWithHost, ApplicationName, length);
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        if (fillResult)
            result.Rows.Add(buffer.ToArray());

        return result;
    }

    /// <summary>
    /// Hands every meta table of the server's object stream to <paramref name="metadataCallback"/> and every
    /// other element to <paramref name="objectDeserializationCallback"/>, which reads past it; an error that
    /// the server wrote into the stream is thrown.
    /// </summary>
    private void QueryObjectsCore(IJaltaliaServerManager server, Action<XmlReader> objectDeserializationCallback, Action<MetaTable> metadataCallback, ICollection<QueryObjectsParameter> parameters)
    {
        using var stream = server.QueryObjects(UserPrincipalNameWithHost, ApplicationName, parameters, cancellationId, DataAccessXmlVersion.Default);
        using var reader = DataAccessContract.CreateXmlReader(stream, DataAccessXmlVersion.Default);

        reader.MoveToContent();
        if (reader.IsEmptyElement)
            return;

        reader.Read();
        while (!reader.EOF && reader.NodeType != XmlNodeType.EndElement)
        {
            if (reader.NodeType != XmlNodeType.Element)
            {
                reader.Read();
                continue;
            }

            switch (reader.LocalName)
            {
                case DataAccessContract.MetaTableElementName:
                    metadataCallback(new MetaTable(reader));
                    break;
                case DataAccessContract.FaultExceptionElementName:
                    throw ExceptionConverter.GetOriginalException(reader);
                default:
                    objectDeserializationCallback(reader);
                    break;
            }
        }
    }
}
