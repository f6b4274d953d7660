/*
 * Serves as the reply type for procedures, so they share the generic result path with functions.
 * The private constructor leaves Value as the only instance, and any two non-null instances
 * compare equal with hash code 0.
 */
using System;

namespace Jaltalia.Messaging.Internal
{
    public sealed class VoidResult : IEquatable<VoidResult>
    {
        private VoidResult()
        {
        }

        public static VoidResult Value { get; } = new VoidResult();

        public bool Equals(VoidResult other) => other != null;

        public override bool Equals(object? obj) => Equals(obj as VoidResult);

        public override int GetHashCode() => 0;

        public override string ToString() => "void";
    }
}
