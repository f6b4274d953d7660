/*
 * Describes CLR types for serialization and answers permission questions about entity types.
 * TypeInfo reads contract attributes once per type handle and caches the resulting flags and XML
 * names. PermissionContext holds one process-wide permission storage that Initialize sets and
 * Cleanup clears, and most checks reach the provider through it. Entity checks first consult the
 * IgnoreEntityPermissionsAttribute cache, and the provider is reached only when the requested
 * permission is not ignored. SecurityEventLogger formats security events into single warning
 * lines. The XmlSchema extensions strip base types, unused imports and empty types from generated
 * schemas and write them to files named after their namespaces.
 */
using Jaltalia.Collections.Concurrent;
using Jaltalia.ComponentModel;
using Jaltalia.Diagnostics;
using Jaltalia.Globalization;
using Jaltalia.Reflection;
using Jaltalia.Serialization;
using Jaltalia.Serialization.Internal;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text;
using System.Xml;
using System.Xml.Schema;

namespace Jaltalia.Serialization.Internal
{
    /// <summary>
    /// Serialization facts about one CLR type, computed once in the constructor and then only read.
    /// Instances are created only through Get, so there is one shared instance for each type
    /// handle.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class TypeInfo
    {

        /// <summary>
        /// Keyed by RuntimeTypeHandle rather than Type, so the constructor's reflection work runs
        /// once for each distinct type and later calls reuse the stored instance.
        /// </summary>
        private static readonly ICacheDictionary<RuntimeTypeHandle, TypeInfo> types = new CacheDictionary<RuntimeTypeHandle, TypeInfo>();

        /// <exception cref="ArgumentNullException"><paramref name="type"/> is null.</exception>
        public static TypeInfo Get(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            // The factory turns the handle back into a Type before building the instance. A null
            // type is rejected before the cache is touched.
            return types.GetValue(type.TypeHandle, handle => new TypeInfo(Type.GetTypeFromHandle(handle)));
        }

        public bool IsDataContract { get; }
        public bool IsMessageContract { get; }
        public bool ContainsStream { get; }
        public bool IsPrimitiveType { get; }
        /// <remarks>This property is set on if the type is a data or message contract.</remarks>
        public string QualifiedXmlName { get; }
        /// <remarks>This property is set on if the type is a data or message contract.</remarks>
        public string XmlNamespace { get; }
        public bool IsSerializable { get; }
        public bool IsNullable { get; }

        /// <summary>
        /// Attributes are read with inherit set to false, so a contract attribute placed only on a
        /// base class does not make a derived type a contract.
        /// </summary>
        private TypeInfo(Type type)
        {
            var dataContractAttribute = type.GetCustomAttributes<DataContractAttribute>(false).FirstOrDefault();
            var collectionContractAttribute = type.GetCustomAttributes<CollectionDataContractAttribute>(false).FirstOrDefault();
            var messageContractAttribute = type.GetCustomAttributes<MessageContractAttribute>(false).FirstOrDefault();
            // A CollectionDataContract counts as a data contract, so collection types also get XML
            // names through GetXmlProperties.
            IsDataContract = dataContractAttribute != null || collectionContractAttribute != null;
            IsMessageContract = messageContractAttribute != null;

            // Unwraps Nullable<T>, so int? is classified exactly like int for IsPrimitiveType, and
            // IsNullable can compare the two types.
            var nonNullableType = Nullable.GetUnderlyingType(type) ?? type;
            // TypeCode values above DBNull cover Boolean through String, including Decimal and
            // DateTime. TimeSpan, Guid and enums report TypeCode.Object or need their own test, so
            // they are added by hand. Example: Guid? unwraps to Guid and is primitive, while a
            // class reports TypeCode.Object and is not.
            IsPrimitiveType = Type.GetTypeCode(nonNullableType) > TypeCode.DBNull || nonNullableType == typeof(TimeSpan) ||
                              nonNullableType == typeof(Guid) || nonNullableType.IsEnum;
            // Must run after IsMessageContract is assigned, because ContainsStreamCore reads that
            // property to decide whether it scans the type's members.
            ContainsStream = ContainsStreamCore(type);

            if (IsDataContract) (XmlNamespace, QualifiedXmlName) = GetXmlProperties(type, dataContractAttribute, collectionContractAttribute);
            // When a type carries both a data contract and a message contract attribute, this
            // assignment runs second and its message contract wrapper name and namespace replace
            // the data contract values.
            if (IsMessageContract) (XmlNamespace, QualifiedXmlName) = GetXmlPropertiesCore(type, messageContractAttribute.WrapperNamespace, messageContractAttribute.WrapperName);
            // Arrays and types marked [Serializable] qualify even without contract attributes. The
            // attribute lookup ignores inheritance, so deriving from a [Serializable] class is not
            // enough.
            IsSerializable = IsDataContract || IsMessageContract || IsPrimitiveType || type.IsArray || type.IsDefined(typeof(SerializableAttribute), false);
            // True only for Nullable<T> value types. Reference types are never reported as
            // nullable here.
            IsNullable = nonNullableType != type;
        }

        private static (string XmlNamespace, string QualifiedXmlName) GetXmlProperties(Type type, DataContractAttribute contractAttribute, CollectionDataContractAttribute collectionContractAttribute)
        {
            // Data contracts default to the serializer's namespace, where the CLR namespace keeps
            // its dots; message contracts keep the namespace their stored XML was written with.
            var defaultNamespace = SerializationHelper.DataContractXsdBaseNamespace + type.Namespace;
            if (contractAttribute != null) return GetXmlPropertiesCore(type, contractAttribute.Namespace ?? defaultNamespace, contractAttribute.Name);
            // Reached only when the type has a CollectionDataContract but no DataContract, because
            // IsDataContract guarantees that one of the two attributes is present.
            return GetXmlPropertiesCore(type, collectionContractAttribute.Namespace ?? defaultNamespace, collectionContractAttribute.Name);
        }

        /// <summary>
        /// Both tuple values are derived from the same namespace, so QualifiedXmlName always starts
        /// with XmlNamespace followed by a colon.
        /// </summary>
        private static (string XmlNamespace, string QualifiedXmlName) GetXmlPropertiesCore(Type type, string namespaceValue, string nameValue)
        {
            var typeNamespace = namespaceValue ?? $@"http://schemas.datacontract.org/2004/07/{type.Namespace?.Replace('.', '/')}";
            // Uses the same "namespace:name" shape that XmlQualifiedName.ToString produces.
            // Without an explicit name, Type.Name is used, which for a generic type keeps its
            // arity suffix, such as "List`1".
            return (typeNamespace, $@"{typeNamespace}:{(nameValue ?? type.Name)}");
        }

        private bool ContainsStreamCore(Type type)
        {
            // Any Stream-derived type counts. Other types count only when they are message
            // contracts and GetMemberInfos reports at least one Stream member, so a data contract
            // holding a Stream property is not flagged.
            return typeof(Stream).IsAssignableFrom(type) || IsMessageContract && type.GetMemberInfos(typeof(Stream), true).Any();
        }
    }
}


