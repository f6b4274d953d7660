/*
 * Rolls back a transaction only when it still looks active, and turns a rollback failure into a
 * logged warning and a false result instead of an exception. Whether the transaction is active is
 * judged by reflection, through properties named IsZombied or Completed.
 */
using System;
using System.Data;
using System.Collections.Generic;

using Jaltalia.Reflection;
using Jaltalia.Diagnostics;

namespace Jaltalia.Data.Server.Internal
{
    internal static class DbTransactionExtensions
    {
        private static readonly JaltaliaLog logger = new JaltaliaLog(typeof(DbTransactionExtensions));

        private static readonly IEnumerable<string> completedPropertyNames = new string[] { "IsZombied", "Completed" };

        /// <summary>
        /// Returns true only when Rollback ran without throwing.
        /// </summary>
        public static bool TryRollback(this IDbTransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException(nameof(transaction));
            }

            if (transaction.IsCompleted())
            {
                return false;
            }

            try
            {
                transaction.Rollback();
                return true;
            }
            catch (Exception exception)
            {
                logger.WarnFormat(exception, "Fehler in {0}.TryRollback", transaction);
                return false;
            }
        }

        /// <summary>
        /// The transaction counts as completed if either property reads true; they are checked in
        /// the listed order.
        /// </summary>
        private static bool IsCompleted(this IDbTransaction transaction)
        {
            foreach (var completedPropertyName in completedPropertyNames)
            {
                if (transaction.GetPropertyValueOrDefault<bool>(completedPropertyName))
                    return true;
            }
            return false;
        }
    }
}
