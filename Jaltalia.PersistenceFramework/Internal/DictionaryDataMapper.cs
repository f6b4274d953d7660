/*
 * Base for mappers that look members up in a field-to-member table, adding a key-building step on
 * top of DictionaryDataMapperBase.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
	using System;
	using System.Collections.Generic;

	using Jaltalia.Mapping.Internal;

	internal abstract class DictionaryDataMapper<TField, TEnum> : DictionaryDataMapperBase<TField, TEnum>
		where TEnum : struct, IComparable
	{
		internal DictionaryDataMapper()
		{
		}

		internal DictionaryDataMapper(IEqualityComparer<TField> fieldEqualityComparer, IComparer<TField> fieldComparer)
			: base(fieldEqualityComparer, fieldComparer)
		{
		}

		#region " DictionaryDataMapper<TField, TEnum> Members "

		/// <summary>
		/// An invalid field adds nothing and yields null instead of a key. For a valid field, the
		/// mapped member, not the raw field, goes to EntityKey.CreateOrAdd.
		/// </summary>
		public EntityKey AddKey(EntityKey key, TField field)
		{
			if (!this.IsValidField(field)) { return null; }
			return EntityKey.CreateOrAdd(key, this.ToMember(field));
		}

		#endregion
	}
}
