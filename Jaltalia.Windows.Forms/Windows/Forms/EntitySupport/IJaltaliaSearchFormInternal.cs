/*
 * Internal search form contract: runs a search for an entity type with named parameters, and
 * reports visibility, cache state and visibility changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Jaltalia.Windows.Forms.EntitySupport
{
    using Jaltalia.PersistenceFramework;

    internal interface IJaltaliaSearchFormInternal : IJaltaliaForm
    {
        object ExecuteSearch(Type entityType, IDictionary<string, object> parameters);

        bool Visible { get; }

        bool IsCached { get; set; }

        event EventHandler VisibleChanged;
    }
}