namespace Jaltalia.Security
{
    /// <summary>
    /// Placed on an entity class to exempt it from chosen entity permission checks. Inherited is
    /// false and the lookup also ignores inheritance, so each class needs its own attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class IgnoreEntityPermissionsAttribute : Attribute
    {
        /// <summary>
        /// The full set used by the parameterless constructor, so a bare [IgnoreEntityPermissions]
        /// exempts create, delete, edit and view.
        /// </summary>
        private static readonly EntityPermission[] allPermissions = new[]
                                                                    {
                                                                        EntityPermission.Create, EntityPermission.Delete, EntityPermission.Edit, EntityPermission.View
                                                                    };
        /// <summary>
        /// Returned for types without the attribute. Its empty list makes Contains false for every
        /// permission, and it gives the cache a non-null value to keep for unmarked types.
        /// </summary>
        private static readonly IgnoreEntityPermissionsAttribute doNotIgnore = new IgnoreEntityPermissionsAttribute(Array.Empty<EntityPermission>());
        /// <summary>
        /// Holds one entry for every type ever checked, whether or not it carries the attribute, so
        /// the reflection lookup runs once per type.
        /// </summary>
        private static readonly ICacheDictionary<RuntimeTypeHandle, IgnoreEntityPermissionsAttribute> cache = new CacheDictionary<RuntimeTypeHandle, IgnoreEntityPermissionsAttribute>();

        private readonly ICollection<EntityPermission> ignoredPermissions;

        private IgnoreEntityPermissionsAttribute(EntityPermission[] ignoredPermissions)
        {
            this.ignoredPermissions = ignoredPermissions;
        }

        /// <summary>
        /// Each public constructor funnels into the private one with an array. Duplicated
        /// permissions are kept as given, which only makes Contains match the same value twice.
        /// </summary>
        public IgnoreEntityPermissionsAttribute() : this(allPermissions) { }
        public IgnoreEntityPermissionsAttribute(EntityPermission ignoredPermission) : this(new[] { ignoredPermission }) { }
        public IgnoreEntityPermissionsAttribute(EntityPermission ignoredPermission1, EntityPermission ignoredPermission2) : this(new[] { ignoredPermission1, ignoredPermission2 }) { }
        public IgnoreEntityPermissionsAttribute(EntityPermission ignoredPermission1, EntityPermission ignoredPermission2, EntityPermission ignoredPermission3) : this(new[] { ignoredPermission1, ignoredPermission2, ignoredPermission3 }) { }
        public IgnoreEntityPermissionsAttribute(EntityPermission ignoredPermission1, EntityPermission ignoredPermission2, EntityPermission ignoredPermission3, EntityPermission ignoredPermission4) : this(new[] { ignoredPermission1, ignoredPermission2, ignoredPermission3, ignoredPermission4 }) { }

        internal static bool CanIgnore(Type entityType, EntityPermission permission)
        {
            // A null type is rejected before the cache is consulted.
            if (entityType == null) throw new ArgumentNullException(nameof(entityType));
            // The check needs no PermissionContext initialization. This lets ignored permissions
            // succeed even before a provider storage is set.
            return cache.GetValue(entityType.TypeHandle, GetAttribute).ignoredPermissions.Contains(permission);
        }

        private static IgnoreEntityPermissionsAttribute GetAttribute(RuntimeTypeHandle typeHandle)
        {
            // Reads only attributes declared directly on the type and takes the first one. The
            // type's own attribute decides, never one from a base class.
            return Type.GetTypeFromHandle(typeHandle).GetCustomAttributes<IgnoreEntityPermissionsAttribute>(false).FirstOrDefault() ?? doNotIgnore;
        }
    }

