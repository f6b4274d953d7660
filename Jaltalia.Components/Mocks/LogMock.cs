using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Jaltalia.Diagnostics;
using log4net.Appender;

namespace Jaltalia.Mocks;

/// <summary>
/// Handle interaction with log4net for testing purposes.
/// </summary>
/// <example>
///  <code>
///   [TestInitialize]
///   public void TestInitialize() => LogMock.Initialize();
///
///   [TestCleanup]
///   public void TestCleanup() => LogMock.Cleanup();
///
///   // Do interactions...
///   // Verify logging, e.g.
///   var logMessages = LogMock.GetLogMessages();
/// </code>
/// </example>
[SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Side effects only")]
public static class LogMock
{
    private static readonly Func<log4net.Core.LoggingEvent, bool> any = _ => true;
    /// <summary>
    /// Drops events whose logger name starts with the framework namespace; the ordinal comparison
    /// is case-sensitive.
    /// </summary>
    private static readonly Func<log4net.Core.LoggingEvent, bool> noFramework
        = e => !e.LoggerName.StartsWith("Jaltalia.", StringComparison.Ordinal);

    /// <summary>
    /// Removes events, if any, from MemoryAppender.
    /// </summary>
    public static void Initialize()
    {
        Cleanup();
    }

    /// <summary>
    /// Removes events, if any, from MemoryAppender.
    /// </summary>
    public static void Cleanup()
    {
        // Writing one event first makes sure logging is set up before the appender is looked up;
        // the event is then removed by the Clear below.
        JaltaliaLog<MemoryAppender>.Log.Info("LogMock.Cleanup");
        Appender.Clear();
    }

    ///<summary>
    /// Get messages since last call used to set up log4net with MemoryAppender enabled.
    /// </summary>
    ///<param name="all">True to include log messages from framework classes</param>
    /// <returns>Any log messages logged, but only those from user code unless specified.</returns>
    public static string[] GetLogMessages(bool all = false)
    {
        return GetEvents(all ? any : noFramework, logEvent => logEvent.RenderedMessage).ToArray();
    }

    /// <summary>
    /// Get exceptions since last call used to set up log4net with MemoryAppender enabled.
    /// </summary>
    /// <returns>Any log message exceptions logged</returns>
    public static Exception[] GetLogExceptions()
    {
        // Takes the attached exception first, then a message object that is itself an exception;
        // events with neither give null and are removed.
        return GetEvents(any, logEvent => logEvent.ExceptionObject ?? logEvent.MessageObject as Exception)
            .Where(e => e != null)
            .ToArray();
    }

    private static IEnumerable<T> GetEvents<T>(Func<log4net.Core.LoggingEvent, bool> filter, Func<log4net.Core.LoggingEvent, T> propertySelector)
    {
        return Appender.GetEvents().Where(filter).Select(propertySelector);
    }

    private static MemoryAppender Appender
    {
        get
        {
            // Every access logs an Info event, and that event lands in the same memory appender,
            // so a read made after this access can include it.
            JaltaliaLog<MemoryAppender>.Log.Info("LogMock.Appender");

            var memoryAppender = (MemoryAppender)((log4net.Repository.Hierarchy.Hierarchy)JaltaliaLog.GetRepository()).Root.GetAppender("MemoryAppender");
            // A missing appender named "MemoryAppender" on the root logger fails here, so tests
            // need a log4net configuration that defines it.
            return memoryAppender ?? throw new ConfigurationErrorsException(JaltaliaErrors.NoMemoryAppenderConfigured);
        }
    }
}
