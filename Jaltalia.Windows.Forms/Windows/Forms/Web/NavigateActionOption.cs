/*
 * Where a navigation opens: the default target, a new window, or the same window.
 */
using System.Runtime.Serialization;

namespace Jaltalia.Windows.Forms.Web
{
    public enum NavigateActionOption
    {
        [EnumMember]
        Default = 0,
        [EnumMember]
        NewWindow = 1,
        [EnumMember]
        SameWindow = 2
    }
}