    /// <summary>
    /// Process-wide entry point for permission checks. Initialize must run before any member that
    /// reads ProviderStorage, and Cleanup puts the context back into its uninitialized state.
    /// </summary>
    public static class PermissionContext
    {
        /// <summary>
        /// One static value shared by all threads. It is replaced by Initialize and set back to
        /// null by Cleanup, with no locking around either.
        /// </summary>
        private static Internal.PermissionStorageBase providerStorage;

        /// <exception cref="InvalidOperationException">PermissionContext is not initialized.</exception>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static Internal.PermissionStorageBase ProviderStorage
        {
            get
            {
                if (providerStorage == null) throw new InvalidOperationException(JaltaliaErrors.PermissionContextNotInitialized);
                return providerStorage;
            }
        }

        /// <exception cref="ArgumentNullException"><paramref name="storage"/> is null.</exception>
        public static void Initialize(Internal.PermissionStorageBase storage)
        {
            // A later Initialize call replaces the previous storage instead of failing, so
            // re-initializing is allowed.
            providerStorage = storage ?? throw new ArgumentNullException(nameof(storage));
        }
        
        public static void Cleanup() => providerStorage = null;
        
        /// <summary>
        /// Convenience setup that builds the default provider wrapped in WinAppPermissionStorage
        /// and passes it to the checked overload.
        /// </summary>
        public static void Initialize()
        {
            Initialize(new Internal.WinAppPermissionStorage(new Internal.DefaultPermissionProvider()));
        }

        /// <exception cref="InvalidOperationException">PermissionContext is not initialized.</exception>
        public static void Capture() => ProviderStorage.Capture();

        public static bool IsInitialized => providerStorage != null;

        /// <exception cref="InvalidOperationException">PermissionContext is not initialized.</exception>
        public static string UserPrincipalNameWithHost => CurrentUser.UserPrincipalNameWithHost ?? $"{EnvironmentHelper.UserPrincipalName}@{Environment.MachineName}";

