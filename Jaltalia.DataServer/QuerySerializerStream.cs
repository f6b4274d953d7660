/*
 * Serves query results as a stream that fills itself on a background task. Its constructors handle
 * either object queries or data queries, and each one starts QuerySerializer.SerializeObjects
 * writing into this stream. The private constructor stores the request settings before either task
 * starts, because the task reads them. IsWriteCompleted is set in a finally once writing ends. A
 * disconnect or timeout on the writing side raises ThreadInterruptedException with a matching
 * message.
 */
using Jaltalia.Data.Interfaces;
using Jaltalia.Io;
using Jaltalia.ServiceModel;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Jaltalia.Data.Server
{
  internal sealed class QuerySerializerStream : ParallelReadWriteStream
  {
    /// <summary>
    /// 5 minutes
    /// </summary>
    private const int defaultWriteTimeout = 5 * 60 * 1000;

    /// <summary>
    /// Request settings passed through to QuerySerializer.SerializeObjects on the background task.
    /// </summary>
    private readonly string userIdentifier;
    private readonly string applicationName;
    private readonly string cancellationId;
    private readonly DataAccessXmlVersion version;

    internal QuerySerializerStream(string userIdentifier, string applicationName, ICollection<QueryObjectsParameter> queries, string cancellationId, DataAccessXmlVersion version)
      : this(userIdentifier, applicationName, cancellationId, version)
    {
      // Chained after the private constructor, so all fields are set before the task can read
      // them.
      Task.Run(() => SerializeObjects(queries, (s, q, w) => s.QueryObjects(q, w)));
    }

    internal QuerySerializerStream(string userIdentifier, string applicationName, ICollection<QueryDataParameter> queries, string cancellationId, DataAccessXmlVersion version)
      : this(userIdentifier, applicationName, cancellationId, version)
    {
      Task.Run(() => SerializeObjects(queries, (s, q, w) => s.QueryData(q, w)));
    }

    private QuerySerializerStream(string userIdentifier, string applicationName, string cancellationId, DataAccessXmlVersion version)
      : base(DataAccessContract.WcfStreamBufferSize)
    {
      this.userIdentifier = userIdentifier;
      this.applicationName = applicationName;
      this.cancellationId = cancellationId;
      this.version = version;
    }

    private void SerializeObjects<TQueryParameter>(ICollection<TQueryParameter> queries, Func<IJaltaliaDbServer, TQueryParameter, System.Xml.XmlWriter, int> serialize)
      where TQueryParameter : IQueryParameter
    {
      // The timeout is set on the task, before any bytes are written.
      WriteTimeout = defaultWriteTimeout;
      try
      {
        QuerySerializer.SerializeObjects(this, userIdentifier, applicationName, cancellationId, version, queries, serialize);
      }
      finally
      {
        // Set even after a failure, so the end of writing is always recorded.
        IsWriteCompleted = true;
      }
    }

    /// <summary>
    /// Raises ThreadInterruptedException with the client-disconnect message, which SerializeObjects
    /// rethrows instead of writing it as error XML.
    /// </summary>
    protected sealed override void HandleDisposedDuringWrite()
    {
      throw new ThreadInterruptedException(ServerErrors.ClientDisconnect);
    }

    /// <summary>
    /// Raises ThreadInterruptedException with the timeout message, handled the same way as a
    /// disconnect.
    /// </summary>
    protected sealed override void HandleWriteTimeout()
    {
      throw new ThreadInterruptedException(ServerErrors.ClientTimedOut);
    }
  }
}
