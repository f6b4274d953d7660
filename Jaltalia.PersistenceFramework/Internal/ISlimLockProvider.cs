/*
 * Named wrapper around a ReaderWriterLockSlim that reports a SlimLockState. Enter takes a
 * requested state and a timeout and returns a state, Exit releases one, and Lock returns a
 * SlimLockHelper. The raw lock, Enter and Exit are hidden from editor browsing.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal interface ISlimLockProvider : IDisposable
    {
        object Name { get; }
        SlimLockState State { get; }
        [EditorBrowsable(EditorBrowsableState.Never)]
        ReaderWriterLockSlim SlimLock { get; }
        [EditorBrowsable(EditorBrowsableState.Never)]
        SlimLockState Enter(SlimLockState state, TimeSpan timeout);
        [EditorBrowsable(EditorBrowsableState.Never)]
        void Exit(SlimLockState state);
        SlimLockHelper Lock(SlimLockState initialState);
    }
}
