/*
 * Describes a primary key over fields of TData and uses it to build single-row queries and to
 * write key values into objects, with special handling for a tenant column. CreateQuery wraps
 * CreateQueryParameter, which takes the base key parameters and adds a tenant filter when the
 * tenant field is not already part of the key. SetAndReviseKeyCore lets callers leave out the
 * tenant part and fills it from the tenant info. The name-list constructor registers the
 * definition with PersistenceInfo<TData>; the member-info constructor does not.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Jaltalia.Data.Interfaces;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal sealed class PrimaryKeyDefinition<TData> : KeyDefinition<TData>
        where TData : class, new()
    {
        internal PrimaryKeyDefinition(IList<string> keyFieldNames) : base(keyFieldNames)
        {
            PersistenceInfo<TData>.Add(this);
        }

        internal PrimaryKeyDefinition(IEnumerable<DataMemberInfoBase<TData>> dbPrimaryKey)
            : base(dbPrimaryKey.ToArray(), true)
        {
        }

        internal IObjectQuery CreateQuery(TData data, ITenantInfo tenantInfo)
        {
            return new SingleQuery<TData>(CreateQueryParameter(data, tenantInfo));
        }

        internal QueryObjectsParameter CreateQueryParameter(TData data, ITenantInfo tenantInfo)
        {
            QueryObjectsParameter parameters = base.CreateQueryParameter(data, false);

            // A neutral tenant or setup data needs no tenant filter, so the plain key parameters
            // are returned.
            if (tenantInfo.IsNeutral || PersistenceInfo<TData>.IsSetup)
                return parameters;

            ITenantFieldInfo<TData> tenantField = PersistenceInfo<TData>.TenantField;

            // When the key already contains the tenant field, its value is already among the base
            // parameters.
            if (tenantField != null && !Contains(tenantField))
            {
                parameters.Add(tenantField.DbFieldName, tenantField.GetTenantDbValue(tenantInfo));
            }

            return parameters;
        }

        internal sealed override EntityKey SetAndReviseKeyCore(TData data, IList<object> keyParts, ITenantInfo tenantInfo)
        {
            ITenantFieldInfo<TData> tenantField = PersistenceInfo<TData>.TenantField;

            if (tenantField == null || !Contains(tenantField) || Length == keyParts.Count)
                return base.SetAndReviseKeyCore(data, keyParts, tenantInfo);

            // Exactly one part may be missing, and it is the tenant part; for example, a
            // three-field key with a tenant field accepts two parts.
            if (Length != keyParts.Count + 1)
            {
                throw ExceptionBuilder.KeyLengthMismatch(Length, keyParts.Count);
            }

            int index = 0;
            EntityKey key = null;

            // Index advances only for non-tenant fields, so the parts fill the other fields in key
            // order; with key (Tenant, Id, Line) and parts [7, 2], Tenant comes from tenantInfo,
            // Id gets 7 and Line gets 2, while AddKey chains each field onto the key.
            foreach (DataMemberInfoBase<TData> key_field in this)
            {
                if (tenantField == key_field)
                    tenantField.SetTenantField(data, tenantInfo);
                else
                    key_field.SetKey(data, keyParts[index++]);

                key = key_field.AddKey(key, data);
            }

            return key;
        }
    }
}
