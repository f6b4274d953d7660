using System.Collections.Generic;
using System.Linq;
using Jaltalia.Visualization.Internal;

namespace Jaltalia.Visualization
{
    /// <summary>
    /// A node of a <see cref="Graph"/>, named by its id, with its own attributes.
    /// </summary>
    public sealed class Node
    {
        private readonly List<GraphAttributeBase> attributes;

        public Node(string id, params GraphAttributeBase[] attributes)
        {
            Id = id;
            this.attributes = attributes.ToList();
        }

        public string Id { get; }

        public void Add(GraphAttributeBase attribute) => attributes.Add(attribute);

        public override string ToString() => GraphAttributeBase.Quote(Id) + Graph.FormatAttributes(attributes);
    }
}
