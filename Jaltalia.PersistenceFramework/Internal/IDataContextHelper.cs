/*
 * Per-entity-type helper that extends query metadata with a discriminator, a pseudo-deleted
 * column, a tenant field and the table cache. It creates, looks up, materializes and lists
 * entities in a data context, and copies properties to and from other objects. EntityHelper gets
 * one per type and matches it by TableIdentifier. It then calls CreateEntity with a key built from
 * PrimaryKeyFields and fills the other writable fields.
 */
using Jaltalia.Data;
using Jaltalia.Data.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.PersistenceFramework.Internal
{	/// <summary>Defines the interface for the basic query helper that gives identification of physical, calculated or transient members.</summary>
	internal interface IDataContextHelper : IQueryHelper
	{
		#region Properties
		IDiscriminator? Discriminator { get; }
		/// <summary>
		/// Null when the type has no pseudo-deleted column info.
		/// </summary>
		PseudoDeletedColumnInfo? DeletedColumnInfo { get; }
		ITableCache TableCache { get; }
		ITenantFieldInfo? TenantField { get; }
		#endregion

		#region Methods
		bool CanJoin(DatabaseDetails databaseDetails);

		/// <summary>
		/// Exclusions in the overloads are member names as strings, unlike ICopyHelper.Copy, which
		/// takes PropertyInfo exclusions.
		/// </summary>
		void CopyPropertiesFrom<TSource>(IBusinessEntity entity, TSource source, CopyPropertiesOptions options);

		void CopyPropertiesFrom<TSource>(IBusinessEntity entity, TSource source, CopyPropertiesOptions options, ICollection<string> exclusions);

		void CopyPropertiesTo<TTarget>(IBusinessEntity entity, TTarget target, CopyPropertiesOptions options);

		void CopyPropertiesTo<TTarget>(IBusinessEntity entity, TTarget target, CopyPropertiesOptions options, ICollection<string> exclusions);

		/// <summary>
		/// EntityHelper adds one key part per primary key field in PrimaryKeyFields order. It
		/// throws before this call if any part is null or empty, so the key here has every part
		/// filled.
		/// </summary>
		IBusinessEntity CreateEntity(EntityKey key, DataContext context);

		IMockQuery CreateMockQuery(IEnumerable<IFieldInfo> keyFields, EntityKey key);

		/// <summary>Allows other types to fill in the meta data for the current query helper.</summary>
		IDataContextHelper EnsureMetadataLoaded();

		/// <summary>
		/// Returns null when no aggregate node matches the given type.
		/// </summary>
		AggregateTreeNode? FindAggregateNode(Type aggregated);

		IList GetAll(DataContextBase context);

		/// <summary>
		/// keyParts are the raw key values; bypassCache lets the caller skip the cache.
		/// </summary>
		IBusinessEntity? GetEntity(Object[] keyParts, DataContextBase context, bool bypassCache);

		string GetIdentifier(bool includeDatabaseName);

		IList? GetList(EntityKey key, DataContextBase context, params IMemberInfo[] keyFields);

		/// <summary>
		/// Builds an entity from a sequence of field values that may be null, optionally under an
		/// aggregate root.
		/// </summary>
		IBusinessEntity MaterializeEntity(DataContextBase context, IEnumerable<String?> fieldValues, IAggregateRoot? aggregateRoot);

		IMemberInfo? ResolveMember(string memberName);

		/// <summary>
		/// When this returns true, entity is not null.
		/// </summary>
		bool TryGetEntity(Object[] keyParts, DataContextBase context, bool bypassCache, [MaybeNullWhen(false), NotNullWhen(true)] out IBusinessEntity entity);
		/// <summary>
		/// Looks up an existing entity's counterpart in the given context; result is not null when
		/// this returns true.
		/// </summary>
		bool TryGetEntity(IBusinessEntity entity, DataContextBase context, [MaybeNullWhen(false), NotNullWhen(true)] out IBusinessEntity result);

		/// <summary>
		/// Returns the controllers affected by invalidating the given keys.
		/// </summary>
		IEnumerable<IContextAwareController> Invalidate(IList<EntityKey> keys, IList<IMemberInfo> keyFields);
		#endregion
	}
}