        public static UserInformation CurrentUser
        {
            get
            {
                // Falls back to the anonymous user when the context is uninitialized or has no
                // provider, so reading CurrentUser does not throw in either case.
                if (!IsInitialized || !providerStorage.HasProvider) return Internal.PermissionProviderConfiguration.Anonymous.CurrentUser;
                return ProviderStorage?.Provider?.CurrentUser;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static IEnumerable<Enum> GlobalPermissions => ProviderStorage?.Provider?.Configuration.GlobalPermissions ?? Array.Empty<Enum>();

        /// <summary>
        /// DBNull.Value stands for the absence of a parameter in every parameterless overload of
        /// this class, so providers receive one generic call shape.
        /// </summary>
        public static bool HasGlobalPermission(Enum permission) => HasGlobalPermission(permission, DBNull.Value);

        /// <exception cref="InvalidOperationException">PermissionContext is not initialized.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="permission"/> is null.</exception>
        public static bool HasGlobalPermission<TParameter>(Enum permission, TParameter parameter)
        {
            // When the storage exists but has no provider, the chain yields null and default turns
            // it into false, so the permission is denied rather than an exception being thrown.
            return ProviderStorage?.Provider?.HasGlobalPermission(permission, parameter) ?? default;
        }

        /// <exception cref="InvalidOperationException">PermissionContext is not initialized.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="entityType"/> is null.</exception>
        public static bool HasEntityPermission(Type entityType, EntityPermission permission, out ICollection<string> allowedProperties)
        {
            return HasEntityPermission(entityType, permission, out allowedProperties, DBNull.Value);
        }

        /// <exception cref="InvalidOperationException">PermissionContext is not initialized.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="entityType"/> is null.</exception>
        public static bool HasEntityPermission<TParameter>(Type entityType, EntityPermission permission, out ICollection<string> allowedProperties, TParameter parameter)
        {
            // The ignore check runs first and also performs the null check on entityType. A null
            // allowedProperties together with true means every property is allowed, which
            // HasPropertyPermission relies on.
            if (IgnoreEntityPermissionsAttribute.CanIgnore(entityType, permission))
            {
                allowedProperties = null;
                return true;
            }
            return ProviderStorage.Provider.HasEntityPermission(entityType, permission, out allowedProperties, parameter);
        }

        /// <exception cref="InvalidOperationException">PermissionContext is not initialized.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="entityType"/> is null.</exception>
        public static bool HasEntityPermission(Type entityType, EntityPermission permission)
        {
            return HasEntityPermission(entityType, permission, DBNull.Value);
        }

        /// <exception cref="InvalidOperationException">PermissionContext is not initialized.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="entityType"/> is null.</exception>
        public static bool HasEntityPermission<TParameter>(Type entityType, EntityPermission permission, TParameter parameter)
        {
            return HasEntityPermission(entityType, permission, out _, parameter);
        }
        
        /// <exception cref="InvalidOperationException">PermissionContext is not initialized.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="entityType"/> is null.</exception>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool HasEntityPermission(Type entityType, object entity, EntityPermission permission)
        {
            return HasEntityPermission(entityType, entity, permission, DBNull.Value);
        }

        /// <exception cref="InvalidOperationException">PermissionContext is not initialized.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="entityType"/> is null.</exception>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool HasEntityPermission<TParameter>(Type entityType, object entity, EntityPermission permission, TParameter parameter)
        {
            // With a non-null entity, this calls the generic entity overload with TEntity as
            // object, so the entity's runtime type decides the ignore check. Otherwise only the
            // declared type is checked.
            if (entity != null) return HasEntityPermission(entity, permission, parameter);
            return HasEntityPermission(entityType, permission, parameter);
        }
        
        /// <exception cref="InvalidOperationException">PermissionContext is not initialized.</exception>
        /// <exception cref="ArgumentNullException">Generic type TEntity is not nullable and <paramref name="entity"/> is null.</exception>
        public static bool HasEntityPermission<TEntity>(TEntity entity, EntityPermission permission) => HasEntityPermission(entity, permission, DBNull.Value);

        /// <exception cref="InvalidOperationException">PermissionContext is not initialized.</exception>
        /// <exception cref="ArgumentNullException">Generic type TEntity is not nullable and <paramref name="entity"/> is null.</exception>
        public static bool HasEntityPermission<TEntity, TParameter>(TEntity entity, EntityPermission permission, TParameter parameter)
        {
            return HasEntityPermission(entity, permission, out _, parameter);
        }

        /// <exception cref="InvalidOperationException">PermissionContext is not initialized.</exception>
        /// <exception cref="ArgumentNullException">Generic type TEntity is not nullable and <paramref name="entity"/> is null.</exception>
        public static bool HasEntityPermission<TEntity>(TEntity entity, EntityPermission permission, out ICollection<string> allowedProperties)
        {
            return HasEntityPermission(entity, permission, out allowedProperties, DBNull.Value);
        }
        
        /// <exception cref="InvalidOperationException">PermissionContext is not initialized.</exception>
        /// <exception cref="ArgumentNullException">Generic type TEntity is not nullable and <paramref name="entity"/> is null.</exception>
        public static bool HasEntityPermission<TEntity, TParameter>(TEntity entity, EntityPermission permission, out ICollection<string> allowedProperties, TParameter parameter)
        {
            // The runtime type is preferred over TEntity. Example: with TEntity as object and an
            // Order instance, Order's attribute is consulted. For a null entity the static type is
            // used instead.
            if (IgnoreEntityPermissionsAttribute.CanIgnore(entity == null ? typeof(TEntity) : entity.GetType(), permission))
            {
                allowedProperties = null;
                return true;
            }
            return ProviderStorage.Provider.HasEntityPermission(entity, permission, out allowedProperties, parameter);
        }

        /// <exception cref="InvalidOperationException">PermissionContext is not initialized.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="property"/> is null.</exception>
        public static bool HasPropertyPermission<TEntity>(TEntity entity, IMemberInfo property, EntityPermission permission)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            return HasPropertyPermission(entity, property.MemberName, permission);
        }

        /// <summary>
        /// The entity permission decides first: a denial returns false. A null property list means
        /// every property is allowed, and otherwise the name must appear in the provider's list,
        /// using that collection's own comparison.
        /// </summary>
        public static bool HasPropertyPermission<TEntity>(TEntity entity, string propertyName, EntityPermission permission)
        {
            if (HasEntityPermission(entity, permission, out var allowedProperties))
            {
                if (allowedProperties == null) return true;
                return allowedProperties.Contains(propertyName);
            }
            return false;
        }

        /// <exception cref="InvalidOperationException">PermissionContext is not initialized.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="permission"/> is null.</exception>
        /// <exception cref="UnauthorizedAccessException">No permission found.</exception>
        public static void CheckGlobalPermission<TParameter>(Enum permission, TParameter parameter)
        {
            // The exception message is built from the permission and CurrentUser, and CurrentUser
            // falls back to the anonymous user when no provider is set.
            if (HasGlobalPermission(permission, parameter)) return;
            throw new UnauthorizedAccessException(JaltaliaErrors.MissingGlobalPermission.FormatWith(permission, CurrentUser));
        }

        /// <summary>
        /// Returns the exception rather than throwing it, so callers can write "throw
        /// UnauthorizedException(...)". The permission is shown through its localized text from
        /// LocalizedEnumConverter.
        /// </summary>
        private static Exception UnauthorizedException(EntityPermission permission, string name, string fullName) =>
            new UnauthorizedAccessException(JaltaliaErrors.MissingEntityPermission.FormatWith(LocalizedEnumConverter<EntityPermission>.Current.ValueDictionary[permission], name, fullName));

        /// <exception cref="InvalidOperationException">PermissionContext is not initialized.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="entityType"/> is null.</exception>
        /// <exception cref="UnauthorizedAccessException">No permission found.</exception>
        public static void CheckEntityPermission(Type entityType, EntityPermission permission) => CheckEntityPermission(entityType, permission, DBNull.Value);

        /// <exception cref="InvalidOperationException">PermissionContext is not initialized.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="entityType"/> is null.</exception>
        /// <exception cref="UnauthorizedAccessException">No permission found.</exception>
        public static void CheckEntityPermission<TParameter>(Type entityType, EntityPermission permission, TParameter parameter)
        {
            // The null check happens here, before the permission test.
            if (entityType == null) throw new ArgumentNullException(nameof(entityType));
            if (HasEntityPermission(entityType, permission, parameter)) return;
            // The message uses the type's display name for the current UI culture alongside its
            // full CLR name.
            throw UnauthorizedException(permission, DisplayNames.GetDisplayName(entityType, System.Globalization.CultureInfo.CurrentUICulture), entityType.FullName);
        }

        /// <exception cref="InvalidOperationException">PermissionContext is not initialized.</exception>
        /// <exception cref="ArgumentNullException">Generic type TEntity is not nullable and <paramref name="entity"/> is null.</exception>
        /// <exception cref="UnauthorizedAccessException">No permission found.</exception>
        public static void CheckEntityPermission<TEntity>(TEntity entity, EntityPermission permission) => CheckEntityPermission(entity, permission, DBNull.Value);

        /// <exception cref="InvalidOperationException">PermissionContext is not initialized.</exception>
        /// <exception cref="ArgumentNullException">Generic type TEntity is not nullable and <paramref name="entity"/> is null.</exception>
        /// <exception cref="UnauthorizedAccessException">No permission found.</exception>
        public static void CheckEntityPermission<TEntity, TParameter>(TEntity entity, EntityPermission permission, TParameter parameter)
        {
            if (HasEntityPermission(entity, permission, parameter)) return;
            // The message uses the entity's ToString text and its runtime type name, rather than
            // the display name used by the type-based overload.
            throw UnauthorizedException(permission, entity.ToString(), entity.GetType().FullName);
        }
    }

