namespace Jaltalia.Data
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using System.IO;
	using System.Threading;
	using System.Xml;
	using Jaltalia.ComponentModel;
	using Jaltalia.Data.Interfaces;
	using Jaltalia.ServiceModel;

	/// <summary>
	/// Namespace-consumer for <see cref="IPersistenceDataAccess"/>.
	/// </summary>
	public sealed class LightweightDataAccess : MetadataProvider, IPersistenceDataAccess
	{
		/// <summary>
		/// Queries information about available databases.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1720:AvoidTypeNamesInParameters", MessageId = "object", Justification = "qualified")]
		public IList<DatabaseDetails> Databases => Call(this.CreateProxy(), proxy => proxy.GetDatabases(UserIdentifier, AppName));

		/// <summary>
		/// Queries objects from a business facade.
		/// </summary>
		/// <param name="objectDeserializationCallback">Called on object deserialization</param>
		/// <param name="metadataCallback">Called on metadata deserialization</param>
		/// <param name="parameters">Parameters defining the selection</param>
		/// <exception cref="ArgumentNullException">One of the parameters is null</exception>
		public void QueryObjects(Action<XmlReader> objectDeserializationCallback, Action<MetaTable> metadataCallback, ICollection<QueryObjectsParameter> parameters)
		{
			// The parameters collection is not checked here; it is passed on to the service as it
			// is.
			if (objectDeserializationCallback == null)
			{
				throw new ArgumentNullException(nameof(objectDeserializationCallback));
			}

			if (metadataCallback == null)
			{
				throw new ArgumentNullException(nameof(metadataCallback));
			}

			// The reply is streamed, so the channel is closed only once the reader is done with it.
			var proxy = this.CreateProxy();
			try
			{
				var xReader = proxy.QueryObjects(UserIdentifier, AppName, parameters, null, DataAccessXmlVersion.One);
				using (var reader = DataAccessContract.CreateXmlReader(xReader, DataAccessXmlVersion.One))
				{
					// Everything before the root element is skipped; a stream without a root element
					// fails with XmlException.
					if (!reader.ReadToFollowing("root"))
					{
						throw new XmlException(JaltaliaErrors.MissingXmlElement.FormatWith("root"));
					}

					// Steps past the root start tag to its first child.
					_ = reader.Read();
					while (true)
					{
						// Stops at end of file or at the root's end tag. Any other end tag is read
						// past, and a failed read also ends the loop.
						if (reader.EOF || reader.NodeType == XmlNodeType.EndElement && (reader.LocalName == "root" || !reader.Read()))
						{
							return;
						}

						switch (reader.LocalName)
						{
							case "MetaTable":
								// MetaTable is built from the reader at its current position and
								// handed to the callback.
								var metaTable = new MetaTable(reader);
								metadataCallback(metaTable);
								break;

							case "FaultException.FaultDetail":
								// A fault element in the stream is turned into an exception and
								// thrown, so processing stops partway through the results.
								throw ExceptionConverter.GetOriginalException(reader);

							default:
								// Every other element goes to the callback, which has to advance the
								// reader; if it does not, the loop keeps handing it the same node.
								objectDeserializationCallback(reader);
								break;
						}
					}
				}
			}
			finally
			{
				Close(proxy);
			}
		}

		/// <summary>
		/// Queries the sequence value for the sequenceName
		/// </summary>
		/// <param name="databaseName">Database name</param>
		/// <param name="schemaName">schema name</param>
		/// <param name="sequenceName">sqeuence name</param>
		/// <returns>Current sequence value</returns>
		public object GetSequenceValue(string databaseName, string schemaName, string sequenceName)
			=> Call(this.CreateProxy(), proxy => proxy.GetSequenceValue(UserIdentifier, AppName, databaseName, schemaName, sequenceName));

		/// <summary>
		/// Updates multiple databases
		/// </summary>
		/// <param name="changes">The changes dictionary (key is the database name)</param>
		/// <param name="sessionIdForReleaseLocks">if specified also releases all locks that where acquired with this Session id</param>
		/// <returns>Number of affected rows in the database</returns>
		public int UpdateData(ICollection<UpdateDatabase> changes, string sessionIdForReleaseLocks)
			=> throw new InvalidOperationException();

		/// <summary>
		/// Executes the specified <see cref="QueryDataParameter.SqlCommand"/> in the specified <see cref="QueryDataParameter.Database"/> of the current user.
		/// </summary>
		/// <param name="readerCallback">Callback for reading the resulting stream</param>
		/// <param name="queries">query definitions</param>
		public void QueryDataStreamed(Action<Stream> readerCallback, params QueryDataParameter[] queries)
			=> throw new InvalidOperationException();

		/// <summary>
		/// Executes the specified <paramref name="sqlCommand"/> in the specified <paramref name="databaseName"/>.
		/// </summary>
		/// <param name="databaseName">Name of the database the query will be executed against.</param>
		/// <param name="sqlCommand">SQL command</param>
		/// <param name="sqlParameters">Only special command will receive those parameters</param>
		/// <param name="skipTransaction">should skip transaction?</param>
		/// <returns>number of result records</returns>
		public int ExecuteNonQuery(string databaseName, string sqlCommand, object?[]? sqlParameters, bool skipTransaction)
			=> throw new InvalidOperationException();

		/// <summary>
		/// Executes the specified <paramref name="sqlCommand"/> in the specified <paramref name="database"/>
		/// in separate thread for timeout handling.
		/// </summary>
		/// <typeparam name="T">Type of scalar value</typeparam>
		/// <param name="database">Name of the database the query will be executed against.</param>
		/// <param name="sqlCommand">SQL command</param>
		/// <param name="sqlParameters">Only special command will receive those parameters</param>
		/// <returns>Each generic type that implements <see cref="IConvertible"/></returns>
		public T QueryScalar<T>(string database, string sqlCommand, object[] sqlParameters)
		{
			// The call goes straight to the service; nothing here starts a separate thread or sets
			// a timeout.
			var result = Call(this.CreateProxy(), proxy => proxy.QueryScalar(UserIdentifier, AppName, database, sqlCommand, sqlParameters, null, null));

			// A value that already has type T is returned as it is, with no conversion.
			if (result is T conformantResult)
			{
				return conformantResult;
			}

			// A null result becomes default(T); anything else is converted with the invariant
			// culture. For example, the string "1.5" becomes 1.5m for decimal.
			return result == null
					? default!
					: (T)Convert.ChangeType(result, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// creates a new object that represents the same service, but connected with the specified cancellation token
		/// </summary>
		/// <param name="token">The cancellation token</param>
		/// <returns>new instance of interface</returns>
		public IPersistenceDataAccess WithCancellation(CancellationToken token) => throw new InvalidOperationException();
	}
}
