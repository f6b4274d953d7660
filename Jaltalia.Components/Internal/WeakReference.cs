/*
 * Wraps System.WeakReference in a struct whose hash code is captured from the target at
 * construction, while equality compares the live targets by reference. The hash therefore stays
 * stable after collection, but two references whose targets are gone, or Empty, compare equal.
 */
using System;

namespace Jaltalia.Internal
{
    public readonly struct WeakReference<T> : IEquatable<WeakReference<T>> where T : class
    {
        private readonly System.WeakReference<T> weakReference;
        /// <summary>
        /// A null target gives 0.
        /// </summary>
        private readonly int hashCode;
        /// <summary>
        /// Never assigned, so it is the default struct with a null inner reference.
        /// </summary>
        public static WeakReference<T> Empty { get; }

        public WeakReference(T target)
        {
            this.weakReference = new System.WeakReference<T>(target);
            this.hashCode = target?.GetHashCode() ?? 0;
        }

        public T Target
        {
            get
            {
                T target = default;
                // The null-conditional covers default instances such as Empty, and target stays
                // null when the object is collected.
                _ = this.weakReference?.TryGetTarget(out target);
                return target;
            }
        }

        public bool IsAlive => this.Target != null;

        public bool Equals(WeakReference<T> other)
        {
            // Equal references normally share a hash code, since it comes from the same target.
            return object.ReferenceEquals(this.Target, other.Target);
        }

        public override bool Equals(object obj)
        {
            return obj is WeakReference<T> wr && this.Equals(wr);
        }

        public override int GetHashCode()
        {
            return hashCode;
        }

        public static bool operator ==(WeakReference<T> left, WeakReference<T> right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(WeakReference<T> left, WeakReference<T> right)
        {
            return !(left == right);
        }

        public override string ToString()
        {
            // Shows the live target, or the type name once the target is gone.
            return $"{nameof(WeakReference)}<{(object)this.Target ?? typeof(T)}>";
        }
    }
}
