/*
 * Event data carrying a query data parameter fixed at construction, plus a settable Monitor
 * object.
 */
using System;

namespace Jaltalia.Data.Interfaces
{
    public sealed class QueryDataEventArgs : EventArgs
    {
        public QueryDataParameter Parameter { get; }

        public object Monitor { get; set; }

        /// <summary>
        /// Internal, so only code in this assembly can raise events with it.
        /// </summary>
        internal QueryDataEventArgs(QueryDataParameter parameter)
        {
            Parameter = parameter;
        }
    }
}
