/*
 * Node drawing styles mapped to Graphviz style keywords. Default is written as solid, and the
 * other members keep their own names in lowercase, such as filled.
 */
using System.Runtime.Serialization;

namespace Jaltalia.Visualization
{
    public enum NodeStyleType
    {
        [EnumMember(Value = "solid")]
        Default = 0,

        [EnumMember(Value = "dashed")]
        Dashed = 1,

        [EnumMember(Value = "dotted")]
        Dotted = 2,

        [EnumMember(Value = "bold")]
        Bold = 3,

        [EnumMember(Value = "rounded")]
        Rounded = 4,

        [EnumMember(Value = "diagonals")]
        Diagonals = 5,

        [EnumMember(Value = "filled")]
        Filled = 6,
    }
}
