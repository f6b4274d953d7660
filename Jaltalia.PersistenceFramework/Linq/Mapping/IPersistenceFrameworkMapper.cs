/*
 * Mapping resolver for the SQL backend that also gathers projection columns, converts enum values
 * to database values and parses objects from strings. It returns the data context helper for an
 * entity type and exposes the database name, type and data context.
 */
using System.Collections.Generic;
using Remotion.Linq.SqlBackend.MappingResolution;
using Jaltalia.PersistenceFramework.Internal;

namespace Jaltalia.PersistenceFramework.Linq.Mapping
{
    internal interface IPersistenceFrameworkMapper
        : IMappingResolver
    {
        IList<ProjectionColumn> ProjectionColumns { get; }
        object ConvertEnumToDbValue(System.Type enumType, object value);
        T ParseObject<T>(string value);
        IDataContextHelper GetHelper(System.Type entityType);
        string DatabaseName { get; }
        Jaltalia.Data.Interfaces.DatabaseType DatabaseType { get; }
        void AddProjectionColumns(IEnumerable<ProjectionColumn> newColumns);
        DataContextBase DataContext { get; }
    }
}
