using System;
using System.Diagnostics;
using System.IO;
using Jaltalia.Diagnostics;
using Jaltalia.PersistenceFramework.Internal;

namespace Jaltalia.PersistenceFramework.Linq
{
    /// <summary>
    /// <para>SQL methods that should only be used in LINQ queries (see <see langword="Exception"/>) for the details on using this <see paramref="LinqException"/>)</para>
    /// <para>These methods are translated to SQL and are NOT to be executed in program code, only in Linq queries. Typically each has a counterpart in .net (e.g. StringEx -> SqlLike) so when combining .net LINQ's with SQL LINQ's make sure you define both, otherwise source code might break because of missing source code and SQL methods.</para>
    /// </summary>
    public static class LinqExtensions
    {
        /// <summary>
        /// <strong>Warning:</strong>This method is not specified by developers and is not to be called in program code. It should only be used by Jaltalia.Das as part of LINQ.
        /// This method returns a linq exception. It is used in extension  methods of StringEx such as Sql.Like. It shouldn't be expected to be executed in any circumstances. Instead it specifies
        /// how to a method in the database server. Thankfully Jaltalia.Das already has implementations for many simple ones.
        /// </summary>
        public static Exception SqlMethod(params Object[] args)
        {
            // The bodies of the marker methods below are never meant to run. Reaching this method
            // means a marker ran as plain code, outside a translated query.
            try
            {
                // Frame 1 is the marker method that called this one, so the message names it.
                // Inlining or a stripped stack could report a different frame.
                var stackFrame = new StackFrame(1);
                var methodBase = stackFrame.GetMethod()!;
                // The throw never completes normally. The declared Exception return type only lets
                // callers write 'throw SqlMethod(...)' in expression-bodied members.
                throw ExceptionBuilder.InvalidOperation(LinqErrors.SqlMethod, methodBase.DeclaringType!.GetShortTypeName(), methodBase.Name, String.Join(", ", args));
            }
            catch
            {
            throw;
            }
        }

        /// <summary>
        /// Similar to the .NET method but uses the SQL 'like' functionality. See http://msdn.microsoft.com/en-us/library/ms179859.aspx
        /// </summary>
        public static Boolean SqlLike(this String source, String pattern) => throw SqlMethod(source, pattern);

        /// <summary>
        /// Similar to the .NET method but uses the SQL 'like' functionality. See http://msdn.microsoft.com/en-us/library/ms179859.aspx
        /// </summary>
        public static Boolean SqlLike(this Stream source, String pattern) => throw SqlMethod(source, pattern);
        /// <summary>
        /// Similar to the .NET method but uses the SQL 'contains' functionality. See http://msdn.microsoft.com/en-us/library/ms189760.aspx
        /// </summary>
        public static Boolean Contains(this Stream source, String value) => throw SqlMethod(source, value);

        /// <summary>
        /// For example: SampleColumn.Between(1, 99) translates to: SampleColumn BETWEEN 1 AND 99
        /// </summary>
        public static Boolean Between<T>(this T value, T lowBound, T highBound) where T : struct, IComparable<T>, IEquatable<T>, IFormattable => throw SqlMethod(value, lowBound, highBound);

        /// <summary>
        /// For example: SampleColumn.Between('A', 'Z') translates to: SampleColumn BETWEEN 'A' AND 'Z'
        /// </summary>
        public static Boolean Between(this String value, String lowBound, String highBound) => throw SqlMethod(value, lowBound, highBound);
        /// <summary>
        /// For example, value.SqlContains("\"t*\"", SqlContainsOptions.FormsOfInflectional) 
        /// translates to CONTAINS(column_name, 'FORMSOF(INFLECTIONAL,"t*")').
        /// </summary>
        public static Boolean SqlContains(this String value, String searchCondition, SqlContainsOptions options) => throw SqlMethod(value, searchCondition, options);

        ///<summary>
        ///For example, value.SqlContains("\"t*\"", SqlContainsOptions.WordProximity, 25) translates 
        ///to the Transact-SQL predicate CONTAINS(column_name, 'NEAR ((FORMSOF(INFLECTIONAL,"t*"),25))')
        /// </summary>
        public static Boolean SqlContains(this String value, String searchCondition, SqlContainsOptions options, Int32 distanceOffset) => throw SqlMethod(value, searchCondition, options, distanceOffset);
        /// <summary>
        /// For example, value.SqlContains("\"t*\"", SqlContainsOptions.FormsOfInflectional)
        /// translates to CONTAINS(column_name, 'FORMSOF(INFLECTIONAL,"t*")').
        /// </summary>
        public static Boolean SqlContains(this Stream value, String searchCondition, SqlContainsOptions options) => throw SqlMethod(value, searchCondition, options);

        ///<summary>
        ///For example, value.SqlContains("\"t*\"", SqlContainsOptions.WordProximity, 25)
        ///translates to the CONTAINS(column_name, 'NEAR ((FORMSOF(INFLECTIONAL,"t*"),25))')
        /// </summary>
        public static Boolean SqlContains(this Stream value, String searchCondition, SqlContainsOptions options, Int32 distanceOffset) => throw SqlMethod(value, searchCondition, options, distanceOffset);
    }
}
