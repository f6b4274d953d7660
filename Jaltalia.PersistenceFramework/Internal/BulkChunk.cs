/*
 * Holds a batch of business entities as a list, reusing the caller's list when it already is one,
 * plus a committed flag.
 */
using System.Collections.Generic;
using System.Linq;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal sealed class BulkChunk
    {
        public BulkChunk(IEnumerable<IBusinessEntity> entities)
        {
            Entities = entities as IList<IBusinessEntity> ?? entities.ToList();
        }

        public IList<IBusinessEntity> Entities { get; }

        public bool IsCommitted { get; set; }
    }
}
