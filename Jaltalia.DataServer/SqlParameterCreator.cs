/*
 * Binds a list of positional values to the named parameters found in a command's SQL text. The
 * constructor clears the command's existing parameters and builds a SqlParameterParser over the
 * command text, the marker and the naming options. Execute runs that parser, writes its rewritten
 * SQL back to the command, and passes each parsed name with a value to the SqlParserBase. Values
 * are taken in list order, one for each distinct name. Running out of values, or having some left
 * over, throws.
 */
using Jaltalia.Data.Internal;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;

namespace Jaltalia.Data.Server
{
    internal sealed class SqlParameterCreator
    {
        // Fields
        private readonly SqlParserBase parser;
        private readonly IList<object> sqlParameters;
        private readonly DbCommand command;
        private readonly bool forceUniqueParameterNames;

        private readonly SqlParameterParser parameterParser;

        // Constructors
        [SuppressMessage("Microsoft.Contracts", "CC1036", Justification = "False positive.")]
        internal SqlParameterCreator(SqlParserBase parser, IList<object> sqlParameters, bool forceUniqueParameterNames, bool areParameterNamesCaseSensitive)
        {
            Contract.Requires(parser.Command != null && !String.IsNullOrEmpty(parser.Command.CommandText));

            // Fails at construction when the command is missing or has no text, instead of later
            // in Execute.
            if (parser.Command == null || parser.Command.CommandText.IsNullOrEmpty())
            {
                throw new InvalidOperationException(ServerErrors.ObjectNotInitialized.FormatWith("Command"));
            }

            this.parser = parser;

            // A null list becomes empty, so Execute returns early and leaves the command text
            // unchanged.
            this.sqlParameters = sqlParameters ?? Array.Empty<object>();
            this.command = parser.Command;
            // The command starts with no parameters, so only those added by Execute end up on it.
            this.command.Parameters.Clear();

            this.forceUniqueParameterNames = forceUniqueParameterNames;

            this.parameterParser = new SqlParameterParser(parser.Command.CommandText, parser.ParameterMarker, parser.IsMarkerInParameterName, forceUniqueParameterNames, areParameterNamesCaseSensitive);
        }

        [DebuggerDisplay("{Name}: {Value} - {Count}")]
        private sealed class SqlParameter
        {
            internal object Value { get; }
            internal string Name { get; set; }
            internal int Count { get; set; }

            internal SqlParameter(object value)
            {
                Value = value;
            }
        }

        // Other Members
        internal void Execute()
        {
            // With no values, parsing is skipped entirely and the SQL text is left as written.
            if (sqlParameters.IsNullOrEmpty())
            {
                return;
            }

            this.parameterParser.Execute();

            var valueIndex = 0;
            this.command.CommandText = this.parameterParser.SqlCommand;

            if (this.forceUniqueParameterNames)
            {
                // Each occurrence gets its own SuffixedName but shares one value per Name. The
                // entry with Count 1 takes the next value and records it, and later entries reuse
                // it. For example, with names a, b, a and values [1, 2], this adds three
                // parameters with values 1, 2, 1.
                var parsedParametersToReplace = new Dictionary<string, object>();

                foreach (var parsedParameter in this.parameterParser.SqlParameters)
                {
                    object value;
                    if (parsedParameter.Count == 1)
                    {
                        parsedParametersToReplace[parsedParameter.Name] = value = GetValue(parsedParameter.Name, ref valueIndex);
                    }
                    else
                    {
                        value = parsedParametersToReplace[parsedParameter.Name];
                    }

                    this.parser.AddParameter(parsedParameter.SuffixedName, value);
                }
            }
            else
            {
                // Only the Count 1 entry for each name is added, so every occurrence of a name
                // refers to one parameter.
                foreach (var parsedParameter in this.parameterParser.SqlParameters)
                {
                    if (parsedParameter.Count == 1)
                    {
                        this.parser.AddParameter(parsedParameter.Name, GetValue(parsedParameter.Name, ref valueIndex));
                    }
                }
            }

            // Any values still unused here mean more values were given than distinct names. The
            // message reports the number given and the number used.
            if (valueIndex < this.sqlParameters.Count)
            {
                throw new InvalidOperationException(ServerErrors.IncorrectParameterCount.FormatWith(this.sqlParameters.Count, valueIndex));
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2241:ProvideCorrectArgumentsToFormattingMethods", Justification = "Nothing to format")]
        private object GetValue(string name, ref int valueIndex)
        {
            // The shared index is post-incremented, so each value is handed out once. A name found
            // after the list is exhausted throws DataException naming it.
            if (valueIndex < this.sqlParameters.Count)
            {
                return this.sqlParameters[valueIndex++];
            }

            throw new DataException(ServerErrors.ParameterNotSpecified.FormatWith(name));
        }
    }
}
