/*
 * Scroll bar display choice, serialized as Yes, No or Auto.
 */
using System.Runtime.Serialization;

namespace Jaltalia.Windows.Forms.Web
{
    public enum DisplayScrollBarOption
    {
        [EnumMember]
        Yes = 0,
        [EnumMember]
        No = 1,
        [EnumMember]
        Auto = 2,
    }
}
