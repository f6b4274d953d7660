/*
 * Wraps a single value of T in a reference object that raises PropertyChanged whenever Value is
 * assigned and compares by the wrapped value, so wrappers with equal contents are equal and hash
 * alike.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Jaltalia.Collections.Generic
{
    public sealed class PrimitiveWrapper<T> : IEquatable<PrimitiveWrapper<T>>, INotifyPropertyChanged
    {
        private T primitiveValue;
        #region Public Properties

        public T Value
        {
            get => this.primitiveValue;
            set
            {
                this.primitiveValue = value;
                // Fires on every set, even when the value is unchanged.
                this.FirePropertyChanged(nameof(this.Value));
            }
        }
        #endregion

        #region Events

        public event PropertyChangedEventHandler? PropertyChanged;
        #endregion

        #region Private Methods

        /// <summary>
        /// CallerMemberName supplies the caller's name when no argument is passed; Value passes its
        /// own name explicitly.
        /// </summary>
        void FirePropertyChanged([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public PrimitiveWrapper(T value)
        {
            // Writes the field directly, so construction raises no PropertyChanged.
            this.primitiveValue = value;
        }

        public override bool Equals(object? obj)
        {
            // A non-wrapper or a wrapper of another T becomes null through the as cast and
            // compares unequal.
            return this.Equals(obj as PrimitiveWrapper<T>);
        }

        public bool Equals(PrimitiveWrapper<T>? other)
        {
            // A wrapper holding null equals any other wrapper holding null.
            return other != null && EqualityComparer<T>.Default.Equals(this.primitiveValue, other.primitiveValue);
        }

        public override int GetHashCode()
        {
            // A null value hashes to 0, matching the null-equals-null rule in Equals.
            return this.primitiveValue?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            // A null value shows the type name.
            return this.primitiveValue?.ToString() ?? base.ToString();
        }
        #endregion
    }
}
