/*
 * Translates calls to System.Math overloads into SQL function expressions for the database dialect
 * held in the databaseType field. Transform upper-cases the method name and passes it through a
 * switch. Each case can rename the function, reorder or pad its arguments, or swap the call for a
 * conditional on the current dialect. Any other call is emitted as a function named after the
 * method, with the arguments in their original order. A case that checks its own argument count
 * records this in a flag, and names that no case handles fall back to a one-argument check.
 * SupportedMethods lists the overloads this translation covers.
 */
namespace Jaltalia.PersistenceFramework.Linq.Transformers
{
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;

    using Jaltalia.Data.Interfaces;
    using Remotion.Linq.SqlBackend.SqlPreparation;
    using Remotion.Linq.SqlBackend.SqlPreparation.MethodCallTransformers;
    using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;

    /// <summary>
    ///     Transforms calls to the <see cref="Math" /> methods.
    /// </summary>
    /// <remarks>
    ///     Note that only the <see cref="Math.Abs(decimal)" />, <see cref="Math.Abs(double)" />,
    ///     <see cref="Math.Abs(short)" />, <see cref="Math.Abs(int)" />, <see cref="Math.Abs(long)" />,
    ///     <see cref="Math.Abs(sbyte)" />, <see cref="Math.Abs(float)" />, <see cref="Math.Acos(double)" />,
    ///     <see cref="Math.Asin(double)" />, <see cref="Math.Atan(double)" />, <see cref="Math.Ceiling(decimal)" />,
    ///     <see cref="Math.Ceiling(double)" />, <see cref="Math.Cos(double)" />, <see cref="Math.Exp(double)" />,
    ///     <see cref="Math.Floor(decimal)" />, <see cref="Math.Floor(double)" />, <see cref="Math.Log(double)" />,
    ///     <see cref="Math.Log(double,double)" />, <see cref="Math.Log10(double)" />, <see cref="Math.Max(byte,byte)" />,
    ///     <see cref="Math.Max(decimal,decimal)" />, <see cref="Math.Max(double,double)" />,
    ///     <see cref="Math.Max(short,short)" />, <see cref="Math.Max(int,int)" />, <see cref="Math.Max(long,long)" />,
    ///     <see cref="Math.Max(sbyte,sbyte)" />, <see cref="Math.Max(float,float)" />, <see cref="Math.Max(ushort,ushort)" />,
    ///     <see cref="Math.Max(uint,uint)" />, <see cref="Math.Max(ulong,ulong)" />, <see cref="Math.Min(byte,byte)" />,
    ///     <see cref="Math.Min(decimal,decimal)" />, <see cref="Math.Min(double,double)" />,
    ///     <see cref="Math.Min(short,short)" />, <see cref="Math.Min(int,int)" />, <see cref="Math.Min(long,long)" />,
    ///     <see cref="Math.Min(sbyte,sbyte)" />, <see cref="Math.Min(float,float)" />, <see cref="Math.Min(ushort,ushort)" />,
    ///     <see cref="Math.Min(uint,uint)" />, <see cref="Math.Min(ulong,ulong)" />, <see cref="Math.Pow(double,double)" />,
    ///     <see cref="Math.Round(decimal)" />, <see cref="Math.Round(double)" />, <see cref="Math.Round(decimal,int)" />, <see cref="Math.Round(double,int)" />,
    ///     <see cref="Math.Sign(decimal)" />, <see cref="Math.Sign(double)" />, <see cref="Math.Sign(short)" />,
    ///     <see cref="Math.Sign(int)" />, <see cref="Math.Sign(long)" />, <see cref="Math.Sign(sbyte)" />, <see cref="Math.Sign(float)" />,
    ///     <see cref="Math.Sin(double)" />, <see cref="Math.Sqrt(double)" />, <see cref="Math.Tan(double)" />,
    ///     <see cref="Math.Truncate(decimal)" /> and <see cref="Math.Truncate(double)" /> are supported.
    /// </remarks>
    internal sealed class MathMethodCallTransformer : IMethodCallTransformer
    {
        /// <summary>
        /// The dialect chosen at construction. It decides the function names and argument shapes
        /// that Transform emits, and the instance holds no other state.
        /// </summary>
        private readonly DatabaseType databaseType;

        /// <summary>
        ///     Initializes a new instance of the <see cref="MathMethodCallTransformer" /> class.
        /// </summary>
        internal MathMethodCallTransformer(DatabaseType databaseType) => this.databaseType = databaseType;

        /// <summary>
        /// Wraps the utility check so a case can assign its outcome to the flag in one step. A
        /// count outside allowed makes the utility throw, so the result is only ever true.
        /// </summary>
        private static bool CheckArgumentCount(MethodCallExpression methodCallExpression, params int[] allowed)
        {
            MethodCallTransformerUtility.CheckArgumentCount(methodCallExpression, allowed);

            return true;
        }

