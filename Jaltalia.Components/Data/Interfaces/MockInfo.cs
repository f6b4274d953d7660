/*
 * An immutable record that ties table metadata and an entity key to an XML string. It also carries
 * constants naming a helper type and a key separator.
 */
namespace Jaltalia.Data.Interfaces
{
    public sealed class MockInfo
    {
        public MockInfo(MetaTable metaTable, string entityKey, string xml)
        {
            MetaTable = metaTable;
            EntityKey = entityKey;
            Xml = xml;
        }

        public MetaTable MetaTable { get; }

        public string EntityKey { get; }

        public string Xml { get; }

        /// <summary>
        /// An assembly-qualified type name, in the form that can be resolved to a type by name at
        /// run time.
        /// </summary>
        public const string FactoryHelper = "Jaltalia.PersistenceFramework.Internal.MockFactoryHelper, Jaltalia.PersistenceFramework";
        public const string KeySeperator = ".";
    }
}
