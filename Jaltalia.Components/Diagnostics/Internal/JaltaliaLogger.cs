/*
 * A log4net logger that turns each forced log call into a JaltaliaLoggingEvent, instead of the
 * default event, before handing it to the appenders. It is created by JaltaliaLoggerFactory for
 * every named logger.
 */
namespace Jaltalia.Diagnostics.Internal
{
    using System;
    using log4net.Core;
    using log4net.Repository.Hierarchy;

    internal sealed class JaltaliaLogger : Logger
    {
        internal JaltaliaLogger(string name)
            : base(name)
        {
        }

        protected override void ForcedLog(Type callerStackBoundaryDeclaringType, Level level, object message, Exception exception)
        {
            this.CallAppenders(new JaltaliaLoggingEvent(callerStackBoundaryDeclaringType, this.Hierarchy, this.Name, level, message, exception));
        }
    }
}
