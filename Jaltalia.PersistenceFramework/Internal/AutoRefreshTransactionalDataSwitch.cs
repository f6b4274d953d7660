/*
 * Temporarily overrides the global AutoRefreshTransactionalData cache flag. The constructor saves
 * the current value and sets the new one, and Dispose puts the saved value back, so it is meant
 * for a using block.
 */
using System;

namespace Jaltalia.PersistenceFramework.Internal
{
    public struct AutoRefreshTransactionalDataSwitch : IDisposable
    {
        private readonly bool wasEnabled;

        public AutoRefreshTransactionalDataSwitch(bool value)
        {
            wasEnabled = FrameworkConfig.Cache.AutoRefreshTransactionalData;
            FrameworkConfig.Cache.AutoRefreshTransactionalData = value;
        }

        public void Dispose()
        {
            FrameworkConfig.Cache.AutoRefreshTransactionalData = wasEnabled;
        }
    }
}