    /// <summary>
    /// Writes one line for each security event. Each line starts with "[application@host]" and the
    /// event name, then the IP, user and location, then a context section that differs by event.
    /// </summary>
    public sealed class SecurityEventLogger
    {
        /// <summary>
        /// Placeholders 0 to 5 are shared by every template: application, host, event name, IP,
        /// user and location. Templates ending in "context=" give those events an empty context.
        /// </summary>
        private const string generalData = "[{0}@{1}] SecurityEvent:{2} ip={3} user='{4}' location='{5}' context=";
        private const string loginFailedData = "[{0}@{1}] SecurityEvent:{2} ip={3} user='{4}' location='{5}' context={{user:'{6}',count:{7},locked:{8}}}";
        private const string ipRestrictedData = "[{0}@{1}] SecurityEvent:{2} ip={3} user='{4}' location='{5}' context=";
        private const string passwordResetRequestedData = "[{0}@{1}] SecurityEvent:{2} ip={3} user='{4}' location='{5}' context={{user:'{6}'}}";
        private const string passwordResetDoneData = "[{0}@{1}] SecurityEvent:{2} ip={3} user='{4}' location='{5}' context=";
        private const string accessDeniedData = "[{0}@{1}] SecurityEvent:{2} ip={3} user='{4}' location='{5}' context={{action:'{6}',params:[{7}]}}";
        private const string credentialsChangedData = "[{0}@{1}] SecurityEvent:{2} ip={3} user='{4}' location='{5}' context={{field:'{6}',oldval:'{7}',newval:'{8}'}}";

