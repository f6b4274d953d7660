/*
 * Edge routing choices; data contract serialization writes each as the lowercase text in its
 * EnumMember attribute, not the member name.
 */
using System.Runtime.Serialization;

namespace Jaltalia.Visualization.Attributes
{
    public enum SplinesType
    {
        /// <summary>
        /// None comes first, so it is the enum's default value.
        /// </summary>
        [EnumMember(Value = "none")]
        None,
        [EnumMember(Value = "line")]
        Line,
        [EnumMember(Value = "polyline")]
        Polyline,
        [EnumMember(Value = "curved")]
        Curved,
        [EnumMember(Value = "ortho")]
        Ortho,
        [EnumMember(Value = "spline")]
        Spline
    }
}
