/*
 * Describes an entity type's key as an ordered set of data members and uses it to build, read,
 * apply and compare entity keys. A definition is created from field names, from resolved members,
 * or as the shared empty definition. Field names are resolved to members lazily, and most methods
 * call GetKeyInfos first when that has not happened yet. Row lists are loaded and invalidated
 * through an IndexCache that is fetched from TableCache on first use and reused after that.
 * Equality and hashing compare the resolved member instances by reference, and the hash is
 * computed once and then kept.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Jaltalia.Data;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;

namespace Jaltalia.PersistenceFramework.Internal
{
	[DebuggerTypeProxy(typeof(Diagnostics.KeyDefDebugView<>))]
	[DebuggerDisplay("key = {DebuggerDisplay} {TableIdentifier}")]
	public abstract class KeyDefinition<TData> : IEnumerable<DataMemberInfoBase<TData>>, IEquatable<KeyDefinition<TData>>
		where TData : class, new()
	{
		private sealed class EmptyKeyDefinition : KeyDefinition<TData> { }
		private static EmptyKeyDefinition emptyKeyDefinition;

		private readonly IList<string> keyFieldNames;
		private DataMemberInfoBase<TData>[] keyInfos;
		private readonly bool isPrimaryKey;

		private int? hashCode;

		private IndexCache<TData> indexCache;

		private KeyDefinition() : this(false)
		{
			// The empty definition has no members and is not primary, so Length is 0 and
			// key-building methods return EntityKey.Any.
			this.keyInfos = Array.Empty<DataMemberInfoBase<TData>>();
			this.keyFieldNames = Array.Empty<string>();
		}

		private KeyDefinition(bool isPrimaryKey)
		{
			this.isPrimaryKey = isPrimaryKey;
		}

		internal KeyDefinition(IList<string> keyFieldNames) : this(true)
		{
			// Only the names are stored here; keyInfos stays null until GetKeyInfos resolves them.
			this.keyFieldNames = Check.Argument(keyFieldNames, nameof(keyFieldNames));
		}

		internal KeyDefinition(DataMemberInfoBase<TData>[] keyInfos, bool isPrimaryKey) : this(isPrimaryKey)
		{
			Check.ArgumentList(keyInfos, nameof(keyInfos));

			this.keyInfos = keyInfos;
			this.keyFieldNames = keyInfos.Select(info => info.DbFieldName).ToArray();
		}

		public DataMemberInfoBase<TData> this[int index]
		{
			get
			{
				// An empty definition returns null for any index, including negative ones.
				if(Length == 0)
					return null;
				if(index < 0 || index >= keyInfos.Length) 
					throw ExceptionBuilder.IndexOutOfRange(index);
				return keyInfos[index];
			}
		}

		internal static KeyDefinition<TData> Empty => LazyInitializer.EnsureInitialized(ref emptyKeyDefinition);

		public int Length
		{
			get
			{
				if(null == keyInfos && !GetKeyInfos())
					return 0;
				return keyInfos.Length;
			}
		}

		public bool IsPrimary => indexCache == null ? isPrimaryKey : indexCache.IsPrimary;

		public virtual bool IsUnique
		{
			get => IsPrimary;
			internal set { }
		}

		internal IndexCache<TData> IndexCache
		{
			get
			{
				if(null == indexCache) {
					// Metadata is loaded and key members are resolved before TableCache.GetCache
					// receives this definition. CompareExchange keeps the first cache stored, so
					// racing threads all return the same one.
					PersistenceInfo<TData>.EnsureMetadataLoaded();
					if(keyInfos == null)
						GetKeyInfos();
					Interlocked.CompareExchange(ref indexCache, TableCache<TData>.GetCache(this), null);
				}
				return indexCache;
			}
		}

		internal bool HasCache => !(indexCache == null);

		internal bool IsReadOnly
		{
			get
			{
				// The key counts as read-only if any one member is read-only, and also when it has
				// no members.
				if(Length > 0) return keyInfos.Any(keyInfo => keyInfo.IsReadOnly);
				return true;
			}
		}

		private void CheckKeyLength(EntityKey key)
		{
			Check.Key(key);
			if(Length != key.Length)
				throw new ArgumentException(InternalErrors.EntityKeyLengthMismatch.FormatWith(key, TypeDisplayHelper.GetShortTypeName(typeof(TData))));
		}

		internal bool Contains(DataMemberInfoBase<TData> memberInfo)
		{
			// A null member or an empty key counts as contained, so callers treat either case as
			// matching any member.
			return memberInfo == null ||
				   Length == 0 ||
				   (keyInfos != null || GetKeyInfos()) && Array.Exists(keyInfos, info => info == memberInfo);
		}

		internal bool Contains(IMemberInfo memberInfo)
		{
			if(memberInfo != null)
				return memberInfo is DataMemberInfoBase<TData> info && Contains(info);
			return true;
		}

		internal EntityKey CreateKey(IList<object> keyParts, ITenantInfo tenantInfo)
		{
			if(Length == 0)
				return EntityKey.Any;
			// Without a tenant, the current one from TenantManager is used, and a throwaway TData
			// instance receives the parts.
			return SetAndReviseKey(new TData(), keyParts, tenantInfo ?? TenantManager.CurrentTenantInfo);
		}

		internal QueryObjectsParameter CreateQueryParameter(TData data, bool includeSetupParameters = false)
		{
			if(null == keyInfos && !GetKeyInfos())
				throw ExceptionBuilder.InvalidOperation();

			var parameters = new QueryObjectsParameter
			{
				TableIdentifier = TableCache<TData>.Instance.Identifier,
				MetadataOption = PersistenceInfo<TData>.HasMetadata ? MetadataOption.ExcludeMetadata : MetadataOption.IncludeMetadata
			};
			// Key values are added only when asked for or when the type is not set up yet. A null
			// key value throws, naming the field.
			if(includeSetupParameters || !PersistenceInfo<TData>.IsSetup)
				foreach(var keyInfo in keyInfos) {
					var dbValue = keyInfo.GetDbValue(data);
					if(dbValue == null)
						throw ExceptionBuilder.ArgumentNull(keyInfo.DbFieldName, InternalErrors.KeyFieldIsNull, keyInfo.DisplayName);
					parameters.Add(keyInfo.DbFieldName, dbValue);
				}
			return parameters;
		}

		internal void DropCache()
		{
			indexCache = null;
		}

		private bool GetKeyInfos()
		{
			// Returns false only when there are no names. When the names are present, it returns
			// true even if another thread published its array first, because CompareExchange keeps
			// the first array.
			if(keyFieldNames.IsNullOrEmpty()) return false;
			var keyInfosCandidate = keyFieldNames.Select(PersistenceInfo<TData>.GetMemberInfoForField).ToArray();
			Interlocked.CompareExchange(ref keyInfos, keyInfosCandidate, null);
			return true;
		}

		internal EntityKey GetKey(TData data)
		{
			if((null == keyInfos && !GetKeyInfos()) || null == data) return null;
			// Each member folds its value into the key built so far. A null from AddKey stops the
			// loop, and GetKey then returns null.
			if(Length == 0) return EntityKey.Any;
			EntityKey key = null;
			foreach(var keyInfo in keyInfos)
				if(null == (key = keyInfo.AddKey(key, data)))
					break;
			return key;
		}

		internal RowListManager<TData> LoadRowList(EntityKey key, bool newList, bool mustRefresh, DataContextBase context)
		{
			if(key == null) return null;
			CheckKeyLength(key);
			// A new list is never requested for a view type.
			return IndexCache.LoadRowList(key, (newList && !PersistenceInfo<TData>.IsView), mustRefresh, context);
		}

		internal IList<RowListManager<TData>> LoadRowLists(IList<EntityKey> keys, bool newList, bool mustRefresh, DataContextBase context, bool isBulkLoading)
		{
			if(keys == null)
				return null;
			foreach(var key in keys)
				CheckKeyLength(key);
			return IndexCache.LoadRowLists(keys, (newList && !PersistenceInfo<TData>.IsView), mustRefresh, context, null, isBulkLoading);
		}

		internal IEnumerable<IContextAwareController> InvalidateRowList(IList<EntityKey> keys)
		{
			// A null key list invalidates nothing and yields an empty sequence.
			return null != keys ? IndexCache.InvalidateRowList(keys) : Array.Empty<IContextAwareController>();
		}

		internal bool Matches(TData first, TData second, bool ignoreCase)
		{
			if(null == keyInfos && !GetKeyInfos())
				return false;
			// Compares member by member and stops at the first difference. An unresolvable key
			// never matches.
			foreach(var keyInfo in keyInfos)
				if(!keyInfo.EqualsValue(first, second, ignoreCase))
					return false;
			return true;
		}

		internal void SetKey(TData data, EntityKey key) // does not set tenant key value
		{
			if((null == keyInfos && !GetKeyInfos()) || null == data || Length == 0) return;

			int i;
			// A null key resets only the last non-tenant member to its default. For a key (tenant,
			// number), only number is reset.
			if(null == key)
				keyInfos?.LastOrDefault(field => !(field is ITenantFieldInfo))?.SetDefault(data);
			else {
				CheckKeyLength(key);
				i = 0;
				// CheckKeyLength ensures the key has exactly one value per member, so i stays in
				// range.
				foreach(var part in key.Values)
					keyInfos[i++].SetKey(data, part);
			}
		}

		internal IEnumerable<IMemberInfo> SetKey<TEntity>(TEntity entity, EntityKey key)
			where TEntity : BusinessEntity<TEntity, TData>, new()
		{
			Check.Entity(entity);

			if((null == keyInfos && !GetKeyInfos()) || Length == 0) return Array.Empty<IMemberInfo>();
			IList<IMemberInfo> members = new List<IMemberInfo>();
			if(null == key) {
				var memberInfo = keyInfos?.LastOrDefault(field => !(field is ITenantFieldInfo));
				// Members already being changed on the entity are left alone. A member is reported
				// only when SetEntityProperty returns true.
				if(memberInfo != null && !entity.IsChanging(memberInfo) && memberInfo.SetEntityProperty(entity, null, true))
					members.Add(memberInfo);
			}
			else {
				CheckKeyLength(key);
				int i = 0;
				var keys = key.Values;
				// Returns only the members whose property SetEntityProperty reported as set, in
				// key order.
				foreach(var part in keys) {
					if(keyInfos[i].SetEntityProperty(entity, part, true))
						members.Add(keyInfos[i]);
					i++;
				}
			}
			return members;
		}

		internal EntityKey SetAndReviseKey(TData data, EntityKey key) // does not set tenant key value
		{
			if((null == keyInfos && !GetKeyInfos()) || null == data) return key;
			if(Length == 0) return EntityKey.Any;

			int i;
			EntityKey finalKey;
			if(null == key) {
				// Unlike the entity overload, this version returns null after resetting the last
				// non-tenant member.
				keyInfos?.LastOrDefault(field => !(field is ITenantFieldInfo))?.SetDefault(data);
				return null;
			}
			else {
				CheckKeyLength(key);
				i = 0;
				finalKey = null;
				foreach(var part in key.Values) {
					keyInfos[i].SetKey(data, part);
					// The key is rebuilt from the values the data holds after SetKey, not from the
					// incoming parts.
					finalKey = keyInfos[i++].AddKey(finalKey, data);
				}
				// When the != operator finds no difference, the caller gets back the same key
				// instance.
				return finalKey != key ? finalKey : key;
			}
		}

		/// <summary>
		/// Sets the data properties to the keyParts and returns an entity key for the actual data used for key calculation. 
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="keyParts">The keyParts.</param>
		/// <param name="tenantInfo">The tenantInfo.</param>
		/// <returns>The revised key</returns>
		internal EntityKey SetAndReviseKey(TData data, IList<object> keyParts, ITenantInfo tenantInfo)
		{
			if((keyInfos == null && !GetKeyInfos()) || data == null) 
				return null;
			if(Length == 0)
				return EntityKey.Any;
			Check.Argument(keyParts, nameof(keyParts));
			// A single EntityKey argument is unwrapped into its values, so both call styles reach
			// the core method with one value per member.
			if(keyParts.Count == 1 && keyParts[0] is EntityKey entityKey)
				return SetAndReviseKeyCore(data, entityKey.Values, tenantInfo);
			return SetAndReviseKeyCore(data, keyParts, tenantInfo);
		}

		internal virtual EntityKey SetAndReviseKeyCore(TData data, IList<object> keyParts, ITenantInfo tenantInfo)
		{
			// A part count that differs from Length throws before any member is written.
			if(Length != keyParts.Count)
				throw ExceptionBuilder.KeyLengthMismatch(Length, keyParts.Count);
			int index = 0;
			EntityKey finalKey = null;
			foreach(var part in keyParts) {
				keyInfos[index].SetKey(data, part);
				finalKey = keyInfos[index++].AddKey(finalKey, data);
			}
			return finalKey;
		}

		internal EntityKey ReviseKey(EntityKey key, ITenantInfo tenantInfo)
		{
			if(keyInfos != null || GetKeyInfos())
				if(null != key)
					return SetAndReviseKey(new TData(), key.Values, tenantInfo);
			return null;
		}

		public sealed override bool Equals(object obj)
		{
			return ReferenceEquals(this, obj) || Equals(obj as KeyDefinition<TData>);
		}

		public bool Equals(KeyDefinition<TData> other)
		{
			if(ReferenceEquals(this, other))
				return true;
			// Comparing hashes first rejects most non-matching definitions before the loop over
			// the members.
			if(other == null || other.GetHashCode() != GetHashCode())
				return false;
			for(var index = 0; index < Length; index++)
				if(!ReferenceEquals(keyInfos[index], other.keyInfos[index]))
					return false;
			return true;
		}

		public sealed override int GetHashCode()
		{
			if(!hashCode.HasValue) {
				if(null == keyInfos)
					GetKeyInfos();
				var code = typeof(TData).GetHashCode();
				for(var index = 0; index < Length; index++)
					code = (code << 5) + code + (code >> 27) ^ RuntimeHelpers.GetHashCode(keyInfos[index]);
				hashCode = code;
			}
			return hashCode.Value;
		}

		public static bool operator ==(KeyDefinition<TData> left, KeyDefinition<TData> right)
		{
			// If left is null, the result is true only when right is also null.
			return left?.Equals(right) ?? ReferenceEquals(right, null);
		}

		public static bool operator !=(KeyDefinition<TData> left, KeyDefinition<TData> right)
		{
			return !left?.Equals(right) ?? !ReferenceEquals(right, null);
		}

		public IEnumerator<DataMemberInfoBase<TData>> GetEnumerator()
		{
			if(keyInfos == null)
				GetKeyInfos();
			// Unresolvable names enumerate as an empty sequence.
			return (keyInfos ?? Enumerable.Empty<DataMemberInfoBase<TData>>()).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		internal object DebuggerDisplay
		{
			get
			{
				var name = default(string);
				foreach(var fieldName in keyFieldNames) {
					// Joins field names with " + ", so names A and B display as "A + B".
					if(name.IsNullOrEmpty()) name = fieldName;
					else name += " + " + fieldName;
				}
				return name;
			}
		}
		private static object TableIdentifier => PersistenceInfo<TData>.TableInfo.Identifier;
	}

	/// <summary>
	/// Creating an instance sets HasNoLocks for TData as a side effect of the constructor.
	/// </summary>
	internal sealed class NoLocksInfo<TData>
		where TData : class, new()
	{
		internal NoLocksInfo()
		{
			PersistenceInfo<TData>.HasNoLocks = true;
		}
	}
}
