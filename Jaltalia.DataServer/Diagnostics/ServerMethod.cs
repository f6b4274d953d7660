/*
 * Names the data server's operations, from AllMethods through the individual calls, under the
 * ServerManager performance category.
 */
using Jaltalia.Diagnostics;

namespace Jaltalia.Data.Server.Diagnostics
{
    [JaltaliaPerformanceCategory("Data Access ServerManager")]
    public enum ServerMethod
    {
        /// <summary>
        /// Members take implicit values by position, so inserting one shifts the value of every
        /// later member.
        /// </summary>
        AllMethods,
        ArchiveDeleteFile,
        ArchiveDownloadStream,
        ArchiveGetFileInfo,
        ArchiveListFiles,
        ArchiveUploadStream,
        DownloadFile,
        ExecuteNonQuery,
        ExecuteProcedure,
        GetDatabases,
        GetDatabaseServerName,
        GetDbNow,
        GetDependentFiles,
        GetMetaTable,
        GetSchemaNames,
        GetSequenceNames,
        GetSequenceValue,
        GetSystemKind,
        GetTableNames,
        ListLocks,
        QueryData,
        QueryObjects,
        QueryScalar,
        RefreshLocks,
        ReleaseLocks,
        SerializeObjects,
        TryAcquireLock,
        UpdateData,
        IsLogonValid,
        Cancel,
        QueryDummyData,
    }
}
