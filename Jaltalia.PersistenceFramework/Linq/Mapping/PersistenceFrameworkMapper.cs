/*
 * Resolves the table, join, member, constant and type-check requests of the re-linq SQL backend
 * into SQL expressions for entity types, using data-context helpers. Helpers are cached per entity
 * type in knownHelpers, which starts with the query context's own helper and grows as resolution
 * meets new types. GetHelper, ParseObject and enum translation search only that cache, so they see
 * only types that resolution has already touched. Non-single references are wrapped as cached
 * translation-table properties, so a later join on one can be told apart and given an LCID
 * condition. Projection columns are collected here, and the database type picks the SQL generation
 * stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Jaltalia.Data.Interfaces;
using Jaltalia.Diagnostics;
using Jaltalia.Linq;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Linq.SqlGeneration;
using Jaltalia.PersistenceFramework.Linq.StatementModel;
using Remotion.Linq;
using Remotion.Linq.SqlBackend.MappingResolution;
using Remotion.Linq.SqlBackend.SqlGeneration;
using Remotion.Linq.SqlBackend.SqlStatementModel;
using Remotion.Linq.SqlBackend.SqlStatementModel.Resolved;
using Remotion.Linq.SqlBackend.SqlStatementModel.Unresolved;

namespace Jaltalia.PersistenceFramework.Linq.Mapping
{
   internal sealed class PersistenceFrameworkMapper : IPersistenceFrameworkMapper, IMappingResolver
   {
      private readonly LinqQueryContext queryContext;
      /// <summary>
      /// Filled only by AddProjectionColumns and handed out as-is by ProjectionColumns, with no
      /// de-duplication.
      /// </summary>
      private readonly List<ProjectionColumn> projectionColumns = new List<ProjectionColumn>();
      /// <summary>
      /// Cache of helpers looked up by exact entity type. Element 0 is always the query context's
      /// helper, which is added in the constructor.
      /// </summary>
      private readonly List<IDataContextHelper> knownHelpers = new List<IDataContextHelper>(2);
      /// <summary>
      /// Holds one entry per reference, matched by reference identity, so resolving the same
      /// non-single reference twice yields the same PropertyInfo object.
      /// </summary>
      private readonly List<TranslationTablePropertyInfo> translationTables = new List<TranslationTablePropertyInfo>();

      internal PersistenceFrameworkMapper( LinqQueryContext queryContext )
      {
         Check.Argument( queryContext, nameof(queryContext) );

         this.queryContext = queryContext;
         DatabaseType = queryContext.DatabaseType;

         // By default we only differentiate between MS SQL (default) and Oracle, as far
         // as syntax is concerned.
         if (DatabaseType == DatabaseType.Unknown)
            DatabaseType = DatabaseType.SqlServer;

         knownHelpers.Add(queryContext.Helper);
      }

      /// <summary>
      /// SqlServer and LocalSqlServer share the MS SQL stage. Unknown has already become SqlServer
      /// in the constructor, so only other unlisted values reach the throwing default branch.
      /// </summary>
      internal DasSqlGenerationStage CreateSqlGenerationStage( UniqueIdentifierGenerator generator )
      {
         switch (DatabaseType)
         {
            case DatabaseType.SqlServer:
            case DatabaseType.LocalSqlServer:
               return new MsSqlGenerationStage(this, generator);

            case DatabaseType.Oracle:
               return new OraSqlGenerationStage(this, generator);

            default:
               throw ExceptionBuilder.SwitchClauseDefaultError(DatabaseType);
         }
      }

      // We resolve virtual fields (e.g., Abstract.Book.Title) by finding the table that holds them (e.g.,
      // Book.Book.Title) and then joining to that table. For example:
      //
      // Source: SELECT FROM Abstract.Book AS t0 WHERE t0.[Title] LIKE '%airy%'
      // Resolved: SELECT FROM [Book.Book] AS t0 INNER JOIN [Abstract.Book] AS t1 ON t0.[ISBN] = t1.[ISBN] AND t0.[LCID] = 1033 WHERE t1.Title LIKE '%airy%'

      private Expression CreateMirrorExpression( IMirroredMemberInfo mirrorInfo, SqlEntityExpression originatingEntity )
      {
         // Builds originatingEntity.Reference.Member. For a non-single reference, the reference
         // property is swapped for the cached translation-table property, so ResolveJoinInfo later
         // recognises it and joins with the LCID condition.
         IReferenceInfo referenceInfo = mirrorInfo.ReferenceInfo;
         PropertyInfo referenceProperty = LinqExecutionHelper.GetProperty(originatingEntity.Type, referenceInfo.MemberName);
         if (!referenceInfo.IsSingle)
            referenceProperty = MakeTranslationTablePropertyInfo(referenceInfo, referenceProperty);

         return Expression.Property(LinqExecutionHelper.CreateReferenceMemberExpression(originatingEntity, referenceProperty), LinqExecutionHelper.GetProperty(referenceInfo.MemberType, mirrorInfo.MemberInfo.MemberName));
      }

      private ResolvedJoinInfo CreateResolvedJoinInfo( SqlEntityExpression originatingEntity, IReferenceInfo referenceInfo, IResolvedTableInfo joinedTableInfo, bool includeLcidField )
      {
         // Each local key field is matched to exactly one column of the originating entity; Single
         // throws if a column is missing or appears twice. Zip pairs the other side's keys with
         // these columns by position and stops at the shorter list.
         IEnumerable<SqlColumnExpression> foreignKeyColumns = referenceInfo.MyKeyDefinition.Select(key => originatingEntity.Columns.Single(c => c.ColumnName == key.DbFieldName));
         IEnumerable<SqlColumnExpression> primaryKeyColumns = referenceInfo.TheirKeyDefinition.Zip(foreignKeyColumns, (key, column) => LinqExecutionHelper.CreateSqlColumnExpression(joinedTableInfo, key, column.Type));

         if (!includeLcidField)
         {
            return new DasResolvedJoinInfo(joinedTableInfo, foreignKeyColumns, primaryKeyColumns, referenceInfo.IsSingle && referenceInfo.MustExist);
         }

         // Restricts the joined rows to the current UI culture, e.g. LCID = 1033 as in the example
         // above, so that a translation list behaves like a single row.
         Expression additionalJoinCondition = Expression.Equal(LinqExecutionHelper.CreateSqlColumnExpression(joinedTableInfo, referenceInfo.LcidField, typeof(int)), Expression.Constant(queryContext.DataContext.UiCulture.LCID));
         return new DasResolvedJoinInfo(joinedTableInfo, foreignKeyColumns, primaryKeyColumns, additionalJoinCondition);
      }

      private DasResolvedSimpleTableInfo CreateResolvedTableInfo( Type itemType, UniqueIdentifierGenerator generator )
      {
         IDataContextHelper helper = GetOrAddHelper(itemType);
         // The second argument is true when the joined table lives in a database other than the
         // query's own. The alias comes from the generator with the prefix "t".
         return new DasResolvedSimpleTableInfo(helper, helper.TableIdentifier.DatabaseName != queryContext.Helper.TableIdentifier.DatabaseName, generator.GetUniqueIdentifier("t"));
      }

      private IDataContextHelper GetHelperChecked( Type entityType )
      {
         // Loads the metadata before checking whether the query's main database can join this
         // table's database. A type that fails the check throws and never enters the cache.
         var helper = DataContextHelper.GetHelper(entityType).EnsureMetadataLoaded();
         if (!queryContext.Helper.CanJoin(helper.TableCache.DatabaseInfo))
         {
            throw ExceptionBuilder.InvalidOperation(LinqErrors.MixedDatabasesInQuery, helper.TableIdentifier.DatabaseName, queryContext.Helper.TableIdentifier.DatabaseName);
         }

         return helper;
      }

      private IDataContextHelper GetOrAddHelper( Type entityType )
      {
         // A linear search by exact type, so a derived entity type gets its own helper entry.
         IDataContextHelper helper = knownHelpers.Find(known => known.EntityType == entityType);
         if (helper == null)
         {
            knownHelpers.Add(helper = GetHelperChecked(entityType));
         }

         return helper;
      }

      private IFieldInfo LocateObjectField( Type objectType, object value )
      {
         try
         {
            // Takes the first database field, across all cached helpers, whose non-nullable member
            // type equals objectType; e.g. a field of type MyEnum? matches MyEnum. If there is no
            // match, First throws, and the error is rewrapped with the type and the value.
            return knownHelpers.SelectMany(helper => helper.DatabaseFields).First(info => objectType == LinqQueryHelper.GetNonNullableValueType(info.MemberType));
         }
         catch (Exception e)
         {
            throw e.WrapWithMessage(LinqErrors.UnknownObjectType.FormatWith(TypeDisplayHelper.GetShortTypeName(objectType), value.ToString()));
         }
      }

      private PropertyInfo MakeTranslationTablePropertyInfo( IReferenceInfo referenceInfo, PropertyInfo listProperty )
      {
         TranslationTablePropertyInfo info = translationTables.Find(existing => ReferenceEquals(existing.ReferenceInfo, referenceInfo));
         if (info == null)
         {
            translationTables.Add(info = new TranslationTablePropertyInfo(referenceInfo, listProperty));
         }

         return info;
      }

      private Expression ResolveConstantEnum( ConstantExpression enumExpression )
      {
         // we need the result type to be the original enum type, so that COALESCE etc. returns something compatible.
         Type enumerationType = enumExpression.Type;
         object value = TranslateEnum(LinqQueryHelper.GetNonNullableValueType(enumerationType), enumExpression.Value);
         var textValue = value as string;
         // String database values become quoted SQL literals with single quotes doubled, e.g.
         // O'Neil becomes 'O''Neil'. Any other value is written through ToString. In both cases
         // the expression keeps the original enum type.
         return textValue != null ? new SqlCustomTextExpression("'" + textValue.Replace("'", "''") + "'", enumerationType) : new SqlCustomTextExpression(value.ToString(), enumerationType);
      }

      private object TranslateEnum( Type enumType, object value )
      {
         // A field that exists but maps this value to null is treated as an unknown value and
         // throws.
         object dbValue = LocateObjectField(enumType, value).ToField(value);
         if (dbValue == null)
            throw ExceptionBuilder.InvalidOperation(LinqErrors.UnknownObjectType, TypeDisplayHelper.GetShortTypeName(enumType), value.ToString());

         return dbValue;
      }

      public IList<ProjectionColumn> ProjectionColumns
      {
         get { return projectionColumns; }
      }

      public string DatabaseName
      {
         get { return queryContext.Helper.TableIdentifier.DatabaseName; }
      }

      public DatabaseType DatabaseType { get; }

      public DataContextBase DataContext
      {
         get { return queryContext.DataContext; }
      }

      public void AddProjectionColumns( IEnumerable<ProjectionColumn> newColumns )
      {
         projectionColumns.AddRange(newColumns);
      }

      object IPersistenceFrameworkMapper.ConvertEnumToDbValue( Type enumType, object value )
      {
         return TranslateEnum(enumType, value);
      }

      public IDataContextHelper GetHelper( Type entityType )
      {
         try
         {
            return knownHelpers.Single(helper => helper.EntityType == entityType);
         }
         catch (Exception e)
         {
            throw e.WrapWithMessage(LinqErrors.UnknownEntityType.FormatWith(TypeDisplayHelper.GetQualifiedTypeName(entityType)));
         }
      }

      /// <summary>
      /// A null or empty input gives default(T) without any lookup. Otherwise the field is found by
      /// the non-nullable type, so T = int? parses through an int field, and a null parse result
      /// also becomes default(T).
      /// </summary>
      public T ParseObject<T>( string value )
      {
         if (!value.IsNullOrEmpty())
         {
            object parsedValue = LocateObjectField(LinqQueryHelper.GetNonNullableValueType(typeof(T)), value).Parse(value);
            if (parsedValue == null)
               parsedValue = default(T);

            return (T)parsedValue;
         }

         return default(T);
      }

      public Expression ResolveConstantExpression( ConstantExpression constantExpression )
      {
         Check.Argument(constantExpression, nameof(constantExpression));
         object rawValue = constantExpression.Value;
         // A null constant is passed on unchanged, before the enum and entity checks.
         if (rawValue == null)
         {
            return constantExpression;
         }

         if (LinqQueryHelper.IsEnumType(constantExpression.Type))
         {
            // use the specialized path for enums
            return ResolveConstantEnum(constantExpression);
         }

         var rawEntity = rawValue as IBusinessEntity;
         if (rawEntity == null)
         {
            return constantExpression;
         }

         IDataContextHelper helper = GetOrAddHelper(rawEntity.GetType());

         // Only single-column keys can stand in for an entity constant; an entity with two key
         // fields throws NotSupported here.
         if (helper.PrimaryKeyFields.Count() > 1)
         {
            throw ExceptionBuilder.NotSupported(LinqErrors.NoCompoundKeysInWhere, TypeDisplayHelper.GetShortTypeName(helper.EntityType));
         }

         // The entity's key value is read as a database value, so the constant compares against
         // columns through the entity's identity expression.
         Expression[] identityExpressions = helper.PrimaryKeyFields.Select(member => Expression.Constant(member.GetDbValue(rawEntity))).ToArray();

         return new SqlEntityConstantExpression(constantExpression.Type, rawEntity, LinqExecutionHelper.CreateIdentityExpression(helper, identityExpressions));
      }

      public ResolvedJoinInfo ResolveJoinInfo( UnresolvedJoinInfo joinInfo, UniqueIdentifierGenerator generator )
      {
         Check.Argument( joinInfo, nameof(joinInfo) );
         Check.Argument( generator, nameof(generator) );

         // A translation-table property carries its reference directly. Any other member is
         // resolved by name on the originating entity's helper, and the cast throws if the result
         // is not a reference.
         IReferenceInfo referenceInfo = (joinInfo.MemberInfo as TranslationTablePropertyInfo)?.ReferenceInfo ?? (IReferenceInfo)GetOrAddHelper(joinInfo.OriginatingEntity.Type).ResolveMember(joinInfo.MemberInfo.Name);

         IResolvedTableInfo joinedTableInfo = CreateResolvedTableInfo(referenceInfo.MemberType, generator);

         // The LCID condition is added only when the join yields one row but the reference is a
         // list, which is the translation-table case set up by CreateMirrorExpression.
         return CreateResolvedJoinInfo(joinInfo.OriginatingEntity, referenceInfo, joinedTableInfo, joinInfo.Cardinality == JoinCardinality.One && !referenceInfo.IsSingle);
      }

      /// <summary>
      /// Member access on a plain column always throws NotSupported; only entity expressions
      /// support members.
      /// </summary>
      Expression IMappingResolver.ResolveMemberExpression( SqlColumnExpression sqlColumnExpression, MemberInfo memberInfo )
      {
         Check.Argument( memberInfo, nameof(memberInfo) );

         throw ExceptionBuilder.NotSupported(LinqErrors.NoMemberAccessOnColumns, sqlColumnExpression, TypeDisplayHelper.GetShortTypeName(memberInfo.DeclaringType), memberInfo.Name);
      }

      public Expression ResolveMemberExpression( SqlEntityExpression originatingEntity, MemberInfo memberInfo )
      {
         Check.Argument( originatingEntity, nameof(originatingEntity) );
         Check.Argument( memberInfo, nameof(memberInfo) );

         try
         {
            // Checks run in order: reference, then a field stored in the table, then a mirrored
            // member. A field not stored in the table and not mirrored falls through to the final
            // throw.
            IMemberInfo resolvedMember = GetOrAddHelper(originatingEntity.Type).ResolveMember(memberInfo.Name);

            if (resolvedMember is IReferenceInfo)
            {
               return LinqExecutionHelper.CreateReferenceMemberExpression(originatingEntity, memberInfo);
            }

            var fieldInfo = resolvedMember as IFieldInfo;
            if (fieldInfo != null && fieldInfo.ExistsInTable)
            {
               return originatingEntity.Columns.Single(c => c.ColumnName == fieldInfo.DbFieldName);
            }

            var mirrorInfo = resolvedMember as IMirroredMemberInfo;
            if (mirrorInfo != null)
               return CreateMirrorExpression(mirrorInfo, originatingEntity);
         }
         catch (InvalidOperationException e)
         {
            // An InvalidOperationException from the lookup, such as Single finding no column, is
            // rethrown as an unknown-property error that keeps the original as its inner
            // exception.
            throw ExceptionBuilder.InvalidOperation(e, InternalErrors.UnknownEntityProperty, memberInfo.Name, TypeDisplayHelper.GetShortTypeName(originatingEntity.Type));
         }

         throw ExceptionBuilder.InvalidOperation(InternalErrors.UnknownEntityProperty, memberInfo.Name, TypeDisplayHelper.GetShortTypeName(originatingEntity.Type));
      }

      public SqlEntityDefinitionExpression ResolveSimpleTableInfo( IResolvedTableInfo tableInfo, UniqueIdentifierGenerator generator )
      {
         Check.Argument( tableInfo, nameof(tableInfo) );
         Check.Argument( generator, nameof(generator) );

         IDataContextHelper helper = GetOrAddHelper(tableInfo.ItemType);
         // Only fields that exist in the table become columns; the identity of each entity is
         // built later through the same helper.
         var sqlColumnList = helper.DatabaseFields.Where( info => info.ExistsInTable ).Select(fieldInfo => LinqExecutionHelper.CreateSqlColumnExpression(tableInfo, fieldInfo)).ToArray();

         return new DasEntityDefinitionExpression(tableInfo.ItemType, tableInfo.TableAlias, null, entity => LinqExecutionHelper.CreateIdentityExpression(helper, entity), helper, sqlColumnList);
      }

      public IResolvedTableInfo ResolveTableInfo( UnresolvedTableInfo tableInfo, UniqueIdentifierGenerator generator )
      {
         Check.Argument( tableInfo, nameof(tableInfo) );
         Check.Argument( generator, nameof(generator) );

         return CreateResolvedTableInfo(tableInfo.ItemType, generator);
      }

      public Expression ResolveTypeCheck( Expression expression, Type desiredType )
      {
         Check.Argument( expression, nameof(expression) );
         Check.Argument( desiredType, nameof(desiredType) );

         // The helper is fetched before any assignability test, so an entity type from a database
         // that cannot be joined throws here even for a trivial upcast.
         IDataContextHelper desiredTypeHelper = typeof(IBusinessEntity).IsAssignableFrom(desiredType) ? GetOrAddHelper(desiredType) : null;


         // success right away if we're already asking for a more precisely defined type
         // for example, if the Entity type matches, or the expression is assignable to a base type of Entity
         if (desiredType.IsAssignableFrom(expression.Type))
         {
            return Expression.Constant(true);
         }

         // Only a downcast to an entity type can be checked in SQL; unrelated types and non-entity
         // targets are invalid casts.
         if (!expression.Type.IsAssignableFrom(desiredType) || desiredTypeHelper == null)
         {
            throw ExceptionBuilder.InvalidCast(expression.Type, desiredType);
         }

         // get the discriminator for this table
         IDiscriminator discriminator = desiredTypeHelper.Discriminator;
         if (discriminator != null)
         {
            // For example, when a Base-typed expression is tested against Derived, the derived
            // type's discriminator builds the match condition. Without a discriminator the cast
            // cannot be checked and throws.
            return discriminator.GetMatchExpression(expression);
         }

         throw ExceptionBuilder.InvalidCast(expression.Type, desiredType);
      }

      public Expression TryResolveOptimizedIdentity( SqlEntityRefMemberExpression entityRefMemberExpression )
      {
         // Always returns null, offering no optimized form for this identity.
         return null;
      }

      public Expression TryResolveOptimizedMemberExpression( SqlEntityRefMemberExpression entityRefMemberExpression, MemberInfo memberInfo )
      {
         // Always returns null, offering no optimized form for this member.
         return null;
      }
   }
}
