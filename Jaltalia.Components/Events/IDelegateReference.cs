using System;

namespace Jaltalia.Events
{
    /// <typeparam name="TDelegate">The type of delegate the target is converted to.</typeparam>
    public interface IDelegateReference<out TDelegate> where TDelegate : Delegate
    {
        /// <summary>
        /// Target is the delegate the reference resolves to.
        /// </summary>
        TDelegate Target { get; }
    }
}
