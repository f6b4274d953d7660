/*
 * Supplies new key values for TData, either as sequential GUIDs or from a named database sequence
 * fetched through DataCache. Both public constructors chain to the private one, which records the
 * entity type handle and registers with PersistenceInfo<TData>.
 */
using System.Diagnostics;

using Jaltalia.Internal;

namespace Jaltalia.PersistenceFramework.Internal
{
    [DebuggerDisplay("Name = {DebuggerDisplay}")]
    internal sealed class SequenceInfo<TData> : ISequenceInfo where TData : class, new()
    {
        private readonly Kind sequenceKind;

        /// <summary>
        /// GUID kind, whose schema and sequence names stay empty.
        /// </summary>
        internal SequenceInfo(System.Type entityType) : this(entityType, Kind.Guid)
        {
        }

        public string SchemaName { get; } = string.Empty;

        public string SequenceName { get; } = string.Empty;

        private SequenceInfo(System.Type entityType, Kind sequenceKind)
        {
            // A null entity type falls back to DataCache.EmptyTypeHandle.
            BusinessObjectTypeHandle = entityType == null ? DataCache.EmptyTypeHandle : entityType.TypeHandle;
            this.sequenceKind = sequenceKind;

            PersistenceInfo<TData>.Add(this);
        }

        internal SequenceInfo(string schemaName, string sequenceName, System.Type entityType) : this(entityType, Kind.Sequence)
        {
            // These are assigned after the chained constructor has already registered the
            // instance.
            SchemaName = schemaName;
            SequenceName = sequenceName;
        }

        public object GetNextValue()
        {
            switch (sequenceKind)
            {
                case Kind.Guid:
                    return GuidGenerator.SequentialGuid();

                case Kind.Sequence:
                    // The database name is read from the table info on each call.
                    return DataCache.GetSequenceValue(PersistenceInfo<TData>.TableInfo.Identifier.DatabaseName, SchemaName, SequenceName);

                default:
                    throw ExceptionBuilder.SwitchClauseDefaultError(sequenceKind);
            }
        }

        internal System.RuntimeTypeHandle BusinessObjectTypeHandle { get; }

        bool ISequenceInfo.IsGuidSequence => sequenceKind == Kind.Guid;

        /// <summary>
        /// Shows "Guid" for GUIDs, or schema.sequence such as "dbo.OrderNo".
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string DebuggerDisplay
            => sequenceKind == Kind.Guid ?
                typeof(System.Guid).Name :
                sequenceKind == Kind.Sequence ?
                    $"{SchemaName}.{SequenceName}" :
                    "Unknown";

        public override string ToString() => DebuggerDisplay;

        private enum Kind
        {
            Guid,
            Sequence
        }
    }
}
