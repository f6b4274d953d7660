/*
 * Event data carrying a query objects parameter fixed at construction, plus a settable Monitor
 * object.
 */
using System;

namespace Jaltalia.Data.Interfaces
{
    public sealed class QueryObjectsEventArgs : EventArgs
    {
        public QueryObjectsParameter Parameter { get; }

        public object Monitor { get; set; }

        /// <summary>
        /// Internal, so only code in this assembly can create these arguments.
        /// </summary>
        internal QueryObjectsEventArgs(QueryObjectsParameter parameter)
        {
            Parameter = parameter;
        }
    }
}
