using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Jaltalia.Windows.Forms.EntitySupport
{

    /// <summary>
    /// Stellt Eventdaten bzw. Ergebniswert zur Anforderung einer Suche an einen JaltaliaSearchFormHandler bereit
    /// </summary>
    public sealed class SearchEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Cancel starts as false. A handler sets it to stop the search.
        /// </summary>
        public SearchEventArgs(IDictionary<string, object> parameters)
            : base(false)
        {
            Parameters = parameters;
        }

        /// <summary>
        /// Stellt eine Liste mit Suchparametern zur Durchführung der Suche bereit.
        /// </summary>
        public IDictionary<string, object> Parameters { get; }
    }

    /// <summary>
    /// Stellt Eventdaten der Benachrichtigung eines Handlers über das Ergebnis der Suche bereit.
    /// </summary>
    public sealed class SearchedEventArgs : EventArgs
    {
        /// <summary>
        /// Carries the result unchanged; it may be null.
        /// </summary>
        public SearchedEventArgs(object searchResult)
        {
            SearchResult = searchResult;
        }

        /// <summary>
        /// Stellt das Ergebnis der Suche zur Weiterverabeitung im Handler bereit.
        /// </summary>
        public object SearchResult { get; }
    }
}
