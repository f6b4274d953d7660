/*
 * Class attribute naming the schema and sequence for a data type. It builds a SequenceInfo from
 * both names and the entity type, which may be null, so it is accepted on data holders and
 * entities alike.
 */
using System;
using Jaltalia.PersistenceFramework.Internal;

namespace Jaltalia.PersistenceFramework
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class SequenceNameAttribute : PersistenceFrameworkCoreAttribute
    {
        /// <summary>
        /// Both names are stored without argument checks.
        /// </summary>
        public SequenceNameAttribute(string schemaName, string sequenceName)
        {
            this.SchemaName = schemaName;
            this.SequenceName = sequenceName;
        }

        public string SchemaName
        {
            get;
        }

        public string SequenceName
        {
            get;
        }

        internal override void CreatePersistenceFrameworkInfo(Type dataType, Type? entityType)
        {
            CreateInstance(typeof(SequenceInfo<>).MakeGenericType(dataType), this.SchemaName, this.SequenceName, entityType);
        }
    }
}