        private static readonly Diagnostics.JaltaliaLog logger = Diagnostics.JaltaliaLog<SecurityEventLogger>.Log;
        /// <summary>
        /// Built once when the type is first used, taking the host name from Dns.GetHostName at
        /// that moment.
        /// </summary>
        public static SecurityEventLogger Default { get; } = new SecurityEventLogger(Dns.GetHostName(), Diagnostics.EnvironmentHelper.ApplicationName);

        private readonly string hostName;
        private readonly string applicationName;
        private readonly Action<string> logAction;

        /// <summary>
        /// The optional logAction lets another sink receive the formatted lines. Without it, lines
        /// go to Log and are written as warnings.
        /// </summary>
        internal SecurityEventLogger(string hostName, string applicationName, Action<string> logAction = null)
        {
            this.hostName = hostName;
            this.applicationName = applicationName;
            this.logAction = logAction ?? Log;
        }

        public void LoginFailed(string ipAddress, string location, string attemptedUserId, long numberOfAttempts, bool locked)
        {
            // The user placeholder is filled with an empty string because no one is signed in yet.
            // The attempted id goes into the context instead.
            logAction(loginFailedData.FormatWith(applicationName, hostName, "LoginFailed", ipAddress, "", location, attemptedUserId, numberOfAttempts, locked));
        }

        public void IpRestricted(string ipAddress, string user, string location)
        {
            logAction(ipRestrictedData.FormatWith(applicationName, hostName, "IpRestricted", ipAddress, user, location));
        }

        public void PasswordResetRequested(string ipAddress, string user, string location, string attemptedUserId)
        {
            logAction(passwordResetRequestedData.FormatWith(applicationName, hostName, "PasswordResetRequested", ipAddress, user, location, attemptedUserId));
        }

        public void PasswordResetDone(string ipAddress, string user, string location)
        {
            logAction(passwordResetDoneData.FormatWith(applicationName, hostName, "PasswordResetDone", ipAddress, user, location));
        }

