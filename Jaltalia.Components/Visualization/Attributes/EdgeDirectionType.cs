/*
 * Edge direction choices; data contract serialization writes each as its lowercase EnumMember
 * text. Forward is the default value.
 */
using System.Runtime.Serialization;

namespace Jaltalia.Visualization.Attributes
{
    public enum EdgeDirectionType
    {
        [EnumMember(Value = "forward")]
        Forward,
        [EnumMember(Value = "back")]
        Back,
        [EnumMember(Value = "both")]
        Both,
        [EnumMember(Value = "none")]
        None
    }
}
