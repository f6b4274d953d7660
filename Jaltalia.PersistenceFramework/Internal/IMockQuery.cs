/*
 * Object query that exposes its entity type and a list of MockInfo results, and can create further
 * queries for references.
 */
using System;
using System.Collections.Generic;
using Jaltalia.Data.Interfaces;

namespace Jaltalia.PersistenceFramework.Internal
{
    internal interface IMockQuery : IObjectQuery
    {
        IEnumerable<IMockQuery> CreateReferenceQueries();
        Type EntityType { get; }
        IList<MockInfo> Result { get; }
    }
}
