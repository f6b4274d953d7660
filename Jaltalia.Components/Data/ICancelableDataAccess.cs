using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using Jaltalia.Data.Interfaces;
namespace Jaltalia.Data
{
	/// <summary>
	/// Encapsulates methods that are performed on the database.
	/// </summary>
	/// <remarks>
	/// <para>These will be called from the client using the command cancellation infrastructure.
	/// Usually, this is done as public <see cref="IDataAccess"/> method.</para>
	/// </remarks>
	public interface ICancelableDataAccess
	{
		/// <summary>
		/// Executes the specified SQL command.
		/// </summary>
		/// <param name="sqlCommand">The SQL command to execute.</param>
		/// <param name="sqlParameters">Optional SQL parameters.</param>
		/// <returns>The number of affected rows.</returns>
		[EditorBrowsable ( EditorBrowsableState.Never )]
		int ExecuteNonQuery ( string sqlCommand, params object[] sqlParameters );

		/// <summary>
		/// Executes the specified SQL command.
		/// </summary>
		/// <param name="commandTimeout">The command timeout.</param>
		/// <param name="sqlCommand">The SQL command to execute.</param>
		/// <param name="sqlParameters">Optional SQL parameters.</param>
		/// <returns>The number of affected rows.</returns>
		[EditorBrowsable ( EditorBrowsableState.Never )]
		int ExecuteNonQuery ( TimeSpan commandTimeout, string sqlCommand, params object[] sqlParameters );

		/// <summary>
		/// Executes the specified SQL command.
		/// </summary>
		/// <param name="databaseName">The name of the database to execute command in.</param>
		/// <param name="sqlCommand">The SQL command to execute.</param>
		/// <param name="sqlParameters">Optional SQL parameters.</param>
		/// <param name="skipTransaction">if set to <c>true</c> skips any running database transaction.</param>
		/// <returns>The number of affected rows.</returns>
		[EditorBrowsable ( EditorBrowsableState.Never )]
		int ExecuteNonQuery ( string databaseName, string sqlCommand, object[] sqlParameters, bool skipTransaction = false );

		/// <summary>
		/// Executes an SQL command in the database while retrying if deadlock exeception or command timeout exception occurs.
		/// </summary>
		/// <param name="sqlCommand">The sql command to execute.</param>
		/// <param name="sqlParameters">The parameters to be passed to the procedure.</param>
		/// <param name="commandTimeout">The base command timeout.</param>
		/// <param name="skipTransaction">if set to <c>true</c> skips any running database transaction.</param>
		/// <returns>
		/// Returns the number of rows affected.
		/// </returns>
		/// <exception cref="DbTimeoutException">Is thrown if no more retries are possible.</exception>
		[EditorBrowsable(EditorBrowsableState.Never)]
		int ExecuteNonQueryWithRetry(string sqlCommand, object[] sqlParameters = null, TimeSpan? commandTimeout = default, bool skipTransaction = false);

		/// <summary>
		/// Executes the procedure.
		/// </summary>
		/// <param name="procedureName">Name of the procedure.</param>
		/// <param name="procedureParameters">The procedure parameters.</param>
		/// <returns>
		/// Returns the parameters that are output parameters in the procedure call.
		/// </returns>
		Dictionary<string, object> ExecuteProcedure ( string procedureName, params object[] procedureParameters );

		/// <summary>
		/// Executes the procedure.
		/// </summary>
		/// <param name="commandTimeout">The command timeout.</param>
		/// <param name="procedureName">Name of the procedure.</param>
		/// <param name="procedureParameters">The procedure parameters.</param>
		/// <returns>
		/// Returns the parameters that are output parameters in the procedure call.
		/// </returns>
		Dictionary<string, object> ExecuteProcedure ( TimeSpan commandTimeout, string procedureName, params object[] procedureParameters );

		/// <summary>
		/// Execute a function and wraps it in a retry logic that handles db timeouts exceptions accordingly.
		/// </summary>
		/// <param name="procedureName">Name of the procedure.</param>
		/// <param name="procedureParameters">The procedure parameters.</param>
		/// <param name="commandTimeout">The base command timeout.</param>
		/// <returns>
		/// Returns the parameters that are output parameters in the procedure call.
		/// </returns>
		Dictionary<string, object> ExecuteProcedureWithRetry ( string procedureName, object[] procedureParameters = null, TimeSpan? commandTimeout = default );

		/// <summary>
		/// Queries data in a <see cref="DataTable"/> with no constraint setting.
		/// </summary>
		/// <param name="sqlCommand">The sql command.</param>
		/// <param name="sqlParameters">The SQL parameters.</param>
		/// <returns>The query result in a <see cref="DataTable"/>.</returns>
		DataTable QueryData ( string sqlCommand, params object[] sqlParameters );

