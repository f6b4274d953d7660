/*
 * Maps a value-type member T onto a nullable T field, with one shared instance per T. A null field
 * means that no value is stored, and it reads as default(T), for example 0 for int.
 */
using System;
using System.Collections.Generic;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal sealed class ValueMapper<T> : IDataMapper<T?, T>
        where T : struct, IComparable, IComparable<T>, IEquatable<T>
    {
        internal static ValueMapper<T> Default { get; } = new ValueMapper<T>();

        private ValueMapper()
        {
        }

        T? IDataMapper<T?, T>.ToField(T member, bool throwExceptionOnError)
        {
            return member;
        }

        T IDataMapper<T?, T>.ToMember(T? field)
        {
            return field.GetValueOrDefault();
        }

        T? IDataMapper<T?, T>.Null
        {
            get { return null; }
        }

        IComparer<T?> IDataMapper<T?, T>.FieldComparer
        {
            get { return Comparer<T?>.Default; }
        }

        IComparer<T> IDataMapper<T?, T>.MemberComparer
        {
            get { return Comparer<T>.Default; }
        }

        EntityKey IDataMapper<T?, T>.AddKey(EntityKey key, T? field)
        {
            // A null field contributes no key: null is returned instead of the key passed in.
            if (field.HasValue)
            {
                return EntityKey.CreateOrAdd<T>(key, field.Value);
            }

            return null;
        }

        bool IDataMapper<T?, T>.EqualsField(T? first, T? second, bool ignoreCase)
        {
            return Nullable.Equals(first, second);
        }

        bool IDataMapper<T?, T>.IsValidField(T? field)
        {
            // Null fails, so parsed nulls are rejected where IsValidField is checked.
            return field.HasValue;
        }

        bool IDataMapper<T?, T>.IsValidMember(T member)
        {
            return true;
        }


        /// <summary>
        /// Member values are never null; DataMemberInfo passes this to its base constructor.
        /// </summary>
        bool IDataMapper<T?, T>.IsMemberNullable
        {
            get { return false; }
        }
    }
}
