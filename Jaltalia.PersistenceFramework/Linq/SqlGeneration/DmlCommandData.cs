using JetBrains.Annotations;
using Jaltalia.PersistenceFramework.Internal;
using Remotion.Linq.SqlBackend.SqlGeneration;

namespace Jaltalia.PersistenceFramework.Linq.SqlGeneration
{
    /// <summary>
    /// Represents build DML command information.
    /// </summary>
    internal readonly struct DmlCommandData
    {
        /// <summary>
        /// Both arguments are required; a command with no parameters passes an empty array.
        /// </summary>
        public DmlCommandData([NotNull] string commandText, [NotNull] CommandParameter[] parameters)
        {
            _ = Check.Argument(commandText, nameof(commandText));
            _ = Check.Argument(parameters, nameof(parameters));

            this.CommandText = commandText;
            this.Parameters = parameters;
        }

        /// <summary>
        /// Gets the command text form beloe mentioned build command.
        /// </summary>
        public string CommandText { get; }

        /// <summary>
        /// Gets the collection of parameters for below mentioned build command.
        /// </summary>
        public CommandParameter[] Parameters { get; }
    }
}
