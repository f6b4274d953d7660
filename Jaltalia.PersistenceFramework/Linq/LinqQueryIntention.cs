/*
 * The kind of statement a LINQ query is meant for: select, delete, update or insert.
 */
using System.Diagnostics.CodeAnalysis;

namespace Jaltalia.PersistenceFramework.Linq
{
    internal enum LinqQueryIntention
    {
        Select,
        Delete,
        Update,
        Insert
    }
}
