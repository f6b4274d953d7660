/*
 * Graph colors, each mapped by EnumMember to a Graphviz color name. Some member names differ from
 * the color written: Grey gives beige, Green gives chartreuse, LightGrey gives floralwhite and
 * DarkRed gives firebrick. Renaming a member leaves the output unchanged, but editing its Value
 * changes the drawn color.
 */
using System.Runtime.Serialization;

namespace Jaltalia.Visualization
{
    public enum GraphColor
    {
        [EnumMember(Value = "aquamarine")]
        Aquamarine = 0,

        [EnumMember(Value = "black")]
        Black = 1,

        [EnumMember(Value = "beige")] // dirty
        Grey = 2,

        [EnumMember(Value = "cyan")]
        Cyan = 3,

        [EnumMember(Value = "chartreuse")]
        Green = 4,

        [EnumMember(Value = "floralwhite")]
        LightGrey = 5,

        [EnumMember(Value = "firebrick")]
        DarkRed = 6,

        [EnumMember(Value = "navy")]
        NavyBlue = 7,

        [EnumMember(Value = "red")]
        Red = 8,

        [EnumMember(Value = "yellow")]
        Yellow = 9,

        [EnumMember(Value = "blue")]
        Blue = 10,

        [EnumMember(Value = "magenta")]
        Magenta = 11,

        [EnumMember(Value = "white")]
        White = 12,
    }
}
