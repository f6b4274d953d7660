/*
 * Builds the expression nodes used when entities are resolved during LINQ-to-SQL translation:
 * column references that carry a table alias, reference-member expressions, primary-key column
 * lists and identity expressions. GetPrimaryKey feeds CreateIdentityExpression. A key of one
 * column becomes that column, and a composite key becomes a Tuple construction.
 */
using Jaltalia.Diagnostics;
using Jaltalia.PersistenceFramework.Internal;
using Jaltalia.PersistenceFramework.Linq.StatementModel;
using Jaltalia.Reflection;

using Remotion.Linq.SqlBackend.SqlStatementModel.Resolved;
using Remotion.Linq.SqlBackend.SqlStatementModel.Unresolved;
using Remotion.Linq.SqlBackend.SqlStatementModel;
using System.Reflection;
using System.Linq;
using System.Linq.Expressions;
using System;

namespace Jaltalia.PersistenceFramework.Linq
{
    internal static class LinqExecutionHelper
    {
        internal static SqlColumnExpression CreateSqlColumnExpression(IResolvedTableInfo tableInfo, IFieldInfo fieldInfo, Type fieldType)
        {
            // The explicit fieldType lets the column's type differ from the field's declared
            // MemberType, which the other overload uses instead.
            return new DasColumnDefinitionExpression(fieldInfo, fieldType, tableInfo.TableAlias);
        }

        internal static SqlColumnExpression CreateSqlColumnExpression(IResolvedTableInfo tableInfo, IFieldInfo fieldInfo)
        {
            return new DasColumnDefinitionExpression(fieldInfo, fieldInfo.MemberType, tableInfo.TableAlias);
        }

        internal static Expression CreateReferenceMemberExpression(SqlEntityExpression originatingEntity, MemberInfo memberInfo)
        {
            return new SqlEntityRefMemberExpression(originatingEntity, memberInfo);
        }

        internal static Expression[] GetPrimaryKey(SqlEntityExpression entity, IDataContextHelper helper)
        {
            // Key columns follow the order of PrimaryKeyFields, and that order also sets the tuple
            // item order in CreateIdentityExpression. Every key field must be an IDbFieldInfo or
            // the cast throws.
            var primaryKeys = helper.PrimaryKeyFields.Select(field => new NamedExpression(field.MemberName, entity.GetColumn(((IDbFieldInfo)field).FieldType, ((IDbFieldInfo)field).DbFieldName, isPrimaryKey: true))).ToArray();
            return primaryKeys;
        }

        internal static PropertyInfo GetProperty(Type type, string name)
        {
            return type.GetPropertyInfo(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!;
        }

        internal static Expression CreateIdentityExpression(IDataContextHelper helper, Expression[] primaryKey)
        {
            if (primaryKey.Length == 1)
            {
                return primaryKey[0];
            }

            // Arities 2 to 7 map to the matching Tuple type. An empty key, and any key of 8 or
            // more columns, reaches the default arm and throws NotSupported.
            Type genericTupleType = primaryKey.Length switch
            {
                2 => typeof(Tuple<,>),
                3 => typeof(Tuple<,,>),
                4 => typeof(Tuple<,,,>),
                5 => typeof(Tuple<,,,,>),
                6 => typeof(Tuple<,,,,,>),
                7 => typeof(Tuple<,,,,,,>),
                _ => throw ExceptionBuilder.NotSupported(LinqErrors.UnsupportedKeyLength, helper.EntityType.GetShortTypeName(), primaryKey.Length, helper.EntityType.GetShortTypeName())
            };

            // For example, keys (OrderId:int, LineNo:short) become new Tuple<int,short>(OrderId,
            // LineNo). Each generic argument is the type of the matching key expression, and the
            // closed tuple type has exactly one public constructor.
            return Expression.New(genericTupleType.MakeGenericType(primaryKey.Select(e => e.Type).ToArray()).GetConstructors().Single(), primaryKey);
        }


        internal static Expression CreateIdentityExpression(IDataContextHelper helper, SqlEntityExpression entity)
        {
            return CreateIdentityExpression(helper, GetPrimaryKey(entity, helper));
        }
    }
}
