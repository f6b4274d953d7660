/*
 * Runs a set of queries and writes all their results into one XML document under a root element.
 * The document goes either into a pooled memory stream returned at position 0 or, through
 * SerializeObjects, into any stream. For each query, a server wrapper is taken from
 * DbServerPoolManager by database name and disposed after that query. The callback, QueryObjects
 * or QueryData, writes the rows and returns a count. Non-fatal errors other than thread
 * interruption are logged and written into the document, and non-fatal exceptions from the writer
 * setup are logged as warnings rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;
using Jaltalia.Data.Interfaces;
using Jaltalia.Data.Server.Diagnostics;
using Jaltalia.Diagnostics;
using Jaltalia.Io;
using Jaltalia.ServiceModel;

namespace Jaltalia.Data.Server
{
  internal static class QuerySerializer
  {
    internal static Stream Serialize(string userIdentifier, string applicationName, ICollection<QueryObjectsParameter> queries, string cancellationId, DataAccessXmlVersion version)
    {
      var result = IoHelper.CreateRecyclableMemoryStream(nameof(QuerySerializer));
      try
      {
        result.SerializeObjects(userIdentifier, applicationName, cancellationId, version, queries, (server, query, writer) => server.QueryObjects(query, writer));
        // Rewinds so the caller reads the document from the start; on success the caller owns and
        // disposes the stream.
        result.Position = 0;
        return result;
      }
      catch
      {
        // On failure the pooled stream is disposed here, since no caller receives it.
        result.Dispose();
        throw;
      }
    }

    internal static Stream Serialize(string userIdentifier, string applicationName, ICollection<QueryDataParameter> queries, string cancellationId, DataAccessXmlVersion version)
    {
      var result = IoHelper.CreateRecyclableMemoryStream(nameof(QuerySerializer));
      try
      {
        result.SerializeObjects(userIdentifier, applicationName, cancellationId, version, queries, (server, query, writer) => server.QueryData(query, writer));
        result.Position = 0;
        return result;
      }
      catch
      {
        result.Dispose();
        throw;
      }
    }

    internal static void SerializeObjects<TQueryParameter>(this Stream stream, string userIdentifier, string applicationName, string cancellationId, DataAccessXmlVersion version, ICollection<TQueryParameter> queries, Func<IJaltaliaDbServer, TQueryParameter, XmlWriter, int> serialize)
      where TQueryParameter : IQueryParameter
    {
      try
      {
        using (var diagnostics = MethodLogger.Get<ObjectStreamPerformance>(ObjectStreamPerformance.SerializeObjects, logger, userIdentifier, applicationName, queries))
        {
          diagnostics.MaxExecutionDuration = TimeSpan.FromMinutes(1);
          // The count of written items is summed across queries only for the log line.
          int count = 0;
          Stopwatch sw = null;
          if (logger.IsInfoEnabled)
          {
            sw = Stopwatch.StartNew();
          }
          using (var xmlWriter = DataAccessContract.CreateXmlWriter(stream, version))
          {
            xmlWriter.WriteStartElement("root");
            try
            {
              foreach (var query in queries)
              {
                // Each query gets its own server from the pool, even when several queries name the
                // same database, and releases it when done.
                using (var dbServerWrapper = DbServerPoolManager.GetServer(query.DatabaseName, applicationName, false, cancellationId))
                {
                  count += serialize(dbServerWrapper.Server, query, xmlWriter);
                }
              }
              if (logger.IsInfoEnabled)
              {
                logger.InfoFormat("SerializeObjects({0}, {1}) - Count: {2} - Duration: {3}", userIdentifier, applicationName, count, sw?.ElapsedMilliseconds);
              }
            }
            catch (ThreadInterruptedException tiEx)
            {
              diagnostics.LogError(tiEx);
              throw;
            }
            catch (Exception ex) when (!ex.IsFatal())
            {
              diagnostics.LogError(ex);
              // The cancellation id is passed along with the exception being written into the XML.
              ExceptionConverter.SerializeException(ex, xmlWriter, cancellationId);
            }
            // Root is closed both after success and after an error has been serialized.
            xmlWriter.WriteEndElement();
          }
        }
      }
      catch (Exception ex) when (!ex.IsFatal())
      {
        logger.Warn(ex);
      }
    }

    private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(QuerySerializer));
  }
}
