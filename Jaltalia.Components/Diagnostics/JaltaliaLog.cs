/*
 * Wraps log4net loggers taken from one shared repository, created or reused by name on first use
 * and configured from the application's XML configuration. Each wrapper checks whether a level is
 * enabled before logging, so disabled levels cost only that check. Formatted messages use the
 * invariant culture and are passed to log4net unformatted.
 */
namespace Jaltalia.Diagnostics
{
    /// <summary>
    /// Each T gets its own static Log, created once per type argument.
    /// </summary>
    public static class JaltaliaLog<T>
    {
        /// <summary>
        /// The logger name is the full name of T, so JaltaliaLog&lt;Foo.Bar&gt;.Log writes under
        /// the logger "Foo.Bar".
        /// </summary>
        public static JaltaliaLog Log { get; } = new JaltaliaLog(typeof(T));
    }
}

namespace Jaltalia.Diagnostics
{
    using System.Globalization;
    using Jaltalia.Diagnostics.Internal;
    using log4net;
    using log4net.Config;
    using log4net.Core;
    using log4net.Repository;
    using log4net.Util;

    /// <summary>
    /// Named logger of the framework's own log4net repository (a <see cref="JaltaliaHierarchy"/>, configured once
    /// from the application's configuration file), whose events mask passwords and API keys.
    /// </summary>
    public sealed class JaltaliaLog
    {
        private const string RepositoryName = "Jaltalia";
        /// <summary>
        /// Passed with each event so log4net can skip this class's frames when finding the calling
        /// location.
        /// </summary>
        private static readonly Type declaringType = typeof(JaltaliaLog);
        /// <summary>
        /// The default Lazy mode runs CreateRepository once on first use, even under concurrent
        /// first calls, and every instance then shares its result.
        /// </summary>
        private static readonly Lazy<ILoggerRepository> repository = new Lazy<ILoggerRepository>(CreateRepository);
        private readonly ILogger logger;

        /// <summary>
        /// A null type throws here, because FullName is read before any logger is fetched.
        /// </summary>
        public JaltaliaLog(Type type) : this(type.FullName) { }

        public JaltaliaLog(string name)
        {
            // The first construction anywhere triggers creation and configuration of the
            // repository.
            logger = repository.Value.GetLogger(name);
        }

        public string Name => logger.Name;

        public bool IsDebugEnabled => logger.IsEnabledFor(Level.Debug);
        public bool IsInfoEnabled => logger.IsEnabledFor(Level.Info);
        public bool IsWarnEnabled => logger.IsEnabledFor(Level.Warn);
        public bool IsErrorEnabled => logger.IsEnabledFor(Level.Error);
        public bool IsFatalEnabled => logger.IsEnabledFor(Level.Fatal);

        public static ILoggerRepository GetRepository() => repository.Value;

        private static ILoggerRepository CreateRepository()
        {
            // If the repository name is already registered in this process, that repository is
            // reused instead of being created a second time.
            var existing = LogManager.GetAllRepositories().FirstOrDefault(r => r.Name == RepositoryName);
            if (existing != null)
                return existing;

            var created = LogManager.CreateRepository(RepositoryName, typeof(JaltaliaHierarchy));
            // Reads the log4net section of the application's configuration file into the new
            // repository only; a reused repository is not configured again.
            XmlConfigurator.Configure(created);
            return created;
        }

        private void Write(Level level, object message, Exception exception)
        {
            // Skips the call entirely for disabled levels, so message objects are never rendered
            // for them.
            if (logger.IsEnabledFor(level))
                logger.Log(declaringType, level, message, exception);
        }

        private void WriteFormat(Level level, Exception exception, string format, object[] args)
        {
            if (logger.IsEnabledFor(level))
                logger.Log(declaringType, level, new SystemStringFormat(CultureInfo.InvariantCulture, format, args), exception);
        }

        public void Debug(object message, Exception exception = null) => Write(Level.Debug, message, exception);
        public void Info(object message, Exception exception = null) => Write(Level.Info, message, exception);
        public void Warn(object message, Exception exception = null) => Write(Level.Warn, message, exception);
        public void Error(object message, Exception exception = null) => Write(Level.Error, message, exception);
        public void Fatal(object message, Exception exception = null) => Write(Level.Fatal, message, exception);

        /// <summary>
        /// These overloads log without an exception.
        /// </summary>
        public void DebugFormat(string format, params object[] args) => WriteFormat(Level.Debug, null, format, args);
        public void InfoFormat(string format, params object[] args) => WriteFormat(Level.Info, null, format, args);
        public void WarnFormat(string format, params object[] args) => WriteFormat(Level.Warn, null, format, args);
        public void ErrorFormat(string format, params object[] args) => WriteFormat(Level.Error, null, format, args);
        public void FatalFormat(string format, params object[] args) => WriteFormat(Level.Fatal, null, format, args);

        /// <summary>
        /// The exception comes first so it cannot be taken as one of the params arguments.
        /// </summary>
        public void DebugFormat(Exception exception, string format, params object[] args) => WriteFormat(Level.Debug, exception, format, args);
        public void InfoFormat(Exception exception, string format, params object[] args) => WriteFormat(Level.Info, exception, format, args);
        public void WarnFormat(Exception exception, string format, params object[] args) => WriteFormat(Level.Warn, exception, format, args);
        public void ErrorFormat(Exception exception, string format, params object[] args) => WriteFormat(Level.Error, exception, format, args);
        public void FatalFormat(Exception exception, string format, params object[] args) => WriteFormat(Level.Fatal, exception, format, args);
    }
}
