/*
 * Produces an XML document of a given number of rows with no database behind it. Each row carries
 * twenty attributes filled with new GUID strings. The constructor starts a background task that
 * writes the document into this stream itself. IsWriteCompleted is set in a finally, whether the
 * writing succeeds or fails. Non-fatal errors are written into the XML or logged instead of
 * leaving the task.
 */
using Jaltalia.Data.Interfaces;
using Jaltalia.Data.Server.Diagnostics;
using Jaltalia.Diagnostics;
using Jaltalia.Io;
using Jaltalia.ServiceModel;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Jaltalia.Data.Server
{
  internal sealed class DummyStream : ParallelReadWriteStream
  {
    private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(DummyStream));
    /// <summary>
    /// 5 minutes
    /// </summary>
    private const int defaultWriteTimeout = 5 * 60 * 1000;

    /// <summary>
    /// Number of rows to write.
    /// </summary>
    private readonly int length;

    internal DummyStream(int length)
      : base(DataAccessContract.WcfStreamBufferSize)
    {
      this.length = length;
      // The task starts at once, so writing can begin before the constructor returns to its
      // caller.
      Task.Run(() => Serialize());
    }

    private void Serialize()
    {
      WriteTimeout = defaultWriteTimeout;
      try
      {
        SerializeCore();
      }
      finally
      {
        IsWriteCompleted = true;
      }
    }

    private void SerializeCore()
    {
      try
      {
        using (var diagnostics = MethodLogger.Get<ObjectStreamPerformance>(ObjectStreamPerformance.SerializeObjects, logger, length))
        {
          diagnostics.MaxExecutionDuration = TimeSpan.FromMinutes(1);
          Stopwatch sw = null;
          if (logger.IsInfoEnabled)
          {
            sw = Stopwatch.StartNew();
          }
          using (var xmlWriter = DataAccessContract.CreateXmlWriter(this, DataAccessXmlVersion.Default))
          {
            xmlWriter.WriteStartElement("root");
            try
            {
              xmlWriter.WriteStartElement("Table");
              for (int recordNumber = 0; recordNumber < length; recordNumber++)
              {
                xmlWriter.WriteStartElement("Row");
                // Twenty attributes per row, named "Column0" to "Column19".
                for (int recordFieldNumber = 0; recordFieldNumber < 20; recordFieldNumber++)
                {
                  xmlWriter.WriteStartAttribute("Column" + recordFieldNumber);
                  xmlWriter.WriteString(EnvironmentHelper.NewGuidString(false));
                  xmlWriter.WriteEndAttribute();
                }
                xmlWriter.WriteEndElement();
              }
              xmlWriter.WriteEndElement();
              if (logger.IsInfoEnabled)
              {
                logger.InfoFormat("SerializeCore() - Length: {0} - Duration: {1}", length, sw?.ElapsedMilliseconds);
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
              // Other errors become part of the document, inside root, and root is then closed
              // below.
              ExceptionConverter.SerializeException(ex, xmlWriter, null);
            }
            xmlWriter.WriteEndElement();
          }
        }
      }
      catch (Exception ex) when (!ex.IsFatal())
      {
        logger.Warn(ex);
      }
    }

    /// <summary>
    /// Ends the writing side with ThreadInterruptedException carrying the client-disconnect
    /// message.
    /// </summary>
    protected sealed override void HandleDisposedDuringWrite()
    {
      throw new ThreadInterruptedException(ServerErrors.ClientDisconnect);
    }

    /// <summary>
    /// Ends the writing side with ThreadInterruptedException carrying the timeout message.
    /// </summary>
    protected sealed override void HandleWriteTimeout()
    {
      throw new ThreadInterruptedException(ServerErrors.ClientTimedOut);
    }
  }
}
