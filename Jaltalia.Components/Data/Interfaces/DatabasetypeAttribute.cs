using System;
using System.Linq;

using Jaltalia.Reflection;

namespace Jaltalia.Data.Interfaces
{
    /// <summary>
    /// Specifies the database type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DatabaseTypeAttribute : Attribute
    {
        /// <summary>
        /// Gets the database type.
        /// </summary>
        public DatabaseType DatabaseType { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseTypeAttribute"/> class.
        /// </summary>
        /// <param name="databaseType">The database type.</param>
        public DatabaseTypeAttribute(DatabaseType databaseType)
        {
            // The attribute only records the type; Get reads it back from a class.
            this.DatabaseType = databaseType;
        }

        /// <summary>
        /// Gets the <see cref="DatabaseType"/> for the given type.
        /// </summary>
        /// <param name="type">The type for which the database type should be returned.</param>
        /// <returns>A database type.</returns>
        internal static DatabaseType Get(Type type) =>
            type.GetCustomAttributes<DatabaseTypeAttribute>(true).FirstOrDefault()?.DatabaseType ?? DatabaseType.Unknown;
    }
}
