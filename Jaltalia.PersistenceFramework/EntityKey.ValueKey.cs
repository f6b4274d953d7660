/*
 * Wraps a single value-type key part, optionally chained to a parent key. It compares, re-links
 * onto another key chain and detaches from its parent. Equality comes from the default
 * EqualityComparer for T, which is passed to the base class.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Jaltalia.PersistenceFramework
{
    public abstract partial class EntityKey : IEnumerable<EntityKey>, IEquatable<EntityKey>, IComparable, IComparable<EntityKey>, IXmlSerializable
    {
        private sealed class ValueKey<T>
            : EntityKeyBase<T> where T : struct, IComparable
        {
            internal ValueKey(T key, EntityKey parent)
                : base(key, parent, EqualityComparer<T>.Default)
            {
            }

            internal sealed override int InternalCompare(EntityKey other)
            {
                // The cast throws InvalidCastException unless other is a ValueKey of the same T,
                // so only matching key types may be compared.
                return Comparer<T>.Default.Compare(key, ((ValueKey<T>)(object)other).key);
            }

            internal sealed override EntityKey ConcatTo(EntityKey first)
            {
                if (first != null)
                {
                    // Rebuilds the parent chain onto first, then appends this value; if
                    // ConcatParentTo yields null, the whole result is null.
                    return ConcatParentTo(first)?.Add<T>(key);
                }
                return this;
            }

            internal sealed override EntityKey InternalGetValueAsKey()
            {
                // A key that has a parent is copied without it, so the result is always a
                // parentless single-value key; a root key returns itself.
                if (parent != null)
                    return new ValueKey<T>(key, null);
                else
                    return this;
            }
        }
    }
}