        /// <summary>
        /// Builds "first op second ? first : second", typed as the call's result. With GreaterThan,
        /// Max(3, 7) tests 3 &gt; 7, which is false, and yields 7. With LessThan, Min(3, 7) tests 3
        /// &lt; 7 and yields 3. On equal values the second argument is returned, which holds the
        /// same value. Each argument appears twice in the tree, once in the test and once as a
        /// branch.
        /// </summary>
        private static ConditionalExpression CreateConditionalExpression(ExpressionType expressionType, MethodCallExpression methodCallExpression)
        {
            var firstArgument = methodCallExpression.Arguments[0];
            var secondArgument = methodCallExpression.Arguments[1];

            return Expression.Condition(Expression.MakeBinary(expressionType, firstArgument, secondArgument), firstArgument, secondArgument, methodCallExpression.Type);
        }

        /// <summary>
        ///     Transforms the specified method call expression.
        /// </summary>
        /// <param name="methodCallExpression">The method call expression.</param>
        /// <returns>
        ///     The transformed expression.
        /// </returns>
        public Expression Transform(MethodCallExpression methodCallExpression)
        {
            // Only static calls are accepted, so Arguments holds every operand and there is no
            // instance object to translate.
            MethodCallTransformerUtility.CheckStaticMethod(methodCallExpression);

            // The switch below matches on this upper-case form. The same string is the SQL
            // function name when no case renames it, so Math.Sqrt becomes SQRT and Math.Abs
            // becomes ABS.
            var methodName = methodCallExpression.Method.Name.ToUpperInvariant();
            // Stays false unless a case has validated the count itself. This keeps the
            // one-argument fallback check from rejecting the two-argument forms of Log, Max, Min,
            // Pow and Round.
            var checkedArgumentCount = false;

            switch (methodName)
            {
                // Only PostgreSQL renames this to CEIL. On other dialects the guard fails, no case
                // matches and CEILING is emitted. Neither path sets the flag, so Ceiling always
                // goes through the one-argument fallback check.
                case "CEILING" when databaseType == DatabaseType.PostgreSql:
                    methodName = "CEIL";

                    break;

                // Log accepts both the one-argument natural-log form and the form with a base.
                case "LOG":
                    checkedArgumentCount = CheckArgumentCount(methodCallExpression, allowed: new[] { 1, 2 });

                    // With one argument Math.Log is the natural logarithm, which PostgreSQL calls
                    // LN; its two-argument LOG, like Oracle's, takes the base first.
                    if (databaseType == DatabaseType.PostgreSql && methodCallExpression.Arguments.Count == 1)
                    {
                        methodName = "LN";
                    }
                    else if (methodCallExpression.Arguments.Count == 2 && (databaseType == DatabaseType.PostgreSql || databaseType == DatabaseType.Oracle))
                    {
                        // The arguments are swapped here, so Math.Log(8, 2) becomes LOG(2, 8). Any
                        // other dialect keeps LOG with the value first, and so does a one-argument
                        // call outside PostgreSQL.
                        return new SqlFunctionExpression(methodCallExpression.Type, "LOG", methodCallExpression.Arguments[1], methodCallExpression.Arguments[0]);
                    }

                    break;

                case "LOG10":
                    // Log10 has only a one-argument form.
                    checkedArgumentCount = CheckArgumentCount(methodCallExpression, allowed: new[] { 1 });

                    if (databaseType == DatabaseType.PostgreSql)
                    {
                        // PostgreSQL has no LOG10, so this emits LOG with a literal base 10 before
                        // the value.
                        return new SqlFunctionExpression(methodCallExpression.Type, "LOG", new SqlLiteralExpression(10, false), methodCallExpression.Arguments.Single());
                    }

                    // Dialects other than PostgreSQL emit LOG10 with the single argument.
                    break;

                case "MAX":
                    // Max and Min must have exactly two operands, because the conditional and the
                    // GREATEST/LEAST forms both read two.
                    checkedArgumentCount = CheckArgumentCount(methodCallExpression, allowed: new[] { 2 });

                    // Where IsSqlServer reports true, the greater value comes from a conditional
                    // built by CreateConditionalExpression instead of from a function call.
                    if (databaseType.IsSqlServer())
                    {
                        return CreateConditionalExpression(ExpressionType.GreaterThan, methodCallExpression);
                    }

                    // Other dialects get GREATEST(a, b), with the two arguments in their original
                    // order.
                    methodName = "GREATEST";

                    break;

                case "MIN":
                    checkedArgumentCount = CheckArgumentCount(methodCallExpression, allowed: new[] { 2 });

                    // The SQL Server path mirrors Max, but with a less-than test.
                    if (databaseType.IsSqlServer())
                    {
                        return CreateConditionalExpression(ExpressionType.LessThan, methodCallExpression);
                    }

                    // Other dialects get LEAST(a, b).
                    methodName = "LEAST";

                    break;

                case "POW":
                    checkedArgumentCount = CheckArgumentCount(methodCallExpression, allowed: new[] { 2 });
                    // Math.Pow(2, 3) becomes POWER(2, 3) on every dialect.
                    methodName = "POWER";

                    break;

                case "ROUND":
                    checkedArgumentCount = CheckArgumentCount(methodCallExpression, allowed: new[] { 1, 2 });

                    // On SQL Server, a one-argument round is padded with a literal 0 as the
                    // length, so Round(x) becomes ROUND(x, 0). The two-argument form, and every
                    // form on other dialects, passes through as ROUND with the original arguments.
                    if (databaseType.IsSqlServer() && methodCallExpression.Arguments.Count == 1)
                    {
                        return new SqlFunctionExpression(methodCallExpression.Type, "ROUND", methodCallExpression.Arguments.Single(), new SqlLiteralExpression(0, false));
                    }

                    break;

                case "TRUNCATE":
                    checkedArgumentCount = CheckArgumentCount(methodCallExpression, allowed: new[] { 1 });

                    if (databaseType.IsSqlServer())
                    {
                        // SQL Server's ROUND truncates when its third argument is nonzero.
                        // Truncate(x) therefore becomes ROUND(x, 0, 1), which drops the fraction,
                        // so 2.7 gives 2.
                        return new SqlFunctionExpression(methodCallExpression.Type, "ROUND", methodCallExpression.Arguments.Single(), new SqlLiteralExpression(0, false), new SqlLiteralExpression(1, false));
                    }

                    // Other dialects get TRUNC(x).
                    methodName = "TRUNC";

                    break;
            }

            // Names that no case handled, such as Abs, Sign, Sqrt, Floor and Ceiling, must have
            // exactly one argument.
            if (!checkedArgumentCount)
            {
                CheckArgumentCount(methodCallExpression, allowed: new[] { 1 });
            }

            // The arguments go through in call order under the function name, renamed or not. For
            // example, Math.Max(a, b) outside SQL Server arrives here as GREATEST(a, b).
            return new SqlFunctionExpression(methodCallExpression.Type, methodName, methodCallExpression.Arguments.ToArray());
        }

