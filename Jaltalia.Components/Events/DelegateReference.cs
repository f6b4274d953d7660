/*
 * Holds a delegate either strongly or weakly, so a subscriber object can be collected while still
 * registered. In weak mode only the target object is held, through a WeakReference, together with
 * the MethodInfo. Target then builds a new delegate on every read and gives null once the target
 * has been collected.
 */
using System;
using System.Reflection;

namespace Jaltalia.Events
{
    public sealed class DelegateReference<TDelegate> : IDelegateReference<TDelegate> where TDelegate : Delegate
    {
        private readonly TDelegate strongReference;
        private readonly WeakReference weakReference;
        private readonly MethodInfo methodInfo;

        public DelegateReference(TDelegate target, bool keepReferenceAlive)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            if (keepReferenceAlive)
            {
                strongReference = target;
            }
            else
            {
                weakReference = new WeakReference(target.Target);
                methodInfo = target.Method;
            }
        }

        public TDelegate Target => strongReference ?? SafeGetDelegate();

        private TDelegate SafeGetDelegate()
        {
            // Static methods have no target, so they are rebuilt with a null target and stay
            // available in weak mode.
            if (methodInfo.IsStatic)
            {
                return Delegate.CreateDelegate(typeof(TDelegate), null, methodInfo) as TDelegate;
            }

            object target = weakReference?.Target;
            return (target != null)
                       ? (Delegate.CreateDelegate(typeof(TDelegate), target, methodInfo) as TDelegate)
                       : null;
        }
    }
}
