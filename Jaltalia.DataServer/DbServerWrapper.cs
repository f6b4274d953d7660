using Jaltalia.Data.Interfaces;
using Jaltalia.Data.Server.Internal;
using System;
using System.Data;

namespace Jaltalia.Data.Server
{
    /// <summary>
    /// Wrapper around the database.
    /// </summary>
    /// <remarks>
    /// ALL database usage (including when using compatibility layers) gets this object from DbServerPoolManager.GetServer method.
    /// Database object is removed from the pool when it is created and the dispose of this object adds it back to pool.
    /// </remarks>
    public sealed class DbServerWrapper : IDisposable
    {
        /// <summary>
        /// Borrowed pool entry; every path through Dispose releases it back to its pool exactly
        /// once.
        /// </summary>
        private readonly DbServerEntry entry;

        private IDbTransaction transaction;

        internal DbServerWrapper(DbServerEntry entry, bool beginTransaction)
        {
            this.entry = entry;

            if (beginTransaction)
            {
                try
                {
                    transaction = entry.Server.BeginTransaction();
                }
                catch
                {
                    // A failed BeginTransaction still has to return the entry to the pool before
                    // the exception propagates.
                    Dispose();
                    throw;
                }
            }
        }

        public IJaltaliaDbServer Server => entry.Server;

        internal string CancellationId => entry.CancellationId;

        internal void Commit()
        {
            Commit<int>(default);
        }

        /// <summary>
        /// Returns value unchanged so a result can be passed through the commit; the transaction is
        /// cleared even if Commit throws.
        /// </summary>
        internal T Commit<T>(T value)
        {
            if (transaction == null)
            {
                throw new InvalidOperationException(ServerErrors.NoActiveTransaction.FormatWith(this));
            }

            try
            {
                transaction.Commit();
                return value;
            }
            finally
            {
                ClearTransaction();
            }
        }

        private void ClearTransaction()
        {
            if (transaction == null)
            {
                return;
            }

            // The server's transaction link is cleared before disposal, and the field is nulled
            // first so a second call returns early.
            Server.ClearTransaction();
            var tmp = transaction;
            transaction = null;
            tmp.Dispose();
        }

        public void Dispose()
        {
            if (transaction == null)
            {
                entry.Release();
                return;
            }

            // A transaction still open at dispose was never committed, so it is rolled back; the
            // finally releases the entry even if rollback or clearing throws.
            try
            {
                transaction.TryRollback();
                ClearTransaction();
            }
            finally
            {
                entry.Release();
            }
        }
    }
}
