using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using Jaltalia.PersistenceFramework.Internal;
using Remotion.Linq.SqlBackend.SqlStatementModel.SqlSpecificExpressions;

namespace Jaltalia.PersistenceFramework.Linq.StatementModel
{
	/// <summary>
	/// Represents an expression that performs a <code>LIKE</code> database comparison.
	/// </summary>
	internal sealed class DasSqlLikeExpression
		:	SqlLikeExpression
	{   
        #region Static method
		/// <summary>
		/// Creates an expression that performs a SQL <code>LIKE</code> function.
		/// </summary>
		/// <param name="searchedText">springf describing the value to check for the pattern. This is usually a <code>Field</code>.</param>
		/// <param name="unescapedSearchText">springf describing a formula for something to search for, with any special characters to be escaped, in the searching values.</param>
		/// <param name="likePrefix">springf to be placed before the search string, usually containing a wildcard.</param>
		/// <param name="likePostfix">springf to be placed after the search string, usually containing a wildcard.</param>
		/// <param name="isBinaryContent"><code>true</code> if either <paramref name="searchedText"/> or <paramref name="unescapedSearchText"/> are formulas referring to binary data.</param>
		/// <param name="isSimpleRegexSupported"><code>true</code> to support <code>[</code> escaping.</param>
		/// <param name="shouldEscapeSearchText"><code>true</code> if the method should replace all special characters to be considered literal, in the search expression.</param>
		/// <returns>An <see cref="Expression"/> representing the result of the search.</returns>
        internal static Expression Create(
	        Expression	searchedText,
	        Expression	unescapedSearchText,
	        string			likePrefix,
	        string			likePostfix,
	        bool			isBinaryContent,
	        bool			isSimpleRegexSupported,
	        bool			shouldEscapeSearchText )
        {
	        // When no escaping is requested the search expression is not escaped, so any
	        // wildcards it holds stay active.
	        var rightExpression = shouldEscapeSearchText
		        ?	BuildRightExpression ( unescapedSearchText,likePrefix,likePostfix,isBinaryContent,isSimpleRegexSupported )
		        :	AddLikeAffixes ( unescapedSearchText,likePrefix,likePostfix );

	        // A null constant search text yields no pattern; the comparison becomes constant false
	        // instead of LIKE NULL.
	        if ( rightExpression == null )
	        {
		        return Expression.Constant ( false );
	        }

	        // The escape character passed to LIKE must be the same backslash that
	        // BuildRightExpression inserts.
	        return new DasSqlLikeExpression ( searchedText,rightExpression,new SqlLiteralExpression ( "\\" ) );
        }
        #endregion

        #region Static helper methods
		/// <summary>
		/// Escapes the <paramref name="text"/> snippet by adding <paramref name="escapeSequence"/> before every wildcard.
		/// </summary>
		/// <param name="text">The literal text to escape so that it does not interfere with wildcards.</param>
		/// <param name="escapeSequence">An arbitrary annoying sequence used with the <code>LIKE</code> statement so that
		/// the following character is interpreted literally.</param>
		/// <param name="isSimpleRegexSupported"><code>true</code> to support <code>[</code> escaping.</param>
		/// <returns>A string with all wildcards escaped and using the <paramref name="escapeSequence"/> as the such.</returns>
        private static string Escape(string text,string escapeSequence,bool isSimpleRegexSupported)
        {
	        Check.Argument(text,nameof(text));
	        Check.Argument(escapeSequence,nameof(escapeSequence));

	        var builder = new StringBuilder(text);
	        // The escape sequence is doubled first; doing it later would double the escapes just
	        // added before "%" and "_". For example "a%b" becomes "a\%b".
	        builder.Replace(escapeSequence,escapeSequence + escapeSequence);
	        builder.Replace("%",escapeSequence + "%");
	        builder.Replace("_",escapeSequence + "_");

	        if ( isSimpleRegexSupported )
	        {
		        // "[" is escaped only where the database treats brackets as a character class in
		        // LIKE.
		        builder.Replace ( "[",escapeSequence + "[" );
	        }

	        return builder.ToString ( );
        }

		/// <summary>
		/// Escapes all special characters (wildcards) in an expression, such as a method call or field value.
		/// </summary>
		/// <param name="expression">The <see cref="Expression"/> to escape.</param>
		/// <param name="escapeSequence">The arbitrary text used to describe a following wildcard should be read literally.</param>
		/// <param name="isSimpleRegexSupported"><code>true</code> to support <code>[</code> escaping.</param>
		/// <returns>An <see cref="Expression"/> that also escapes characters.</returns>
        private static Expression Escape(Expression expression,string escapeSequence,bool isSimpleRegexSupported)
        {
	        Check.Argument(expression,nameof(expression));
	        Check.Argument(escapeSequence,nameof(escapeSequence));

	        // The same order as the string version holds here, with nested REPLACE calls whose
	        // innermost call doubles the escape sequence.
	        var escaped = Escape ( expression,escapeSequence,escapeSequence );
	        escaped = Escape ( escaped,"%",escapeSequence );
	        escaped = Escape ( escaped,"_",escapeSequence );

			if ( isSimpleRegexSupported )
			{
				escaped = Escape ( escaped,"[",escapeSequence );
			}

            return escaped;
        }

		/// <summary>
		/// Finds all occurences of the <paramref name="replacedSequence"/> in <paramref name="expression"/> and replaces them with the <paramref name="escapeSequence"/>
		/// followed by the <paramref name="replacedSequence"/> to escape then.
		/// </summary>
		/// <param name="expression">The <see cref="Expression"/> whose contents should be replaced.</param>
		/// <param name="replacedSequence">The sequence of characters to neutralise.</param>
		/// <param name="escapeSequence">The sequence of characters to indicate a following character should be interpreted literally.</param>
		/// <returns>A <see cref="SqlFunctionExpression"/> performing the replacement.</returns>
        private static SqlFunctionExpression Escape(Expression expression,string replacedSequence,string escapeSequence)
        {
	        // Produces REPLACE(expression, 'x', '\x'), which is evaluated by the database rather
	        // than in memory.
	        return new SqlFunctionExpression ( typeof(string),"REPLACE",expression,new SqlLiteralExpression ( replacedSequence ),new SqlLiteralExpression ( escapeSequence + replacedSequence ) );
        }

		/// <summary>
		/// Builds the actual expression which will be used to test against.
		/// </summary>                     
		/// <param name="unescapedSearchText">springf describing a formula for something to search for, with any special characters to be escaped, in the searching values.</param>
		/// <param name="likePrefix">springf to be placed before the search string, usually containing a wildcard.</param>
		/// <param name="likePostfix">springf to be placed after the search string, usually containing a wildcard.</param>
		/// <param name="isBinaryContent"><code>true</code> if either <paramref name="unescapedSearchText"/> is a formula referring to binary data.</param>
		/// <param name="isSimpleRegexSupported"><code>true</code> to support <code>[</code> escaping.</param>
		/// <returns>A new <see cref="Expression"/> to support testing.</returns>
        private static Expression BuildRightExpression(Expression unescapedSearchText,string likePrefix,string likePostfix,bool isBinaryContent,bool isSimpleRegexSupported)
        {
	        Expression rightExpression;
	        var searchTextExpression = unescapedSearchText as ConstantExpression;
	        if ( searchTextExpression != null )
	        {
		        // The cast assumes the constant is a string or null; any other constant type
		        // throws here.
		        var unescapedSearchTextValue = (string)searchTextExpression.Value;
		        if ( unescapedSearchTextValue == null )
		        {
			        rightExpression = null;
		        }
		        else
		        {
			        var escapedSearchTextValue = Escape ( unescapedSearchTextValue,"\\",isSimpleRegexSupported );
			        // With prefix "%", text "50%" and postfix "%", the pattern becomes "%50\%%".
			        var rightValue = likePrefix + escapedSearchTextValue + likePostfix;
			        // Binary columns are compared against the UTF-8 bytes of the finished pattern.
			        rightExpression = isBinaryContent
				        ?	Expression.Constant ( Encoding.UTF8.GetBytes ( rightValue ) )
				        :	Expression.Constant ( rightValue );
		        }
	        }
	        else
	        {
		        var escapedSearchText = Escape ( unescapedSearchText,"\\",isSimpleRegexSupported );
		        rightExpression = AddLikeAffixes ( escapedSearchText,likePrefix,likePostfix );
	        }
	        return rightExpression;
        }

		/// <summary>
		/// Places <paramref name="likePrefix"/> and <paramref name="likePostfix"/> around <paramref name="searchText"/> without escaping it.
		/// </summary>
		/// <param name="searchText">The <see cref="Expression"/> to surround.</param>
		/// <param name="likePrefix">springf to be placed before the search string, usually containing a wildcard.</param>
		/// <param name="likePostfix">springf to be placed after the search string, usually containing a wildcard.</param>
		/// <returns>The surrounded <see cref="Expression"/>.</returns>
        private static Expression AddLikeAffixes(Expression searchText,string likePrefix,string likePostfix)
        {
	        if ( searchText == null )
	        {
		        return searchText;
	        }

	        // The string.Concat method is passed so that Expression.Add accepts string
	        // operands.
	        var stringConcatMethod = typeof(string).GetMethod ( "Concat",new []{ typeof(string),typeof(string) } );

	        // Prefix and postfix are inserted as SQL literals around the search expression,
	        // and an empty one adds nothing.
	        var prefixAdded = !likePrefix.IsNullOrEmpty()
		        ?	Expression.Add ( new SqlLiteralExpression ( likePrefix ),searchText,stringConcatMethod )
		        :	searchText;

	        return !likePostfix.IsNullOrEmpty()
		        ?	Expression.Add ( prefixAdded,new SqlLiteralExpression ( likePostfix ),stringConcatMethod )
		        :	prefixAdded;
        }
        #endregion

        #region Constructors
	    internal DasSqlLikeExpression(Expression left, Expression right, Expression escapeExpression)
		    :	base(left, right, escapeExpression)
	    {
	    }
	    #endregion

        #region Overrides
		/// <summary>
		/// Visits the children of the <see cref="DasSqlLikeExpression"/> using the given <see cref="ExpressionVisitor"/>.
		/// </summary>
		/// <param name="visitor">The visitor to visit children with.</param>
		/// <returns>
		/// This expression if no children were changed, or an expression with the updated children.
		/// </returns>
        protected override Expression VisitChildren(ExpressionVisitor visitor)
        {
            var left = visitor.Visit(Left);
            var right = visitor.Visit(Right);
            var escapeExpression = visitor.Visit(EscapeExpression);
            // A new node is built only when a child changed, so unchanged trees keep their
            // identity.
            if ((left != Left) || (right != Right) || (escapeExpression != EscapeExpression))
                return new DasSqlLikeExpression(left, right, escapeExpression);

            return this;
        }

		/// <summary>
		/// Dispatches this <see cref="SqlLikeExpression"/> to the <see cref="ISqlSpecificExpressionVisitor"/> implementation in <paramref name="visitor"/>.
		/// </summary>
		/// <param name="visitor">The visitor whose <c>VisitXXX</c> method should be called.</param>
		/// <returns>An expression that might have been created based on the visitor's analysis of this object.</returns>
        protected override Expression Accept(ExpressionVisitor visitor)
        {
			// Visitors that don't know SQL-specific nodes fall back to the base dispatch.
			if (visitor is ISqlSpecificExpressionVisitor sqlSpecificVisitor)
				return sqlSpecificVisitor.VisitSqlLike(this);

			return base.Accept(visitor);
        }
        #endregion
    }
}