        public void AccessDenied(string ipAddress, string user, string location, string action, IDictionary<string, string> actionParameters)
        {
            logAction(accessDeniedData.FormatWith(applicationName, hostName, "AccessDenied", ipAddress, user, location, action, GetActionParametersString(actionParameters)));
        }

        /// <summary>
        /// Old and new values default to "*", so callers that omit them log masked values rather
        /// than the actual credentials.
        /// </summary>
        public void CredentialsChanged(string ipAddress, string user, string location, string field, string oldValue = "*", string newValue = "*")
        {
            logAction(credentialsChangedData.FormatWith(applicationName, hostName, "CredentialsChanged", ipAddress, user, location, field, oldValue, newValue));
        }

        private static string GetActionParametersString(IDictionary<string, string> actionParameters)
        {
            // Produces pairs such as "a:'1',b:'2'" in the dictionary's enumeration order. An empty
            // dictionary yields "params:[]".
            return string.Join(",", actionParameters.Select(keyValue => keyValue.Key + ":'" + keyValue.Value + "'"));
        }

        private static void Log(string logInformation)
        {
            // Every security event is logged at warning level, whatever its kind.
            logger.Warn(logInformation);
        }
    }
}


namespace Jaltalia.Serialization.Internal
{
    /// <summary>
    /// Post-processing steps for generated XmlSchema objects, applied to each schema before it is
    /// saved.
    /// </summary>
    internal static class XmlSchemaExtensions
    {
        /// <summary>
        /// CheckCharacters is false, so characters that are invalid in XML are written as they are
        /// instead of raising an error.
        /// </summary>
        private static readonly XmlWriterSettings defaultWriterSettings = new XmlWriterSettings { Indent = true, CheckCharacters = false };

        /// <summary>
        /// Flattens every complex type that extends one of the given base types. The extension's
        /// own particle becomes the type's particle and the content model is dropped, so no
        /// derivation remains. Then the base types themselves are removed.
        /// </summary>
        internal static void RemoveBaseTypes(this XmlSchema schema, ICollection<XmlQualifiedName> baseTypes)
        {
            var removedComplexTypes = schema.SchemaTypes.Values.OfType<XmlSchemaComplexType>().Select(complexType => new
                                                                                                                      {
                                                                                                                          ComplexType = complexType,
                                                                                                                          Extension = (complexType.ContentModel?.Content as XmlSchemaComplexContentExtension)
                                                                                                                      })
                                                      .Where(a => a.Extension != null && baseTypes.Contains(a.Extension.BaseTypeName)).Select(a => a.ComplexType);
            foreach (var complexType in removedComplexTypes)
            {
                // Only the extension's particle is carried over, so the base type's fields are not
                // copied into the derived type.
                complexType.Particle = (complexType.ContentModel?.Content as XmlSchemaComplexContentExtension)?.Particle;
                complexType.ContentModel = null;
            }

            // Runs after flattening, so no remaining complex type still points to a base type that
            // is being removed.
            RemoveTypes(schema, baseTypes);
        }

        private static void RemoveTypes(XmlSchema schema, ICollection<XmlQualifiedName> types)
        {
            foreach (var xmlQualifiedName in types)
            {
                // For each name, only the first matching type and the first matching element in
                // Items are removed. A name with no match is skipped by RemoveObject's null check.
                RemoveObject(schema, schema.Items.OfType<XmlSchemaType>().FirstOrDefault(item => item.QualifiedName == xmlQualifiedName));
                RemoveObject(schema, schema.Items.OfType<XmlSchemaElement>().FirstOrDefault(item => item.QualifiedName == xmlQualifiedName));
            }
        }

        private static void RemoveObject(XmlSchema schema, XmlSchemaObject schemaObject)
        {
            if (schemaObject != null) schema.Items.Remove(schemaObject);
        }

        internal static void RemoveUnusedImports(this XmlSchema schema)
        {
            var builder = new StringBuilder(2000);
            using (var writer = new StringWriter(builder, CultureInfo.InvariantCulture))
                schema.Write(writer);

            // The schema is written to text so that imports can be detected by searching for their
            // namespace strings.
            var lines = builder.ToString().Split(Environment.NewLine);
            // The list is copied before the loop because removing from Includes while enumerating
            // it directly would change the collection under the loop.
            var imports = schema.Includes.Cast<XmlSchemaImport>().ToList();
            foreach (var import in imports)
                if (!IsImportUsed(import, lines))
                    schema.Includes.Remove(import);
        }

