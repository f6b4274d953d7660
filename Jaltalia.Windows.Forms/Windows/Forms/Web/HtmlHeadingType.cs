/*
 * Heading level for HTML content; each Hn member has the value n.
 */
using System.Runtime.Serialization;

namespace Jaltalia.Windows.Forms.Web
{
    public enum HtmlHeadingType
    {
        /// <summary>
        /// None, 0, means plain text without any heading.
        /// </summary>
        [EnumMember]
        None = 0,
        [EnumMember]
        H1 = 1,
        [EnumMember]
        H2 = 2,
        [EnumMember]
        H3 = 3,
        [EnumMember]
        H4 = 4,
        [EnumMember]
        H5 = 5
    }
}
