/*
 * Does-nothing trigger: Execute has no effect, StateChanged handlers are discarded and IsExecuting
 * always returns false.
 */
namespace Jaltalia.Gui.Internal
{
    using System;

    internal sealed class ReadOnlyTriggerDefault : IReadOnlyTrigger
    {
        public void Execute()
        {
        }

        public event EventHandler StateChanged
        {
            add { }
            remove { }
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        public bool IsExecuting => false;
    }
}
