/*
 * Wraps a mapper for a non-nullable member so the same field type can hold a null member. Null is
 * handled here in both directions, and every other call is forwarded to RealMapper. Subclasses
 * pass RealMapper in and read it back to reach features of the wrapped mapper.
 */
namespace Jaltalia.PersistenceFramework.Internal
{
	using System.Collections.Generic;

	internal abstract class NullableMapperProxyBase<TField, TMember> : IDataMapper<TField, TMember?>
		where TMember : struct
	{
		protected NullableMapperProxyBase(IDataMapper<TField, TMember> realMapper)
		{
			this.RealMapper = realMapper;
		}

		internal IDataMapper<TField, TMember> RealMapper { get; }

		IComparer<TField> IDataMapper<TField, TMember?>.FieldComparer => this.RealMapper.FieldComparer;

		/// <summary>
		/// Members are compared here, not by the wrapped comparer, because an IComparer of TMember
		/// cannot take a null TMember?. The default nullable comparer orders null first.
		/// </summary>
		IComparer<TMember?> IDataMapper<TField, TMember?>.MemberComparer => Comparer<TMember?>.Default;

		bool IDataMapper<TField, TMember?>.IsMemberNullable => true;

		TField IDataMapper<TField, TMember?>.Null => default;

		EntityKey IDataMapper<TField, TMember?>.AddKey(EntityKey key, TField field)
		{
			// Null fields are forwarded unchanged, so whether they yield a key depends on the
			// wrapped mapper.
			return this.RealMapper.AddKey(key, field);
		}

		bool IDataMapper<TField, TMember?>.EqualsField(TField first, TField second, bool ignoreCase)
		{
			return this.RealMapper.EqualsField(first, second, ignoreCase);
		}

		bool IDataMapper<TField, TMember?>.IsValidField(TField field)
		{
			// When TField is a non-nullable value type, this null test is always false, and
			// RealMapper checks every field.
			return field == null || this.RealMapper.IsValidField(field);
		}

		bool IDataMapper<TField, TMember?>.IsValidMember(TMember? member)
		{
			return member == null || this.RealMapper.IsValidMember(member.Value);
		}

		TField IDataMapper<TField, TMember?>.ToField(TMember? member, bool throwExceptionOnError)
		{
			return member == null ? default : this.RealMapper.ToField(member.Value, throwExceptionOnError);
		}

		TMember? IDataMapper<TField, TMember?>.ToMember(TField field)
		{
			return field == null ? default(TMember?) : this.RealMapper.ToMember(field);
		}
	}
}
