/*
 * An edge keeps its two node ids and its attribute list, copied from the constructor arguments.
 * Graph writes it with the connector that its graph type selects.
 */
using System.Collections.Generic;
using System.Linq;
using Jaltalia.Visualization.Internal;

namespace Jaltalia.Visualization
{
    /// <summary>
    /// An edge of a <see cref="Graph"/> between two node ids, with its own attributes.
    /// </summary>
    public sealed class Edge
    {
        private readonly List<GraphAttributeBase> attributes;

        public Edge(string sourceId, string targetId, params GraphAttributeBase[] attributes)
        {
            SourceId = sourceId;
            TargetId = targetId;
            // Copied into a list so that Add can append; an explicit null array makes ToList
            // throw.
            this.attributes = attributes.ToList();
        }

        public string SourceId { get; }

        public string TargetId { get; }

        public void Add(GraphAttributeBase attribute) => attributes.Add(attribute);

        /// <summary>
        /// Example: ids a and b in a digraph give "a" -&gt; "b", followed by the bracketed
        /// attributes or by nothing when there are none.
        /// </summary>
        internal string ToString(bool directed)
            => GraphAttributeBase.Quote(SourceId) + (directed ? " -> " : " -- ") + GraphAttributeBase.Quote(TargetId) + Graph.FormatAttributes(attributes);
    }
}
