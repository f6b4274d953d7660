/*
 * Names, in one internal enum, the server operations a connection can perform, from file transfer
 * and queries to schema lookups, logon checks and cancel.
 */
namespace Jaltalia.Data.Internal
{
	/// <summary>
	///     Identifies the server connection methods.
	/// </summary>
	internal enum ConnectionMethod
	{
		/// <summary>
		/// No values are given, so DeleteFile is 0 and each later member counts up by one;
		/// inserting or reordering members changes these numbers.
		/// </summary>
		DeleteFile,
		GetStream,
		GetFileInfo,
		PutStream,
		ExecuteNonQuery,
		ExecuteProcedure,
		GetDatabases,
		GetDatabaseServerName,
		GetDbNow,
		GetMetaTable,
		GetSchemaNames,
		GetSequenceNames,
		GetSequenceValue,
		GetSystemKind,
		GetTableNames,
		ListFiles,
		QueryData,
		QueryDataStreamed,
		QueryObjects,
		QueryScalar,
		SerializeObjects,
		UpdateData,
		IsLogonValid,
		Cancel,
		QueryDummyData,
		QueryDataSet
	}
}
