/*
 * Edge line styles mapped to Graphviz style keywords; Default is written as solid.
 */
using System.Runtime.Serialization;

namespace Jaltalia.Visualization
{
    public enum EdgeStyleType
    {
        [EnumMember(Value = "solid")]
        Default = 0,

        [EnumMember(Value = "dashed")]
        Dashed = 1,

        [EnumMember(Value = "dotted")]
        Dotted = 2,

        [EnumMember(Value = "bold")]
        Bold = 3,
    }
}
