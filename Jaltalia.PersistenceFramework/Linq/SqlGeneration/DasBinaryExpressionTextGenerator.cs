/*
 * Before the SQL for an infix operator is written, each operand is checked against the other one.
 * When a constant is compared with a column definition, the constant is replaced by the column's
 * FieldInfo.ToField result, unless the column is a Blob or both sides fall in the same type
 * family. GetTypeCode puts every integer width into one family, so only real mismatches such as
 * string against number cause a conversion.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using JetBrains.Annotations;
using Jaltalia.PersistenceFramework.Linq.StatementModel;
using Remotion.Linq.SqlBackend.SqlGeneration;

namespace Jaltalia.PersistenceFramework.Linq.SqlGeneration
{
	/// <summary>
	/// Represents an expression visitor that generates text for binary expressions according to the SQL standard.
	/// </summary>
    internal sealed class DasBinaryExpressionTextGenerator
        :   BinaryExpressionTextGenerator
    {
        internal DasBinaryExpressionTextGenerator(ISqlCommandBuilder commandBuilder, ExpressionVisitor expressionVisitor)
            :   base(commandBuilder, expressionVisitor)
        {
        }

        protected override void GenerateSqlForInfixOperatorCore(Expression left, Expression right, ExpressionType nodeType)
        {
            // Each operand is converted against the other. A constant is never a column
            // definition, so at most one side can change.
            var convertedLeft = TryConvertToFieldType ( left,right );
            var convertedRight = TryConvertToFieldType ( right,left );

            base.GenerateSqlForInfixOperatorCore ( convertedLeft,convertedRight,nodeType );
        }

        private static Expression TryConvertToFieldType ( Expression expression,Expression field )
        {
            var column = field as DasColumnDefinitionExpression;            // This only works with database field references.
            if ( column == null )
            {
                return expression;
            }

            if ( !( expression is ConstantExpression constant ) )        // This only works with constant values.
            {
                return expression;
            }

            if ( ((IDbFieldInfo)column.FieldInfo).FieldType == typeof(Blob) )
            {
                return expression;
            }

            var fieldCode = GetTypeCode ( ((IDbFieldInfo)column.FieldInfo).FieldType );
            var constantCode = GetTypeCode ( constant.Type );
            // For example, a constant int 5 against a long? column maps to Int64 on both sides and
            // stays as it is. A constant "5" against an int column is String against Int64, so it
            // is converted.
            if ( fieldCode == constantCode )
            {
                return expression;
            }

            var newValue = column.FieldInfo.ToField ( constant.Value );

            return Expression.Constant ( newValue );
        }

        private static TypeCode GetTypeCode ( Type fieldType )
        {
            // Nullable types are unwrapped first, so int? and int give the same code.
            var nonNullableType = LinqQueryHelper.GetNonNullableValueType ( fieldType );
            var typeCode = Type.GetTypeCode ( nonNullableType );

            switch ( typeCode )
            {
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    return TypeCode.Int64;
                default:
                    return typeCode;
            }
        }
    }
}
