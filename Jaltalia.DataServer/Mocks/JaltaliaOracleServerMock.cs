/*
 * Test double for the Jaltalia Oracle server, wired like the FILIUS mock. Interface calls go
 * through a JaltaliaDbMockHelper, return DbTransactionMock objects, and clear nothing.
 */
using Jaltalia.Configuration.DataAccessServer;
using Jaltalia.Data.Interfaces;
using System;
using System.Data;

namespace Jaltalia.Data.Server.Mocks
{
  /// <summary>
  /// Diese Klasse emuliert eine Datenbank um Verbindung zum Default-Jaltalia-Oracle-Server in Unit-Tests herstellen zu können.
  /// </summary>
  public sealed class JaltaliaOracleServerMock : JaltaliaOracleServer, IJaltaliaDbServer
  {
    private JaltaliaDbMockHelper helper;

    public JaltaliaOracleServerMock()
    {
      helper = new JaltaliaDbMockHelper(this.BeginTransaction, base.ExecuteNonQuery);
    }

    IDbTransaction IJaltaliaDbServer.BeginTransaction()
    {
      return new DbTransactionMock();
    }

    void IJaltaliaDbServer.ClearTransaction()
    {
    }

    int IJaltaliaDbServer.ExecuteNonQuery(string sqlCommand, object[] sqlParameters, TimeSpan? commandTimeout)
    {
      return helper.ExecuteNonQuery(sqlCommand, sqlParameters, commandTimeout);
    }

    internal override int UpdateDataCore(UpdateDatabase changes, string userIdentifier, bool useTransaction)
    {
      // The caller's useTransaction is always replaced by false.
      return base.UpdateDataCore(changes, userIdentifier, false);
    }

    public override sealed void Dispose()
    {
      // The helper's transaction is rolled back before base.Dispose runs. Nulling the field makes
      // a repeated Dispose skip the helper.
      helper?.Dispose();
      helper = null;
      base.Dispose();
    }
  }
}
