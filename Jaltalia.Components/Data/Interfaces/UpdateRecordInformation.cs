/*
 * The immutable identity of one changed record: table, change kind and key strings, with null
 * inputs replaced by empty values. Equality needs the same table and kind, and keys with equal
 * counts whose elements all appear in the other, in any order. The hash XORs every part, so it
 * does not depend on key order. ToString writes the table, the keys joined by |, then the kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Jaltalia.Data.Interfaces
{
    public sealed class UpdateRecordInformation : IEquatable<UpdateRecordInformation>
    {
        public UpdateRecordInformation(IEnumerable<string> key, TableIdentifier table, UpdateKind updateKind)
        {
            Key = key ?? Array.Empty<string>();
            Table = table ?? TableIdentifier.Empty;
            UpdateKind = updateKind;
        }

        public IEnumerable<string> Key { get; }

        public TableIdentifier Table { get; }

        public UpdateKind UpdateKind { get; }

        public override bool Equals(object obj)
        {
            return Equals(obj as UpdateRecordInformation);
        }

        public bool Equals(UpdateRecordInformation other)
        {
            return !(other is null) && Table == other.Table
                && UpdateKind == other.UpdateKind
                && Key.Count() == other.Key.Count() && !Key.Except(other.Key).Any();
        }

        public static bool operator ==(UpdateRecordInformation left, UpdateRecordInformation right)
        {
            // With a null left operand the result is true only if the right is also null.
            return !(left is null) ? left.Equals(right) : right is null;
        }

        public static bool operator !=(UpdateRecordInformation left, UpdateRecordInformation right)
        {
            return !(left == right);
        }

        public override int GetHashCode()
        {
            // XOR is order-independent, which keeps the hash consistent with the order-free key
            // comparison.
            var code = UpdateKind.GetHashCode() ^ Table.GetHashCode();
            foreach (var item in Key)
            {
                code ^= item.GetHashCode();
            }
            return code;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // The table is appended through its ToString, which gives its Identifier.
            sb.Append(Table).Append(": ");
            var first = true;
            foreach (var item in Key)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    sb.Append('|');
                }
                sb.Append(item);
            }
            sb.Append(" - ").Append(UpdateKind);
            return sb.ToString();
        }

        /// <summary>
        /// A shared instance with no key, the empty table and Insert as its kind.
        /// </summary>
        public static UpdateRecordInformation Empty { get; } = new UpdateRecordInformation(Enumerable.Empty<string>(), TableIdentifier.Empty, UpdateKind.Insert);
    }
}
