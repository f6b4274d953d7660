/*
 * Test double for the FILIUS SQL Server. Calls made through IJaltaliaDbServer send Cleanup
 * commands to a helper that holds a transaction, hand out DbTransactionMock objects, and run
 * updates without a transaction of their own.
 */
using Jaltalia.Configuration.DataAccessServer;
using Jaltalia.Data.Interfaces;
using System;
using System.Data;

namespace Jaltalia.Data.Server.Mocks
{
  /// <summary>
  /// Diese Klasse emuliert eine Datenbank um Verbindung zum Default-FILIUS-SQL-Server in Unit-Tests herstellen zu können.
  /// </summary>
  public sealed class FiliusSqlServerMock : FiliusSqlServerBase, IJaltaliaDbServer
  {
    private JaltaliaDbMockHelper helper;

    public FiliusSqlServerMock()
    {
      // Explicit interface members can't be called by simple name. So the helper gets the class's
      // own BeginTransaction and the base ExecuteNonQuery, and never calls back into these
      // interface overrides.
      helper = new JaltaliaDbMockHelper(BeginTransaction, base.ExecuteNonQuery);
    }

    int IJaltaliaDbServer.ExecuteNonQuery(string sqlCommand, object[] sqlParameters, TimeSpan? commandTimeout)
    {
      return helper.ExecuteNonQuery(sqlCommand, sqlParameters, commandTimeout);
    }

    IDbTransaction IJaltaliaDbServer.BeginTransaction()
    {
      return new DbTransactionMock();
    }

    void IJaltaliaDbServer.ClearTransaction()
    {
    }

    internal override int UpdateDataCore(UpdateDatabase changes, string userIdentifier, bool useTransaction)
    {
      return base.UpdateDataCore(changes, userIdentifier, false);
    }

    public override sealed void Dispose()
    {
      helper?.Dispose();
      helper = null;
      base.Dispose();
    }
  }
}
