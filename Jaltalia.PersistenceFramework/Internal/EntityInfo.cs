/*
 * Keeps the persistence metadata for one business entity type over its data class: reference
 * members, user-visible entity properties, matching data fields, the discriminator, the aggregate
 * root and the tree of cloned aggregate references. One instance exists per TEntity/TData pair,
 * and most static members forward to it. Many accessors first call CheckInspecting, which makes
 * other threads wait while one thread is inspecting and makes that thread itself fail. Derived
 * collections are built once on first use through LazyInitializer and then cached, while the
 * registered reference and member lists are guarded by syncRoot. A member change flows through
 * NotifyEntityProps to the other entity properties and to the referenced entities registered with
 * AddValidateOnChange.
 */
using Jaltalia.Collections.Generic;
using Jaltalia.Diagnostics;
using Jaltalia.Globalization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal sealed class EntityInfo<TEntity, TData> :
        IEntityInfo<TData>
        where TEntity : class, IBusinessEntity<TData>
        where TData : class, new()
    {
        /// <summary>
        /// TEntity itself if it carries EntityInterfaceAttribute, otherwise the first implemented
        /// interface that carries it, or null when none does.
        /// </summary>
        readonly Type interfaceType;
        EntityInfo()
        {
            // Hands this instance to PersistenceInfo<TData> as soon as it is created.
            PersistenceInfo<TData>.Add( this );
            interfaceType = typeof( TEntity ).IsDefined( typeof( EntityInterfaceAttribute ) ) ? typeof( TEntity )
                : typeof( TEntity ).GetInterfaces().FirstOrDefault( intf => intf.IsDefined( typeof( EntityInterfaceAttribute ) ) );
        }
        /// <summary>
        /// The single instance for this TEntity/TData pair, created during type initialization; the
        /// static members below all read or change it.
        /// </summary>
        static readonly EntityInfo<TEntity, TData> instance = new EntityInfo<TEntity, TData>();
        /// <summary>
        /// Guards referenceInfos and entityMemberInfos, which may be added to while other threads
        /// enumerate them.
        /// </summary>
        readonly object syncRoot = new object();
        readonly MemberCollection<IReferenceInfo<TData>> referenceInfos = new MemberCollection<IReferenceInfo<TData>>();
        readonly MemberCollection<IMemberInfo<TEntity>> entityMemberInfos = new MemberCollection<IMemberInfo<TEntity>>();
        /// <summary>
        /// Thread that currently holds the inspecting flag, or null when no inspection runs; only
        /// changed through Inspecting by compare-exchange.
        /// </summary>
        private Thread inspectingThread;
        private Type rootType;
        private AggregateTreeNode aggregateTreeNode;
        private DiscriminatorBase<TEntity, TData> discriminator;
        private bool isReadOnly;
        private List<IFieldInfo> allFields;
        private ICollection<IMemberInfo<TEntity>> allEntityPropertyInfos;
        private IDictionary<string, IMemberInfo> allMembers;
        /// <summary>
        /// Maps a member name to the references whose entities must be revalidated when that member
        /// changes; stays null until the first AddValidateOnChange.
        /// </summary>
        private IDictionary<string, IList<IReferenceInfo>> validationReferences;

        /// <summary>
        /// Returns at once when no thread is inspecting; the inspecting thread itself gets an
        /// exception, because the metadata it would read is still incomplete, and any other thread
        /// busy-waits until the flag clears.
        /// </summary>
        static void CheckInspecting()
        {
            var inspectingThread = instance.inspectingThread;
            if ( inspectingThread == null )
                return;

            if ( inspectingThread == Thread.CurrentThread )
                throw ExceptionBuilder.InvalidOperation( InternalErrors.CctorIsRunning, typeof( TEntity ).GetQualifiedTypeName() );

            SpinWait.SpinUntil( () => !Inspecting );
        }
        private AggregateTreeNode GetAggregateTree()
        {
            // Builds the tree once from a root node for TEntity; under a race the factory can run
            // more than once, but only one result is stored and returned.
            return LazyInitializer.EnsureInitialized( ref aggregateTreeNode, () => CreateAggregateTree( new AggregateTreeNode( typeof( TEntity ) ) ) );
        }
        private IEnumerable<IFieldInfo> GetAllFields()
        {
            // Keeps only the TData fields that have a public instance property of the same name on
            // TEntity; a field "Name" survives only if TEntity has a public Name property.
            return LazyInitializer.EnsureInitialized( ref allFields, () => PersistenceInfo<TData>.DataMembers.OfType<IFieldInfo>()
                .Where( member => typeof( TEntity ).GetProperty( member.MemberName, BindingFlags.Public | BindingFlags.Instance ) != null ).ToList() );
        }
        private IEnumerable<IMemberInfo<TEntity>> GetAllEntityPropertyInfos()
        {
            return LazyInitializer.EnsureInitialized( ref allEntityPropertyInfos, CreateEntityPropertyInfos );
        }
        private ICollection<IMemberInfo<TEntity>> CreateEntityPropertyInfos()
        {
            // Browsable property names of TEntity, leaving out any name ending in "Binding",
            // compared ordinally.
            var browsable = new HashSet<string>(
                TypeDescriptor.GetProperties( typeof( TEntity ) ).OfType<PropertyDescriptor>()
                .Where( descriptor => descriptor.IsBrowsable && !descriptor.Name.EndsWith( "Binding", StringComparison.Ordinal ) )
                .Select( descriptor => descriptor.Name ),
                StringComparer.Ordinal );

            // EditingUser is removed here and appended once at the end by CreateBaseProperty;
            // fields and references are removed too, so only properties with no data field or
            // reference behind them remain.
            browsable.Remove( "EditingUser" );
            browsable.ExceptWith( GetAllFields().Select( field => field.MemberName ) );
            lock( syncRoot )
                browsable.ExceptWith( referenceInfos.Select( reference => reference.MemberName ) );

            var entityMembers = CreateUserProperties( browsable, typeof( TEntity ) );
            // For a class whose base type has fewer than two generic arguments (zero for a
            // non-generic base), properties declared on the base type are added as well, after
            // removing names already found on TEntity so none appears twice.
            if( typeof( TEntity ).IsClass && typeof( TEntity ).BaseType.GetGenericArguments().Length < 2 )
            {
                browsable.ExceptWith( entityMembers.Select( prop => prop.MemberName ) );
                entityMembers.AddRange( CreateUserProperties( browsable, typeof( TEntity ).BaseType ) );
            }

            entityMembers.Add( CreateBaseProperty( typeof( TEntity ) ) );
            return new ReadOnlyCollection<IMemberInfo<TEntity>>( entityMembers );
        }
        private static List<IMemberInfo<TEntity>> CreateUserProperties( HashSet<string> browsable, Type declaringType )
        {
            // DeclaredOnly limits the lookup to properties declared on declaringType; names it
            // does not declare give null and are dropped by OfType.
            var members = browsable.Select( name => declaringType.GetProperty( name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly ) )
                .OfType<PropertyInfo>()
                .Select( CreateUserProperty );
            return members.ToList();
        }
        private static IMemberInfo<TEntity> CreateBaseProperty( Type declaringType )
        {
            // Looked up without DeclaredOnly, so an EditingUser inherited from a base type is
            // found too.
            return CreateUserProperty( declaringType.GetProperty( "EditingUser", BindingFlags.Public | BindingFlags.Instance ) );
        }
        private static IMemberInfo<TEntity> CreateUserProperty( PropertyInfo propInfo )
        {
            // A member info registered under the same name through Add wins; otherwise a
            // UserDefinedMemberInfo closed over TEntity and the property type is built from the
            // PropertyInfo and returned without being registered.
            lock( instance.syncRoot )
            {
                if( instance.entityMemberInfos.TryGetItem( propInfo.Name, out var memberInfo ) )
                    return memberInfo;

                var genericMemberInfo = typeof( UserDefinedMemberInfo<,> ).MakeGenericType( typeof( TEntity ), propInfo.PropertyType );
                return (IMemberInfo<TEntity>)Activator.CreateInstance( genericMemberInfo, propInfo );
            }
        }
        private IDictionary<string, IMemberInfo> GetAllMembers()
        {
            return LazyInitializer.EnsureInitialized( ref allMembers, CreateAllMembers );
        }
        private IDictionary<string, IMemberInfo> CreateAllMembers()
        {
            lock( syncRoot )
                return GetAllFields().Concat<IMemberInfo>( GetAllEntityPropertyInfos() ).Concat( referenceInfos ).ToDictionary( info => info.MemberName );
        }

        public Type AggregateRootType
        {
            get { return LazyInitializer.EnsureInitialized( ref rootType, GetRootType ); }
        }

        /// <summary>
        /// TEntity is its own root when it implements IAggregateRoot; otherwise the argument of the
        /// first IAggregated&lt;T&gt; interface is the root, so an entity implementing
        /// IAggregated&lt;Order&gt; has root Order; with neither, framework usage is reported as
        /// invalid.
        /// </summary>
        private static Type GetRootType()
        {
            if( typeof( IAggregateRoot ).IsAssignableFrom( typeof( TEntity ) ) )
                return typeof( TEntity );

            foreach( var interfaceType in typeof( TEntity ).GetInterfaces() )
            {
                if( !interfaceType.IsGenericType )
                    continue;

                var genericDef = interfaceType.GetGenericTypeDefinition();
                if( genericDef == typeof( IAggregated<> ) )
                    return interfaceType.GetGenericArguments()[0];
            }

            throw ExceptionBuilder.InvalidFrameworkUsage( InternalErrors.RootTypeUnknown, typeof( TEntity ).GetQualifiedTypeName() );
        }
        private void SetDiscriminator( DiscriminatorBase<TEntity, TData> value )
        {
            // Setting the current value again is a no-op; once a discriminator is set, any other
            // value, null included, throws.
            if( value == discriminator )
                return;

            if( discriminator != null )
                throw ExceptionBuilder.InvalidOperation( InternalErrors.AmbiguousDiscriminator, DisplayNames.GetDisplayName( typeof( TEntity ), Thread.CurrentThread.CurrentUICulture ) );

            discriminator = value;
        }

        internal static IEnumerable<IMemberInfo> AllMembers
        {
            // Only available at runtime; throws exception if invoked within a static constructor.
            get
            {
                CheckInspecting();
                // Returns the values of the cached member dictionary built on first access.
                return instance.GetAllMembers().Values;
            }
        }
        internal static DiscriminatorBase<TEntity, TData> Discriminator
        {
            get { return instance.discriminator; }
            set { instance.SetDiscriminator( value ); }
        }
        internal static bool Inspecting
        {
            get { return instance.inspectingThread != null; }
            // Claiming succeeds only when no thread holds the flag, and releasing only when the
            // current thread holds it, so one thread cannot clear another thread's inspection.
            set
            {
                if( value )
                    Interlocked.CompareExchange( ref instance.inspectingThread, Thread.CurrentThread, null );
                else
                    Interlocked.CompareExchange( ref instance.inspectingThread, null, Thread.CurrentThread );
            }
        }
        internal static bool IsReadOnly
        {
            // Read-only when either the data type as a whole or this entity's storage kind says
            // so.
            get { return PersistenceInfo<TData>.IsReadOnly || instance.isReadOnly; }
        }
        internal static IEntityInfo<TData> Instance
        {
            get
            {
                CheckInspecting();
                return instance;
            }
        }
        internal static IEnumerable<IReferenceInfo<TData>> ReferenceInfos
        {
            get
            {
                CheckInspecting();
                lock( instance.syncRoot )
                    return instance.referenceInfos.ToList();
            }
        }
        internal static IEnumerable<IFieldInfo> FieldInfos
        {
            // Unlike the neighbouring accessors, this one does not wait for inspection to finish.
            get { return instance.GetAllFields(); }
        }
        internal static IEnumerable<IMemberInfo<TEntity>> EntityPropertyInfos
        {
            get
            {
                CheckInspecting();
                return instance.GetAllEntityPropertyInfos();
            }
        }
        internal static Type RootType
        {
            get { return instance.AggregateRootType; }
        }
        internal static void Add( IReferenceInfo<TData> referenceInfo )
        {
            lock( instance.syncRoot )
                instance.referenceInfos.Add( referenceInfo );
        }
        internal static void Add( IMemberInfo<TEntity> memberInfo )
        {
            lock( instance.syncRoot )
                instance.entityMemberInfos.Add( memberInfo );
        }
        /// <summary>
        /// Adds subtrees for aggregate-member references that must be cloned and whose type is not
        /// yet in the tree, then looks again for references that became relevant and were not
        /// handled in the previous round, stopping when a round finds none.
        /// </summary>
        internal static AggregateTreeNode CreateAggregateTree( AggregateTreeNode parentNode )
        {
            CheckInspecting();
            var relevantReferences = GetRelevantReferences( parentNode.Root );
            while( relevantReferences.Count > 0 )
            {
                CreateAggregateTreeCore( parentNode, relevantReferences );
                relevantReferences = GetRelevantReferences( parentNode.Root ).Except( relevantReferences ).ToList();
            }
            return parentNode;
        }
        private static IList<IReferenceInfo<TData>> GetRelevantReferences( AggregateTreeNode root )
        {
            lock( instance.syncRoot )
            {
                return instance.referenceInfos.Where( info =>
                    info.IsAggregateMember
                    && info.MustClone
                    && root.Find( info.MemberType ) == null ).ToList();
            }
        }
        private static void CreateAggregateTreeCore( AggregateTreeNode parentNode, IList<IReferenceInfo<TData>> relevantReferences )
        {
            foreach( var referenceInfo in relevantReferences )
                referenceInfo.AddAggregateSubtree( parentNode.AddChild<TEntity, TData>( referenceInfo ) );
        }
        internal static IEnumerable<IReference> GetReferences( IBusinessEntity<TData> entity )
        {
            CheckInspecting();
            lock( instance.syncRoot )
            {
                // References that give null for this entity are left out of the result.
                return instance.referenceInfos.Select( referenceInfo => referenceInfo.GetReference( entity ) ).Where( reference => reference != null ).ToList();
            }
        }
        internal static void Initialize( IBusinessEntity<TData> entity )
        {
            CheckInspecting();
            lock( instance.syncRoot )
            {
                foreach( var reference in instance.referenceInfos )
                    reference.Initialize( entity );
            }
        }
        internal static IMemberInfo GetMemberInformation( string memberName )
        {
            CheckInspecting();
            // Unknown names give null instead of throwing.
            instance.GetAllMembers().TryGetValue( memberName, out var memberInfo );
            return memberInfo;
        }
        internal static AggregateTreeNode FindAggregateNode( Type aggregated )
        {
            return instance.GetAggregateTree().Find( aggregated );
        }
        internal static void NotifyEntityProps( TEntity entity, IMemberInfo memberInfo, ListChangedEventArgs args = null )
        {
            // During inspection the property infos may be incomplete, so change notifications are
            // dropped.
            if( Inspecting )
                return;

            // Every entity property except the changed one is told about the change, then
            // referenced entities are marked for validation.
            foreach( var prop in EntityPropertyInfos.Where( info => info != memberInfo ) )
                prop.MemberChanged( entity, memberInfo, args );

            NotifyReferencedEntities( entity, memberInfo );
        }
        private static void NotifyReferencedEntities( TEntity entity, IMemberInfo memberInfo )
        {
            // Nothing to do when no validation references were registered or the change names no
            // member.
            if( instance.validationReferences == null || memberInfo == null )
                return;

            if( instance.validationReferences.TryGetValue( memberInfo.MemberName, out var references ) )
            {
                foreach( var referenceInfo in references )
                {
                    // Only items in the referenced list that are business entities are asked to
                    // revalidate.
                    foreach( var referencedEntity in referenceInfo.GetList( entity ).OfType<IBusinessEntity>() )
                        referencedEntity.NeedValidation();
                }
            }
        }
        internal static void SetStorageKind( StorageKind storageKind )
        {
            // The read-only flag is replaced on each call, whereas the view flag on the data type
            // is only ever switched on here.
            instance.isReadOnly = storageKind.HasFlag( StorageKind.IsReadOnly );
            if( storageKind.HasFlag( StorageKind.IsView ) )
                PersistenceInfo<TData>.IsView = true;
        }
        #region IEntityInfo<TData> Members

        Type IEntityInfo<TData>.EntityType
        {
            get { return typeof( TEntity ); }
        }
        Type IEntityInfo<TData>.InterfaceType
        {
            get { return interfaceType; }
        }
        IDiscriminator<TData> IEntityInfo<TData>.Discriminator
        {
            get { return discriminator; }
        }
        bool IEntityInfo<TData>.HasDefaultDiscriminator
        {
            // An entity with no discriminator counts as using the default one.
            get { return discriminator?.IsDefaultDiscriminator ?? true; }
        }
        bool IEntityInfo<TData>.IsAbstract
        {
            get { return typeof( TEntity ).IsInterface || typeof( TEntity ).IsAbstract; }
        }
        IEnumerable<IReferenceInfo<TData>> IEntityInfo<TData>.ReferenceInfos
        {
            get
            {
                CheckInspecting();
                lock( syncRoot )
                    return referenceInfos.ToList();
            }
        }
        void IEntityInfo<TData>.AddValidateOnChange( string memberName, string referenceName )
        {
            // Both names must resolve, the member through all known members and the reference
            // among the registered references, before anything is recorded.
            if( GetMemberInformation( memberName ) == null )
                throw ExceptionBuilder.MissingMember<TEntity>( memberName );

            var reference = ReferenceInfos.FirstOrDefault( info => info.MemberName == referenceName );
            if( reference == null )
                throw ExceptionBuilder.MissingMember<TEntity>( referenceName );

            if( validationReferences == null )
                validationReferences = new Dictionary<string, IList<IReferenceInfo>>();

            if( !validationReferences.TryGetValue( memberName, out var references ) )
                validationReferences.Add( memberName, references = new List<IReferenceInfo>() );

            // Registering the same pair twice stores the reference twice, so its entities are
            // asked to revalidate twice.
            references.Add( reference );
        }
        public IMemberInfo ResolveEntityMember( string memberName )
        {
            CheckInspecting();
            lock( syncRoot )
            {
                // References are checked before registered entity member infos; fields and
                // properties derived by reflection are not consulted here, unlike
                // GetMemberInformation.
                if( referenceInfos.TryGetItem( memberName, out var refInfo ) )
                    return refInfo;

                if( entityMemberInfos.TryGetItem( memberName, out var entityPropInfo ) )
                    return entityPropInfo;

                return null;
            }
        }

        #endregion
    }
}
