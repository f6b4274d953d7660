/*
 * Wraps ExecuteNonQuery so that the command text Cleanup rolls back and disposes the held
 * transaction, then opens a fresh one through the supplied delegate. Any other command goes to the
 * base delegate.
 */
using Jaltalia.Data.Server.Internal;
using System;
using System.Data;

namespace Jaltalia.Data.Server.Mocks
{
  internal sealed class JaltaliaDbMockHelper : IDisposable
  {
    internal const string Cleanup = nameof(Cleanup);

    private readonly Func<IDbTransaction> beginTransaction;
    private readonly Func<String, Object[], TimeSpan?, Int32> executeNonQueryBase;
    private IDbTransaction transaction;

    internal JaltaliaDbMockHelper(Func<IDbTransaction> beginTransaction, Func<String, Object[], TimeSpan?, Int32> executeNonQueryBase)
    {
      this.beginTransaction = beginTransaction;
      this.executeNonQueryBase = executeNonQueryBase;
    }

    internal int ExecuteNonQuery(string sqlCommand, object[] sqlParameters, TimeSpan? commandTimeout)
    {
      if (sqlCommand == Cleanup)
      {
        this.transaction?.TryRollback();
        this.transaction?.Dispose();
        // Example: the first Cleanup finds no transaction, so it only starts one and returns that
        // transaction's hash code. The next Cleanup rolls that one back first.
        return (this.transaction = this.beginTransaction()).GetHashCode();
      }

      return this.executeNonQueryBase(sqlCommand, sqlParameters, commandTimeout);
    }

    public void Dispose()
    {
      this.transaction?.TryRollback();
      this.transaction?.Dispose();
      // Clearing the field makes a second Dispose, or a later Cleanup, skip the rollback.
      this.transaction = null;
    }
  }
}
