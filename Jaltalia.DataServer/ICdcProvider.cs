/*
 * Contract for a change-data-capture backend: set up from configuration, asked to adjust table
 * metadata, and given change sets to log.
 */
using Jaltalia.Serialization;
using Jaltalia.Data.Interfaces;

using Jaltalia.Configuration.DataAccessServer;

namespace Jaltalia.Data.Server
{
    public interface ICdcProvider
    {
        void Initialize(CdcProviderConfigurationElement config);

        bool TryReviseMetaTable(MetaTable metaTable);

        void LogChangeSet(CdcChangeSet changeSet);
    }
}