		/// <summary>
		/// Queries data in a <see cref="DataTable"/> with no constraint setting.
		/// </summary>
		/// <param name="maxRecordCount">The maximum number of records to return.</param>
		/// <param name="sqlCommand">The SQL command.</param>
		/// <param name="sqlParameters">The SQL parameters.</param>
		/// <returns>The query result in a <see cref="DataTable"/>.</returns>
		DataTable QueryData(int maxRecordCount, string sqlCommand, params object[] sqlParameters);

		/// <summary>
		/// Queries data in a <see cref="DataTable"/>.
		/// </summary>
		/// <param name="maxRecordCount">The maximum number of records to return.</param>
		/// <param name="applyConstraints">A value indicating whether constraint flags and other features are to be applied.</param>
		/// <param name="sqlCommand">The SQL command.</param>
		/// <param name="sqlParameters">The SQL parameters.</param>
		/// <returns>The query result in a <see cref="DataTable"/>.</returns>
		DataTable QueryData(int maxRecordCount, bool applyConstraints, string sqlCommand, params object[] sqlParameters);

		/// <summary>
		/// Queries data in a <see cref="DataTable"/>.
		/// </summary>
		/// <param name="maxRecordCount">The maximum number of records to return.</param>
		/// <param name="applyConstraints">A value indicating whether constraint flags and other features are to be applied.</param>
		/// <param name="commandTimeout">The command timeout.</param>
		/// <param name="sqlCommand">The SQL command.</param>
		/// <param name="sqlParameters">The SQL parameters.</param>
		/// <returns>The query result in a <see cref="DataTable"/>.</returns>
		DataTable QueryData(int maxRecordCount, bool applyConstraints, TimeSpan? commandTimeout, string sqlCommand, params object[] sqlParameters);

		/// <summary>
		/// Queries data in a <see cref="DataTable"/>.
		/// </summary>
		/// <param name="maxRecordCount">The maximum number of records to return.</param>
		/// <param name="constraints">The constraints to apply.</param>
		/// <param name="commandTimeout">The command timeout.</param>
		/// <param name="sqlCommand">The SQL command.</param>
		/// <param name="sqlParameters">The SQL parameters.</param>
		/// <returns>The query result in a <see cref="DataTable"/>.</returns>
		DataTable QueryData(int maxRecordCount, DataTableConstraints constraints, TimeSpan? commandTimeout, string sqlCommand, params object[] sqlParameters);

		/// <summary>
		/// Queries the specified data table and returns a DataTable object.
		/// </summary>
		/// <param name="query">A query data parameter object.</param>
		/// <returns>The query result in a DataTable object.</returns>
		DataTable QueryData(QueryDataParameter query);

		/// <summary>
		/// Queries the specified data tables and returns a <see cref="DataSet" /> object.
		/// </summary>
		/// <param name="queries">The queries.</param>
		/// <returns>The query result in a <see cref="DataSet" /> object.</returns>
		DataSet QueryDataSet ( params QueryDataParameter[] queries );

		/// <summary>
		/// Queries the specified data tables and returns a Stream object.
		/// </summary>
		/// <param name="queries">The queries.</param>
		/// <returns>The query result in <see cref="Stream" />.</returns>
		Stream QueryDataStreamed ( params QueryDataParameter[] queries );

		/// <summary>
		/// Queries the specified data tables and calls the specified callback method using a <see cref="Stream" />.
		/// </summary>
		/// <param name="readerCallback">The reader callback.</param>
		/// <param name="queries">The queries.</param>
		void QueryDataStreamed(Action<Stream> readerCallback, params QueryDataParameter[] queries);

		/// <summary>
		/// Executes the specified sql query and returns a scalar object.
		/// </summary>
		/// <param name="sqlCommand">The SQL command to execute.</param>
		/// <param name="sqlParameters">The SQL parameters.</param>
		/// <returns>The query result in an object.</returns>
		T QueryScalar<T>(string sqlCommand, params object[] sqlParameters);

		/// <summary>
		/// Executes the specified sql query and returns a scalar object.
		/// </summary>
		/// <param name="commandTimeout">The command timeout.</param>
		/// <param name="sqlCommand">The SQL command to execute.</param>
		/// <param name="sqlParameters">The SQL parameters.</param>
		/// <returns>The query result in an object.</returns>
		T QueryScalar<T>(TimeSpan commandTimeout, string sqlCommand, params object[] sqlParameters);

		/// <summary>
		/// Updates the data.
		/// </summary>
		/// <param name="table">The table.</param>
		/// <param name="commandTimeout">The command timeout.</param>
		/// <returns>The number of affected rows.</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		int UpdateData(DataTable table, TimeSpan? commandTimeout = default);
	}
}
