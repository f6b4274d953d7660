using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;

namespace Jaltalia.Data.Server {
	/// <summary>
	/// Base class from which all SQL parser classes should derive
	/// </summary>
	public abstract class SqlParserBase {

		#region constants

		/// <summary>
		/// Regular expression to extract table name from non-simple select commands
		/// </summary>
		/// <remarks>
		/// Test tool: http://gskinner.com/RegExr/ (set the flavour to C#).
		/// 
		/// Regular expression: <c>from\s+(([\"\[]?\w+[\"\]]?\.)?[\"\[]?\w+[\"\]]?\.[\"\[]?\w+[\"\]]?)</c>
		///
		/// Test string 1: <c>select * from HumanResources.Department where DepartmentId = 1</c>
		///
		/// Test string 2: <c>select * from HumanResources.Department as a where a.DepartmentId = 1</c>
		///
		/// Test string 3: <c>select * from [Person].[Address] as adr inner join [Person].[AddressType] as at on adr.AddressId = at.AddressId where adr.AddressId = 1</c>
		///
		/// Test string 4: <c>select adr.AddressId, adr.AddressLine1, adr.City, at.[Name] as AddressType from Person.[Address] adr inner join Person.[AddressType] at on adr.AddressTypeId = at.AddressTypeId where adr.AddressId = 1</c>
		///
		/// Test string 5: <c>select a.ProductId, a.Name, a.SafetyStockLevel, c.ReorderPoint from Production.Product a inner join Production.ProductVendor c using(ProductID) where lookup.LookupType = 'TransactionType'</c>
		///
		/// Test string 6: <c>
		///                select * from db2inst1."TEST_COUNTER_DANSK" as next_cnt where char(key1) = '1'
		///                </c>
		/// </remarks>
		static readonly Regex regExTableNameParser = new Regex(@"from\s+(([\""\[]?\w+[\""\]]?\.)?[\""\[]?\w+[\""\]]?\.[\""\[]?\w+[\""\]]?)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		/// <summary>
		/// Remove parenthis from a SQL query
		/// </summary>
		static readonly Regex regExParenthesis = new Regex(@"\(([^)]*)\)", RegexOptions.Compiled);

		/// <summary>
		/// Remove whitespaces from a SQL query
		/// </summary>
		static readonly Regex regExWhitespaces = new Regex(@"\s+|\,", RegexOptions.Compiled);

		/// <summary>
		/// Regular expression of multiple lines comment.
		/// </summary>
		/// <remarks>
		/// Test site: http://gskinner.com/RegExr/
		/// 
		/// Reuglar expression:
		/// <code>/\*(?![\+#])[.\r\n\s\w\W\S]*?\*/</code>
		///
		/// Test string:
		/// <code>
		/// /*this is a comment **** to be confident @ $#()&/\ ~!~ won't kill me!!! */
		/// select price.TaxCategory as a, count(*) from price
		/// join PriceMatrix on (TaxProduct = 'lotto')
		/// where [date] >= now();
		/// /* another!   '') or ('a' = 'a!!!
		/// wooah@! ...*************
		/// ***** !(() @ "/>
		/// --%}]) aa
		/// </code>
		/// </remarks>
		static readonly Regex regExCommentMultipleLines = new Regex(@"/\*(?![\+#])[.\r\n\s\w\W\S]*?\*/", RegexOptions.Compiled);

		/// <summary>
		/// Regular expression of single line comment.
		/// </summary>
		/// <remarks>
		/// Test site: http://gskinner.com/RegExr/
		/// 
		/// Reuglar expression:
		/// <code>--[^\r\n]*</code>
		///
		/// Test string:
		/// <code>
		/// /*this is not a comment-- */
		/// select price.TaxCategory as a, count(*) from price -- line comment
		/// join PriceMatrix on (TaxProduct = 'lotto')
		/// where [current_timestamp_col] >= now(); --another comment --comment again
		/// --%}]) aa
		/// </code>
		/// </remarks>
		static readonly Regex regExCommentSingleLine = new Regex(@"--[^\r\n]*", RegexOptions.Compiled);

		#endregion constants

		#region fields

		/// <summary>
		/// Logger of the parser.
		/// </summary>
		JaltaliaLog _Logger;

		/// <summary>
		/// Quote prefix character of the database to which the parser is connected.
		/// </summary>
		private readonly string _quotePrefix;

		/// <summary>
		/// Quote suffix character of the database to which the parser is connected.
		/// </summary>
		private readonly string _quoteSuffix;

		/// <summary>
		/// Array of quote prefix and quote suffic characters of the database to which the parser is connected.
		/// </summary>
		private readonly char[] _quoteChars;

		/// <summary>
		/// The prefix of a sql statement which can verify the next sql command has rows affected
		/// </summary>
		readonly string _ifNoRowsAffectedStatementStart;

		/// <summary>
		/// The suffix of a sql statement which can verify the previous sql command has rows affected
		/// </summary>
		readonly string _ifNoRowsAffectedStatementEnd;

		#endregion fields

		#region abstract methods

		/// <summary>
		/// Assigns a value to the given <paramref name="parameter"/>.
		/// </summary>
		/// <param name="parameter">a DB parameter in which the given <paramref name="value"/> will be assigned</param>
		/// <param name="value">a value to be assigned into the given <paramref name="parameter"/></param>
		/// <param name="metaTable">a table to which the column to be updated belongs</param>
		/// <param name="columnName">a name of the column to be updated</param>
		/// <exception cref="ArgumentNullException"><paramref name="parameter"/> or <paramref name="metaTable"/> is null.</exception>
		/// <exception cref="ArgumentException"><paramref name="columnName"/> is null, empty or does not exist in the table.</exception>
		protected abstract void SetParameterValue(DbParameter parameter, object value, MetaTable metaTable, string columnName);

		/// <summary>
		/// Generates the necessary query information about the procedure parameters
		/// that is required for the given <paramref name="dbCommand"/> to create its parameters.
		/// </summary>
		/// <param name="dbCommand">a database command object to analyze</param>
		/// <exception cref="ArgumentNullException"><paramref name="dbCommand"/> is null.</exception>
		protected abstract void DeriveProcedureParametersCore(DbCommand dbCommand);

		/// <summary>
		/// Creates a copy of the given <paramref name="sourceParameter"/>.
		/// </summary>
		/// <param name="sourceParameter">a database command parameter which needs a copy</param>
		/// <returns>an exact copy of the given <paramref name="sourceParameter"/></returns>
		/// <exception cref="ArgumentNullException"><paramref name="sourceParameter"/> is null.</exception>
		protected abstract DbParameter CloneParameter(DbParameter sourceParameter);

		/// <summary>
		/// Assigns the actual parameter objects to the given collection of actual parameter objects.
		/// </summary>
		/// <param name="sqlParameters">a collection of actual parameter objects</param>
		internal abstract void CreateSqlParameters(IList<object> sqlParameters);

		#endregion abstract methods

		#region properties

		/// <summary>
		/// Gets the name of the current logger used in this application and
		/// sets a logger with the given <paramref name="value"/> as its name.
		/// </summary>
		internal string LoggerName {
			// _Logger is never null: the constructor always creates it, so the getter needs no
			// null check.
			get => _Logger.Name;
			set {
				// A new logger is created only when the name really changes, so setting the same
				// name again keeps the existing logger.
				if (_Logger.Name != value) {
					_Logger = new JaltaliaLog(value);
				}
			}
		}

		/// <summary>
		/// Gets the symbol character that represents a parameter in a SQL statement.
		/// </summary>
		/// <value>The symbol character that represents a parameter in a SQL statement</value>
		internal char ParameterMarker { get; }

		/// <summary>
		/// Gets the information showing whether the marker is a part of the parameter name
		/// or just a symbol to distinct parameters in the query from other words.
		/// </summary>
		/// <value><c>true</c>, if the marker is a part of the parameter name; otherwise, <c>false</c></value>
		/// <example>
		/// <list type="table">
		///     <listheader>
		///         <term>This property</term>
		///         <description>Example SQL</description>
		///     </listheader>
		///     <item>
		///         <term><para>False</para></term>
		///         <description><para>insert into sqlite_master values(:type, :name, :tbl_name, :rootpage, :sql);</para></description>
		///     </item>
		///     <item>
		///         <term><para>True</para></term>
		///         <description><para>insert into Person select * from @temp;</para></description>
		///     </item>
		/// </list>
		/// </example>
		internal bool IsMarkerInParameterName { get; }

		/// <summary>
		/// Gets or sets the database command used by this class to get the necessary information.
		/// </summary>
		/// <value>A database command to get the necessary information.</value>
		internal DbCommand Command { get; set; }

		/// <summary>
		/// Gets or sets an object in which the meta data of databases and its tables are stored.
		/// </summary>
		/// <value>An object in which the meta data of databases and its tables are stored</value>
		internal MetaDatabase DataDictionary { get; set; }

		/// <summary>
		/// Gets or sets the initial catalog name which can be used in constructing table name in SQL.
		/// </summary>
		/// <value>The initial catalog name which can be used in constructing table name in SQL</value>
		internal string InitialCatalog { get; set; }

		#endregion properties

		#region internal methods

		/// <summary>
		/// Initializes a new instance of the <see cref="SqlParserBase"/> class.
		/// </summary>
		/// <param name="parameterMarker">The symbol character that represents a parameter in a SQL statement.</param>
		/// <param name="markerInParameterName">Tells whether the marker is a part of the parameter name (<c>true</c>),
		/// or just a symbol to distinct parameters in the query from other words (<c>false</c>)</param>
		/// <param name="quotePrefix">a special character or sequence at the beginning of the identifier</param>
		/// <param name="quoteSuffix">a special character or sequence at the end of the identifier</param>
		/// <param name="ifNoRowsAffectedStatementStart">The prefix of a sql statement which can verify the next sql command has rows affected</param>
		/// <param name="ifNoRowsAffectedStatementEnd">The suffix of a sql statement which can verify the previous sql command has rows affected</param>
		internal SqlParserBase(char parameterMarker, bool markerInParameterName, string quotePrefix, string quoteSuffix, string ifNoRowsAffectedStatementStart, string ifNoRowsAffectedStatementEnd) {

			_Logger = new JaltaliaLog(GetType());
			ParameterMarker = parameterMarker;
			IsMarkerInParameterName = markerInParameterName;
			this._quotePrefix = quotePrefix;
			this._quoteSuffix = quoteSuffix;

			// When the prefix and suffix are the same, for example a double quote, the character
			// is kept once, so Trim gets no duplicate. Both strings must be non-null here, or the
			// concatenation or ToCharArray fails.
			if (quotePrefix == quoteSuffix) {
				_quoteChars = quotePrefix.ToCharArray();
			}
			else {
				_quoteChars = (quotePrefix + quoteSuffix).ToCharArray();
			}

			this._ifNoRowsAffectedStatementStart = ifNoRowsAffectedStatementStart;
			this._ifNoRowsAffectedStatementEnd = ifNoRowsAffectedStatementEnd;
		}

		/// <summary>
		/// Creates a simlar copy of this instance.
		/// </summary>
		/// <returns>a simlar copy of this instance</returns>
		internal SqlParserBase Clone() {
			// This is a shallow copy. The clone shares Command, DataDictionary and the logger with
			// this instance, so resetting the command on one also clears the other.
			return (SqlParserBase)MemberwiseClone();
		}

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>a <see cref="System.String" /> that represents this instance</returns>
		public override string ToString() {
			return LoggerName;
		}

		#endregion internal methods

		#region virtual methods

		/// <summary>
		/// Assigns a value to the given <paramref name="parameter" />.
		/// </summary>
		/// <param name="parameter">a DB parameter in which the given <paramref name="value" /> will be assigned</param>
		/// <param name="value">a value to be assigned into the given <paramref name="parameter" /></param>
		/// <remarks>
		/// This method may be overridden when the value to be set could be changed afterward
		/// as in case of MS Sql server. In MS SQL, parameter value will be retrived from
		/// a stream object when the value is requested. The stream object should be prepared
		/// for reading before being passed into this method because some data management methods
		/// may used in reading stream object by the classes which derives from this class. By preparing
		/// the stream here only, no other methods except for this method need to prepare the stream.
		/// </remarks>
		protected virtual void SetParameterValue(DbParameter parameter, object value) {
			// The null check runs before the value is assigned, so a null parameter fails here
			// rather than at the property set.
			JaltaliaAssert.IsNotNull(parameter, nameof(parameter)).Value = value;
		}

		#endregion virtual methods

		#region create DB commands

		/// <summary>
		/// Adds a parameter with the given <paramref name="name" /> and <paramref name="value" /> to the database command.
		/// </summary>
		/// <param name="name">a parameter name to be added</param>
		/// <param name="value">a parameter vale to be added</param>
		/// <returns>a <see cref="DbParameter" /> object which has been added to the database command</returns>
		/// <exception cref="ArgumentNullException"><paramref name="name" /> is null.</exception>
		/// <exception cref="InvalidOperationException"><see cref="Command" /> is not initialized, or <paramref name="name" /> is an empty string.</exception>
		internal DbParameter AddParameter(string name, object value) {

			// CreateParameter adds the parameter to the command before it gets its value, so a
			// failing SetParameterValue still leaves an empty parameter on the command.
			DbParameter result = CreateParameter(name);
			SetParameterValue(result, value);

			return result;
		}

		/// <summary>
		/// Creates a parameter with the given <paramref name="name" /> and adds it to the database command.
		/// </summary>
		/// <param name="name">a parameter name</param>
		/// <returns>a <see cref="DbParameter" /> object which has been added to the database command</returns>
		/// <exception cref="ArgumentNullException"><paramref name="name" /> is null.</exception>
		/// <exception cref="InvalidOperationException"><see cref="Command" /> is not initialized, or <paramref name="name" /> is an empty string.</exception>
		private DbParameter CreateParameter(string name) {

			DbParameter parameterObject = Command.CreateParameter();
			parameterObject.ParameterName = name;

			Command.Parameters.Add(parameterObject);

			return parameterObject;
		}

		/// <summary>
		/// Creates a database parameter whose name is automatically determined according to the 
		/// its occurance sequence in a statement being composed into the database command.
		/// </summary>
		/// <returns>a <see cref="DbParameter" /> object which has been added to the database command</returns>
		/// <exception cref="InvalidOperationException"><see cref="Command" /> is not initialized, or a parameter name is an empty string.</exception>
		private DbParameter CreateParameter() {

			// Auto names are the parameter's position in the command: the first is "0", the second
			// "1", and so on, with the marker in front when it is part of the name, as in "@0".
			// ResetCommand clears the parameters, so numbering starts again at 0 for each
			// statement.
			string name = Command.Parameters.Count.ToString(CultureInfo.InvariantCulture);

			if (IsMarkerInParameterName) {
				name = ParameterMarker + name;
			}

			return CreateParameter(name);
		}

		/// <summary>
		/// Adds the given <paramref name="value" /> to the database command as a <see cref="DbParameter" /> object.
		/// </summary>
		/// <param name="value">The parameter value.</param>
		/// <returns>
		/// a <see cref="DbParameter" /> object which has been added to the database command
		/// </returns>
		/// <exception cref="InvalidOperationException"><see cref="Command" /> is not initialized, or a parameter name is an empty string.</exception>
		private DbParameter AddParameter(object value) {

			DbParameter result = CreateParameter();
			result.Value = value;

			return result;
		}

		/// <summary>
		/// Adds the update <paramref name="updateObject" />'s value of the given <paramref name="updateColumn" /> into the database
		/// command, which is passed by a sender object, to the database command as a <see cref="DbParameter" /> object.
		/// </summary>
		/// <param name="updateObject">An <see cref="UpdateObject" /> object from which send <paramref name="updateColumn" /> object.</param>
		/// <param name="updateColumn">An <see cref="UpdateColumn" /> object whose value is to be set into the database command.</param>
		/// <param name="forWhereClause">A flag showing whether the parameter value is for the where clause. If it is not for the where clause, the current flags would be checked.</param>
		/// <param name="metaTable">A table to which the column to be updated belongs.</param>
		/// <returns>
		/// a <see cref="DbParameter" /> object which has been added to the database command
		/// </returns>
		/// <exception cref="ArgumentNullException"><paramref name="updateObject" />, <paramref name="updateColumn" /> or <paramref name="metaTable" /> is null.</exception>
		/// <exception cref="InvalidOperationException"><see cref="Command" /> is not initialized, or a parameter name is an empty string.</exception>
		private DbParameter AddParameter(UpdateObject updateObject, UpdateColumn updateColumn, bool forWhereClause, MetaTable metaTable) {

			// The value comes from the update object as a set value, not a where-clause value
			// (forWhereClause is false).
			object parameterValue = updateObject.GetParameterValue(updateColumn, forWhereClause);

			return AddParameter(parameterValue, updateColumn, metaTable);
		}

		/// <summary>
		/// Adds the given <paramref name="parameterValue" /> to the database command, which is passed by a sender object, to
		/// the database command as a <see cref="DbParameter" /> object.
		/// </summary>
		/// <param name="parameterValue">The parameter value to add to the database command.</param>
		/// <param name="updateColumn">An <see cref="UpdateColumn" /> object whose value is to be set into the transaction cursor.</param>
		/// <param name="metaTable">A table to which the column to be updated belongs.</param>
		/// <returns>
		/// a <see cref="DbParameter" /> object which has been added to the database command
		/// </returns>
		/// <exception cref="ArgumentNullException"><paramref name="updateColumn" /> is null.</exception>
		/// <exception cref="InvalidOperationException"><see cref="Command" /> is not initialized, or a parameter name is an empty string.</exception>
		private DbParameter AddParameter(object parameterValue, UpdateColumn updateColumn, MetaTable metaTable) {

			DbParameter result = CreateParameter();
			SetParameterValue(result, parameterValue, metaTable, updateColumn.Name);

			return result;
		}

		/// <summary>
		/// Adds the default value of a specified <paramref name="column"/> to the database command, which is passed by a sender object, to
		/// the database command as a <see cref="DbParameter" /> object.
		/// </summary>
		/// <param name="column">An <see cref="MetaColumn" /> object whose default value is to be set into the transaction cursor.</param>
		/// <param name="metaTable">A table to which the column to be updated belongs.</param>
		/// <returns>
		/// a <see cref="DbParameter" /> object which has been added to the database command
		/// </returns>
		/// <exception cref="ArgumentNullException"><paramref name="column" /> is null.</exception>
		/// <exception cref="InvalidOperationException"><see cref="Command" /> is not initialized, or a parameter name is an empty string.</exception>
		private DbParameter AddDefaultParameter(MetaColumn column, MetaTable metaTable) {

			DbParameter result = CreateParameter();
			SetParameterValue(result, column.DefaultValue, metaTable, column.Name);

			return result;
		}

		/// <summary>
		/// Gets the name of a supplied parameter in a format of SQL command.
		/// </summary>
		/// <param name="parameter">a parameter for which a name for SQL command is determined</param>
		/// <returns>a name of a supplied parameter in a format of SQL command</returns>
		private string GetParameterNameForSql(DbParameter parameter) {

			// When the marker is part of the name, the name already reads as SQL, for example
			// "@0". Otherwise the marker is added only in the SQL text, for example ":0", and the
			// parameter itself stays "0".
			if (IsMarkerInParameterName) {
				return parameter.ParameterName;
			}

			return ParameterMarker + parameter.ParameterName;
		}

		/// <summary>
		/// Creates an SQL SELECT command using the given <paramref name="query" />, which is passed by a sender object,
		/// into the transaction cursor.
		/// </summary>
		/// <param name="query">An object which contains information in how to create an Select command.</param>
		/// <param name="metaTable">A target table from which records will be retrieved.</param>
		/// <exception cref="ArgumentNullException"><paramref name="query" /> is null.</exception>
		/// <exception cref="InvalidOperationException"><see cref="Command" /> is not initialized, or a parameter name is an empty string.</exception>
		internal void CreateSelectCommand(QueryObjectsParameter query, MetaTable metaTable) {

			// Clearing first keeps auto-numbered names starting at 0, and parameters from an
			// earlier statement are never bound to this one.
			ResetCommand();

			// This predicts the length of the sql command that this method will generate.
			int predictedLength
				= 40 // select A.* from [{databseNamee}].[{schemaName}].[{tableName}] A
				+ (query.Parameters.Count * 20); // payload calculation: 20 characters per parameter - "and A.{parameterName} = {mark}{parameter index}"

			StringBuilder sql = new StringBuilder("select A.*", predictedLength);

			sql
				.Append(" from ").Append(_quotePrefix).Append(query.SchemaName).Append(_quoteSuffix)
				.Append('.').Append(_quotePrefix).Append(query.TableName).Append(_quoteSuffix)
				.Append(" A");

			AppendQueryParameters(query, metaTable, sql);

			Command.CommandText = sql.ToString();
		}

		/// <summary>
		/// Appends query parameters on where-clause to the given SQL string builder.
		/// </summary>
		/// <param name="query">An object which contains information in how to create an Select command.</param>
		/// <param name="metaTable">A target table from which records will be retrieved.</param>
		/// <param name="sql">A string builder to which where-clause is added.</param>
		/// <exception cref="InvalidOperationException"><see cref="Command" /> is not initialized, or a parameter name is an empty string.</exception>
		private void AppendQueryParameters(QueryObjectsParameter query, MetaTable metaTable, StringBuilder sql) {

			// If pseudo-deleted records are not included, only alive records should be retrieved.
			if ((metaTable.IsPseudoDeleteSupported) || (query.Parameters.Count > 0)) {

				sql.Append(" where");

				bool addAndOperator = false;
				if (metaTable.IsPseudoDeleteSupported) {

					// Do not add parameter for where (deleted_ = IsAliveValue) here because it is placed in the SQL string
					// as a literal to support the legacy adapters with a wrong OR-MAPPING section.
					sql.Append(" A.").Append(_quotePrefix).Append(metaTable.PseudoDeleteColumn.Name).Append(_quoteSuffix)
						.Append(" = ").Append(metaTable.PseudoDeleteColumn.IsAliveValue);

					addAndOperator = true;
				}

				foreach (var parameter in query.Parameters) {

					if (addAndOperator) {
						sql.Append(" and");
					}
					else {
						addAndOperator = true;
					}

					// An array value becomes an IN list with one bound parameter per element. For
					// example, Key = "Id" and Value = {1, 2} gives " A.[Id] in (@0, @1)" when the
					// marker is part of the name. An empty array gives "in ()".
					if (parameter.Value != null && parameter.Value.GetType().IsArray) {

						sql.Append(" A.").Append(_quotePrefix).Append(parameter.Key).Append(_quoteSuffix)
							.Append(" in (");

						bool addComma = false;

						// OfType<object> keeps null elements out of the list, so null array
						// entries add no parameter.
						foreach (var parameterValue in ((Array)parameter.Value).OfType<object>()) {

							if (addComma) {
								sql.Append(", ");
							}
							else {
								addComma = true;
							}

							DbParameter databaseParameter = AddParameter(parameterValue);
							
							sql.Append(GetParameterNameForSql(databaseParameter));
						}

						sql.Append(')');
					}
					else {

						// A single value, including null, is bound with "=". A null value
						// therefore compares with "= NULL", not "is null".
						DbParameter databaseParameter = AddParameter(parameter.Value);

						sql.Append(" A.").Append(_quotePrefix).Append(parameter.Key).Append(_quoteSuffix)
							.Append(" = ");

						sql.Append(GetParameterNameForSql(databaseParameter));
					}
				}
			}
		}

		/// <summary>
		/// Generates the database command to be executed at the time ADO.NET framework calles InsertCommand() method.
		/// </summary>
		/// <param name="updateObject">An <see cref="UpdateObject" /> object from which send <paramref name="updateObject" /> object.</param>
		/// <param name="tableName">A change that has to be performed on a specified backend.</param>
		/// <param name="metaTable">an object which contains meta information about the table to be modified</param>
		/// <returns>
		/// a <see cref="System.Data.Common.DbCommand" /> object that is the command executed when ADO.NET framework calls
		/// the InsertCommand() method.
		/// </returns>
		/// <exception cref="InvalidOperationException"><see cref="Command" /> is not initialized, or a parameter name is an empty string.</exception>
		internal StringBuilder GenerateInsertCommand(UpdateObject updateObject, string tableName, MetaTable metaTable) {

			// On tables that keep deleted rows, an insert may meet a deleted row with the same
			// key. The merge form brings that row back to life before it tries a plain insert.
			if (metaTable.IsPseudoDeleteSupported) {
				return GenerateMergeInsertCommand(updateObject, tableName, metaTable);
			}

			return GenerateSimpleInsertCommand(updateObject, tableName, metaTable);
		}

		/// <summary>
		/// Generates the database command to be executed at the time ADO.NET framework calles InsertCommand() method
		/// using 'merge' or 'replace' SQL API.
		/// </summary>
		/// <param name="updateObject">An <see cref="UpdateObject" /> object from which send <paramref name="updateObject" /> object.</param>
		/// <param name="tableName">A change that has to be performed on a specified backend.</param>
		/// <param name="metaTable">an object which contains meta information about the table to be modified</param>
		/// <returns>
		/// a <see cref="System.Data.Common.DbCommand" /> object that is the command executed when ADO.NET framework calls
		/// the InsertCommand() method.
		/// </returns>
		/// <exception cref="InvalidOperationException"><see cref="Command" /> is not initialized, or a parameter name is an empty string.</exception>
		private StringBuilder GenerateMergeInsertCommand(UpdateObject updateObject, string tableName, MetaTable metaTable) {

			// This predicts the length of the sql command that this method will generate.
			int predictedLength
				= 200 // simple update-insert cost for merge is estimated at 200 length
				+ (updateObject.Columns.Count * 40); // payload calculation: 40 characters per column - "{column name}({colume datatype}), "

			StringBuilder sql = new StringBuilder(predictedLength);

			_Logger.DebugFormat("GenerateMergeInsertCommand - capacity calculated: {0}", sql.Capacity);

			sql.AppendLine("begin");

			// The update must come first. Its parameters are created here, and the insert below
			// reuses their names, so every value is bound only once.
			Dictionary<UpdateColumn, string> parameterNames = GenerateUpdateCommandForMerge(updateObject, metaTable, tableName, sql);

			// The start and end statements wrap the insert so it runs only when the update changed
			// no rows, that is, when no deleted row with this key existed.
			sql.Append("  ").AppendLine(_ifNoRowsAffectedStatementStart);
			GenerateInsertCommandForMerge(updateObject, tableName, sql, metaTable, parameterNames);
			sql.AppendLine(_ifNoRowsAffectedStatementEnd);

			sql.Append("end;");

			_Logger.DebugFormat("GenerateMergeInsertCommand - capacity used: {0}", sql.Length);

			return sql;
		}

		/// <summary>
		/// This builds the update half of the merge. It marks a deleted row with the same key as
		/// alive, sets every given column, and sets every other column of the table to its default,
		/// so the revived row keeps no stale values. It returns the SQL parameter name for each
		/// given column, for reuse by the insert.
		/// </summary>
		private Dictionary<UpdateColumn, string> GenerateUpdateCommandForMerge(UpdateObject updateObject, MetaTable metaTable, string tableName, StringBuilder sql) {

			MetaColumn metaColumn = metaTable.PseudoDeleteColumn;

			sql
				.Append("  update ").Append(tableName).Append(" set ")
				.Append(_quotePrefix).Append(metaColumn.Name).Append(_quoteSuffix).Append(" = ").Append(metaColumn.IsAliveValue);

			var result           = new Dictionary<UpdateColumn, string>();
			// These columns are left out of the defaults pass: the deleted-flag column, which is
			// set to the live value above; the given columns; and calculated columns, which cannot
			// be assigned.
			var updateColumnNames = new HashSet<string> { metaColumn.Name, }
				.Concat(updateObject.Columns.Select(column => column.Name))
				.Concat(metaTable.Columns.Where(column => column.IsCalculated).Select(column => column.Name))
				;

			foreach (var column in updateObject.Columns) {

				// A deleted-flag value sent by the caller is ignored. The flag is always set to
				// the live value.
				if (column.Name != metaColumn.Name) {
					sql.Append(", ");

					// Do not use IDisposable.Dispose() because clients of the parser are to use the parameters of this object.
					DbParameter parameter = AddParameter(updateObject, column, false, metaTable);

					string parameterName = GetParameterNameForSql(parameter);

					sql.Append(_quotePrefix).Append(column.Name).Append(_quoteSuffix).Append(" = ").Append(parameterName);
					result.Add(column, parameterName);
				}
			}
			
			foreach (var column in metaTable.Columns.Where(column => !updateColumnNames.Contains(column.Name))) {
				DbParameter parameter = AddDefaultParameter(column, metaTable);
				sql.Append(", ").Append(_quotePrefix).Append(column.Name).Append(_quoteSuffix).Append(" = ").Append(GetParameterNameForSql(parameter));
			}

			sql
				.AppendLine()
				.Append("  where ").Append(_quotePrefix).Append(metaColumn.Name).Append(_quoteSuffix).Append(" = ").Append(metaColumn.IsDeletedValue);

			// Primary-key columns use the parameters bound in the set list above. This relies on a
			// key column never being the deleted-flag column; if it were, result[column] would
			// throw KeyNotFoundException.
			foreach (var column in updateObject.Columns.Where(c => c.IsPrimaryKey)) {
				sql
					.Append(" and ").Append(_quotePrefix).Append(column.Name).Append(_quoteSuffix).Append(" = ")
					.Append(result[column]);
			}

			sql.AppendLine(";");

			return result;
		}

		/// <summary>
		/// This builds the insert half of the merge with the same parameter names as the update.
		/// The deleted-flag column is left out, so a new row takes the database's default for it.
		/// </summary>
		private void GenerateInsertCommandForMerge(UpdateObject updateObject, string tableName, StringBuilder sql, MetaTable metaTable, Dictionary<UpdateColumn, string> parameterNames) {

			MetaColumn metaColumn = metaTable.PseudoDeleteColumn;

			sql
				.Append("    insert into ").Append(tableName).Append(" (");

			StringBuilder sql2 = new StringBuilder(updateObject.Columns.Count * 5);
			bool hasComma = false;

			foreach (UpdateColumn column in updateObject.Columns) {

				if (column.Name != metaColumn.Name) {

					if (hasComma) {
						sql.Append(", ");
						sql2.Append(", ");
					}
					else {
						hasComma = true;
					}

					sql.Append(_quotePrefix).Append(column.Name).Append(_quoteSuffix);
					sql2.Append(parameterNames[column]);
				}
			}

			sql.Append(") values (").Append(sql2).Append(");");
		}

		/// <summary>
		/// Generates a simple database command to insert a record into the transaction cursor.
		/// </summary>
		/// <param name="updateObject">An <see cref="UpdateObject" /> object from which send <paramref name="updateObject" />.</param>
		/// <param name="tableName">A change that has to be performed on a specified backend.</param>
		/// <param name="metaTable">an object which contains meta information about the table to be modified</param>
		/// <returns>a database command builder instance to be used in generating the final command.</returns>
		/// <exception cref="InvalidOperationException"><see cref="Command" /> is not initialized, or a parameter name is an empty string.</exception>
		private StringBuilder GenerateSimpleInsertCommand(UpdateObject updateObject, string tableName, MetaTable metaTable) {

			// This predicts the length of the sql command that this method will generate.
			int predictedLength
				= 50 // simple update-insert cost for merge is estimated at 50 length
				+ (updateObject.Columns.Count * 20); // payload calculation: 20 characters per column - "{column name}({colume datatype}), "

			StringBuilder sql = new StringBuilder(predictedLength);

			_Logger.DebugFormat("GenerateSimpleInsertCommand - capacity calculated: {0}", sql.Capacity);

			GenerateInsertCommandCore(updateObject, tableName, metaTable, sql);

			_Logger.DebugFormat("GenerateSimpleInsertCommand - capacity used: {0}", sql.Length);

			return sql;
		}

		/// <summary>
		/// Generates a simple database command to insert a record into the transaction cursor.
		/// </summary>
		/// <param name="updateObject">An <see cref="UpdateObject" /> object from which send <paramref name="updateObject" />.</param>
		/// <param name="tableName">A change that has to be performed on a specified backend.</param>
		/// <param name="metaTable">an object which contains meta information about the table to be modified</param>
		/// <param name="sql">a database command builder instance to be used in generating the final command.</param>
		/// <exception cref="InvalidOperationException"><see cref="Command" /> is not initialized, or a parameter name is an empty string.</exception>
		private void GenerateInsertCommandCore(UpdateObject updateObject, string tableName, MetaTable metaTable, StringBuilder sql) {

			sql.Append("insert into ").Append(tableName).Append(" (");

			// sql2 collects the values list while sql collects the column list, so both are
			// written in the same order in one pass.
			StringBuilder sql2 = new StringBuilder(updateObject.Columns.Count * 5); // 5 = ",@-"
			bool hasComma = false;

			foreach (UpdateColumn updateColumn in updateObject.Columns) {

				if (hasComma) {
					sql.Append(", ");
					sql2.Append(", ");
				}
				else {
					hasComma = true;
				}

				DbParameter databaseParameter = AddParameter(updateObject, updateColumn, false, metaTable);

				sql.Append(_quotePrefix).Append(updateColumn.Name).Append(_quoteSuffix);
				sql2.Append(GetParameterNameForSql(databaseParameter));
			}

			sql.Append(") values (").Append(sql2).Append(')');
		}

		/// <summary>
		/// Generates a database command to update a record into the transaction cursor.
		/// </summary>
		/// <param name="updateObject">An <see cref="UpdateObject" /> object from which send <paramref name="updateObject" /> object.</param>
		/// <param name="tableName">A change that has to be performed on a specified backend.</param>
		/// <param name="metaTable">an object which contains meta information about the table to be modified</param>
		/// <returns>
		/// a <see cref="System.Data.Common.DbCommand" /> object that is the command executed when ADO.NET framework calls
		/// the UpdateCommand() method.
		/// </returns>
		/// <exception cref="InvalidOperationException"><see cref="Command" /> is not initialized, or a parameter name is an empty string.</exception>
		internal StringBuilder GenerateUpdateCommand(UpdateObject updateObject, string tableName, MetaTable metaTable) {

			// This predicts the length of the sql command that this method will generate.
			int predictedLength
				= 75 // simple update-insert cost for merge is estimated at 75 length
				+ (updateObject.Columns.Count * 20); // payload calculation: 20 characters per column - "{column name}[{colume datatype}], "
												 // This value should be bigger than real construction such as "_ = @_, " (7 characters) minus quotes of column name and physical type name.

			StringBuilder sql = new StringBuilder(predictedLength);

			_Logger.DebugFormat("GenerateUpdateCommand - capacity calculated: {0}", sql.Capacity);

			// When no column has a changed value there is nothing to set. The method then returns
			// null, with no where clause, and the caller must skip the statement. Parameters
			// already bound stay on the command.
			if (TryGenerateUpdateCommandCore(updateObject, tableName, metaTable, sql)) {
				AppendWhereClause(sql, updateObject, tableName, metaTable);

				_Logger.DebugFormat("GenerateUpdateCommand - capacity used: {0}", sql.Length);

				return sql;
			}

			_Logger.DebugFormat("GenerateUpdateCommand - no changed field found - capacity used: {0}", sql.Length);

			return null;
		}

		/// <summary>
		/// Generates a database command to update a record into the transaction cursor.
		/// </summary>
		/// <param name="updateObject">An <see cref="UpdateObject" /> instance from which send <paramref name="updateObject" />.</param>
		/// <param name="tableName">A change that has to be performed on a specified backend.</param>
		/// <param name="metaTable">an object which contains meta information about the table to be modified</param>
		/// <param name="sql">a database command builder instance to be used in generating the final command.</param>
		/// <exception cref="InvalidOperationException"><see cref="Command" /> is not initialized, or a parameter name is an empty string.</exception>
		private bool TryGenerateUpdateCommandCore(UpdateObject updateObject, string tableName, MetaTable metaTable, StringBuilder sql) {

			sql.Append("update ").Append(tableName).Append(" set ");
			bool hasComma = false;
			// String columns with no positive length count as large text. A null Length gives
			// false in the comparison and is treated the same way.
			var clobColumnNames = new HashSet<string>(metaTable.Columns.Where(column => column.DataType == typeof(string) && !(column.Length > 0)).Select(column => column.Name));

			// The large-text columns are moved to the end of the set list, while the other columns
			// keep their order. OrderBy is stable.
			foreach (UpdateColumn updateColumn in updateObject.Columns.OrderBy(column => clobColumnNames.Contains(column.Name) ? 1 : 0)) {

				if (updateColumn.ChangeValue) {

					if (hasComma) {
						sql.Append(", ");
					}
					else {
						hasComma = true;
					}

					DbParameter databaseParameter = AddParameter(updateObject, updateColumn, false, metaTable);

					sql.Append(_quotePrefix).Append(updateColumn.Name).Append(_quoteSuffix).Append(" = ");
					sql.Append(GetParameterNameForSql(databaseParameter));
				}
			}

			// hasComma is true once at least one column was written, so it also reports whether
			// the statement has a set list.
			return hasComma;
		}

		/// <summary>
		/// Generates a database command to delete a record into the transaction cursor.
		/// </summary>
		/// <param name="updateObject">An <see cref="UpdateObject" /> object from which send <paramref name="updateObject" /> object.</param>
		/// <param name="tableName">A change that has to be performed on a specified backend.</param>
		/// <param name="metaTable">an object which contains meta information about the table to be modified</param>
		/// <returns>
		/// a <see cref="System.Data.Common.DbCommand" /> object that is the command executed when ADO.NET framework calls
		/// the UpdateCommand() method.
		/// </returns>
		/// <exception cref="InvalidOperationException"><see cref="Command" /> is not initialized, or a parameter name is an empty string.</exception>
		internal StringBuilder GenerateDeleteCommand(UpdateObject updateObject, string tableName, MetaTable metaTable) {

			// This predicts the length of the sql command that this method will generate.
			// payload calculation for where clause: 20 characters per column - "{column name}[{colume datatype}], ";

			StringBuilder sql = new StringBuilder("delete ", 75);

			_Logger.DebugFormat("GenerateRealDeleteCommand - capacity calculated: {0}", sql.Capacity);

			sql.Append(tableName);

			AppendWhereClause(sql, updateObject, tableName, metaTable);

			_Logger.DebugFormat("GenerateRealDeleteCommand - capacity used: {0}", sql.Length);

			return sql;
		}

		/// <summary>
		/// Appends the where-clause to the database command.
		/// </summary>
		/// <param name="sql">A string builder to which where clause is added</param>
		/// <param name="updateObject">An <see cref="UpdateObject" /> object from which send <paramref name="updateObject" /> object.</param>
		/// <param name="tableName">A change that has to be performed on a specified backend.</param>
		/// <param name="metaTable">an object which contains meta information about the table to be modified</param>
		/// <exception cref="InvalidOperationException"><see cref="Command" /> is not initialized, or a parameter name is an empty string.</exception>
		private void AppendWhereClause(StringBuilder sql, UpdateObject updateObject, string tableName, MetaTable metaTable) {

			sql.Append(" where ");

			int count = 0;

			foreach (UpdateColumn updateColumn in updateObject.Columns) {

				if (updateColumn.UseInWhereClause) {

					// count counts the where-clause columns. The post-increment adds " and "
					// before every column except the first.
					if (count++ > 0) {
						sql.Append(" and ");
					}

					object value = updateObject.GetParameterValue(updateColumn, true);

					// A null value is written as "is null" with no parameter, because "= NULL"
					// never matches in SQL.
					if (value == null) {

						sql.Append(_quotePrefix).Append(updateColumn.Name).Append(_quoteSuffix).Append(" is null");

					}
					else {

						DbParameter databaseParameter = AddParameter(value, updateColumn, metaTable);

						sql.Append(_quotePrefix).Append(updateColumn.Name).Append(_quoteSuffix).Append(" = ");
						sql.Append(GetParameterNameForSql(databaseParameter));
					}
				}
			}

			// A statement with no key columns would update or delete every row, so it is refused.
			if (count == 0) {
				throw new MissingPrimaryKeyException(ServerErrors.PrimaryKeyNotFound.FormatWith(tableName));
			}

			// On tables that keep deleted rows, updates and deletes touch only live rows. The
			// value is written as a literal, not as a parameter.
			if (metaTable.IsPseudoDeleteSupported) {
				sql
					.Append(" and ").Append(_quotePrefix).Append(metaTable.PseudoDeleteColumn.Name).Append(_quoteSuffix).Append(" = ")
					.Append(metaTable.PseudoDeleteColumn.IsAliveValue)
					;
			}
		}

		/// <summary>
		/// Gets the change table name to be used in its generation and execution.
		/// </summary>
		/// <param name="changes">a object that has to be examined to get its schema </param>
		/// <returns>the formatted table name</returns>
		internal string GetTableName(UpdateTable changes) {

			StringBuilder sql = new StringBuilder();

			sql
				.Append(_quotePrefix).Append(changes.SchemaName).Append(_quoteSuffix)
				.Append('.').Append(_quotePrefix).Append(changes.TableName).Append(_quoteSuffix)
				;

			return sql.ToString();
		}

		/// <summary>
		/// Gets the table name from SQL
		/// </summary>
		/// <param name="sqlCommand">A formatted SQL command</param>
		/// <param name="schemaName">The name of schema of the table used by the given formatted SQL command</param>
		/// <param name="tableName">The name of the table used by the given formatted SQL command</param>
		/// <returns>True, the table and schema name retrieved; false, failed retrieving the table name</returns>
		/// <exception cref="ArgumentNullException"><paramref name="sqlCommand" /> is null.</exception>
		internal bool TryGetTableName(string sqlCommand, [MaybeNullWhen(false)] [NotNullWhen(true)] out string schemaName, [MaybeNullWhen(false)] [NotNullWhen(true)] out string tableName) {

			schemaName = tableName = null;
			
			// Anything in parentheses is dropped before matching, so "using(ProductID)" or
			// "char(key1)" cannot be taken for the table. The pattern is not greedy across ")", so
			// only innermost groups go; an outer group of nested parentheses can keep a trailing
			// ")".
			sqlCommand = regExParenthesis.Replace(sqlCommand, string.Empty);
			// Commas and runs of whitespace, line breaks included, all become one space, so "from"
			// and the name are one space apart whatever the formatting was.
			sqlCommand = regExWhitespaces.Replace(sqlCommand, " ");

			// Only the first "from" followed by a dotted name is used. A name with no schema, such
			// as "from price", never matches, and the method returns false.
			Match m = regExTableNameParser.Match(sqlCommand);

			if (!m.Success || m.Groups.Count < 2) {
				return false;
			}

			// The group holds two or three dotted parts, with any quotes or brackets still on
			// them. For example, "db2inst1."TEST_COUNTER_DANSK"" splits into two parts and
			// "[Db].[Person].[Address]" into three.
			string[] schema = m.Groups[1].Value.Split(new[] { '.' });

			// With three parts the first is a catalog. It must equal InitialCatalog, ignoring
			// case, when InitialCatalog is set. Otherwise the query is taken to read from another
			// database and no name is returned.
			if (schema.Length > 2) {

				// Trimming with _quoteChars strips only this database's quote characters from each
				// end. Brackets are stripped only when they are this parser's prefix and suffix.
				string catalogName = schema[0].Trim(_quoteChars);

				if (!string.IsNullOrEmpty(InitialCatalog) && !StringComparer.OrdinalIgnoreCase.Equals(InitialCatalog, catalogName)) {
					return false;
				}

				schemaName = schema[1].Trim(_quoteChars);
				tableName = schema[2].Trim(_quoteChars);
			}
			else {
				schemaName = schema[0].Trim(_quoteChars);
				tableName = schema[1].Trim(_quoteChars);
			}

			return true;
		}

		#endregion create DB commands

		#region prepare DbCommand

		/// <summary>
		/// Prepares a database command in the <see cref="Command" /> property. All necessary pieces of information to fill parameters
		/// are retrieved from the data dictionary or the database in case of procedure.
		/// </summary>
		/// <param name="commandText">A smple sql statement</param>
		/// <param name="commandType">One of the CommandType values. This value can be either <see cref="CommandType.Text" />
		/// or <see cref="CommandType.StoredProcedure" />. Other values cause an exception.</param>
		/// <param name="sqlParameters">A list of actual command parameters.</param>
		/// <exception cref="ArgumentNullException"><paramref name="commandText" /> is null or empty string.</exception>
		/// <exception cref="InvalidOperationException"><paramref name="commandType" /> is not supported.</exception>
		internal void PrepareCommand(string commandText, CommandType commandType, IList<object> sqlParameters) {

			if (string.IsNullOrEmpty(commandText)) {
				throw new ArgumentNullException(nameof(commandText));
			}

			ResetCommand();

			// Comments are stripped before the text is stored. A stored-procedure name goes
			// through the same stripping.
			Command.CommandText = RemoveComments(commandText);
			Command.CommandType = commandType;

			switch (commandType) {
				case CommandType.StoredProcedure:
					CreateProcedureParameters(sqlParameters);
					break;

				case CommandType.Text:
					CreateSqlParameters(sqlParameters);
					break;

				// Only Text and StoredProcedure are supported. TableDirect and any other value
				// throw, after the command has already been reset.
				default:
					throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Removes all comments in the given <paramref name="commandText"/>.
		/// </summary>
		/// <param name="commandText">a string from which all comments are removed</param>
		/// <returns>The given <paramref name="commandText"/> in which all comments are removed</returns>
		/// <exception cref="ArgumentNullException"><paramref name="commandText"/> is null.</exception>
		internal static string RemoveComments(string commandText) {

			return RemoveSingleLineComments(regExCommentMultipleLines.Replace(commandText, " "));
		}

		private static string RemoveSingleLineComments(string commandText) {
			// Fast path: with no "--" at all there is nothing to strip.
			if (!commandText.Contains("--", StringComparison.Ordinal)) {
				return commandText;
			}

			// With no single quote in the text, no "--" can be inside a string literal, so the
			// regex can strip every line comment at once.
			if (!commandText.Contains('\'', StringComparison.Ordinal)) {
				return regExCommentSingleLine.Replace(commandText, " ");
			}

			// The text is split by lines because the literal-aware scan below tracks quotes one
			// line at a time. A quote state never carries to the next line.
			IList<string> lines = commandText.Split(Environment.NewLine);

			// Text using bare "\n" does not split on Environment.NewLine, so "\n" is tried next. A
			// single real line splits the same way and is unaffected.
			if (lines.Count == 1) {
				lines = commandText.Split('\n');
			}

			// One buffer is created lazily and reused for every line that needs the character
			// scan, so it is allocated at most once per call.
			StringBuilder? buffer = null;

			for (int commentIndex = 0; commentIndex < lines.Count; commentIndex++) {
				lines[commentIndex] = RemoveSingleLineCommentsCore(lines[commentIndex], ref buffer);
			}

			// The lines are rejoined with Environment.NewLine even when they were split on "\n",
			// so line endings may differ from the input.
			return lines.ToString(Environment.NewLine);
		}

		private static string RemoveSingleLineCommentsCore(string line, ref StringBuilder? buffer) {
			if (!line.Contains("--", StringComparison.Ordinal)) {
				return line;
			}

			if (!line.Contains('\'', StringComparison.Ordinal)) {
				return regExCommentSingleLine.Replace(line, " ");
			}

			if (buffer == null) {
				buffer = new StringBuilder(line.Length);
			}
			else {
				buffer.Clear();
			}

			var inSingleQuotation = false;

			for (var characterIndex = 0; characterIndex < line.Length; characterIndex++) {
				var character = line[characterIndex];
				
				// A doubled quote ('') flips the state twice, so an escaped quote inside a literal
				// leaves the scan still inside the literal.
				if (character == '\'') {
					inSingleQuotation = !inSingleQuotation;
				}

				// A "--" only starts a comment outside quotes. The rest of the line is replaced by
				// one space so the last token stays apart from what follows. For example, "where a
				// = 'x--y' -- note" keeps 'x--y' and drops " note".
				if (!inSingleQuotation && character == '-' && characterIndex + 1 < line.Length && line[characterIndex + 1] == '-') {
					buffer.Append(' ');
					break;
				}

				buffer.Append(character);
			}

			return buffer.ToString();
		}

		/// <summary>
		/// Resets the database command.
		/// </summary>
		/// <exception cref="InvalidOperationException"><see cref="Command" /> is not initialized.</exception>
		public void ResetCommand() {

			// Every statement starts from empty text, Text type and no parameters, so nothing
			// carries over from the previous statement.
			Command.CommandText = string.Empty;
			Command.CommandType = CommandType.Text;
			Command.Parameters.Clear();
		}

		/// <summary>
		/// Creates the procedure parameters.
		/// </summary>
		/// <param name="procedureParameters">A list of actual parameters.</param>
		/// <exception cref="InvalidOperationException"><see cref="Command" /> is not initialized.</exception>
		/// <exception cref="DataException">The number of given actual parameters is larger than that of procedure parameters.</exception>
		private void CreateProcedureParameters(IList<object> procedureParameters) {

			// Stored-procedure parameters are derived from the command text, so the procedure name
			// must already be set. PrepareCommand sets it just before this call.
			if (Command == null || string.IsNullOrEmpty(Command.CommandText)) {
				throw new InvalidOperationException(ServerErrors.ObjectNotInitialized.FormatWith(nameof(Command)));
			}

			Command.Parameters.Clear();
			// Derived parameters are taken from the data dictionary cache when present. Otherwise
			// the database is asked and the result is stored, so later calls for the same
			// procedure skip the round trip.
			DeriveProcedureParameters();

			int count = 0;
			int procedureParameterCount = procedureParameters is null ? 0 : procedureParameters.Count;
			List<DbParameter> excessParams = new List<DbParameter>();

			// Actual values are given out by position to input and input-output parameters only.
			// Output and return-value parameters never use a value from the list.
			foreach (var parameter in Command.Parameters.OfType <DbParameter>()) {

				if (parameter.Direction == ParameterDirection.Input || parameter.Direction == ParameterDirection.InputOutput) {

					// Once the actual values run out, a leftover input-only parameter is dropped,
					// so the procedure's own default applies. A leftover input-output parameter
					// must stay for its output, so it is sent as DBNull.
					if (count >= procedureParameterCount) {

						if (parameter.Direction == ParameterDirection.Input) {
							excessParams.Add(parameter);
						}
						else {
							parameter.Value = Convert.DBNull;
						}
					}
					else {
						// Values are used in the order they were given and must match the order of
						// the procedure's input parameters.
						parameter.Value = procedureParameters[count++];
					}
				}
			}

			// The extra parameters are removed after the loop, because removing them while
			// enumerating Command.Parameters would change the collection mid-iteration.
			excessParams.ForEach(Command.Parameters.Remove);

			// count is the number of values used. More values than input parameters is an error.
			// For example, 3 values against 2 input parameters throws, with 3 and 2 in the
			// message.
			if (procedureParameterCount > count) {
				throw new DataException(ServerErrors.TooManyParametersSpecified.FormatWith(procedureParameterCount, count));
			}
		}

		/// <summary>
		/// Derives the actual command parameters.
		/// </summary>
		/// <remarks>
		/// Note ADO.NET: It would be better if we could generate an exception out of a SqlException raised by this one.
		/// But ADO.NET seems to get these parameters with no exceptions even though all permissions are set wells.
		/// Therefore, exceptions may be raised in the connectivity layer.
		/// </remarks>
		private void DeriveProcedureParameters() {

			// CloneParameter is passed so the cache holds its own copies, and parameter objects
			// are not shared between commands.
			if (!DataDictionary.TryGetProcedureParameters(Command, CloneParameter)) {

				DeriveProcedureParametersCore(Command);

				DataDictionary.AddProcedureParameters(Command, CloneParameter);
			}
		}

		#endregion prepare DbCommand

		#region exceptions

		/// <summary>
		/// Creates the no records found.
		/// </summary>
		/// <param name="databaseName">The database name.</param>
		/// <param name="changes">The changes.</param>
		/// <param name="updateObject">The update object.</param>
		/// <returns>
		/// an instance of <see cref="JaltaliaDbConcurrencyException" />.
		/// </returns>
		internal Exception CreateNoRecordsFound(string databaseName, UpdateTable changes, UpdateObject updateObject) {

			return new JaltaliaDbConcurrencyException(
				ServerErrors.RecordNotFound.FormatWith(changes, databaseName.UpdateObjectToString(changes, updateObject)),
				new UpdateRecordInformation(updateObject.Key, new TableIdentifier(databaseName, changes.SchemaName, changes.TableName), updateObject.UpdateKind)
				);
		}

		/// <summary>
		/// Creates the too many records found.
		/// </summary>
		/// <param name="databaseName">The database name.</param>
		/// <param name="changes">The changes.</param>
		/// <param name="updateObject">The update object.</param>
		/// <returns>
		/// an instance of <see cref="JaltaliaDbConcurrencyException" />.
		/// </returns>
		internal Exception CreateTooManyRecordsFound(string databaseName, UpdateTable changes, UpdateObject updateObject) {

			return new JaltaliaDbConcurrencyException(
				TooManyRecordsFound.FormatWith(
				changes,
				databaseName.UpdateObjectToString(changes, updateObject)), 
				new UpdateRecordInformation(updateObject.Key, new TableIdentifier(databaseName, changes.SchemaName, changes.TableName), updateObject.UpdateKind)
				);
		}

		#region virtual exceptions

		/// <summary>
		/// Gets a message that is to used for an exception of no records or too mady records found
		/// in the query or database command.
		/// </summary>
		protected virtual string TooManyRecordsFound {
			get { return ServerErrors.TooManyRecordsFound; }
		}

		#endregion virtual exceptions

		#endregion exceptions
	}
}
