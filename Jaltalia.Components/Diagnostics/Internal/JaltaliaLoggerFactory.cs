/*
 * Supplies loggers to JaltaliaHierarchy. A null name requests the root logger, which gets the
 * repository's "DEBUG" level (looked up by Level.Debug, with Level.Debug as default). Every other
 * name yields a JaltaliaLogger.
 */
namespace Jaltalia.Diagnostics.Internal
{
    using log4net.Core;
    using log4net.Repository;
    using log4net.Repository.Hierarchy;

    internal sealed class JaltaliaLoggerFactory : ILoggerFactory
    {
        public Logger CreateLogger(ILoggerRepository repository, string name)
        {
            // ReSharper disable once ConvertIfStatementToReturnStatement
            if (name == null) return new RootLogger(repository.LevelMap.LookupWithDefault(Level.Debug));

            return new JaltaliaLogger(name);
        }
    }
}
