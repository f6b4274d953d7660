/*
 * Writes each change set to the application log at info level as nested lines: the set, then each
 * table, each record, and each column with its values and flags. It needs no configuration and
 * leaves column marking to CdcManager.
 */
using Jaltalia.Configuration.DataAccessServer;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;

namespace Jaltalia.Data.Server
{
	/// <summary>
	/// A CDC provider that logs all changes to the logging framework.
	/// </summary>
	public sealed class Log4NetCdcProvider : ICdcProvider
	{
		#region Fields

		private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(Log4NetCdcProvider));

		#endregion Fields

		#region Methods

		#region Implementation of ICdcProvider

		public void Initialize(CdcProviderConfigurationElement config)
		{
			// nothing to initialize
		}

		public bool TryReviseMetaTable(MetaTable metaTable)
		{
			// Returning false lets CdcManager ask later providers and, if none of them claims the
			// table, apply its default marking.
			return false;
		}

		public void LogChangeSet(CdcChangeSet changeSet)
		{
			changeSet = JaltaliaAssert.IsNotNull(changeSet, nameof(changeSet));

			// Skipping when info logging is off avoids walking and formatting the whole change
			// set.
			if (!logger.IsInfoEnabled)
				return;

			logger.InfoFormat("LogChangeSet - {0}", changeSet);

			foreach (var table in changeSet.Changes)
			{
				logger.InfoFormat("Table - {0}", table);
				foreach (var record in table.Objects)
				{
					logger.InfoFormat("Object - {0}", record);
					foreach (var column in record.Columns)
						logger.InfoFormat("Column - Name = {0}, Value = {1}, OldValue = {2}, NewValue = {3}, ChangeValue = {4}, LogValue = {5}, UseInWhereClause = {6}",
							column.Name,
							column.Value,
							column.OldValue,
							column.NewValue,
							column.ChangeValue,
							column.LogValue,
							column.UseInWhereClause);
				}
			}
		}

		#endregion Implementation of ICdcProvider

		#endregion Methods
	}
}
