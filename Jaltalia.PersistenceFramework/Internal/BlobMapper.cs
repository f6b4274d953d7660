/*
 * BlobMapper is the base for Blob mappers, routing both field and member comparison through the
 * single shared BlobComparer<TMember>.Default and reading members straight from Blob.MemberValue.
 */
using System;
using System.Collections.Generic;

namespace Jaltalia.PersistenceFramework.Internal {
	internal abstract class BlobMapper<TMember> : IBlobMapper<TMember> {
		public IComparer<Blob> FieldComparer => BlobComparer<TMember>.Default;

		public IComparer<TMember> MemberComparer => BlobComparer<TMember>.Default.MemberComparer;
		
		public bool IsMemberNullable => true;
		
		/// <summary>
		/// The default Blob stands for null, which matches IsMemberNullable being true.
		/// </summary>
		public Blob Null => default;

		public EntityKey AddKey(EntityKey key, Blob field) => throw ExceptionBuilder.NotSupported();

		/// <summary>
		/// ignoreCase has no effect, because blobs are compared as bytes plus member values.
		/// </summary>
		public bool EqualsField(Blob first, Blob second, bool ignoreCase) => BlobComparer<TMember>.Default.Equals(first, second);

		public virtual bool IsValidField(Blob field) => true;

		public virtual bool IsValidMember(TMember member) => true;

		public abstract Blob ToField(TMember member, bool throwExceptionOnError);

		public virtual TMember GetMemberValue(byte[] underlyingData) => default;

		/// <summary>
		/// The cast fails if MemberValue holds another type.
		/// </summary>
		public virtual TMember ToMember(Blob field) => (TMember)field.MemberValue;
	}
}
