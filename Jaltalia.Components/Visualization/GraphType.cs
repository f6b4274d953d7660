/*
 * Graph kinds as Graphviz header keywords, with Strict as the zero default.
 */
using System.Runtime.Serialization;

namespace Jaltalia.Visualization
{
    public enum GraphType
    {
        [EnumMember(Value = "strict")]
        Strict = 0,

        [EnumMember(Value = "digraph")]
        Digraph = 1,

        [EnumMember(Value = "graph")]
        Graph = 2,

        [EnumMember(Value = "subgraph")]
        SubGraph = 3,
    }
}
