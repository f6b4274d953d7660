/*
 * Marks a point in a data context's change log that the context can later roll back to.
 */
using Jaltalia.PersistenceFramework.Internal;

using System.Linq;

namespace Jaltalia.PersistenceFramework
{
    public sealed class SavePoint
    {
        private readonly DataContext context;
        private readonly ChangeLog changeLog;
        /// <summary>
        /// Null marks a point taken when no committed entry existed.
        /// </summary>
        private readonly ChangeLogEntry committedLogEntry;

        internal SavePoint(DataContext context, ChangeLogEntry committedLogEntry)
        {
            this.context = context;
            this.changeLog = this.context.Changes;
            this.committedLogEntry = committedLogEntry;
        }

        /// <summary>
        /// A save point stops being valid once the context has replaced its change log or the
        /// remembered entry has left the log.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (ReferenceEquals(context.Changes, changeLog))
                    return committedLogEntry is null || changeLog.Contains(committedLogEntry);
                return false;
            }
        }

        internal void Rewind(DataContext callingContext, System.Collections.Generic.HashSet<IBusinessEntity> bulkCommitted)
        {
            // Only the context that created the save point may rewind it; any other caller, or a
            // stale save point, gets an InvalidOperation exception.
            if (ReferenceEquals(context, callingContext) && IsValid)
                changeLog.RollbackToSavePoint(committedLogEntry, bulkCommitted);
            else
                throw ExceptionBuilder.InvalidOperation(InternalErrors.InvalidSavePoint);
        }
    }
}
