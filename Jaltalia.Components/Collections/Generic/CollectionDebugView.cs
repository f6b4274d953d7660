/*
 * Debugger proxy that shows any sequence as a flat array of its items plus a count;
 * JaltaliaKeyedCollection uses it to display its elements.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;

namespace Jaltalia.Collections.Generic
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class CollectionDebugView<T>
    {
        #region Fields

        private readonly IEnumerable<T> collection;
        #endregion

        #region Constructors

        public CollectionDebugView(IEnumerable<T> collection)
        {
            this.collection = collection ?? throw new ArgumentNullException(nameof(collection));
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// RootHidden lists the array's elements directly under the object, not under an Items
        /// node; each access enumerates the sequence again.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public T[] Items => this.collection.ToArray();

        public int Count => this.collection.Count();
        #endregion
    }
}
