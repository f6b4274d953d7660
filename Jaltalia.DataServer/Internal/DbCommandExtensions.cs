namespace Jaltalia.Data.Server.Internal
{
    using System;
    using System.Data.Common;

    /// <summary>
    /// Extensions for DbCommand
    /// </summary>
    internal static class DbCommandExtensions
    {
        /// <summary>
        /// Switches the timeout of the unit returned to the new timeout until the method is disposed.
        /// </summary>
        /// <param name="command">the command</param>
        /// <param name="timeout">the timeout, if null, the timeout will not be switched</param>
        /// <returns>the command-timeout-switch, which can be disposed to restore the old timeout in the command</returns>
        internal static DbCommandTimeoutSwitch SwitchTimeout(this DbCommand command, TimeSpan? timeout)
        {
            return new DbCommandTimeoutSwitch(command, timeout);
        }
    }

    /// <summary>
    /// Used for a command timeout switch
    /// </summary>
    internal readonly struct DbCommandTimeoutSwitch : IDisposable
    {
        private readonly DbCommand command;
        private readonly int oldTimeout;

        /// <summary>
        /// Initializes a new instance of the <see cref="DbCommandTimeoutSwitch"/> struct.
        /// </summary>
        /// <param name="command">the command</param>
        /// <param name="timeout">the new command timeout</param>
        internal DbCommandTimeoutSwitch(DbCommand command, TimeSpan? timeout)
        {
            // The current timeout is captured even when no switch happens; Dispose uses it only if
            // command was set.
            this.oldTimeout = command.CommandTimeout;
            if (timeout.HasValue)
            {
                this.command = command;
                // Fractions of a second are truncated, for example 2.9 seconds becomes 2. A
                // TimeSpan shorter than one second becomes 0, which ADO.NET treats as no time
                // limit.
                this.command.CommandTimeout = (int)timeout.Value.TotalSeconds;
            }
            else
            {
                // A null command marks "not switched", so Dispose does nothing, and
                // default(DbCommandTimeoutSwitch) is also harmless to dispose.
                this.command = null;
            }
        }

        /// <summary>
        /// Restores the old command timeout.
        /// </summary>
        public void Dispose()
        {
            var c = this.command;
            if (c != null)
            {
                c.CommandTimeout = this.oldTimeout;
            }
        }
    }
}