        private static bool IsImportUsed(XmlSchemaImport import, IEnumerable<string> lines)
        {
            // Searches for the namespace in quotes, so only a full attribute value matches and a
            // namespace that is a prefix of another is not counted.
            var stringToSearch = "\"" + import.Namespace + "\"";
            var usages = 0;
            foreach (var line in lines)
            {
                if (line.Contains(stringToSearch, StringComparison.Ordinal))
                {
                    usages++;
                    // The import element writes its own namespace attribute once, so a single
                    // matching line counts as unused. Lines are counted, not occurrences, so two
                    // uses on one line count once.
                    if (usages > 1) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gives each import a file name from the same helper that Save uses to name the written
        /// file. Imports therefore refer to files named after their namespaces.
        /// </summary>
        internal static void AddLocation(this XmlSchema schema)
        {
            var xmlSchemaImport = schema.Includes.OfType<XmlSchemaImport>();
            foreach (var import in xmlSchemaImport)
            {
                import.SchemaLocation = SerializationHelper.FilenameFromUri(import.Namespace);
            }
        }

        /// <summary>
        /// The result is lazy, so schema changes made before enumeration affect which types are
        /// returned.
        /// </summary>
        internal static IEnumerable<XmlSchemaComplexType> GetTypesWithoutProperties(this XmlSchema schema, IDictionary<string, Type> namesToTypes)
        {
            return schema.SchemaTypes.Values.OfType<XmlSchemaComplexType>().Where(complexType => !HasContent(complexType, namesToTypes));
        }

        private static bool HasContent(XmlSchemaComplexType complexType, IDictionary<string, Type> namesToTypes)
        {
            // Looks up the CLR type by the "namespace:name" string. A missing entry leaves the
            // type null, which HasContent treats like a non-abstract type.
            namesToTypes.TryGetValue(complexType.QualifiedName.ToString(), out var type);
            if (!HasContent(complexType.Particle, type))
            {
                var content = complexType.ContentModel as XmlSchemaComplexContent;
                if (content != null)
                {
                    var extension = content.Content as XmlSchemaComplexContentExtension;
                    // When the type's own particle is empty, a complex content extension is
                    // checked in its place. Any other content model counts as no content.
                    if (extension != null) return HasContent(extension.Particle, type);
                }
                return false;
            }
            return true;
        }

        private static bool HasContent(XmlSchemaParticle particle, Type type)
        {
            var sequence = particle as XmlSchemaSequence;
            if (sequence == null) return false;

            // Only a sequence can count as content. Any other particle, or none, is empty.
            if (sequence.Items.Count > 0) return true;
            // An empty sequence still counts when it occurs exactly once and the CLR type is
            // unknown or concrete. Example: an empty sequence with minOccurs 0, or one on an
            // abstract type, counts as no content.
            return sequence.MinOccurs == decimal.One && sequence.MaxOccurs == decimal.One && ((type == null) || !type.IsAbstract);
        }

        internal static void Save(this XmlSchema schema, string directory)
        {
            using (var writer = CreateXmlWriter(schema, directory))
                schema.Write(writer);
        }

        private static XmlWriter CreateXmlWriter(XmlSchema schema, string directory)
        {
            var filename = Path.Combine(directory, SerializationHelper.FilenameFromUri(schema.TargetNamespace));
            // The file is named from the schema's target namespace inside the given directory, and
            // XmlWriter.Create replaces any existing file there.
            return XmlWriter.Create(filename, defaultWriterSettings);
        }

        /// <summary>
        /// Builds a short prefix from the first letter, lowercased, of each namespace segment after
        /// the first. The letters are passed to the ToString extension with an empty separator.
        /// </summary>
        internal static string GetDefaultAlias(this XmlSchema schema)
        {
            var targetNamespace = schema.TargetNamespace ?? string.Empty;
            // A namespace without slashes is treated as dotted. Example: "Shop.Orders.Sales"
            // becomes "Shop/Orders/Sales", giving the letters 'o' and 's'.
            if (!targetNamespace.Contains('/', StringComparison.Ordinal)) targetNamespace = targetNamespace.Replace('.', '/');
            return targetNamespace.Split('/')
                                  .Where(token => !token.IsNullOrEmpty())
                                  .Skip(1)
                                  .Select(token => char.ToLowerInvariant(token.First())).ToString(string.Empty);
        }
    }
}
