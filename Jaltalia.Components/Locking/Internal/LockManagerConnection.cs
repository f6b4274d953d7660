/*
 * Binds the lock manager's WCF calls to IJaltaliaServerManager, passing null to the base
 * connection constructor.
 */
using Jaltalia.Data.Interfaces;
using Jaltalia.ServiceModel;
using Jaltalia.ServiceModel.Internal;

namespace Jaltalia.Locking.Internal
{
    internal sealed class LockManagerConnection : WcfConnectionBase<IJaltaliaServerManager> 
    {
        public LockManagerConnection()
            : base(null) { }
    }
}
