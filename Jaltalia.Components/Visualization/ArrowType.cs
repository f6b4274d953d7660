/*
 * Arrowhead styles for graph edges. Each EnumMember Value holds the Graphviz keyword for that
 * member, so a member's C# name can differ from its text. For example, Inverse maps to inv and
 * EmptyDot maps to odot.
 */
using System.Runtime.Serialization;

namespace Jaltalia.Visualization
{
    public enum ArrowType
    {
        [EnumMember(Value = "none")]
        None = 0,

        [EnumMember(Value = "normal")]
        Normal = 1,

        [EnumMember(Value = "inv")]
        Inverse = 2,

        [EnumMember(Value = "dot")]
        Dot = 3,

        /// <summary>
        /// The leading o marks a hollow variant, as it also does in odiamond and onormal.
        /// </summary>
        [EnumMember(Value = "odot")]
        EmptyDot = 4,

        [EnumMember(Value = "tee")]
        Tee = 5,

        [EnumMember(Value = "empty")]
        Empty = 6,

        [EnumMember(Value = "vee")]
        Vee = 7,

        [EnumMember(Value = "diamond")]
        Diamond = 8,

        [EnumMember(Value = "crow")]
        Crow = 9,

        [EnumMember(Value = "odiamond")]
        EmptyDiamond = 10,

        [EnumMember(Value = "onormal")]
        EmptyNormal = 11,
    }
}
