/*
 * Class attribute mapping a data holder to a database table. The database, schema and table names
 * are kept in one TableIdentifier that the three name properties read back. It produces a
 * TablePersistenceInfo for the data type and rejects use on entity classes.
 */
using System;
using Jaltalia.PersistenceFramework.Internal;

namespace Jaltalia.PersistenceFramework
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class PersistenceAttribute : PersistenceFrameworkCoreAttribute
    {
        public string DatabaseName
        {
            get { return this.Identifier.DatabaseName; }
        }

        public string SchemaName
        {
            get { return this.Identifier.SchemaName; }
        }

        public string TableName
        {
            get { return this.Identifier.TableName; }
        }

        /// <summary>
        /// Single store for the three names, and the value handed to TablePersistenceInfo.
        /// </summary>
        public Data.Interfaces.TableIdentifier Identifier
        {
            get;
        }

        public PersistenceAttribute(string databaseName, string schemaName, string tableName)
        {
            this.Identifier = new Data.Interfaces.TableIdentifier(databaseName, schemaName, tableName);
        }

        internal sealed override void CreatePersistenceFrameworkInfo(Type dataType, Type? entityType)
        {
            // A non-null entity type means the attribute was found on an entity class, which is
            // rejected.
            if (entityType != null)
            {
                throw AttributeValidOnlyForDataHolder(entityType);
            }

            CreateInstance(typeof(TablePersistenceInfo<>).MakeGenericType(dataType), this.Identifier);
        }
    }
}
