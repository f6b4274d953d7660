using System;

namespace Jaltalia.Gui {
    /// <summary>
    /// When an instance of this class is created, the waiting cursor
    /// is shown, when it is destroyed, the default cursor is shown.
    /// Can safely be used in nested scopes - only the outermost instance will
    /// do anything.
    /// </summary>
    public sealed class WaitCursorOperation : IDisposable {
        /// <summary>
        /// Only the thread that called Initialize changes the cursor. Other threads and calls made
        /// before Initialize get the shared do-nothing instance.
        /// </summary>
        public static WaitCursorOperation Create(object container = null) {
            if (cursorManager == null)
                return defaultOperation;

            if (Environment.CurrentManagedThreadId == mainThreadId)
                return new WaitCursorOperation(true, container);

            return defaultOperation;
        }

        /// <summary>
        /// canDispose is false, so disposing this shared instance never touches the counter.
        /// </summary>
        private static readonly WaitCursorOperation defaultOperation = new WaitCursorOperation(false, null);

        private static ICursorManager cursorManager;
        public static void Initialize(ICursorManager cursorManager) {
            WaitCursorOperation.cursorManager = cursorManager ?? throw new ArgumentNullException(nameof(cursorManager));
            mainThreadId = Environment.CurrentManagedThreadId;
        }

        private static int instanceCount;
        private static int mainThreadId;
        private readonly object container;
        private bool canDispose;

        /// <summary>ctor</summary>
        private WaitCursorOperation(bool canDispose, object container) {
            this.canDispose = canDispose;
            if (canDispose) {
                // instanceCount is only changed on the main thread, so a plain increment is used.
                // Only the outermost operation records the container.
                if (++instanceCount == 1) { // if this is the first operation using this class
                    cursorManager?.SetWaitCursor(container);
                    this.container = container;
                }
            }
        }

        #region IDisposable Members
        /// <summary>Destroy this instance - will set the normal mouse cursor when the outermost instance is destroyed</summary>
        public void Dispose() {
            if (canDispose) {
                if (--instanceCount == 0) { // if this is the last operation using this class
                    cursorManager?.SetOriginalCursor(container);
                }
            }
            // A second Dispose call must not decrement the counter again.
            canDispose = false;  // disallow multible disposal
        }
        #endregion
    }
}
