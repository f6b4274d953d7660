/*
 * Turns log4net errors into exceptions while it is alive. Construction installs it as error
 * handler on each AppenderSkeleton of the repository, saving the previous handler, and subscribes
 * to internal LogLog messages. Dispose unsubscribes and restores the saved handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net.Appender;
using log4net.Core;
using log4net.Util;

namespace Jaltalia.Diagnostics.Internal
{
  internal sealed class ThrowingLogErrorHandler : OnlyOnceErrorHandler, IErrorHandler, IDisposable
  {
    private readonly List<(AppenderSkeleton Appender, IErrorHandler OriginalErrorHandler)> appenders =
        new List<(AppenderSkeleton Appender, IErrorHandler OriginalErrorHandler)>();

    internal ThrowingLogErrorHandler()
    {
      foreach (var appender in JaltaliaLog.GetRepository().GetAppenders().OfType<AppenderSkeleton>())
      {
        appenders.Add((appender, appender.ErrorHandler));
        appender.ErrorHandler = this;
      }

      LogLog.LogReceived += LogReceived;
    }

    private void LogReceived(object source, LogReceivedEventArgs e)
    {
      // Internal messages without an exception are ignored; one with an exception is rethrown
      // wrapped.
      if (e.LogLog.Exception != null)
        throw e.LogLog.Exception.WrapWithClone();
    }

    public override void FirstError(string message, Exception e, ErrorCode errorCode)
    {
      throw e.WrapWithClone();
    }

    public void Dispose()
    {
      LogLog.LogReceived -= LogReceived;

      // Only appenders captured at construction get their handlers restored.
      foreach ((var appender, var errorHandler) in appenders)
        appender.ErrorHandler = errorHandler;
    }
  }
}
