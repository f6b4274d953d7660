/*
 * Snapshot of a log4net event. Level mapped to a LogLevel, logger name, rendered message, thread
 * name and time are copied at construction, while user, host and application are read again on
 * each access.
 */
using System;
using System.Diagnostics;
using System.Security.Principal;
using System.Threading;
using log4net.Core;
using Jaltalia.Collections.Generic;
using Jaltalia.Security;

namespace Jaltalia.Diagnostics.Internal
{
  public sealed class LoggingRecord
  {
    private PropertyBag properties;

    public PropertyBag Properties
    {
      // Created on first read, so records that never touch Properties allocate none.
      get { return LazyInitializer.EnsureInitialized(ref properties); }
    }

    public LogLevel LogLevel { get; }

    public string LoggerName { get; }

    public Exception Exception { get; }

    public string Message { get; }

    public string ThreadName { get; }

    public DateTime LogDate { get; }

    public string ExecutingUserIdentifier => PermissionContext.UserPrincipalNameWithHost;

    public string ExecutingHostName => EnvironmentHelper.FullMachineName;

    public string ExecutingApplication => EnvironmentHelper.ApplicationName;

    internal LoggingRecord(LoggingEvent loggingEvent)
    {
      // A message object that is itself an exception is used when no exception was attached.
      Exception = loggingEvent.ExceptionObject ?? loggingEvent.MessageObject as Exception;

      LogLevel = GetLogLevel(loggingEvent.Level);
      // Debug events carrying a user-caused exception are raised to Warn.
      if (LogLevel == LogLevel.Debug && Exception?.IsUserCaused() == true)
        LogLevel = LogLevel.Warn;

      LoggerName = loggingEvent.LoggerName;
      Message = loggingEvent.RenderedMessage;
      ThreadName = loggingEvent.ThreadName;
      LogDate = loggingEvent.TimeStamp;
    }

    private static LogLevel GetLogLevel(log4net.Core.Level level)
    {
      // For example, Fatal maps to Error, Notice to Info and Trace to Debug.
      return (level >= log4net.Core.Level.Error)
        ? LogLevel.Error
        : (level >= log4net.Core.Level.Warn) ? LogLevel.Warn : (level >= log4net.Core.Level.Info) ? LogLevel.Info : LogLevel.Debug;
    }
  }
}
