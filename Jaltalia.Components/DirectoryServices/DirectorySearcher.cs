/*
 * Runs directory queries through a JaltaliaConnection opened for the given alias, passing the
 * search as named parameters.
 */
using System.Data;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.DirectoryServices
{
    public sealed class DirectorySearcher
    {
        /// <summary>
        /// The four newline-separated names pair by position with the four values passed to
        /// QueryData below, so their order must match.
        /// </summary>
        const string parameterNames = "Path" + "\r\n" + "Filter" + "\r\n" + "OutputFields" + "\r\n" + "Scope";
        const string fieldNamesSeparator = ",";

        readonly Data.JaltaliaConnection connection;

        public DirectorySearcher(string directoryAlias)
        {
            connection = new Data.JaltaliaConnection(directoryAlias);
        }

        public DataTable QueryData(string searchPath, string filter, SearchScope scope, params string[] outputFields)
        {
            // Output fields are combined using the comma separator; a null array passes null
            // instead.
            var aggregatedOutputFields = outputFields != null ? outputFields.ToString(fieldNamesSeparator) : null;
            return connection.QueryData(parameterNames, new object[] { searchPath, filter, aggregatedOutputFields, scope.ToString() });
        }

        public DataTable QueryData(string searchPath, string filter, params string[] outputFields)
        {
            // Without a scope, the search covers the whole subtree.
            return QueryData(searchPath, filter, SearchScope.Subtree, outputFields);
        }
    }
}
