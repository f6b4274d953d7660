/*
 * Configures SQL generation. It routes select, table and statement text to the framework's
 * visitors and generators. It also shortens identifiers that exceed the database's length limit
 * and remembers each shortened name, so a given long identifier maps to the same result each time.
 * Enum values are translated through the mapper.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Jaltalia.Data.Interfaces;
using Jaltalia.PersistenceFramework.Linq.Mapping;
using Remotion.Linq;
using Remotion.Linq.SqlBackend.SqlGeneration;
using Remotion.Linq.SqlBackend.SqlStatementModel;

namespace Jaltalia.PersistenceFramework.Linq.SqlGeneration
{
    internal abstract class DasSqlGenerationStage : DefaultSqlGenerationStage, INameAndEnumMangler
    {
        private readonly IPersistenceFrameworkMapper mapper;
        private readonly UniqueIdentifierGenerator generator;
        private readonly int maxIdentifierLength;

        /// <summary>
        /// Cache from long identifiers to their shortened forms; ordinal comparison, so names that
        /// differ only in case are cached separately.
        /// </summary>
        private readonly Dictionary<string, string> mangledNames = new Dictionary<string, string>(StringComparer.Ordinal);

        internal DasSqlGenerationStage(IPersistenceFrameworkMapper mapper, UniqueIdentifierGenerator generator, int maxIdentifierLength)
        {
            this.mapper = mapper;
            this.generator = generator;

            // The effective limit never exceeds the framework-wide maximum, whatever the caller
            // passes.
            this.maxIdentifierLength = Math.Min(maxIdentifierLength, FrameworkConfig.MaxDbIdentifierLength);
        }

        internal DatabaseType DatabaseType => mapper.DatabaseType;

        /// <summary>
        /// Identifiers within the limit come back unchanged. A longer one keeps its first
        /// maxIdentifierLength minus 4 characters plus "_", and that prefix is handed to the
        /// generator. For example, with a limit of 30, a 40-character name yields its first 26
        /// characters followed by "_". A limit below 4 gives Remove a negative index, and it
        /// throws.
        /// </summary>
        public string MangleIdentifier(string identifier)
        {
            if (identifier.Length <= this.maxIdentifierLength)
                return identifier;

            if (this.mangledNames.TryGetValue(identifier, out var mangledIdentifier))
                return mangledIdentifier;

            mangledIdentifier = this.generator.GetUniqueIdentifier(identifier.Remove(this.maxIdentifierLength - 4) + "_");

            this.mangledNames.Add(identifier, mangledIdentifier);
            return mangledIdentifier;
        }

        /// <summary>
        /// isOutermost tells whether the statement is the top-level one or a nested one.
        /// </summary>
        internal abstract void GenerateTextForStatement(ISqlCommandBuilder commandBuilder, SqlStatement sqlStatement, bool isOutermost);

        internal abstract void GenerateTextForDeleteStatement(ISqlCommandBuilder commandBuilder, SqlStatement sqlStatement);

        public object MangleEnum(Type enumType, object value) => mapper.ConvertEnumToDbValue(enumType, value);

        public sealed override void GenerateTextForOuterSelectExpression(
            ISqlCommandBuilder commandBuilder, Expression expression, SetOperationsMode setOperationsMode)
        {
            DasSqlGeneratingOuterSelectVisitor.GenerateSql(expression, commandBuilder, this, mapper);
        }

        public sealed override void GenerateTextForSelectExpression(ISqlCommandBuilder commandBuilder, Expression expression)
        {
            DasSqlGeneratingSelectVisitor.GenerateSql(expression, commandBuilder, this);
        }

        public sealed override void GenerateTextForFromTable(ISqlCommandBuilder commandBuilder, SqlTable table, bool isFirstTable)
        {
            DasTableAndJoinTextGenerator.GenerateSql(table, commandBuilder, this, isFirstTable, DatabaseType);
        }

        public sealed override void GenerateTextForOuterSqlStatement(ISqlCommandBuilder commandBuilder, SqlStatement sqlStatement)
        {
            GenerateTextForStatement(commandBuilder, sqlStatement, isOutermost: true);
        }

        public sealed override void GenerateTextForSqlStatement(ISqlCommandBuilder commandBuilder, SqlStatement sqlStatement)
        {
            GenerateTextForStatement(commandBuilder, sqlStatement, isOutermost: false);
        }
    }
}
