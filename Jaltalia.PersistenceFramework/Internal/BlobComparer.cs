/*
 * BlobComparer orders and equates Blob values by their raw bytes first and their member values
 * second, choosing a member comparer for TMember once per closed type by reflection. Comparison
 * runs in a fixed sequence: reference or null identity of the byte arrays, then array length, then
 * byte-by-byte, and only then the members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jaltalia.Collections.Generic;
using Jaltalia.Reflection;

namespace Jaltalia.PersistenceFramework.Internal {
	internal sealed class BlobComparer<TMember> : IComparer<Blob> {
		/// <summary>
		/// If TMember implements IComparable&lt;TMember&gt; or IComparable, the standard
		/// Comparer&lt;TMember&gt;.Default is used. Otherwise the static Default property of
		/// ReferenceComparer&lt;TMember&gt; is read by name through reflection.
		/// </summary>
		private BlobComparer() =>
			MemberComparer = typeof(IComparable<TMember>).IsAssignableFrom(typeof(TMember)) || typeof(IComparable).IsAssignableFrom(typeof(TMember)) ? Comparer<TMember>.Default :
				typeof(ReferenceComparer<>).MakeGenericType(typeof(TMember)).GetPropertyValue<IComparer<TMember>>(nameof(Default));

		internal static BlobComparer<TMember> Default { get; } = new BlobComparer<TMember>();

		internal IComparer<TMember> MemberComparer { get; }

		/// <summary>
		/// When == holds for the two UnderlyingData arrays (same array, or both null), the result
		/// is true without looking at MemberValue. Otherwise both arrays must be non-null, equal in
		/// length and equal element by element, and the members must then match.
		/// </summary>
		internal bool Equals(Blob first, Blob second) =>
			first.UnderlyingData == second.UnderlyingData || (first.UnderlyingData != null && second.UnderlyingData != null && first.UnderlyingData.Length == second.UnderlyingData.Length &&
			Enumerable.Range(0, first.UnderlyingData.Length).All(index => first.UnderlyingData[index] == second.UnderlyingData[index]) &&
			((first.MemberValue == second.MemberValue) || (MemberComparer.Compare((TMember)first.MemberValue, (TMember)second.MemberValue) == 0)));

		int IComparer<Blob>.Compare(Blob first, Blob second) {
			if (first.UnderlyingData == second.UnderlyingData) {
				return 0;
			}
			// Null data sorts before any array, including an empty one.
			if (first.UnderlyingData == null) {
				return -1;
			}
			if (second.UnderlyingData == null) {
				return 1;
			}
			// A shorter array orders first regardless of content, so [5] precedes [1, 2] because
			// length 1 is less than 2.
			var comparisonResult = Comparer<int>.Default.Compare(first.UnderlyingData.Length, second.UnderlyingData.Length);
			if (comparisonResult != 0) {
				return comparisonResult;
			}
			// Equal lengths fall through to a byte scan, so [1, 2] versus [1, 3] returns a
			// negative result at index 1.
			for (var index = 0; index < first.UnderlyingData.Length; index++) {
				comparisonResult = Comparer<byte>.Default.Compare(first.UnderlyingData[index], second.UnderlyingData[index]);
				if (comparisonResult != 0) {
					return comparisonResult;
				}
			}
			return first.MemberValue == second.MemberValue ? 0 : MemberComparer.Compare((TMember)first.MemberValue, (TMember)second.MemberValue);
		}
	}
}
