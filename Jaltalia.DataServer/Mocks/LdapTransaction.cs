/*
 * Stands in as an IDbTransaction that does nothing: commit, rollback and dispose have no effect,
 * Connection is null, and the isolation level is fixed.
 */
using System.Data;

namespace Jaltalia.Data.Server.Mocks
{
   internal sealed class LdapTransaction : IDbTransaction
   {
      public IDbConnection Connection
      {
         get { return null; }
      }

      public void Commit()
      {
         //nothing here
      }

      public IsolationLevel IsolationLevel
      {
         // Reported only; no transaction exists to apply this level to.
         get { return IsolationLevel.ReadCommitted; }
      }

      public void Rollback()
      {
         //nothing here
      }

      public void Dispose()
      {
         //nothing here
      }
   }

}
