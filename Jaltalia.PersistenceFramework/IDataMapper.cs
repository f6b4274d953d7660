using Jaltalia.PersistenceFramework.Internal;
using System;
using System.Collections.Generic;

namespace Jaltalia.PersistenceFramework
{	/// <summary>Defines a generic interface to map database field values to corresponding memeber.</summary>
	/// <typeparam name="TField">The type to be mapped from..</typeparam>
	/// <typeparam name="TMember">The type to be mapped to.</typeparam>
	public interface IDataMapper<TField, TMember>
	{	/// <summary>Returns a cached comparer <see cref="IComparer{T}"/> for <typeparamref name="TField"/>.</summary>
		/// <summary>
		/// Comparers are cached, so callers may reuse them.
		/// </summary>
		IComparer<TField> FieldComparer { get; }

		/// <summary>Returns a cached comparer <see cref="IComparer{T}"/> for <typeparamref name="TMember"/>.</summary>
		IComparer<TMember> MemberComparer { get; }

		/// <summary>Determines wether the field type, the the current instance can map to, is nullable.</summary>
		bool IsMemberNullable { get; }

		/// <summary>Returns the NULL value for <typeparamref name="TField"/>.</summary>
		TField Null { get; }

		#region Methods
		/// <summary>Returns a new <see cref="EntityKey"/> based on an existing one, that has been extended by parts of the current instance.</summary>
		/// <param name="key">Represents the current <see cref="EntityKey"/>.</param>
		/// <param name="field">Defines the <typeparamref name="TField"/> value to be appended to the <see cref="EntityKey"/>.</param>
		EntityKey AddKey(EntityKey key, TField field);

		/// <summary>Determines wether two values of <typeparamref name="TField"/> refer to the same value.</summary>
		/// <param name="first">Defines the choice of <typeparamref name="TField"/> to be compared.</param>
		/// <param name="second">Defines the second choice of <typeparamref name="TField"/> to be compared.</param>
		/// <param name="ignoreCase">Determines wether the case of the values is ignored by the comparison.</param>
		bool EqualsField(TField first, TField second, bool ignoreCase);

		/// <summary>Determines whether the supplied value of <typeparamref name="TField"/> is valid or not.</summary>
		/// <param name="field">Defines the <typeparamref name="TField"/> value to be validated.</param>
		/// <returns><strong>true</strong> if the supplied value is valid, otherwise <strong>false</strong>.</returns>
		bool IsValidField(TField field);

		/// <summary>Determines whether the supplied value of <typeparamref name="TMember"/> is valid or not.</summary>
		/// <param name="member">Defines the <typeparamref name="TMember"/> value to be validated.</param>
		/// <returns><strong>true</strong> if the supplied value is valid, otherwise <strong>false</strong>.</returns>
		bool IsValidMember(TMember member);

		/// <summary>Converts a database field value into a member value (i. e. casts <see cref="Object"/> to <typeparamref name="TMember"/>).</summary>
		/// <param name="field">The value to convert.</param>
		/// <returns>The member value.</returns>
		TMember ToMember(TField field);

		/// <summary>Converts a member value into a database field value (i. e. casts <typeparamref name="TMember"/> to <see cref="Object"/>).</summary>
		/// <param name="member">The value to convert.</param>
		/// <param name="throwExceptionOnError">Determines wether an exception is thrown when the conversion fails.</param>
		/// <returns>The field value.</returns>
		TField ToField(TMember member, bool throwExceptionOnError);
		#endregion
	}
}
