/*
 * Font size choice for HTML content, marked with EnumMember for data-contract serialization.
 */
using System.Runtime.Serialization;

namespace Jaltalia.Windows.Forms.Web
{
    public enum HtmlFontSize
    {
        /// <summary>
        /// Default is 0; the seven sizes run from 1 to 7, growing.
        /// </summary>
        [EnumMember]
        Default = 0,
        [EnumMember]
        ExtremeSmall = 1,
        [EnumMember]
        VerySmall = 2,
        [EnumMember]
        Small = 3,
        [EnumMember]
        Medium = 4,
        [EnumMember]
        Large = 5,
        [EnumMember]
        VeryLarge = 6,
        [EnumMember]
        ExtremeLarge = 7
    }
}
