using System;

namespace Jaltalia.PersistenceFramework.Linq
{
    /// <summary>A model attribute specifying which SQL function should be used
    /// in place of the .NET method. This class can not be inherited.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public sealed class SqlMethodAttribute: Attribute
    {
        /// <summary>Initializes a new instance of the
        /// <see cref="SqlMethodAttribute"/> class.</summary>
        /// <param name="sqlFunctionName">The name of the SQL function to
        /// use.</param>
        public SqlMethodAttribute(string sqlFunctionName)
        {
            // The name is stored as given; nothing here checks it.
            SqlFunctionName = sqlFunctionName;
        }

        /// <summary>Gets the name of the SQL function to use.</summary>
        public string SqlFunctionName { get; }
    }
}
