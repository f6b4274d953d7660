using System.Collections.Generic;

namespace Jaltalia.Mocks.Internal
{
    /// <summary>
    /// One query recorded by a mock: database, command text and parameter values.
    /// </summary>
    internal sealed class MockQuery
    {
        internal static MockQuery Empty { get; } = new MockQuery(string.Empty, string.Empty, new object[0]);

        internal MockQuery(string databaseName, string command, IList<object> parameters)
        {
            DatabaseName = databaseName;
            Command = command;
            Parameters = parameters;
        }

        internal string DatabaseName { get; }

        internal string Command { get; }

        internal IList<object> Parameters { get; }
    }
}
