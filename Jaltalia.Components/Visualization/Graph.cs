/*
 * Collects a Graphviz graph and renders it as DOT text. The constructors put the layout attribute,
 * and optionally the splines attribute, at the head of the graph's attribute list. The Add methods
 * append attributes, nodes and edges in call order. ToString writes them in that order after the
 * header, with the node and edge defaults between attributes and nodes. SaveToFile writes that
 * text as UTF-8.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Jaltalia.Diagnostics;
using Jaltalia.Mapping;
using Jaltalia.Visualization.Attributes;
using Jaltalia.Visualization.Internal;

namespace Jaltalia.Visualization
{
    /// <summary>
    /// A Graphviz graph: its own attributes, default attributes for nodes and edges, nodes and edges.
    /// <see cref="ToString"/> gives the DOT text.
    /// </summary>
    public sealed class Graph
    {
        /// <summary>
        /// Graph-level attributes, each written as its own statement.
        /// </summary>
        private readonly List<GraphAttributeBase> attributes = new List<GraphAttributeBase>();
        private readonly List<Node> nodes = new List<Node>();
        private readonly List<Edge> edges = new List<Edge>();

        public Graph(string name, GraphType graphType = GraphType.Digraph, GraphLayoutType layout = GraphLayoutType.Default)
        {
            Name = name;
            GraphType = graphType;
            // Both constructors run this, so the layout is always the first attribute written.
            attributes.Add(new GraphLayout(layout));
        }

        public Graph(string name, GraphType graphType, GraphLayoutType layout, SplinesType splines)
            : this(name, graphType, layout)
        {
            attributes.Add(new Splines(splines));
        }

        public string Name { get; }

        public GraphType GraphType { get; }

        public IList<GraphAttributeBase> NodeAttributes { get; } = new List<GraphAttributeBase>();

        public IList<GraphAttributeBase> EdgeAttributes { get; } = new List<GraphAttributeBase>();

        public void Add(GraphAttributeBase attribute) => attributes.Add(attribute);

        public void Add(Node node) => nodes.Add(node);

        public void Add(Edge edge) => edges.Add(edge);

        /// <summary>
        /// Writes the DOT text to the file (a new temporary export file when null) and returns its name.
        /// </summary>
        public string SaveToFile(string fileName)
        {
            fileName ??= EnvironmentHelper.GetFilenameForExport(".gv");
            File.WriteAllText(fileName, ToString(), Encoding.UTF8);
            return fileName;
        }

        public override string ToString()
        {
            // Only Digraph counts as directed; any other graph type writes its edges with "--".
            var directed = GraphType == GraphType.Digraph;
            var builder = new StringBuilder();
            // The header is the type's mapped value, the quoted name and an opening brace; a null
            // name is written as "".
            builder.Append(GraphType.GetEnumMemberValue()).Append(' ').Append(GraphAttributeBase.Quote(Name)).AppendLine(" {");
            foreach (var attribute in attributes)
                builder.Append("  ").Append(attribute).AppendLine(";");
            // Skipped when empty, because FormatAttributes would give an empty string and a bare
            // "node;" statement would be written.
            if (NodeAttributes.Count > 0)
                builder.Append("  node").Append(FormatAttributes(NodeAttributes)).AppendLine(";");
            if (EdgeAttributes.Count > 0)
                builder.Append("  edge").Append(FormatAttributes(EdgeAttributes)).AppendLine(";");
            foreach (var node in nodes)
                builder.Append("  ").Append(node).AppendLine(";");
            foreach (var edge in edges)
                builder.Append("  ").Append(edge.ToString(directed)).AppendLine(";");
            return builder.Append('}').AppendLine().ToString();
        }

        /// <summary>
        /// Shared by Node and Edge. Two attributes give " [a="1", b="2"]" and none gives an empty
        /// string, so callers can append the result without checking.
        /// </summary>
        internal static string FormatAttributes(IEnumerable<GraphAttributeBase> attributes)
        {
            var list = attributes.Select(attribute => attribute.ToString()).ToList();
            return list.Count == 0 ? string.Empty : " [" + string.Join(", ", list) + "]";
        }
    }
}
