/*
 * Chooses between numbered and bulleted HTML lists.
 */
using System.Runtime.Serialization;

namespace Jaltalia.Windows.Forms.Web
{
    public enum HtmlListType
    {
        [EnumMember]
        Ordered = 0,
        [EnumMember]
        Unordered = 1
    }
}