        /// <summary>
        /// The overloads this transformer covers, resolved once when the type initializes.
        /// Transform tells them apart only by name and argument count. A new entry whose SQL name
        /// or argument order differs from the .NET method therefore also needs a case in the
        /// switch.
        /// </summary>
        internal static MethodInfo[] SupportedMethods { get; } =
        {
            // Math.Abs

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Abs", typeof(decimal)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Abs", typeof(double)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Abs", typeof(short)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Abs", typeof(int)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Abs", typeof(long)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Abs", typeof(sbyte)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Abs", typeof(float)),

            // Math.Acos

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Acos", typeof(double)),

            // Math.Asin

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Asin", typeof(double)),

            // Math.Atan

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Atan", typeof(double)),

            // Math.Ceiling

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Ceiling", typeof(decimal)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Ceiling", typeof(double)),

            // Math.Cos

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Cos", typeof(double)),

            // Math.Exp

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Exp", typeof(double)),

            // Math.Floor

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Floor", typeof(decimal)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Floor", typeof(double)),

            // Math.Log

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Log", typeof(double)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Log", typeof(double), typeof(double)),

            // Math.Log10

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Log10", typeof(double)),

            // Math.Max

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Max", typeof(byte), typeof(byte)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Max", typeof(decimal), typeof(decimal)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Max", typeof(double), typeof(double)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Max", typeof(short), typeof(short)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Max", typeof(int), typeof(int)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Max", typeof(long), typeof(long)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Max", typeof(sbyte), typeof(sbyte)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Max", typeof(float), typeof(float)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Max", typeof(ushort), typeof(ushort)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Max", typeof(uint), typeof(uint)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Max", typeof(ulong), typeof(ulong)),

            // Math.Min

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Min", typeof(byte), typeof(byte)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Min", typeof(decimal), typeof(decimal)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Min", typeof(double), typeof(double)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Min", typeof(short), typeof(short)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Min", typeof(int), typeof(int)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Min", typeof(long), typeof(long)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Min", typeof(sbyte), typeof(sbyte)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Min", typeof(float), typeof(float)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Min", typeof(ushort), typeof(ushort)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Min", typeof(uint), typeof(uint)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Min", typeof(ulong), typeof(ulong)),

            // Math.Pow

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Pow", typeof(double), typeof(double)),

            // Math.Round

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Round", typeof(decimal)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Round", typeof(double)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Round", typeof(decimal), typeof(int)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Round", typeof(double), typeof(int)),

            // Math.Sign

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Sign", typeof(decimal)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Sign", typeof(double)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Sign", typeof(short)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Sign", typeof(int)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Sign", typeof(long)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Sign", typeof(sbyte)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Sign", typeof(float)),

            // Math.Sin

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Sin", typeof(double)),

            // Math.Sqrt

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Sqrt", typeof(double)),

            // Math.Tan

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Tan", typeof(double)),

            // Math.Truncate

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Truncate", typeof(decimal)),

            MethodCallTransformerUtility.GetStaticMethod(typeof(Math), "Truncate", typeof(double)),
        };
    }
}
